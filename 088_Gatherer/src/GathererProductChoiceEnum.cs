#region Using Directives


#endregion

namespace Gatherer
{
    /// <summary>
    /// Provides the numeric enumeration of a given product.
    /// The exact value is not important to anyone, but the relative
    /// value is, as some routines know what values to check
    /// for when conditions are true. 
    /// 
    /// This allows all routines to at least compare, relatively, 
    /// one menu enumeration value to another.
    /// </summary>
    public enum GathererProductChoiceEnum
    {
        /// <summary>
        /// The default
        /// </summary>
        None,
        /// <summary>
        /// A MailEssentials is setup
        /// </summary>
        MailEssentials,		// = 1
        /// <summary>
        /// A ZENVIVIO Business is setup
        /// </summary>
        ZENVIVIO_Business		// = 2
    }
}

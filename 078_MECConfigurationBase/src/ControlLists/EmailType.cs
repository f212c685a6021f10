/*
 * Numbers the kinds of control-list entry. The list classes store these values as ints, and no
 * member has the value 2.
 */
namespace MEC.Configuration.Base.ControlLists
{
    public enum EmailType
    {
        /// <summary>
        /// IP-type email
        /// </summary>
        Ip = 0,

        /// <summary>
        /// Email Format:  
        /// 
        /// "test@example.com"
        /// </summary>
        Email = 1,

        /// <summary>
        /// Email Format:  
        /// 
        /// ".example.com"
        /// or "example.com"
        /// 
        /// </summary>
        Domain = 3,
        AutoWhitelist = 2
    }
}

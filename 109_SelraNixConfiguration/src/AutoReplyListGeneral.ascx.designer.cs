namespace SelraNix.Configuration {
    
    
    public partial class AutoReplyListGeneral {
        
        /// <summary>
        /// PrefixContainer control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.Label PrefixContainer;

        /// <summary>
        /// SuffixContainer control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.Label SuffixContainer;
        
        /// <summary>
        /// StringsProvider1 control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
    }
}

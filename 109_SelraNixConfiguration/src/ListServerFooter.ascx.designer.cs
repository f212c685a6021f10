namespace SelraNix.Configuration {
    
    
    public partial class ListServerFooter {
        
        /// <summary>
        /// PrefixContainer control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label PrefixContainer;
        
        /// <summary>
        /// lblHTMLFooterHeader control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblHTMLFooterHeader;
        
        /// <summary>
        /// lblTextFooterHeader control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblTextFooterHeader;
        
        /// <summary>
        /// lsbVariables control.
        /// </summary>
        protected global::System.Web.UI.WebControls.ListBox lsbVariables;
        
        /// <summary>
        /// hdnDialogType control.
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hdnDialogType;
        
        /// <summary>
        /// hdnDialogText control.
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hdnDialogText;
        
        /// <summary>
        /// SuffixContainer control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label SuffixContainer;
        
        /// <summary>
        /// StringsProvider1 control.
        /// </summary>
        protected global::MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
    }
}

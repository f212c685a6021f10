namespace SelraNix.Configuration {
    
    
    public partial class LocalDomains31 {
        
        /// <summary>
        /// PrefixContainer control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Literal PrefixContainer;
        
        /// <summary>
        /// ltSubTitle control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Literal ltSubTitle;
        
        /// <summary>
        /// LtDomain control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label LtDomain;
        
        /// <summary>
        /// txtDomain control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtDomain;
        
        /// <summary>
        /// LtDesc control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label LtDesc;
        
        /// <summary>
        /// txtDescription control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtDescription;
        
        /// <summary>
        /// lblAddError control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblAddError;
        
        /// <summary>
        /// btnAddDomain control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Button btnAddDomain;
        
        /// <summary>
        /// LtLdl control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Literal LtLdl;
        
        /// <summary>
        /// radAjaxManager control.
        /// </summary>
        protected global::Telerik.Web.UI.RadAjaxManager radAjaxManager;
        
        /// <summary>
        /// grdRules control.
        /// </summary>
        protected global::Telerik.Web.UI.RadGrid grdRules;
        
        /// <summary>
        /// btnRemove control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Button btnRemove;
        
        /// <summary>
        /// SuffixContainer control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Literal SuffixContainer;
        
        /// <summary>
        /// StringsProvider1 control.
        /// </summary>
        protected global::MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
    }
}

namespace SelraNix.Configuration {
    
    
    public partial class ListServerGeneral {
        
        /// <summary>
        /// PrefixContainer control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label PrefixContainer;
        
        /// <summary>
        /// lblDisplayNameTitle control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblDisplayNameTitle;
        
        /// <summary>
        /// lblDisplayName control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblDisplayName;
        
        /// <summary>
        /// txtDisplayName control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtDisplayName;
        
        /// <summary>
        /// lblListServerSettings control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblListServerSettings;
        
        /// <summary>
        /// lblType control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblType;
        
        /// <summary>
        /// rdbNewsletter control.
        /// </summary>
        protected global::System.Web.UI.WebControls.RadioButton rdbNewsletter;
        
        /// <summary>
        /// rdbDiscussion control.
        /// </summary>
        protected global::System.Web.UI.WebControls.RadioButton rdbDiscussion;
        
        /// <summary>
        /// lblListName control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblListName;
        
        /// <summary>
        /// txtListName control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtListName;
        
        /// <summary>
        /// lblDomain control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblDomain;
        
        /// <summary>
        /// ddlDomain control.
        /// </summary>
        protected global::System.Web.UI.WebControls.DropDownList ddlDomain;
        
        /// <summary>
        /// lblListEmailAddress control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblListEmailAddress;
        
        /// <summary>
        /// txtListEmailAddresses control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtListEmailAddresses;
        
        /// <summary>
        /// lblOtherOptions control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblOtherOptions;
        
        /// <summary>
        /// chkUnsubscribeNDRAndMove control.
        /// </summary>
        protected global::System.Web.UI.WebControls.CheckBox chkUnsubscribeNDRAndMove;
        
        /// <summary>
        /// txtNDRFolder control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtNDRFolder;
        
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

namespace SelraNix.Configuration {
    
    
    public partial class ListServerPermissions {
        
        /// <summary>
        /// PrefixContainer control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label PrefixContainer;
        
        /// <summary>
        /// lblEmailAddress control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblEmailAddress;
        
        /// <summary>
        /// txtEmail control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtEmail;
        
        /// <summary>
        /// lblEmailList control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblEmailList;
        
        /// <summary>
        /// lblDesc control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblDesc;
        
        /// <summary>
        /// lstPermissions control.
        /// </summary>
        protected global::System.Web.UI.WebControls.ListBox lstPermissions;
        
        /// <summary>
        /// lblOtherOptions control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblOtherOptions;
        
        /// <summary>
        /// chkPermissionPasswordRequired control.
        /// </summary>
        protected global::System.Web.UI.WebControls.CheckBox chkPermissionPasswordRequired;
        
        /// <summary>
        /// txtPermissionPassword control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtPermissionPassword;
        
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

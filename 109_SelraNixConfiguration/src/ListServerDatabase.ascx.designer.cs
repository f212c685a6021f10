namespace SelraNix.Configuration {
    
    
    public partial class ListServerDatabase {
        
        /// <summary>
        /// PrefixContainer control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label PrefixContainer;
        
        /// <summary>
        /// lblListServerDBSettings control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblListServerDBSettings;
        
        /// <summary>
        /// lblDBTypeTitle control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblDBTypeTitle;
        
        /// <summary>
        /// lblDBType control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblDBType;
        
        /// <summary>
        /// lblDBLocationTitle control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblDBLocationTitle;
        
        /// <summary>
        /// lblDBLocation control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblDBLocation;
        
        /// <summary>
        /// lblDBTableTitle control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblDBTableTitle;
        
        /// <summary>
        /// ddlTable control.
        /// </summary>
        protected global::System.Web.UI.WebControls.DropDownList ddlTable;
        
        /// <summary>
        /// rdbMSAccess control.
        /// </summary>
        protected global::System.Web.UI.WebControls.RadioButton rdbMSAccess;
        
        /// <summary>
        /// rdbMSSQL control.
        /// </summary>
        protected global::System.Web.UI.WebControls.RadioButton rdbMSSQL;
        
        /// <summary>
        /// lblFile control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblFile;
        
        /// <summary>
        /// txtFile control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtFile;
        
        /// <summary>
        /// lblNewDBDesc control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblNewDBDesc;
        
        /// <summary>
        /// lblServer control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblServer;
        
        /// <summary>
        /// ddlServer control.
        /// </summary>
        protected global::Telerik.Web.UI.RadComboBox ddlServer;
        
        /// <summary>
        /// lblDatabase control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblDatabase;
        
        /// <summary>
        /// ddlDatabase control.
        /// </summary>
        protected global::Telerik.Web.UI.RadComboBox ddlDatabase;
        
        /// <summary>
        /// lblUser control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblUser;
        
        /// <summary>
        /// txtUser control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtUser;
        
        /// <summary>
        /// lblPassword control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblPassword;
        
        /// <summary>
        /// txtPassword control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtPassword;
        
        /// <summary>
        /// lblExistingFile control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblExistingFile;
        
        /// <summary>
        /// txtExistingFile control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtExistingFile;
        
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

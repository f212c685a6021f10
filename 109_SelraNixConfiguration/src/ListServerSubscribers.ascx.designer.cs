namespace SelraNix.Configuration {
    
    
    public partial class ListServerSubscribers {
        
        /// <summary>
        /// PrefixContainer control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label PrefixContainer;
        
        /// <summary>
        /// lblSubscriber control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblSubscriber;
        
        /// <summary>
        /// lblEmail control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblEmail;
        
        /// <summary>
        /// txtEmail control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtEmail;
        
        /// <summary>
        /// lblFirstName control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblFirstName;
        
        /// <summary>
        /// txtFirstName control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtFirstName;
        
        /// <summary>
        /// lblLastName control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblLastName;
        
        /// <summary>
        /// txtLastName control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtLastName;
        
        /// <summary>
        /// lblCompany control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblCompany;
        
        /// <summary>
        /// txtCompany control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtCompany;
        
        /// <summary>
        /// lblEmailList control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblEmailList;
        
        /// <summary>
        /// lblDesc control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblDesc;
        
        /// <summary>
        /// txtSubscribersDBType control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtSubscribersDBType;
        
        /// <summary>
        /// txtSubscribersDBPath control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtSubscribersDBPath;
        
        /// <summary>
        /// txtSubscribersDBServer control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtSubscribersDBServer;
        
        /// <summary>
        /// txtSubscribersDBDatabase control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtSubscribersDBDatabase;
        
        /// <summary>
        /// txtSubscribersDBUsername control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtSubscribersDBUsername;
        
        /// <summary>
        /// txtSubscribersDBPassword control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtSubscribersDBPassword;
        
        /// <summary>
        /// txtSubscribersDBTable control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtSubscribersDBTable;
        
        /// <summary>
        /// lblSubscriberCount control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblSubscriberCount;
        
        /// <summary>
        /// lblOtherOptions control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblOtherOptions;
        
        /// <summary>
        /// chkDeleteUsersOnUnsubscribe control.
        /// </summary>
        protected global::System.Web.UI.WebControls.CheckBox chkDeleteUsersOnUnsubscribe;
        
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

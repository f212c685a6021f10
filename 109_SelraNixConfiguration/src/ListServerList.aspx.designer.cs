namespace SelraNix.Configuration {
    
    
    public partial class ListServerList {
        
        /// <summary>
        /// expiry_label control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label expiry_label;
        
        /// <summary>
        /// RadTabStrip1 control.
        /// </summary>
        protected global::Telerik.Web.UI.RadTabStrip RadTabStrip1;
        
        /// <summary>
        /// RadMultiPage1 control.
        /// </summary>
        protected global::Telerik.Web.UI.RadMultiPage RadMultiPage1;
        
        /// <summary>
        /// PageView1 control.
        /// </summary>
        protected global::Telerik.Web.UI.RadPageView PageView1;
        
        /// <summary>
        /// pv1 control.
        /// </summary>
        protected global::SelraNix.Configuration.ListServerListGeneral pv1;
        
        /// <summary>
        /// StringsProvider1 control.
        /// </summary>
        protected global::MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
    }
}

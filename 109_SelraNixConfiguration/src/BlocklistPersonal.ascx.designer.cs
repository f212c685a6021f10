namespace SelraNix.Configuration
{
    public partial class BlocklistPersonal
    {
        protected global::System.Web.UI.WebControls.Label PrefixContainer;

        protected global::System.Web.UI.WebControls.CheckBox chkPersonalizedBlocklistEnabled;

        protected global::System.Web.UI.WebControls.Label lblPwblHeader;

        protected global::System.Web.UI.WebControls.Label lblUser;

        protected global::System.Web.UI.WebControls.DropDownList ddlPersonalUsers;

        protected global::System.Web.UI.WebControls.Button btnRemovePersonal;

        protected global::Telerik.Web.UI.RadGrid grdRulesPersonal;

        protected global::System.Web.UI.WebControls.Label SuffixContainer;

        protected global::MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
    }
}

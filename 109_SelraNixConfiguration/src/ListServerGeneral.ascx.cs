/*
 * Frames the list server general settings form and fills the domain drop-down from the shared
 * settings domain list. It also exposes the data path, with its backslashes escaped, through
 * DefaultAccessPath. All of this work happens in Page_Load.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace SelraNix.Configuration
{
	public partial class ListServerGeneral : System.Web.UI.UserControl
	{
        #region properties
        public string DefaultAccessPath { get; set; }
        #endregion

        #region methods
        protected override void OnInit(EventArgs e)
        {
            
            
            base.OnInit(e);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        }
		protected void Page_Load(object sender, System.EventArgs e)
		{
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/ListServerGeneral_ascx.Header"), "~/Img/list_server_general.gif");

            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            //get a list from shared settings
            System.Collections.Generic.List<MEC.Configuration.Base.SharedSettingsDomainsObj> localDomains = MasterClass.GetRemotingHelperInstance().GetSharedSettingsDomainList();

            //populate once
            if (!IsPostBack)
            {
                // Items are built only on the first request; the domain list above is fetched on
                // every load but read only here.
                this.ddlDomain.Items.Clear();
                foreach (MEC.Configuration.Base.SharedSettingsDomainsObj localDomain in localDomains)
                {
                    this.ddlDomain.Items.Add(new ListItem(localDomain.Domain, localDomain.Domain));
                }
            }

            // With exactly one domain, that domain is preselected; zero or several domains leave
            // the selection as it is.
            if (this.ddlDomain.Items.Count ==1)
            {
                this.ddlDomain.Items[0].Selected = true;
            }

            // Each backslash is doubled, e.g. C:\Data becomes C:\\Data.
            this.DefaultAccessPath = MasterClass.GetRemotingHelperInstance().GetAntispamDataPath().Replace(@"\", @"\\");

		}
		#endregion
	}
}

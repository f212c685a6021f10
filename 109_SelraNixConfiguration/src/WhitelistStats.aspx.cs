/*
 * Shows whitelist statistics in a paged grid. On the first request the page drops any list cached
 * in the session and binds page 0; later page changes rebind the requested page. The full list is
 * fetched once through the remoting helper and kept in the session under tmpFullMergedList. Each
 * page is then sliced from that copy, so the grid is bound only to the rows it displays. Header
 * cells and the tab caption take localized strings.
 */
using System;
using System.Collections.Generic;
using MEC.Configuration.Base;
using MEC.Configuration;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using MailEssentials.ControlLists;
using MailEssentials.ControlLists.GWL;
using MEC.Configuration.Base.ControlLists;

namespace SelraNix.Configuration
{
    public class WhitelistStats : System.Web.UI.Page
    {
		protected Telerik.Web.UI.RadTabStrip RadTabStrip1;
		protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
		protected Telerik.Web.UI.RadPageView PageView1;
		protected System.Web.UI.WebControls.Label PrefixContainer;
        protected Telerik.Web.UI.RadGrid grdRules;
		protected System.Web.UI.WebControls.Label SuffixContainer;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        protected void Page_Load(object sender, System.EventArgs e)
        {
			PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, this.StringsProvider1.GetString("/WhitelistStats_aspx.Header"), "~/Img/general_settings.gif");
			this.SuffixContainer.Text = MasterClass.getLowContainer();
            if(!IsPostBack)
            {
                // Removing the cached list on a fresh visit makes GetFullList fetch current
                // statistics instead of reusing a list from an earlier request in the same
                // session.
                if(Session["tmpFullMergedList"] != null)
                {
                    Session.Remove("tmpFullMergedList");
                }
                Rebind(0);	
            }
			((Telerik.Web.UI.ControlItem)RadTabStrip1.Tabs.FindTabByValue("Whitelist Stats")).Text = this.StringsProvider1.GetString("/WhitelistStats_aspx.WhitelistStatsTab");
        }

        protected void GrdRulesPageIndexChanged(Object sender, Telerik.Web.UI.GridPageChangedEventArgs e)
        {
            // Paging events only carry the new index; the rows come from the session copy of the
            // list rather than a new fetch.
            this.Rebind(e.NewPageIndex);
        }

        private void Rebind(int pageStart)
        {
            try
            {
                List<WhitelistBlocklistDomainObj> wholeList = this.GetFullList();
                int pageSize = this.grdRules.PageSize;
                // Setting the virtual count to the full list size lets the grid's pager offer
                // every page while only one page of rows is bound.
                this.grdRules.VirtualItemCount = wholeList.Count;
                this.grdRules.CurrentPageIndex = pageStart;
                // The last page may be short. With a page size of 10 and 25 entries, page 2 gives
                // 2*10+10 = 30 > 25, so GetRange(20, 5) takes the remaining rows. Page 1 gives 20,
                // which is not over 25, so GetRange(10, 10) is used.
                if ((pageStart*pageSize + pageSize) > wholeList.Count)
                {
                    this.grdRules.DataSource = wholeList.GetRange(pageStart*pageSize, wholeList.Count - (pageStart * pageSize));
                }
                else
                {
                    this.grdRules.DataSource = wholeList.GetRange(pageStart*pageSize, pageSize);
                }
                this.grdRules.DataBind();
            }
            catch(Exception ex)
            {
                // Failures while loading or slicing the list are logged rather than thrown, so the
                // page still renders.
                MasterClass.LogError(" WhitelistStats.aspx rebind: " + ex);
            }
        }

        private List<WhitelistBlocklistDomainObj> GetFullList()
        {
            if(Session["tmpFullMergedList"] != null)
            {
                return (List<WhitelistBlocklistDomainObj>)Session["tmpFullMergedList"];
            }

            var valuesList = MasterClass.GetRemotingHelperInstance().GetWhiteListAndAutoWhitelistStatistics();
            Session["tmpFullMergedList"] = valuesList;

            return valuesList;
        }

        protected void grdRules_DataBound(object sender, Telerik.Web.UI.GridItemEventArgs e)
        {
            try
            {
                // Only the header row is changed here. The indexer keys Email and TotalEntries
                // must match the grid's column unique names.
                if (e.Item.GetType() == typeof(Telerik.Web.UI.GridHeaderItem))
                {
                    Telerik.Web.UI.GridHeaderItem headerItem = (Telerik.Web.UI.GridHeaderItem) e.Item;
                    headerItem["Email"].Text = this.StringsProvider1.GetString("/WhitelistStats_aspx.EmailGridHeader");
                    headerItem["TotalEntries"].Text = this.StringsProvider1.GetString("/WhitelistStats_aspx.TotalGridHeader");
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogError("grdRules_DataBound - " + ex);
            }
        }

		protected override void OnInit(EventArgs e)
		{
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			base.OnInit(e);
		}
	}
}

/*
 * A page that fills in the localized caption of its first tab, the top container header with its
 * title and icon, and the closing container markup on each load. The label fields come in pairs,
 * one title and one description for each anti-spam filter. They bind to markup controls of the
 * same ID, and their text is not set in this class.
 */
namespace SelraNix.Configuration
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Telerik.Web.UI;

	/// <summary>
	///		Summary description for AntiSpamFilterCategory.
	/// </summary>
	public class AntiSpamFilterCategory : System.Web.UI.Page
	{
		/// <summary>
		/// The tab strip must have at least one tab, because Page_Load indexes Tabs[0].
		/// </summary>
		protected Telerik.Web.UI.RadTabStrip RadTabStrip1;
		protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
		protected Telerik.Web.UI.RadPageView PageView1;
		protected System.Web.UI.WebControls.Literal PrefixContainer;
		protected System.Web.UI.WebControls.Label page_container_label;
		/// <summary>
		/// Each Label/Desc pair is declared for binding only. No member of this class reads or
		/// writes it.
		/// </summary>
		protected System.Web.UI.WebControls.Label lbSpamRazer;
		protected System.Web.UI.WebControls.Label lbSpamRazerDesc;
		protected System.Web.UI.WebControls.Label lbPhishing;
		protected System.Web.UI.WebControls.Label lbPhishingDesc;
		protected System.Web.UI.WebControls.Label LbDirectoryHarvesting;
		protected System.Web.UI.WebControls.Label LbDirectoryHarvestingDesc;
		protected System.Web.UI.WebControls.Label lbEmailBlocklist;
		protected System.Web.UI.WebControls.Label lbEmailBlocklistDesc;
		protected System.Web.UI.WebControls.Label lbIPBlocklist;
		protected System.Web.UI.WebControls.Label lbIPBlocklistDesc;
		protected System.Web.UI.WebControls.Label lbIpdnsblocklist;
		protected System.Web.UI.WebControls.Label lbIpdnsblocklistDesc;
		protected System.Web.UI.WebControls.Label LbUridnsblocklist;
		protected System.Web.UI.WebControls.Label LbUridnsblocklistDesc;
		protected System.Web.UI.WebControls.Label LbSPF;
		protected System.Web.UI.WebControls.Label LbSPFDesc;
		protected System.Web.UI.WebControls.Label LbAntiSpoofing;
		protected System.Web.UI.WebControls.Label LbAntiSpoofingDesc;
		protected System.Web.UI.WebControls.Label lbGreylist;
		protected System.Web.UI.WebControls.Label lbGreylistDesc;
		protected System.Web.UI.WebControls.Label lbLanguage;
		protected System.Web.UI.WebControls.Label lbLanguageDesc;
		protected System.Web.UI.WebControls.Label LbHeaderChecking;
		protected System.Web.UI.WebControls.Label LbHeaderCheckingDesc;
		protected System.Web.UI.WebControls.Label LbSpamContent;
		protected System.Web.UI.WebControls.Label LbSpamContentDesc;
		protected System.Web.UI.WebControls.Label LbBayesiananalysis;
		protected System.Web.UI.WebControls.Label LbBayesiananalysisDesc;
		protected System.Web.UI.WebControls.Literal SuffixContainer;
		protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

		#region Web Form Designer generated code

		/// <summary>
		/// Raises the Init event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
		protected override void OnInit(EventArgs e)
		{
			// base.OnInit runs before the strings provider's BeginInit/EndInit pair, the same
			// order as the other category page.
			base.OnInit(e);
			((System.ComponentModel.ISupportInitialize) (this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize) (this.StringsProvider1)).EndInit();
	
		}
		#endregion

		/// <summary>
		/// Runs on every request, so the tab caption and container markup are rebuilt even on
		/// postback.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			((Telerik.Web.UI.ControlItem)RadTabStrip1.Tabs[0]).Text = 
				StringsProvider1.GetString("/AntiSpamFilterCategory_aspx.AntiSpamFiltersTab");
			
			// MasterClass builds the header markup from the localized title and the filters icon.
			PrefixContainer.Text = 
				MasterClass.getTopContainerHeader(Page, 
				StringsProvider1.GetString("/AntiSpamFilterCategory_aspx.Header"), 
				"~/Img/antispam_filters.gif");
			// The closing markup must follow the header markup so that the container opened above
			// is closed.
			SuffixContainer.Text = 
				MasterClass.getLowContainer();
		}
	}
}

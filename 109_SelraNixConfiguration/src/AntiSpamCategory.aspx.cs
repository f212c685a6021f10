/*
 * A page that fills in the localized caption of its first tab, the top container header with its
 * title and icon, and the closing container markup on each load. The label fields bind to controls
 * of the same ID in the markup. This class sets none of their text.
 */
namespace SelraNix.Configuration
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Telerik.Web.UI;

	/// <summary>
	///		Summary description for AntiSpamCategory.
	/// </summary>
	public class AntiSpamCategory : System.Web.UI.Page
	{
		/// <summary>
		/// The tab strip must have at least one tab, because Page_Load indexes Tabs[0].
		/// </summary>
		protected Telerik.Web.UI.RadTabStrip RadTabStrip1;
		protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
		protected Telerik.Web.UI.RadPageView PageView1;
		protected System.Web.UI.WebControls.Literal PrefixContainer;
		protected System.Web.UI.WebControls.Label page_container_label;
		protected System.Web.UI.WebControls.Label lbAntiSpamFilter;
		protected System.Web.UI.WebControls.Label lbAntiSpamFilterDesc;
		protected System.Web.UI.WebControls.Label lbWhitelist;
		protected System.Web.UI.WebControls.Label lbWhitelistDesc;
		protected System.Web.UI.WebControls.Label lbNewSender;
		protected System.Web.UI.WebControls.Label lbNewSenderDesc;
		protected System.Web.UI.WebControls.Label lbFilterPriority;
		protected System.Web.UI.WebControls.Label lbFilterPriorityDesc;
		protected System.Web.UI.WebControls.Label lbSpamDigest;
		protected System.Web.UI.WebControls.Label lbSpamDigestDesc;
		protected System.Web.UI.WebControls.Label lbOutlookPlugin;
		protected System.Web.UI.WebControls.Label lbOutlookPluginDesc;
		protected System.Web.UI.WebControls.Label lbAntiSpamSettigns;
		protected System.Web.UI.WebControls.Label lbAntiSpamSettignsDesc;
		protected System.Web.UI.WebControls.Literal SuffixContainer;
		protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

		#region Web Form Designer generated code

		/// <summary>
		/// Raises the Init event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
		protected override void OnInit(EventArgs e)
		{
			// Here base.OnInit runs before the strings provider's BeginInit/EndInit pair. The
			// user-control tabs use the opposite order.
			base.OnInit(e);
			((System.ComponentModel.ISupportInitialize) (this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize) (this.StringsProvider1)).EndInit();
	
		}
	    #endregion

		/// <summary>
		/// Runs on every request, so the texts are reset even on postback.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			((Telerik.Web.UI.ControlItem)RadTabStrip1.Tabs[0]).Text = 
				StringsProvider1.GetString("/AntiSpamCategory_aspx.AntiSpamTab");
			
			// The header markup comes from MasterClass, built from the localized title and the
			// icon path.
			PrefixContainer.Text = 
				MasterClass.getTopContainerHeader(Page, 
				StringsProvider1.GetString("/AntiSpamCategory_aspx.Header"), 
				"~/Img/antispam.gif");
			// Closes the container opened by the header. The tab pages use getLowContainerHeader
			// instead.
			SuffixContainer.Text = 
				MasterClass.getLowContainer();;
		}
	}
}

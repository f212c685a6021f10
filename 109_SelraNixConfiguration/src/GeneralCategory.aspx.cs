using System;
using Telerik.Web.UI;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration 
{
	public class GeneralCategory : System.Web.UI.Page
	{ 

		protected RadTabStrip RadTabStrip1;
		protected RadMultiPage RadMultiPage1;
		protected RadPageView PageView1;
		protected Label PrefixContainer;
		protected Label lbpage_container_label;
		protected Image imgGeneral;
		protected Label lbGeneral_link;
		protected Label lbGneral_description;
		protected Image imgLicensing;
		protected Label lbLicensing_link;
		protected Label lbLicensing_description;
		protected Image imgPatchChecking;
		protected Label lbPatch_link;
		protected Label lbPatch_description;

		protected HtmlTableRow trACLTitle;
		protected Image Image1;
		protected Label LbAclManager;
		protected HtmlTableRow trACLDesc;
		protected Label LbAclManagerDesc;

		protected Image imgPerim;
		protected Label LbPerim;
		protected HtmlTableRow tr2;
		protected Label LbPerimDesc;

		protected Label SuffixContainer;
		protected MEStringsProvider StringsProvider1;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			this.PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/GeneralCategory_aspx.Title"),"~/Img/general_settings.gif");
            this.SuffixContainer.Text = MasterClass.getLowContainer();
			this.imgGeneral.ImageUrl = this.Page.ResolveUrl("~/Img/settings.gif");
			this.imgLicensing.ImageUrl = this.Page.ResolveUrl("~/Img/licensing.gif");
			this.imgPatchChecking.ImageUrl = this.Page.ResolveUrl("~/Img/patch_checking.gif");			
			((ControlItem) this.RadTabStrip1.Tabs[0]).Text = StringsProvider1.GetString("/GeneralCategory_aspx.Tab");

			if(MasterClass.IsUsingCassini())
			{
				trACLDesc.Visible = false;
				trACLTitle.Visible = false;
			}
		}

		/// <summary>
		/// Raises the System.Web.UI.Control.Init event. This method notifies the server control that
		/// it should perform actions common to each HTTP request for the page it is associated with,
		/// such as setting up a database query. 
		/// </summary>
		/// <param name="e">An System.EventArgs object that contains the event data.</param>
		protected override void OnInit(EventArgs e)
		{
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			this.StringsProvider1.BeginInit();
			this.StringsProvider1.EndInit();
			base.OnInit(e);
		}
	}
}

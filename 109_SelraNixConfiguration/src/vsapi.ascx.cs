/*
 * Edits the background and scanning-mode options held in IsInfo.vsapioptions: InitPage copies them
 * into a checkbox and a pair of radio buttons, and SavePage writes them back into the same object.
 * Page_Load only builds the container header and footer.
 */
namespace SelraNix.Configuration
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using MEC.Configuration.Base;
	using MailEssentials.StringsProvider;

	public class vsapi : TabPage
	{
		protected System.Web.UI.WebControls.Label PrefixContainer;
		protected System.Web.UI.WebControls.Literal LtSubHeading;
		protected System.Web.UI.WebControls.CheckBox CHK_Background;
		protected System.Web.UI.WebControls.Label LBL_Desc1;
		protected System.Web.UI.WebControls.RadioButton RB_OnDemand;
		protected System.Web.UI.WebControls.Label LBL_Desc2;
		protected System.Web.UI.WebControls.RadioButton RB_ProActive;
		protected System.Web.UI.WebControls.Label LBL_Desc3;
		protected System.Web.UI.WebControls.Label SuffixContainer;
		protected MEStringsProvider StringsProvider1;
	
		protected void Page_Load(object sender, System.EventArgs e)
		{
			PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/vsapi_ascx.Title"),"~/Img/dbprotection.gif");
			SuffixContainer.Text = MasterClass.getLowContainerHeader();	
		}
		
		public override void InitPage(string tabId, object obj, bool postback)
		{
			IsInfo info = (IsInfo)obj;
			CHK_Background.Checked = info.vsapioptions.IsBackgroundScanningEnabled;
			RB_ProActive.Checked = info.vsapioptions.IsProactiveScanningEnabled;
			// The two radio buttons are set as opposites, so exactly one is checked; on-demand
			// means proactive scanning is off.
			RB_OnDemand.Checked = !info.vsapioptions.IsProactiveScanningEnabled;
		}

		public override object SavePage(object obj)
		{	
			SelraNix.Configuration.IsInfo info = (SelraNix.Configuration.IsInfo)obj;
			info.vsapioptions.IsBackgroundScanningEnabled = CHK_Background.Checked; 
			info.vsapioptions.IsProactiveScanningEnabled = RB_ProActive.Checked;
			// Each save marks the options for reload, whether or not any value changed.
			info.vsapioptions.IsReloadNow = true;

			return info;
		}

		/// <summary>
		/// Always accepts; no control on this tab can hold an invalid value.
		/// </summary>
		public override bool ValidatePage()
		{
			return true;
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
		}
		#endregion
	}
}

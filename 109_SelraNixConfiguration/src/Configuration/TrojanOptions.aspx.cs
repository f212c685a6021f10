/*
 * Edits the scan switches and the security level of a TrojanInfo as a property sheet tab. InitPage
 * copies the enabled flag, inbound and outbound scanning and the three level flags into check
 * boxes and radio buttons. SavePage copies them back onto the same object, which TrojanEngine then
 * turns into the rule's numeric level.
 */
namespace Configuration
{
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using LANDETRO.Common.Web.PageView;
	using LANDETRO.Common.Web.FECore;
	using LANDETRO.Common.Web.FEViews;
	using MEC.ConfigurationServices;
	using System.Xml.XPath;
    using MEC.ConfigurationServices.Base;
	using System.Runtime.Remoting.Channels;
	using System.Runtime.Remoting;

	/// <summary>
	/// Summary description for TrojanOptions.
	/// </summary>
	/// 

	public class TrojanOptions : TabPage 
	{
		protected System.Web.UI.WebControls.CheckBox CHK_Inbound;
		protected System.Web.UI.WebControls.CheckBox CHK_Outbound;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label LBL_Desc1;
		protected System.Web.UI.WebControls.RadioButton RB_High;
		protected System.Web.UI.WebControls.RadioButton RB_Medium;
		protected System.Web.UI.WebControls.RadioButton RB_Low;
		protected System.Web.UI.WebControls.Label LBL_DescHigh;
		protected System.Web.UI.WebControls.Label LBL_DescMedium;
		protected System.Web.UI.WebControls.Label LBL_DescLow;
		protected System.Web.UI.WebControls.CheckBox CHK_Enable;
	protected System.Web.UI.WebControls.Label LBL_Title;


		private void Page_Load(object sender, System.EventArgs e)
		{

		}

		public override void InitPage(string tabId, object obj, bool postback)
		{
			TrojanInfo ti = (TrojanInfo) obj;


			CHK_Inbound.Checked = ti.checkinbound;
			CHK_Outbound.Checked = ti.checkoutbound;
			// Each radio button takes its own flag; when the stored level is none of the known
			// numbers, all three flags are false and no button is checked.
			RB_High.Checked = ti.securityhigh;
			RB_Medium.Checked = ti.securitymedium;
			RB_Low.Checked = ti.securitylow;
			CHK_Enable.Checked = ti.enabled;
			

		}

		public override object SavePage(object obj)
		{
			TrojanInfo ti = (TrojanInfo) obj;

			ti.enabled = CHK_Enable.Checked;
			ti.checkinbound = CHK_Inbound.Checked;
			ti.checkoutbound = CHK_Outbound.Checked;
			// The three radio buttons are saved as three flags; if none is checked, TrojanEngine
			// saves the high level because its number starts at 100.
			ti.securityhigh = RB_High.Checked;
			ti.securitylow = RB_Low.Checked;
			ti.securitymedium = RB_Medium.Checked;


			return ti;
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion


	
	}
}

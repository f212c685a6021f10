/*
 * Configures one antivirus engine's scanning from a VirusScanInfo. InitPage shows the engine's
 * name and a table of info pairs, then sets the enable, direction and macro controls. SetControls
 * greys out the dependent options whenever Enable is unchecked. It runs after InitPage and again
 * when the Enable checkbox changes. SavePage copies the control states back onto the same object.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MEC.ConfigurationServices;
using LANDETRO.Common.Web.FEViews;
using Configuration;
using LANDETRO.Common.Web.Localization;
namespace Configuration
{
	public class BitDefender31 : TabPage
	{
		protected System.Web.UI.WebControls.RadioButton RB_Macros;
		protected System.Web.UI.WebControls.CheckBox CHK_Enable;
		protected System.Web.UI.WebControls.Panel PN_Macro;
		protected System.Web.UI.WebControls.Panel Panel1;
		protected System.Web.UI.WebControls.Label LBL_DisplayInfo;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.RadioButton RB_NoMacros;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label LBL_Macro;
		protected System.Web.UI.WebControls.CheckBox CHK_Inbound;
		protected System.Web.UI.WebControls.CheckBox CHK_Outbound;
		protected System.Web.UI.WebControls.CheckBox CHK_ScanInternal;
		protected System.Web.UI.WebControls.Label LBL_Title;
		protected System.Web.UI.WebControls.Panel Panel2;
		protected System.Web.UI.WebControls.Label LBL_DisplayName;
		protected System.Web.UI.WebControls.Label LBL_EngineInfo;
		protected MEC.ConfigurationServices.ConfigurationService m_cs;
		protected System.Web.UI.WebControls.Label LBL_DsplayName;
		private string engineName;
		private void Page_Load(object sender, System.EventArgs e)
		{
			// A failure to create the configuration service is swallowed, and m_cs stays null.
			try
			{
				m_cs = new ConfigurationService();
			

			}
			catch(Exception ex)
			{
				string exmess = ex.Message;
			}
			
			// For the engine value checked here, the macro panel is hidden regardless of the
			// settings.
			if (Request.QueryString["engine"]=="KASPERSKY")
			{
				PN_Macro.Visible=false;
			}
			
			// engineName is set only by InitPage, so the title shows it only if InitPage already
			// ran on this instance.
			LBL_Title.Text=engineName;

		}

		public override void InitPage(string tabid, object obj, bool postBack)
		{
			VirusScanInfo m_serverSettings = (VirusScanInfo)obj;
			

			LBL_DisplayName.Text=m_serverSettings.displayinfo.displayname;
			LBL_EngineInfo.Text="";
			LBL_EngineInfo.Text+="<TABLE class=NormalText>";
			// Each entry is a two-element array rendered as a label cell and a value cell.
			foreach(String[] pair in m_serverSettings.displayinfo.entries)
			{
				LBL_EngineInfo.Text+="<TR><TD class=NormalText>"+pair[0]+"</TD><TD class=NormalText>"+ pair[1] +"</TD></TR>";
			}
			LBL_EngineInfo.Text+="</TABLE>";
			CHK_Enable.Text="Enable " + m_serverSettings.engineName;
			CHK_ScanInternal.Checked=m_serverSettings.scaninternal;
			CHK_Inbound.Checked=m_serverSettings.scaninbound;
			CHK_Outbound.Checked=m_serverSettings.scanoutbound;
			// The macro panel is shown only when the engine supports macro options. checkmacros
			// then picks which radio is selected.
			if (m_serverSettings.macrooptions)
			{
				if (m_serverSettings.checkmacros)
				{
					RB_NoMacros.Checked=false;
					RB_Macros.Checked=true;
				}
				else
				{
					RB_NoMacros.Checked=true;
					RB_Macros.Checked=false;
				}
			}
			else
			{
				PN_Macro.Visible=false;
			}
			// Enabled is loaded only on first display. On postback the user's click stays, and
			// CheckedChanged reacts to it.
			if (!postBack)
			{
				CHK_Enable.Checked=m_serverSettings.enabled;
			}
			// Must follow the Enable assignment so the dependent controls match its state.
			SetControls();
			engineName = m_serverSettings.engineName;
		}

		public override object SavePage(object obj)
		{
			VirusScanInfo m_serverSettings = (VirusScanInfo)obj;
			m_serverSettings.enabled=CHK_Enable.Checked;
			m_serverSettings.scaninternal=CHK_ScanInternal.Checked;
			m_serverSettings.scaninbound=CHK_Inbound.Checked;
			m_serverSettings.scanoutbound=CHK_Outbound.Checked;
			// checkmacros follows RB_Macros even when the macro panel is hidden.
			if (this.RB_Macros.Checked)
			{
				m_serverSettings.checkmacros=true;
			}
			else
			{
				m_serverSettings.checkmacros=false;
			}
			return m_serverSettings;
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
			this.CHK_Enable.CheckedChanged += new System.EventHandler(this.CHK_Enable_CheckedChanged);
			this.RB_Macros.CheckedChanged += new System.EventHandler(this.RB_Macros_CheckedChanged);
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void RB_Macros_CheckedChanged(object sender, System.EventArgs e)
		{
		}

		private void CHK_Enable_CheckedChanged(object sender, System.EventArgs e)
		{
			SetControls();
		}

		/// <summary>
		/// Inbound and outbound scanning stay editable either way. Only the macro choice, its label
		/// and internal scanning depend on Enable.
		/// </summary>
		private void SetControls()
		{
			if (CHK_Enable.Checked)
			{
				RB_Macros.Enabled = true;
				RB_NoMacros.Enabled=true;
				CHK_ScanInternal.Enabled=true;
				LBL_Macro.Enabled=true;
			}
			else
			{
				RB_Macros.Enabled = false;
				RB_NoMacros.Enabled=false;
				CHK_ScanInternal.Enabled=false;
				LBL_Macro.Enabled=false;
			}
		}
	}
	
}

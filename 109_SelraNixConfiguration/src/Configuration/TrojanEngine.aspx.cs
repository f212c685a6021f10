/*
 * Reads and writes the trojan scanning rule through a remoting configuration service, shown as a
 * two-tab property sheet. Page_Load finds and styles the sheet, wires its load, save and cancel
 * events, opens the service proxy from the host's RemotingURI parameter and adds the options and
 * actions tabs. On load, the rule's values fill a new TrojanInfo that goes to the sheet. On save,
 * the TrojanInfo from the sheet is turned back into rule values, and the three security level
 * flags become one number. Cancel returns to the host's original path.
 */
namespace Configuration
{
	using System;
	using System.Configuration;
	using System.ComponentModel;
	using System.Data;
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
	/// Summary description for TrojanInfo.
	/// </summary>
	/// 

	public class TrojanInfo
	{
		public bool enabled;
		public bool checkinbound;
		public bool checkoutbound;
		/// <summary>
		/// The three security flags stand for one rule value; GetCurrentState sets at most one of
		/// them, and SaveSettings checks them in the order high, medium, low, so when several are
		/// set the last check wins.
		/// </summary>
		public bool securitymedium;
		public bool securityhigh;
		public bool securitylow;

		public bool notifyuser;
		public bool notifyadmin;
		public bool log;
		public string logfile;
	}

	public class TrojanEngine : BaseView
	{
	protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		private LANDETRO.Common.Web.FEViews.PropSheetControl propSheetView;
	    /// <summary>
	    /// Proxy to the configuration service, built again on each Page_Load.
	    /// </summary>
	    public ConfigurationService m_cs = null; //Server-Side Block of configuration retrieval/set 
		public Type serverType;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The sheet is looked up by the ID "prop2"; if the markup names it otherwise,
			// FindControl returns null and the next line throws.
			propSheetView = (PropSheetControl)(this.FindControl("prop2"));
			propSheetView.Theme = "WindowsXP";
            propSheetView.RadControls = ConfigurationSettings.AppSettings["RadControls"];

			propSheetView.MessageVisible = false;
			propSheetView.ControlWidth = 500;
			propSheetView.MessageCssClass = "ErrorText";

			propSheetView.ApplyButton.CssClass = "buttonStyle";
			propSheetView.CancelButton.CssClass = "buttonStyle";

            propSheetView.TabStrip.Height = 550;

			//Event Handlers
			propSheetView.LoadingSettings += new EventHandler(this.propSheetView_LoadingSettings);
			// Handlers are attached on every request because the page object and its subscriptions
			// do not outlive a request.
			propSheetView.SavingSettings += new EventHandler(this.propSheetView_SavingSettings);
			propSheetView.Canceling += new EventHandler(this.propSheetView_Canceling);

			serverType = typeof(ConfigurationService);

            // The service address comes from the host's RemotingURI parameter, unlike the
            // reporting pages, which use a fixed local endpoint.
            m_cs = (ConfigurationService) Activator.GetObject(serverType, base.Host.GetParameter("RemotingURI"));


			// The apply button runs the page's validateInput script first, and a false return
			// stops the form from posting.
			propSheetView.ApplyButton.Attributes.Add("onclick", "return(validateInput());");


			//User-Defined Tabs

			propSheetView.AddTab("tab1", StringsProvider1.GetString(null,"Tab1"), this.Page.TemplateSourceDirectory + "/TrojanOptions.ascx" ,null); 			
			// The options tab handles the scan and security fields of TrojanInfo, and the actions
			// tab the notify and log fields.
			propSheetView.AddTab("tab3", StringsProvider1.GetString(null, "Tab3"), this.Page.TemplateSourceDirectory + "/TrojanActions.ascx" ,null); 




		}

		//Any Page Settings
		public override string ContextMetaData 
		{
			get{
				string ss = Page.ResolveUrl(base.Host.GetParameter("stylesheet"));
				return "<LINK href='" + ss + "' type=\"text/css\" rel=\"stylesheet\">";
			   }
		}

		private void GetCurrentState(ref TrojanInfo trojanInfo)
		{
			// One rule holds all trojan settings; it is read here and closed at the end of the
			// method.
			IRule theRule = m_cs.Read("Rule://sed/sed"); //current security level

			int securitylevel = Convert.ToInt32(theRule.GetValue("SECURITYLEVEL"));

			// 100 maps to high, 500 to medium and 2000 to low; any other number leaves all three
			// flags false, so no level button is checked.
			switch(securitylevel)
			{
				case 100:
					trojanInfo.securitylow = false;
					trojanInfo.securitymedium = false;
					trojanInfo.securityhigh = true;

					break;

				case 500:
					trojanInfo.securitylow = false;
					trojanInfo.securitymedium = true;
					trojanInfo.securityhigh = false;

					break;

				case 2000:
					trojanInfo.securitylow = true;
					trojanInfo.securitymedium = false;
					trojanInfo.securityhigh = false;

					break;
				default:
					break;
			}

			// Each setting is read by its name in the rule, and LOGFILE is turned into text with
			// ToString.
			trojanInfo.enabled = Convert.ToBoolean(theRule.GetValue("ENABLERULE"));
			trojanInfo.checkinbound = Convert.ToBoolean(theRule.GetValue("SCANINBOUND"));
			trojanInfo.checkoutbound = Convert.ToBoolean(theRule.GetValue("SCANOUTBOUND"));
			trojanInfo.notifyuser = Convert.ToBoolean(theRule.GetValue("NOTIFYUSER"));
			trojanInfo.notifyadmin = Convert.ToBoolean(theRule.GetValue("NOTIFYMANAGER"));
			trojanInfo.log = Convert.ToBoolean(theRule.GetValue("LOG"));
			trojanInfo.logfile = theRule.GetValue("LOGFILE").ToString();

           theRule.Close();

		}

		private void SaveSettings( TrojanInfo trojanInfo)
		{
			IRule theRule = m_cs.Read("Rule://sed/sed");
			try
			{

			// Starts at 100, so when no flag is set the saved level is high; for example, only
			// securitymedium true gives 500, while medium and low both true give 2000.
			int nsecurity = 100;
			
			if (trojanInfo.securityhigh)
				nsecurity = 100;
			if (trojanInfo.securitymedium)
				nsecurity = 500;
			if (trojanInfo.securitylow)
				nsecurity = 2000;


			theRule.SetValue("SCANOUTBOUND", trojanInfo.checkoutbound);
			theRule.SetValue("SCANINBOUND", trojanInfo.checkinbound);
			theRule.SetValue("ENABLERULE", trojanInfo.enabled);
			theRule.SetValue("SECURITYLEVEL", nsecurity);
			theRule.SetValue("NOTIFYUSER", trojanInfo.notifyuser);
			theRule.SetValue("NOTIFYMANAGER", trojanInfo.notifyadmin);
			theRule.SetValue("LOG", trojanInfo.log);
			theRule.SetValue("LOGFILE", trojanInfo.logfile);

			// All values are set on the rule read above, then written in one call before the rule
			// is closed.
			m_cs.Write(theRule, false);
			}
			finally
			{
				theRule.Close();
			}

			// "Settings Saved" shows only after the write returns; an exception from the service
			// skips it.
			propSheetView.MessageVisible = true;
			propSheetView.MessageString = "Settings Saved";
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

		private void propSheetView_LoadingSettings(object sender, System.EventArgs e)
		{
			// Each load fills a new TrojanInfo from the rule, so nothing from the previous request
			// is kept.
			TrojanInfo tI = new TrojanInfo();
			GetCurrentState(ref tI);

			propSheetView.LoadSettings(tI);

		}

		private void propSheetView_SavingSettings(object sender, System.EventArgs e)
		{
			TrojanInfo tI = new TrojanInfo();
		
			// The sheet fills the empty TrojanInfo from its tabs and returns it, and the cast
			// requires that it returns a TrojanInfo.
			tI = (TrojanInfo) propSheetView.SaveSettings(tI);

			SaveSettings(tI);

		}

		private void propSheetView_Canceling(object sender, System.EventArgs e)
		{
			// Passing true ends the response at once, so nothing after the redirect runs.
			Response.Redirect(base.Host.GetOriginalPath(),true);
		}
	}
}

/*
 * Renders and saves one virus engine's settings tab: InitPage fills the checkboxes, radio buttons
 * and info labels from a VirusScanInfo object, and SavePage copies the control states back into
 * that same object. Page_Load registers a browser script that enables or disables dependent
 * options as the user toggles them, hides options according to the engine query value and builds
 * the container header. Label texts set in InitPage are copied into ViewState so ReSetEngineLables
 * can put them back on a postback such as the crawl button, which fetches a page through the
 * configured proxy and reports the outcome with an alert.
 */
namespace SelraNix.Configuration
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using MailEssentials.StringsProvider;
	using SelraNix.Configuration;
	using System.Text;

	/// <summary>
	/// Tab page bound to a VirusScanInfo passed in as object; InitPage and SavePage cast it
	/// directly, so any other type throws InvalidCastException.
	/// </summary>
	public class BitDefender31 : TabPage
	{
		protected System.Web.UI.WebControls.Label PrefixContainer;
		protected System.Web.UI.WebControls.Literal LtOptions;
		protected System.Web.UI.WebControls.CheckBox CHK_Enable;
		protected System.Web.UI.WebControls.CheckBox CHK_Inbound;
		protected System.Web.UI.WebControls.CheckBox CHK_Outbound;
		protected System.Web.UI.WebControls.CheckBox CHK_ScanInternal;
		protected System.Web.UI.WebControls.CheckBox CHK_Cloud;
		protected System.Web.UI.WebControls.Label Label_KAVCloudDisclaimer;
		protected System.Web.UI.WebControls.CheckBox CHK_CloudSendFiles;
		protected System.Web.UI.WebControls.CheckBox CHK_Sandbox;
		protected System.Web.UI.WebControls.CheckBox CHK_Crawling;
		protected System.Web.UI.WebControls.Label lblProxyNote;
		protected System.Web.UI.WebControls.Button btnCrawling;
		protected System.Web.UI.WebControls.Panel PN_Macro;
		protected System.Web.UI.WebControls.Label LBL_Macro;
		protected System.Web.UI.WebControls.RadioButton RB_NoMacros;
		protected System.Web.UI.WebControls.RadioButton RB_Macros;
		protected System.Web.UI.WebControls.Panel Panel2;
		protected System.Web.UI.WebControls.Label LBL_DisplayName;
		/// <summary>
		/// Literal that receives the raw HTML table built in InitPage from the engine's display
		/// entries.
		/// </summary>
		protected System.Web.UI.WebControls.Literal LBL_EngineInfo;
		protected System.Web.UI.WebControls.Literal LtEngineLicensing;
		protected System.Web.UI.WebControls.Literal LtEngLicStat;
		protected System.Web.UI.WebControls.Label LBL_UpdateStatus;
		protected System.Web.UI.WebControls.Literal LtAutomaticUpdataLicStat;
		protected System.Web.UI.WebControls.Label LBL_UpdatesExpiry;
		protected System.Web.UI.WebControls.Label SuffixContainer;
		protected MEStringsProvider StringsProvider1;
		/// <summary>
		/// Holds the other engines' states as "name_value:" pairs, which checkIsProtection reads in
		/// the browser.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden vsestatushidden;
		/// <summary>
		/// Holds this engine's key from VirusScanInfo.thisengine; checkIsProtection uses it to find
		/// and flip this engine's entry in the state list.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden thisengine;
		protected MEC.ConfigurationServices.ConfigurationService m_cs;
		/// <summary>
		/// Engine name set by InitPage and kept in ViewState under "EngineName" so Page_Load can
		/// recover it on later requests.
		/// </summary>
		private string engineName;
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// The script is built from the server-generated ClientIDs, so it finds the right
			// elements however this control is nested. enableAll turns on the inbound, outbound,
			// sandbox and crawling options. setEnabled ties inbound and outbound to the enable
			// box, and ties sandbox, crawling, the macro choices and the cloud box to enable OR
			// internal scan (the !(!a && !b) form); send-files is enabled only when cloud scan is
			// also checked. Lookups are null-checked because server controls with Visible set to
			// false are not rendered.
			string checkissprotection ="<script type=\"text/javascript\">\r\n"
				+"function enableAll()\r\n"
				+"{\r\n"
				+"	var chkinbound = document.getElementById(\"" + CHK_Inbound.ClientID + "\");\r\n"
				+"	var chkoutbound = document.getElementById(\"" + CHK_Outbound.ClientID + "\");\r\n"
				+"	var chksandbox = document.getElementById(\"" + CHK_Sandbox.ClientID + "\");\r\n"
				+"	var chkcrawling = document.getElementById(\"" + CHK_Crawling.ClientID + "\");\r\n"
				+"	var btncrawling = document.getElementById(\"" + btnCrawling.ClientID + "\");\r\n"
				+"	var rbnomacros =  document.getElementById(\"" + RB_NoMacros.ClientID + "\");\r\n"
				+"	var rbmacros =  document.getElementById(\"" + RB_Macros.ClientID + "\");\r\n"
				+"	if(chkinbound != null) EnableDisableControl(chkinbound, true);\r\n"
				+"\r\n"
				+"	if(chkoutbound != null)EnableDisableControl(chkoutbound, true);	\r\n"
				+"\r\n"
				+"\r\n"
				+"	if(chksandbox != null)EnableDisableControl(chksandbox, true);	\r\n"
				+"	if(chkcrawling != null) \r\n"
				+"   {    \r\n"
				+"       EnableDisableControl(btncrawling, true);    \r\n"
				+"       EnableDisableControl(chkcrawling, true);    \r\n"
				+"   } \r\n"
				+"	\r\n"
				+"\r\n"
				+"}\r\n"                                                                                                  
				+"function setEnabled()\r\n"  
				+ "{\r\n"
				+ "	var chkenabled = document.getElementById(\"" + CHK_Enable.ClientID + "\");\r\n"
				+ "	var chkinbound = document.getElementById(\"" + CHK_Inbound.ClientID + "\");\r\n"
				+ "	var chkoutbound = document.getElementById(\"" + CHK_Outbound.ClientID + "\");\r\n"
				+ "	var chkinternal = document.getElementById(\"" + CHK_ScanInternal.ClientID + "\");\r\n"
				+ "	var chksandbox = document.getElementById(\"" + CHK_Sandbox.ClientID + "\");\r\n"   
				+ "	var chkcrawling = document.getElementById(\"" + CHK_Crawling.ClientID + "\");\r\n" 
				+ "	var btncrawling = document.getElementById(\"" + btnCrawling.ClientID + "\");\r\n"
				+"   var rbnomacros = document.getElementById(\"" + RB_NoMacros.ClientID + "\");\r\n"
				+"   var rbmacros = document.getElementById(\"" + RB_Macros.ClientID + "\");\r\n"
				+"   var cloudscan = document.getElementById(\"" + CHK_Cloud.ClientID + "\");\r\n"
				+"   var cloudsendfiles = document.getElementById(\"" + CHK_CloudSendFiles.ClientID + "\");\r\n"
				+ "	\r\n"
				+ "	var isinternalscan; \r\n"
				+ "	if(chkinternal != null) \r\n"
				+ "	{\r\n"
				+ "		if(chkinternal.checked)	\r\n"
				+ "		{	\r\n"
				+ "			isinternalscan = true;	\r\n"
				+ "		}	\r\n"
				+ "		else isinternalscan = false;\r\n"
				+ "	\r\n"
				+ "	}\r\n"
				+ "	else isinternalscan = false;\r\n"
				+ "	\r\n"
				+ "	\r\n"
				+ "	if(chkinbound != null) EnableDisableControl(chkinbound, chkenabled.checked);\r\n"
				+ "	\r\n"
				+ "	if(chkoutbound != null) EnableDisableControl(chkoutbound, chkenabled.checked);	\r\n"
				+ "	\r\n"
				+ "	if(chksandbox != null) EnableDisableControl(chksandbox, !((!chkenabled.checked)&&(!isinternalscan)));	\r\n"
				+ "	if(chkcrawling != null) \r\n"
				+ "	{\r\n"
				+ "	    EnableDisableControl(btncrawling, !((!chkenabled.checked)&&(!isinternalscan)));  \r\n"
				+"	    EnableDisableControl(chkcrawling, !((!chkenabled.checked)&&(!isinternalscan)));  \r\n"
				+ "	    \r\n"
				+ "	}\r\n"
				+"	if (rbnomacros != null)\r\n"
				+"	{\r\n"
				+"		if ((isinternalscan == false) && (chkenabled.checked == false))\r\n"
				+"		{\r\n"
				+"           EnableDisableControl(rbnomacros, false);    \r\n"
				+"           EnableDisableControl(rbmacros, false);    \r\n"
				+"		}\r\n"
				+"		else\r\n"
				+"		{\r\n"
				+"           EnableDisableControl(rbnomacros, true);    \r\n"
				+"           EnableDisableControl(rbmacros, true);    \r\n"
				+"		}\r\n"
				+"	}\r\n"
				+ "	var labels = document.getElementsByTagName(\"label\");\r\n"
				+ "	for (i=0; i<labels.length; i++)\r\n"
				+ "	{\r\n"
				+ "		if (labels[i].htmlFor == \"" + CHK_Inbound.ClientID + "\" || labels[i].htmlFor == \"" + CHK_Outbound.ClientID + "\"  || labels[i].htmlFor == \"" + lblProxyNote.ClientID + "\")\r\n"
				+ "			EnableDisableControl(labels[i], chkenabled.checked);\r\n"
				+ "	}\r\n"
				+ "	\r\n"
				+ "	for (i=0; i<labels.length; i++)\r\n"
				+ "	{\r\n"
				+ "		if (labels[i].htmlFor == \"" + CHK_Sandbox.ClientID + "\" || labels[i].htmlFor == \"" + CHK_Crawling.ClientID + "\" || labels[i].htmlFor == \"" + lblProxyNote.ClientID + "\" || labels[i].htmlFor == \"" + RB_Macros.ClientID + "\" || labels[i].htmlFor == \"" + RB_NoMacros.ClientID + "\")\r\n"
				+ "			EnableDisableControl(labels[i], !((!chkenabled.checked)&&(!isinternalscan)));\r\n"
				+ "	}\r\n"
				+ "	\r\n"
				+ "	if(cloudscan != null)\r\n"
				+ "	{\r\n"
				+ "		if(chkenabled.checked || isinternalscan)\r\n"
				+ "		{\r\n"
				+ "			EnableDisableControl(cloudscan, true);\r\n"
				+ "			if(cloudsendfiles != null)\r\n"
				+ "			{\r\n"
				+ "				if(cloudscan.checked)\r\n"
				+ "				{\r\n"
				+ "					EnableDisableControl(cloudsendfiles, true);\r\n"
				+ "				}\r\n"
				+ "				else\r\n"
				+ "				{\r\n"
				+ "					EnableDisableControl(cloudsendfiles, false);\r\n"
				+ "				}\r\n"
				+ "			}\r\n"
				+ "		}\r\n"
				+ "		else\r\n"
				+ "		{\r\n"
				+ "			EnableDisableControl(cloudscan, false);\r\n"
				+ "			if(cloudsendfiles != null)\r\n"
				+ "			{\r\n"
				+ "				EnableDisableControl(cloudsendfiles, false);\r\n"
				+ "			}\r\n"
				+ "		}\r\n"
				+ "	}\r\n"
				+ "}\r\n"
				+ "function checkIsProtection()\r\n"
				+ "{\r\n"
				+ "	var chkinternal = document.getElementById(\""+CHK_ScanInternal.ClientID+"\");\r\n"
				+ "	var vsestatus = document.getElementById(\""+vsestatushidden.ClientID+"\");\r\n"
				+ "	var thisengine = document.getElementById(\""+thisengine.ClientID+"\");\r\n"
				+ "	var disableis = document.getElementById(\"ctl00_ContentPlaceHolder1_disableisprotection\");\r\n"
				+ "   var exchPres = document.getElementById('ctl00_ContentPlaceHolder1_exchpresent'); \r\n"
				+ "	var is = document.getElementById(\"ctl00_ContentPlaceHolder1_isprotection\");\r\n"
				+ "	finalstate=vsestatus.value;\r\n"
				+ "	\r\n"
				+ "	if (chkinternal!=null){\r\n"
				+ "		if (!chkinternal.checked)\r\n"
				+ "		{\r\n"
				+ "			finalstate = finalstate.replace(thisengine.value+\"_True\",thisengine.value+\"_False\");\r\n"
				+ "			if (finalstate.indexOf(\"_True\")<0 && is.value==\"True\")\r\n"
				+ "			{\r\n"
				+ "				if (confirm(\"" + StringsProvider1.GetString("/VirusEngines_ascx.jsDisapleISPro") + "\"))\r\n"
				+ "				{\r\n"
				+ "					disableis.value=1;\r\n"
				+ "					return true;\r\n"
				+ "				}\r\n"
				+ "				else\r\n"
				+ "					return false;\r\n"
				+ "			}\r\n"
				+ "			else\r\n"
				+ "			{\r\n"
				+ "				return true;\r\n"
				+ "			}\r\n"
				+ "		}\r\n"
				+ "		else\r\n"
				+ "		{\r\n"
				+ "			if (is.value==\"False\" && exchPres.value <= 2)\r\n"
				+ "			{\r\n"
				+ "				alert(\"" + StringsProvider1.GetString("/VirusEngines_ascx.JsEnableISPro") + "\");\r\n"
				+ "				chkinternal.checked=false;\r\n"
				+ "				return false;\r\n"
				+ "			}\r\n"
				+ "			return true;\r\n"
				+ "		}\r\n"
				+ "	}\r\n"
				+ "	else\r\n"
				+ "		return true;\r\n"
				+ "\r\n"
				+ "}\r\n"
				+ "\r\n"
				+ "function setCloudEnabled()\r\n"
				+ "{\r\n"
				+ "	var cloudscanenbaled = document.getElementById(\"" + CHK_Cloud.ClientID + "\");\r\n"
				+ "	var cloudsendfiles = document.getElementById(\"" + CHK_CloudSendFiles.ClientID + "\");\r\n"
				+ "	if(cloudscanenbaled != null)\r\n"
				+ "	{\r\n"
				+ "		if(cloudsendfiles != null)\r\n"
				+ "		{\r\n"
				+ "			if(cloudscanenbaled.checked)\r\n"
				+ "			{\r\n"
				+ "				EnableDisableControl(cloudsendfiles, true);\r\n"
				+ "				cloudsendfiles.checked = true;\r\n"
				+ "			}\r\n"
				+ "			else\r\n"
				+ "			{\r\n"
				+ "				EnableDisableControl(cloudsendfiles, false)\r\n"
				+ "			}\r\n"
				+ "		}\r\n"
				+ "	}\r\n"
				+ "}\r\n"
				+ "\r\n"
				+ "</script>";

			
			// Registered under the key "vses" with this control's type, so a second registration
			// with that pair in one request is ignored. When internal scan is unchecked,
			// checkIsProtection turns "thisengine_True" into "_False"; if no "_True" remains while
			// the page's isprotection field is "True", it asks for confirmation and sets
			// disableisprotection to 1. E.g. "A_True:B_False:" with this engine A becomes
			// "A_False:B_False:" and prompts. Checking internal scan while isprotection is "False"
			// and exchpresent is at most 2 shows an alert and unchecks it.
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "vses", checkissprotection);
			
			
			
			try
			{
				// If the service cannot be obtained the error is only logged and m_cs keeps its
				// previous value; the rest of Page_Load does not read m_cs.
				m_cs = MasterClass.GetConfigurationServiceInstance();
			}
			catch(Exception ex)
			{
				MasterClass.LogDebug("VirusEngines: " + ex.ToString());
			}
			
			// Each engine check lower-cases the engine query value with the invariant culture, and
			// ToLower is called on it directly, so the parameter must be present. Two engine
			// values hide the macro panel here.
			if (Request.QueryString["engine"].ToLower(System.Globalization.CultureInfo.InvariantCulture) == "sophos" || Request.QueryString["engine"].ToLower(System.Globalization.CultureInfo.InvariantCulture) == "avira")
			{
				PN_Macro.Visible = false;
			}
			
			
			// Default header image; three engine values swap in their own image, and any other
			// value keeps this one.
			string sIMGPath = "~/Img/virus_scanning.gif";
			
			if(Request.QueryString["engine"].ToLower(System.Globalization.CultureInfo.InvariantCulture) == "avira")
			{
				sIMGPath = "~/Img/av_avira.gif";
			}
				
			else if(Request.QueryString["engine"].ToLower(System.Globalization.CultureInfo.InvariantCulture) == "avx")
			{
				
				sIMGPath = "~/Img/av_bitdefender.gif";
			}
			else if(Request.QueryString["engine"].ToLower(System.Globalization.CultureInfo.InvariantCulture) == "sophos")
			{
				sIMGPath = "~/Img/av_sophos.gif";
			}
			
			// The sandbox box stays visible for only one engine value.
			if (Request.QueryString["engine"].ToLower(System.Globalization.CultureInfo.InvariantCulture) != "virusscan")
			{
				CHK_Sandbox.Visible = false;
			}
			
			// Crawling controls are hidden for every engine, so the browser script's null checks
			// skip them.
			CHK_Crawling.Visible = btnCrawling.Visible = lblProxyNote.Visible = false;
			// Generic caption, also stored in ViewState; InitPage overwrites both the text and the
			// ViewState entry with the engine-specific caption.
			CHK_Enable.Text = StringsProvider1.GetString("/virusengines_ascx._ctl0:CHK_Enable");
			ViewState["CHK_Enable"] = CHK_Enable.Text;
			
			
			// Recovers the name saved by InitPage on an earlier request when this request has not
			// set it yet; if neither exists, engineName stays null.
			if (engineName == null)
			{
				if (ViewState["EngineName"] != null)
				{
					engineName = (string)ViewState["EngineName"];
				}
			}
			
			// One engine value gets a header with an empty title; all other values use engineName.
			if (Request.QueryString["engine"].ToLower(System.Globalization.CultureInfo.InvariantCulture) == "mcafee")
			{
				PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, string.Empty, sIMGPath);
			}
			else
			{
				PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, engineName, sIMGPath);
			}

			CHK_Cloud.Text = StringsProvider1.GetString("/virusengines_ascx.ScanCloud");
            Label_KAVCloudDisclaimer.Text = StringsProvider1.GetString("/virusengines_ascx.KAVCloudDisclaimer");

			// Cloud options are hidden for every engine, so the script's cloud branches find no
			// elements.
			CHK_Cloud.Visible = false;
            Label_KAVCloudDisclaimer.Visible = false;

			
			CHK_CloudSendFiles.Visible = false;
            Label_KAVCloudDisclaimer.Text = "";
			
			
			SuffixContainer.Text = MasterClass.getLowContainerHeader();
		}
		
		/// <summary>
		/// Fills the controls from a VirusScanInfo, then saves the label texts to ViewState for
		/// ReSetEngineLables. The enable box is set from the info only when postBack is false, so a
		/// value the user posted is kept on later calls.
		/// </summary>
		public override void InitPage(string tabid, object obj, bool postBack)
		{
			VirusScanInfo info = (VirusScanInfo)obj;
			
			LBL_DisplayName.Text = info.displayinfo.displayname;
			LBL_EngineInfo.Text = "";
			LBL_EngineInfo.Text += "<table class=\"itemtable\">";
			// Each entry needs at least two elements: element 0 becomes the header cell and
			// element 1 the value cell; an empty list yields an empty table.
			foreach(string[] curr in info.displayinfo.entries)
			{
				LBL_EngineInfo.Text += "<tr><td class=\"itemtable_cell_header\" style=\"width:220px\">" + curr[0] + "</td><td class=\"itemtable_cell_item\">" + curr[1] + "</td></tr>";
			}
			LBL_EngineInfo.Text +="</table>";
			
			CHK_Enable.Text = string.Format(StringsProvider1.GetString("/VirusEngines_ascx.EnableEngineName"), info.engineName);
			CHK_ScanInternal.Checked = info.scaninternal;
			CHK_Inbound.Checked = info.scaninbound;
			CHK_Outbound.Checked = info.scanoutbound;
			CHK_Sandbox.Checked = info.isSandboxEnabled;
			CHK_Crawling.Checked = info.isCrawlingEnabled;
			CHK_Cloud.Checked = info.cloudscan;
			CHK_CloudSendFiles.Checked = info.cloudsendfiles;
			
			
			// When the engine offers macro options, exactly one radio button is checked, chosen by
			// checkmacros; otherwise the panel is hidden and the radio buttons keep whatever state
			// they already had.
			if (info.macrooptions)
			{
				if (info.checkmacros)
				{
					RB_NoMacros.Checked = false;
					RB_Macros.Checked = true;
				}
				else
				{
					RB_NoMacros.Checked = true;
					RB_Macros.Checked = false;
				}
			}
			else
				PN_Macro.Visible = false;
			
			if(!postBack)
			{	
				CHK_Enable.Checked = info.enabled;
			}
			
			SetControls();
			
			engineName = info.engineName;
			ViewState["EngineName"] = engineName;

			LBL_UpdateStatus.Text = info.licenseupdates;
			// Compared with the localized not-licensed string, so the expiry shows N/A only when
			// the update status text matches it exactly.
			if (info.licenseupdates == StringsProvider1.GetString("/VirusScan_ascx.NotLicensed"))
			{
				LBL_UpdatesExpiry.Text = "N/A";
			}
			else
			{
				LBL_UpdatesExpiry.Text = info.licenseupdatesexpirydate;
			}

			MEC.Configuration.Base.ExchangeInfoObj exchangeinfoobj;
			exchangeinfoobj = MasterClass.GetRemotingHelperInstance().GetExchangeInfo();
		
			bool evs = false;
			// The ENABLED value is cast directly to bool, so a missing or non-boolean value
			// throws; the finally block still closes the rule.
			MEC.ConfigurationServices.IRule evsrule = MasterClass.GetConfigurationServiceInstance().Read("Rule://ews/default");
			try { evs = (bool)evsrule.GetValue("ENABLED"); }
			finally { evsrule.Close(); }
		
			// Internal scanning is offered when either the VSAPI options are enabled or the
			// ews/default rule is on.
			bool exchpres = MasterClass.GetRemotingHelperInstance().GetVsapiOptions().IsEnabled || evs;
		
			// With either source on, the box gets the information-store caption; otherwise it is
			// shown with the email caption only when ExchangeVersion is not Nil.
			if (exchpres)
			{
				CHK_ScanInternal.Visible = true;
				CHK_ScanInternal.Text = StringsProvider1.GetString("/virusengines_ascx.ScanInternalInformationStoreItems");
			}
			else
			{
			    if (exchangeinfoobj.ExchangeVersion == MEC.Configuration.Base.ExchangeVersion.Nil)
				{
					CHK_ScanInternal.Visible = false;
				}
				else
				{
					CHK_ScanInternal.Visible = true;
					CHK_ScanInternal.Text = StringsProvider1.GetString("/virusengines_ascx.ScanInternalEmails");
				}
			}

			// Cleared first so the list is rebuilt from vsestate on each call rather than appended
			// to.
			vsestatushidden.Value = "";	
			
			string currEngine = Request.QueryString["engine"].ToLower(System.Globalization.CultureInfo.InvariantCulture);
			// Each entry becomes "key_value:", and for three engine values the current engine's
			// own key is skipped. E.g. keys A=True and B=False give "A_True:B_False:".
			foreach(object key in info.vsestate.Keys)
			{
				if (currEngine == "virusscan" && key.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture) == "virusscan")
					continue;
				else if (currEngine == "avx" && key.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture) == "avx")
 					continue;
				else if (currEngine == "sophos" && key.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture) == "sophos")
					continue;
				vsestatushidden.Value+=key.ToString()+"_"+info.vsestate[key.ToString()].ToString()+":";
			}
			thisengine.Value = info.thisengine;
			

			// Preserve the label values so they can be restored later
			ViewState["LBL_EngineInfo"] = LBL_EngineInfo.Text;
			ViewState["LBL_DisplayName"] = LBL_DisplayName.Text;
			ViewState["CHK_Enable"] = CHK_Enable.Text;
			ViewState["LBL_UpdateStatus"] = LBL_UpdateStatus.Text;
			ViewState["LBL_UpdatesExpiry"] = LBL_UpdatesExpiry.Text;
		}

		// This function is to restore engine labels
		public void ReSetEngineLables()
		{
			// Convert.ToString turns a missing ViewState entry into an empty string, so the labels
			// come back blank if InitPage never stored them.
			LBL_EngineInfo.Text = Convert.ToString(ViewState["LBL_EngineInfo"]);
			LBL_DisplayName.Text = Convert.ToString(ViewState["LBL_DisplayName"]);
			CHK_Enable.Text = Convert.ToString(ViewState["CHK_Enable"]);
			LBL_UpdateStatus.Text = Convert.ToString(ViewState["LBL_UpdateStatus"]);
			LBL_UpdatesExpiry.Text = Convert.ToString(ViewState["LBL_UpdatesExpiry"]);
		}
		
		/// <summary>
		/// Writes the control states into the passed VirusScanInfo and returns the same object;
		/// hidden controls still contribute their current Checked values.
		/// </summary>
		public override object SavePage(object obj)
		{
			VirusScanInfo info = (VirusScanInfo)obj;
		
			info.enabled = CHK_Enable.Checked;
			info.scaninternal = CHK_ScanInternal.Checked;
			info.scaninbound = CHK_Inbound.Checked;
			info.scanoutbound = CHK_Outbound.Checked;
			info.isSandboxEnabled = CHK_Sandbox.Checked;
			info.isCrawlingEnabled = CHK_Crawling.Checked;
			info.cloudscan = CHK_Cloud.Checked;
			info.cloudsendfiles = CHK_CloudSendFiles.Checked;
			
			// checkmacros follows only RB_Macros, so it is false whenever that button is
			// unchecked, including when the macro panel is hidden.
			if (RB_Macros.Checked)
				info.checkmacros = true;
			else
				info.checkmacros = false;
			
			return info;
		}
		
		
		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit, so the strings provider is initialised
		/// before the Init event is raised.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		
		private void InitializeComponent()
		{    
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
		}
		#endregion

		protected void RB_Macros_CheckedChanged(object sender, System.EventArgs e)
		{}
		
		protected void CHK_Enable_CheckedChanged(object sender, System.EventArgs e)
		{
			SetControls();
		}
		
		private void SetControls()
		{
			
		}		
		/// <summary>
		/// Restores the labels from ViewState first, since Page_Load put the generic enable caption
		/// back on this postback. A non-empty response counts as success; an empty one, including
		/// any error swallowed by GetHtmlFromUrl, shows the failure alert, which is registered as a
		/// startup script.
		/// </summary>
		protected void btnCrawling_Click(object sender, System.EventArgs e)
		{
			ReSetEngineLables();
			LBL_UpdatesExpiry.Text = Convert.ToString(ViewState["LBL_UpdatesExpiry"]);

			
			string html = GetHtmlFromUrl("http://www.mailvendor.example/mailsecurity");
			string jsalert = "";
			if (html.Length > 0)
			{
				string strSucAlert = StringsProvider1.GetString("/virusengines_ascx.AlertCrawlSuccess");
				jsalert = "<script language=JavaScript>\n" +
					"alert('"+strSucAlert+"');\n" +
					"</script>";
			}
			else
			{
				string strFailAlert = StringsProvider1.GetString("/virusengines_ascx.AlertCrawlFail");
				jsalert = "<script language=JavaScript>\n" +
					"alert('"+strFailAlert+"');\n" +
					"</script>";
			}
			
			this.Page.ClientScript.RegisterStartupScript(this.GetType(), "btnCrawling_Click", jsalert);
		}		
		/// <summary>
		/// Reads the proxy settings from the global autoupdate rule and asks the remoting helper to
		/// fetch the URL through them. Stored user and password tokens are decrypted only when
		/// non-empty. Any exception, such as a missing PROXYSERVER value, is logged and an empty
		/// string is returned; the rule is closed in either case.
		/// </summary>
		private string GetHtmlFromUrl(string url)
		{

			string html = "";
			try
			{
				MEC.Configuration.Base.IRemotingHelper helper = MasterClass.GetRemotingHelperInstance();
				// Also replaces the m_cs field with a fresh service instance.
				m_cs = MasterClass.GetConfigurationServiceInstance();
				MEC.ConfigurationServices.IRule rule = m_cs.Read("Rule://autoupdate/<global>");
				try
				{
				bool ProxyAuthEnabled = Convert.ToBoolean(rule.GetValue("PROXYAUTHENABLED"));
				string UserToken = Convert.ToString(rule.GetValue("PROXYUSER"));
				string PasswordToken = Convert.ToString(rule.GetValue("PROXYPW"));
				string proxy = rule.GetValue("PROXYSERVER").ToString();
				int port = Convert.ToInt32(rule.GetValue("PROXYPORT"));
				if(UserToken != "")
				{
					UserToken = helper.DecryptProxyString(UserToken);
				}
				
				if(PasswordToken != "") 
				{ 
					PasswordToken = helper.DecryptProxyString(PasswordToken);
				}
				html = helper.GetHtmlFromUrl(url,ProxyAuthEnabled,UserToken,PasswordToken,proxy,port);
				}
				finally { rule.Close(); }
			}
			catch(Exception ex)
			{	
				MasterClass.LogDebug("Unable to get HTML - " + ex);
			}
			return html;
		}

		protected void CHK_Cloud_CheckedChanged(object sender, System.EventArgs e)
		{
		
		}
	}
}

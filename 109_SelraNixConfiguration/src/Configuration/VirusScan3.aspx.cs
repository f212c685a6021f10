/*
 * Builds a tabbed property sheet for one virus-scanning engine, or for the shared action settings,
 * and moves values between the remote configuration service and that sheet. Page_Load resolves the
 * engine ID, connects to the service, wires the sheet's load, save and cancel events and adds the
 * tabs; the engine ID field it sets is what those handlers later use to pick rule paths. On load,
 * GetCurrentState reads the engine's scan rule, its matching auto-update rule and vendor display
 * XML from a second remote helper into a VirusScanInfo; on save, SaveSettings writes the sheet's
 * VirusScanInfo back to the same two rules. An engine ID of "." narrows both directions to the
 * action type of the "<Virus Scan>" rule.
 */
using LANDETRO.Common.Web.FEViews;
using LANDETRO.Common.Web.Localization;
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using MEC.ConfigurationServices;
using System.Web.UI.WebControls;
using System.Collections;
using System.Xml;
using SelraNix.ML.Configuration;

namespace Configuration
{
   public class VirusScan3 : BaseView
   {
      String engineID;
      /// <summary>
      /// Remote proxy created on every request in Page_Load; every rule read and write on this page
      /// goes through it.
      /// </summary>
      public ConfigurationService m_cs;
      public Type serverTypeCs;
      protected StringsProvider StringsProvider1;
      /// <summary>
      /// Helper proxy created only while reading a full engine's state, and used to fetch vendor
      /// display information.
      /// </summary>
      public RemotingHelper serverClass;
      public Type serverType;
      private PropSheetControl propSheetView; 
		
		private void Page_Load(object sender, System.EventArgs e)
		{
         propSheetView = (PropSheetControl)FindControl("prop2");
         
         propSheetView.Theme = "WindowsXP";
         propSheetView.RadControls = System.Configuration.ConfigurationSettings.AppSettings["RadControls"];

			propSheetView.MessageVisible = false;
         propSheetView.ControlWidth = 520;
         propSheetView.MessageCssClass = "ErrorText";
         propSheetView.ApplyButton.CssClass = "buttonStyle";
			propSheetView.CancelButton.CssClass = "buttonStyle";
			propSheetView.TabStrip.Height = 500;
         // A false result from the client-side validateInput cancels the submit, so SavingSettings
         // only runs after the browser accepts the input.
         propSheetView.ApplyButton.Attributes.Add("onclick", "return(validateInput());");
         
			serverTypeCs = typeof(ConfigurationService);
			// Activator.GetObject only builds a proxy for the URI; the service is first contacted
			// by the first Read call.
			m_cs = (ConfigurationService)Activator.GetObject(serverTypeCs, Host.GetParameter("RemotingURI"));

            System.Diagnostics.Trace.WriteLine("Created Configuration Services Object", "ConfigurationUI");    

         //parsing virus engine ID from query string parameter
         if (Request.QueryString.Count>0)
         {
            // Only the first query string value is taken, whatever its key; the list page sends
            // "?engine=<id>". Example: "virusscan" becomes "<Virus Scan>", the record ID used in
            // the rule path.
            engineID=Request.QueryString[0];
            if (engineID=="virusscan")
                engineID="<Virus Scan>";
            if (engineID=="McAfee")
               engineID="MCAFEE";
         }
         else
         engineID=Host.GetParameter("ScanEngineID");

         // Response.Redirect(url) ends the request, so for "list" no events are wired and no tabs
         // are added.
         if (engineID=="list")
            {
            string url = Host.GetOriginalPath();
            url=url.Replace("virusscan","virusscanlist");
            Page.Response.Redirect(url);
            }

         // Handlers are attached on every request, postbacks included, so the sheet can raise them
         // later in the page lifecycle.
         propSheetView.LoadingSettings +=new EventHandler(propSheetView_LoadingSettings);
         propSheetView.SavingSettings+=new EventHandler(propSheetView_SavingSettings);
			propSheetView.Canceling+=new EventHandler(propSheetView_Canceling);
         if (engineID!=".")
            {
            // Tab titles come from the localized strings; "tab3" is added before "tab2", so the
            // actions tab is second.
            propSheetView.AddTab("tab1",StringsProvider1.GetString(null,"Tab1"),Page.TemplateSourceDirectory+"/"+"VirusEngines.ascx", null );        		     
            propSheetView.AddTab("tab3",StringsProvider1.GetString(null,"Tab3"),Page.TemplateSourceDirectory+"/"+"VirusActions.ascx", null );        		         
            propSheetView.AddTab("tab2",StringsProvider1.GetString(null,"Tab2"),Page.TemplateSourceDirectory+"/"+"VirusUpdates.ascx", null );        		         
            }
         else
            {
            // The action-only view uses a shorter strip and a single tab.
            propSheetView.TabStrip.Height=350;
				propSheetView.Theme = "WindowsXP";
				propSheetView.AddTab("tab1",StringsProvider1.GetString(null,"Tab0"),Page.TemplateSourceDirectory+"/"+"VirusScan.ascx", null );        		     
            }
		}
      /// <summary>
      /// Fills a fresh VirusScanInfo from the service, then overrides the engine name; the host
      /// parameter value stays unless the query string has an "engine" key with one of the four
      /// values below.
      /// </summary>
      private void propSheetView_LoadingSettings(object sender, System.EventArgs e) 
         {
         VirusScanInfo oInfo = new VirusScanInfo();
         // The result is always true and is not used here.
         GetCurrentState(ref oInfo);
         oInfo.engineName=Host.GetParameter("VSEngine");
         // One engine name turns the macro options off, matching GetCurrentState, which forces
         // that engine's macro check to "False".
         if (oInfo.engineName=="Kaspersky")
            oInfo.macrooptions=false;
         
         if (Request.QueryString["engine"]!=null)
            {
            switch (Request.QueryString["engine"])
               {
               case "avx":
                  oInfo.engineName="BitDefender";
                  break;
               case "virusscan":
                  oInfo.engineName="Norman Virus Control";
                  break;
               case "KASPERSKY":
                  oInfo.engineName="Kaspersky";
                  break;
               case "McAfee":
                  oInfo.engineName="McAfee";
                  break;
               }
            }
         
         // The filled object is handed to the sheet, which passes it on to the tab controls.
         propSheetView.LoadSettings(oInfo);         
         }

      private void propSheetView_SavingSettings(object sender, System.EventArgs e) 
         {
         VirusScanInfo oInfo = new VirusScanInfo();
         // The sheet fills the passed object and returns it; the cast requires a VirusScanInfo
         // back.
         VirusScanInfo r_O = (VirusScanInfo) propSheetView.SaveSettings(oInfo);
         SaveSettings(r_O);
         }

      /// <summary>
      /// Each rule is read, changed, written and closed in turn: first the engine's scan rule, then
      /// its auto-update rule; "." writes only ACTIONTYPE.
      /// </summary>
      private void SaveSettings(VirusScanInfo bdInfo)
         {
         IRule oRule;
         
         if (engineID!=".")
            {
            
            oRule = m_cs.Read(@"Rule://virusscan/" + engineID);
            oRule.SetValue("ENABLERULE", bdInfo.enabled);                    
            // WORDMACRO is stored as a number: 2 when on, 0 when off; GetCurrentState treats only
            // "2" as on.
            if (bdInfo.checkmacros)
               oRule.SetValue("WORDMACRO", 2);            
            else
               oRule.SetValue("WORDMACRO", 0);
            oRule.SetValue("SCANINTERNAL", bdInfo.scaninternal);
            oRule.SetValue("SCANIN", bdInfo.scaninbound);
            oRule.SetValue("SCANOUT", bdInfo.scanoutbound);
            oRule.SetValue("NOTIFYMANAGER", bdInfo.notifyadmin);
            oRule.SetValue("NOTIFYUSER", bdInfo.notifyuser);
            oRule.SetValue("LOG", bdInfo.logoccurrence);
            oRule.SetValue("LOGFILE", bdInfo.logfile);
            oRule.SetValue("ACTIONTYPE", bdInfo.actiontype);


            m_cs.Write(oRule, false);            
            oRule.Close();
            // Any engine ID not listed, "<Virus Scan>" included, falls to the default auto-update
            // rule.
            switch(engineID)
               {
               case "avx":
                  oRule = m_cs.Read(@"Rule://autoupdate/AVX");
                  break;
               case "KASPERSKY":
                  oRule = m_cs.Read(@"Rule://autoupdate/KASPERSKY");                  
                  break;
               case "MCAFEE":
                  oRule = m_cs.Read(@"Rule://autoupdate/NAI");                  
                  break;
               default:
                  oRule = m_cs.Read(@"Rule://autoupdate/Norman");
                  break;
               }
            oRule.SetValue("ENABLERULE", bdInfo.enablechecks);
            oRule.SetValue("INTERVAL", bdInfo.dlfrequency);
            // Only 0 and 1 are mapped; any other nodownload value leaves the stored CHECKUPDATES
            // value as it was.
            if (bdInfo.nodownload==0)
               oRule.SetValue("CHECKUPDATES", false);
            if (bdInfo.nodownload==1)
               oRule.SetValue("CHECKUPDATES", true);
            m_cs.Write(oRule, false);
            oRule.Close();
            }
         else
            {
            oRule = m_cs.Read(@"Rule://virusscan/<Virus Scan>");                  
            oRule.SetValue("ACTIONTYPE", bdInfo.actiontype);
            m_cs.Write(oRule, false);
            oRule.Close();
            }
         // Shown only when both writes finish; an exception from the service skips it.
         propSheetView.MessageVisible=true;
         propSheetView.MessageString="Settings Saved";         
         }
      /// <summary>
      /// Boolean settings may come back from the service as "True" or "-1", so several are compared
      /// as strings. Example: ENABLERULE stored as -1 gives "-1", so enabled is true; "0" or
      /// "False" gives false.
      /// </summary>
      private bool GetCurrentState(ref VirusScanInfo bdInfo)
         {
         IRule oRule;
         if (engineID==".")
            {
            oRule = m_cs.Read(@"Rule://virusscan/<Virus Scan>");
            bdInfo.actiontype = Convert.ToInt32(oRule.GetValue("ACTIONTYPE"));
            oRule.Close();
            }
         else
            {
            oRule = m_cs.Read(@"Rule://virusscan/" + engineID);
            bdInfo.actiontype = Convert.ToInt32(oRule.GetValue("ACTIONTYPE"));
            bdInfo.notifyadmin = Convert.ToBoolean(oRule.GetValue("NOTIFYMANAGER"));
            bdInfo.notifyuser = Convert.ToBoolean(oRule.GetValue("NOTIFYUSER"));
            bdInfo.logfile = oRule.GetValue("LOGFILE").ToString();
            bdInfo.logoccurrence = Convert.ToBoolean(oRule.GetValue("LOG"));
            String enabled=((object)oRule.GetValue("ENABLERULE")).ToString();
            String macros = "";
            // For this one engine ID WORDMACRO is not read and the macro check is always off.
            if (engineID!="KASPERSKY")
               macros=((object)oRule.GetValue("WORDMACRO")).ToString();
            else
               macros="False";
            String internalscan = ((object)oRule.GetValue("SCANINTERNAL")).ToString();
            if ((enabled=="True")||(enabled=="-1"))
                  bdInfo.enabled = true;
               else
                  bdInfo.enabled = false;
               if (macros=="2")
                  bdInfo.checkmacros = true;
               else
                  bdInfo.checkmacros = false;
               if ((internalscan=="True")||(internalscan=="-1"))
                  bdInfo.scaninternal = true;
               else
                  bdInfo.scaninternal = false;
               bdInfo.scaninbound = Convert.ToBoolean(oRule.GetValue("SCANIN"));
               bdInfo.scanoutbound = Convert.ToBoolean(oRule.GetValue("SCANOUT"));
            IRule oUpdateRule;
            // Same mapping as SaveSettings; the explicit case before default opens the same rule
            // as default.
            switch(engineID)
               {
               case "avx":
                  oUpdateRule = m_cs.Read(@"Rule://autoupdate/AVX");
                  break;
               case "KASPERSKY":
                  oUpdateRule = m_cs.Read(@"Rule://autoupdate/KASPERSKY");                  
                  break;
               case "MCAFEE":
                  oUpdateRule = m_cs.Read(@"Rule://autoupdate/NAI");                  
                  break;
               case "Norman":
                  oUpdateRule = m_cs.Read(@"Rule://autoupdate/Norman");
                  break;
               default:
                  oUpdateRule = m_cs.Read(@"Rule://autoupdate/Norman");
                  break;
               }
            serverType = typeof(RemotingHelper);
            // GetEngineInfo returns XML, or the fixed text checked below when it cannot get the
            // information.
            serverClass = (RemotingHelper)Activator.GetObject(serverType, Host.GetParameter("RemotingUtil"));
            string vendorInfo=serverClass.GetEngineInfo(engineID);
            // On failure the message itself becomes the display name and no XML is parsed.
            if (vendorInfo!="Could not retrieve engine information")
               PopulateEngineInfo(vendorInfo, ref bdInfo);
            else
               bdInfo.displayinfo.displayname=vendorInfo;
            bdInfo.lastdownload=((object)oUpdateRule.GetValue("LASTUPDATE")).ToString();
            // An empty LASTUPDATE is shown as "Never".
            if (bdInfo.lastdownload=="")
               bdInfo.lastdownload="Never";
            String nodownload=((object)oUpdateRule.GetValue("CHECKUPDATES")).ToString();
            int updateinterval=Convert.ToInt32(oUpdateRule.GetValue("INTERVAL"));
            String update=((object)oUpdateRule.GetValue("ENABLERULE")).ToString();
            if ((update=="True")||(update=="-1"))
               bdInfo.enablechecks=true;
            else
               bdInfo.enablechecks=false;
            // CHECKUPDATES becomes 1 or 0, the reverse of the mapping SaveSettings writes.
            if ((nodownload=="True")||(nodownload=="-1"))
               bdInfo.nodownload=1;
            else
               bdInfo.nodownload=0;
            bdInfo.dlfrequency = updateinterval;
            bdInfo.componentid=((object)oUpdateRule.GetValue("COMPONENTID")).ToString();
            // Both rules stay open until every value has been read; the "." branch closes its own
            // rule.
            oRule.Close();
            oUpdateRule.Close();
            }
         
         return true;
         }

      /// <summary>
      /// Expects a VIRENGINE root with a DISPLAYINFO element carrying a name attribute and ENTRY
      /// children; each entry is appended as a two-element array of its name attribute and text. A
      /// missing DISPLAYINFO or name attribute throws NullReferenceException.
      /// </summary>
      private void PopulateEngineInfo(string xml, ref VirusScanInfo bdInfo)
         {
         XmlDocument oXMLDoc=new XmlDocument();
         // With no resolver, external resources referenced by the XML are not fetched while
         // loading.
         oXMLDoc.XmlResolver=null;
         oXMLDoc.LoadXml(xml);
         XmlNode oDispInfo = oXMLDoc.SelectSingleNode("VIRENGINE/DISPLAYINFO");
         bdInfo.displayinfo.displayname = oDispInfo.Attributes["name"].InnerText;
         XmlNodeList oEntries =  oXMLDoc.SelectNodes("VIRENGINE/DISPLAYINFO/ENTRY");
         foreach(XmlNode entry in oEntries)
            {
            string[] mystr = new string[2];
            mystr[0] = entry.Attributes["name"].InnerText;
            mystr[1] = entry.InnerText;
            bdInfo.displayinfo.entries.Add(mystr);
            }
         }
         
      private void SaveSettings()
         {
         
         }

		private void Initialize()
			{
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
            this.Load += this.Page_Load;
			}
		#endregion

		private void BTN_Apply_Click(object sender, System.EventArgs e)
			{
			SaveSettings();
			}

		public override string ContextMetaData
			{
			get
				{
				// The host's stylesheet path is resolved against the application root, so a "~/"
				// path becomes an absolute URL.
				string stylesheetURL = Page.ResolveUrl(Host.GetParameter("stylesheet"));
				string retValue = "<LINK href='" + stylesheetURL + "' type=\"text/css\" rel=\"stylesheet\">" ;
				return retValue;
				}
			}

		/// <summary>
		/// Leaves without saving by going back to the engine list.
		/// </summary>
		private void propSheetView_Canceling(object sender, System.EventArgs e)
			{
         RedirectToList();
			}

      private void RedirectToList()
         {
			string RedirectUrl = Host.GetOriginalPath();
			// String.Replace changes every occurrence in the path. Example: ".../virusscan"
			// becomes ".../virusscanlist".
			RedirectUrl=RedirectUrl.Replace("virusscan","virusscanlist");
			Page.Response.Redirect(RedirectUrl);
         }
   }

   /// <summary>
   /// Carries values between the service rules and the sheet's tabs; the field defaults remain
   /// whenever a value is not read, as in the "." view, which only sets actiontype.
   /// </summary>
   public class VirusScanInfo
      {
      public String engineName = "";
      public bool enabled = false;
      public bool scaninternal = false;
      public bool scaninbound = true;
      public bool scanoutbound = true;
      public bool checkmacros = false;
      public bool macrooptions = true;
      public bool notifyadmin = false;
      public bool notifyuser = false;
      public bool logoccurrence = false;
      /// <summary>
      /// Left null by the "." view, which never reads LOGFILE.
      /// </summary>
      public String logfile;
      public int actiontype = 0;
      public bool enablechecks = true;
      /// <summary>
      /// 1 when CHECKUPDATES is on, 0 otherwise; SaveSettings maps it back.
      /// </summary>
      public int nodownload = 0;
      /// <summary>
      /// Holds the auto-update rule's INTERVAL value unchanged.
      /// </summary>
      public int dlfrequency = 0;
      public String componentid = "";
      public String lastdownload = "";
      /// <summary>
      /// Filled from the vendor XML; entries holds two-element string arrays of name and value.
      /// </summary>
      public VirusDisplayInfo displayinfo = new VirusDisplayInfo();

      public class VirusDisplayInfo
         {
         public String displayname = "";
         public ArrayList entries = new ArrayList();
         }
      }
}

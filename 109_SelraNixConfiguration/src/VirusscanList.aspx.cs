/*
 * Shows the virus-scanning engine plugins in a grid with their license and status, lets the user
 * reorder engine priority, and saves the global scan-threshold settings. Page_Load localizes the
 * page and registers the client script. It then checks the license, fills the threshold controls
 * from the vse rule on first load, and calls LoadEnginesFromDB. LoadEnginesFromDB reads
 * vse_plugins, sorts the plugins by PLUGININDEX, builds a DataTable, keeps it in ViewState under
 * "dt" and binds grdRules. grdRules_ItemDataBound adds up/down arrows to each row; the resulting
 * AJAX requests swap rows in the ViewState table and swap PLUGININDEX values in configuration
 * through SaveMoveUpToDB or SaveMoveDownToDB. btnApply writes the vse rule and pushes the same
 * values through the remoting helper, while the hidden fields carry per-row engine state to the
 * client script.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;
using MEC.ConfigurationServices;
using System.Collections;
using MEC.Configuration.Base;
using MEC.Configuration.Base.AntiVirusRules;
using System.Diagnostics;
using MEC.Sid;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
	public class VirusscanList : System.Web.UI.Page
	{
		/// <summary>
		/// Reassigned from MasterClass.GetConfigurationServiceInstance() at the start of each
		/// method that uses it, so no value carries over between requests.
		/// </summary>
		public ConfigurationService configurationService;
		public IRemotingHelper remotingHelper;
		public Type serverType;
		/// <summary>
		/// Filled by LoadEnginesFromDB with "index;ruleId" strings whose index is zero-padded, so a
		/// plain string sort puts them in priority order.
		/// </summary>
		private ArrayList priorityList;
		/// <summary>
		/// vseRules and vsePlugins are opened fresh by LoadEnginesFromDB and both Save methods, and
		/// each of those methods closes them before it returns.
		/// </summary>
		private IRuleValueList vseRules;
		private IRule vsePlugins;
		/// <summary>
		/// exchangePresentNumber and isMailboxServer are read from the exchenv rule in
		/// LoadEnginesFromDB and are only written to the trace.
		/// </summary>
		private int exchangePresentNumber;
		private bool isMailboxServer;
		protected RadGrid grdRules;
		protected RadAjaxManager radAjaxManager;
		protected HtmlInputHidden __EVENTTARGET;
		protected HtmlInputHidden __EVENTARGUMENT;
		/// <summary>
		/// Set for every grid row to "enabled;" or "disabled;"; the client functions checkEnabled
		/// and checkDisabled read it.
		/// </summary>
		protected HtmlInputHidden vsedatahidden;
		protected Panel Panel1;
		/// <summary>
		/// A semicolon-separated list with one lowercased entry per grid row, in row order;
		/// checkDisabled matches entry i-1 to table row i.
		/// </summary>
		protected HtmlInputHidden vseengineshidden;
		/// <summary>
		/// Set to '1' by the client checkDisabled function when the user confirms the prompt.
		/// </summary>
		protected HtmlInputHidden disableisprotection;
		protected HtmlInputHidden txtComponentID;
		protected Panel Panel2;
		protected RadMultiPage RadMultiPage1;
		protected RadMultiPage Radmultipage2;
		protected Button btnUpdate;
		protected PlaceHolder phEngineInfo;
		protected PlaceHolder phVseData;
		protected Button btnApply;
		protected Button btnCancel;
		protected Label lblSaved;
		protected RadTabStrip tsTabStrip;
		protected RadPageView pvEngineScanning;
		protected Label lblPrefix;
		protected Label lblDesc;
		protected Button btnEnable;
		protected Button btnDisable;
		protected CheckBox chkStopScanning;
		protected TextBox txtScanThreshold;
		protected CheckBox chkStopScanEngine;
		protected Label lblSuffix;
		protected Label lblSessionContainer;
		protected MEStringsProvider strProvider;
		protected RadPageView pvEngineUpdate;
		protected Label lblPrefix2;
		protected Label lblSuffix2;
		protected Label lblVirusScanOpt;
		protected Label lblVirusStatus;
		protected Label lblVirusScanners;
		protected Label lblEngineInfo;
		protected Label lblUpdateAllEngines;
		protected Label lblForceDownload;
		protected Label lblUpdateStatus;
		protected Label lblExpiry;
		protected Label lblSync;
		
		/// <summary>
		/// This and the following message properties each return the localized string for their key
		/// at the moment they are read.
		/// </summary>
		public string DownloadNotifyAlertMessage
		{
			get
			{
				return strProvider.GetString("/VirusscanList_aspx.DownloadNotifyAlert");
			}
		}
		public string ThresholdValueMessage
		{
			get
			{
				return strProvider.GetString("/VirusscanList_aspx.ThresholdValue");
			}
		}
		public string CheckEnabledMessage
		{
			get
			{
				return strProvider.GetString("/VirusscanList_aspx.CheckEnabled");
			}
		}
		public string CheckDisabledInformationMessage
		{
			get
			{
				return strProvider.GetString("/VirusscanList_aspx.DisableInformation");
			}
		}
		public string NoUpdatesInProgressMessage
		{
			get
			{
				return strProvider.GetString("/VirusscanList_aspx.NoUpdatesInProgress");
			}
		}
		/// <summary>
		/// Fills the tab text, the container header and footer HTML, and the grid column headers;
		/// it expects the grid to define columns with the unique names used below.
		/// </summary>
		private void Localize()
		{
			tsTabStrip.Tabs[0].Text = strProvider.GetString("/VirusscanList_aspx.Tab");

			//Prefix and suffix
			string Prefix1 = strProvider.GetString("/VirusscanList_aspx.Prefix1");
			lblPrefix.Text = MasterClass.getTopContainerHeader(Page, Prefix1, "~/Img/virus_scanning.gif");
			lblSuffix.Text = MasterClass.getLowContainer();
            			
			//Grid localization
			grdRules.MasterTableView.Columns.FindByUniqueName("VirusScanningEngine").HeaderText = strProvider.GetString("/VirusscanList_aspx.VirusScanningEngine");
			grdRules.MasterTableView.Columns.FindByUniqueName("Status").HeaderText = strProvider.GetString("/VirusscanList_aspx.Status");
			grdRules.MasterTableView.Columns.FindByUniqueName("License").HeaderText = strProvider.GetString("/VirusscanList_aspx.License");
			grdRules.MasterTableView.Columns.FindByUniqueName("Priority").HeaderText = strProvider.GetString("/VirusscanList_aspx.Priority");
		}
		private string GetImage(string recordId)
		{
			string type = recordId.Substring(recordId.LastIndexOf("/") + 1).ToLowerInvariant();
			switch(type)
			{
				case "avira":
					return string.Format("<img src=\"{0}\">",Page.ResolveUrl("~/Img/tree_av_avira.gif"));
				case "avx":
					return string.Format("<img src=\"{0}\">",Page.ResolveUrl("~/Img/tree_av_bitdefender.gif")); 
				case "sophos":
					return string.Format("<img src=\"{0}\">",Page.ResolveUrl("~/Img/tree_av_sophos.gif"));
				default:
					return string.Format("<img src=\"{0}\">",Page.ResolveUrl("~/Img/tree_virus_scanning.gif"));
			}
		}
		/// <summary>
		/// Swaps the stored PLUGININDEX of the named plugin with the plugin that holds the index
		/// one lower. Example: the target has 3 and a neighbour has 2, so the target becomes 2 and
		/// the neighbour 3. If no plugin holds index-1 (the top entry), nothing is swapped, but the
		/// list is still written back and the priority is still reapplied.
		/// </summary>
		private void SaveMoveUpToDB(string rule)
		{
			//Retrieve the plugin list from the configuration and save the priorities
			configurationService = MasterClass.GetConfigurationServiceInstance();
			vsePlugins = configurationService.Read(string.Format("{0}{1}{2}{3}", "Rule://",  "vse_plugins",  "/",  "plugins"));
			vseRules = vsePlugins.GetValueEx("VSE_PLUGIN");
			bool pluginchange = false;
			for(int i = 0;i<vseRules.Count;i++)
			{
				// The grid keeps rule ids with angle brackets HTML-escaped (see
				// LoadEnginesFromDB), so they are unescaped here before the exact string
				// comparison with PLUGINRULEID.
				if (rule.Replace("&lt;","<").Replace("&gt;",">") == (vseRules.GetValue("PLUGINRULEID",i)).ToString())
				{
					int currentindex = Convert.ToInt32(vseRules.GetValue("PLUGININDEX",i));
					//Scroll through and find current index -1
					for (int j=0;j<vseRules.Count;j++)
					{
						if (Convert.ToInt32(vseRules.GetValue("PLUGININDEX",j)) == currentindex-1)
						{
							vseRules.SetValue("PLUGININDEX",i,currentindex-1);
							vseRules.SetValue("PLUGININDEX",j,currentindex);
							pluginchange=true;
							break;
						}
					}
				}
				//Break out of the for loop if we found it
				if (pluginchange)
					break;
			}
			// The modified value list must be set back on the rule before the Write, or the
			// swapped indexes would not be persisted.
			vsePlugins.SetValueEx("VSE_PLUGIN",vseRules);
			configurationService.Write(vsePlugins, false);
			vsePlugins.Close();
			vseRules.Close();
            
			// Runs after the configuration write so the remoting helper applies the priority order
			// just saved.
			MasterClass.GetRemotingHelperInstance().SetVirusScanListPriority();
		}

		/// <summary>
		/// Mirror of SaveMoveUpToDB: swaps the target's PLUGININDEX with the plugin one index
		/// higher, e.g. 3 and 4 become 4 and 3; the bottom entry finds no partner and stays
		/// unchanged.
		/// </summary>
		private void SaveMoveDownToDB(string rule)
		{
			//Retrieve the plugin list from the configuration and save the priorities
			configurationService = MasterClass.GetConfigurationServiceInstance();
			vsePlugins = configurationService.Read(string.Format("{0}{1}{2}{3}", "Rule://",  "vse_plugins",  "/",  "plugins"));
			vseRules = vsePlugins.GetValueEx("VSE_PLUGIN");
			bool pluginchange = false;
			for(int i = 0;i<vseRules.Count;i++)
			{								
				if (rule.Replace("&lt;","<").Replace("&gt;",">") == (vseRules.GetValue("PLUGINRULEID",i)).ToString())        
				{ 					
					int currentindex = Convert.ToInt32(vseRules.GetValue("PLUGININDEX",i));
					//Scroll through and find current index +1
					for (int j=0;j<vseRules.Count;j++)
					{
						if (Convert.ToInt32(vseRules.GetValue("PLUGININDEX",j)) == currentindex+1)
						{
							vseRules.SetValue("PLUGININDEX",i,currentindex+1);
							vseRules.SetValue("PLUGININDEX",j,currentindex);
							pluginchange=true;
							break;
						}
					}
				}
				//Break out of the for loop if we found it
				if (pluginchange)
					break;
			}
			vsePlugins.SetValueEx("VSE_PLUGIN",vseRules);
			configurationService.Write(vsePlugins, false);
			vsePlugins.Close();
			vseRules.Close();
            
			MasterClass.GetRemotingHelperInstance().SetVirusScanListPriority();
		}
		/// <summary>
		/// Rebuilds the engine grid from configuration and license state, saves the table to
		/// ViewState and rebinds. It runs on every request and after a failed move, so the
		/// ViewState table always reflects the stored order before any event handler uses it.
		/// </summary>
		private void LoadEnginesFromDB()
		{
			//Instantiate the table
            System.Data.DataTable dt = new System.Data.DataTable("Engines");

            //Instantiate the columns
            System.Data.DataColumn colImage = new System.Data.DataColumn("Image", typeof(string));			
            // RuleString holds the escaped record id that the move handlers send back to the Save
            // methods.
            System.Data.DataColumn rule = new System.Data.DataColumn("RuleString", typeof(string));
            System.Data.DataColumn VirusScanningEngine = new System.Data.DataColumn("Virus Scanning Engine", typeof(string));
            System.Data.DataColumn ID = new System.Data.DataColumn("ID", typeof(string));
			System.Data.DataColumn Status = new System.Data.DataColumn("Status", typeof(string));
			System.Data.DataColumn License = new System.Data.DataColumn("License", typeof(string));
			System.Data.DataColumn Priority = new System.Data.DataColumn("Priority", typeof(int));
			System.Data.DataColumn VSAPI = new System.Data.DataColumn("VSAPI", typeof(string));
			// UpImg and DownImg stay empty in the table; grdRules_ItemDataBound adds the arrow
			// image controls at bind time.
			System.Data.DataColumn UpImg = new System.Data.DataColumn("UpImg", typeof(string));
			System.Data.DataColumn DownImg = new System.Data.DataColumn("DownImg", typeof(string));

			//Add the columns to the table
            dt.Columns.Add(colImage);
            dt.Columns.Add(rule);
            dt.Columns.Add(VirusScanningEngine);
            dt.Columns.Add(ID);
			dt.Columns.Add(Status);
			dt.Columns.Add(License);
			dt.Columns.Add(Priority);
			dt.Columns.Add(VSAPI);
			dt.Columns.Add(UpImg);
			dt.Columns.Add(DownImg);
			
			//Get a handle to the rules tree in config
			try
			{
				// A failure to obtain the configuration service is traced under "ConfigurationUI"
				// and rethrown, aborting the page.
				configurationService = MasterClass.GetConfigurationServiceInstance();
			}
			catch (Exception x)
			{
				System.Diagnostics.Trace.WriteLine("VSList configurationService Exception: " + x.ToString(), "ConfigurationUI");
				throw x;
			}

			IRule exchangeInitRule;
			IRemotingHelper remotingHelper;
			// The exchenv rule is closed in the finally block even if either conversion throws.
			exchangeInitRule = configurationService.Read(string.Format("{0}{1}{2}{3}", "Rule://", "exchenv", "/", "exchenv"));
			remotingHelper = MasterClass.GetRemotingHelperInstance();
			try
			{
				exchangePresentNumber = Convert.ToInt32(exchangeInitRule.GetValue("MODEXCH"));
				isMailboxServer = Convert.ToBoolean(exchangeInitRule.GetValue("ISMAILBOXSERVER"));
			}
			catch (Exception x)
			{
				System.Diagnostics.Trace.WriteLine("VSList IRemotingHelper init Exception: " + x.ToString(), "ConfigurationUI");
				throw x;
			}
			finally
			{
				exchangeInitRule.Close();
			}

			System.Diagnostics.Trace.WriteLine(String.Format("Exch:{0}  Mailbox:{1}", exchangePresentNumber, isMailboxServer.ToString()), "ConfigurationUI");
			// ExchangeVersion from this object later decides whether the status shows an
			// internal-scanning line.
			ExchangeInfoObj exchangeinfoobj = MasterClass.GetRemotingHelperInstance().GetExchangeInfo();
		    bool tebenabled = false;
            IRule ewsRule = MasterClass.GetConfigurationServiceInstance().Read("Rule://ews/default");
            try
            {
                // The value is cast directly to bool, so a stored value of another type throws;
                // the rule is still closed by the finally block.
                tebenabled = (bool)ewsRule.GetValue("ENABLED");
            }
            finally 
            {
                ewsRule.Close();
            }            
		    // When true, every row's status shows the two-line form with the
		    // ISS-and-internal-scanning label.
		    bool checkvsapi = MasterClass.GetRemotingHelperInstance().GetVsapiOptions().IsEnabled || tebenabled;
			
            LicensingPageObj licenseinfo = remotingHelper.GetLicensePageInfo();

            vsePlugins = configurationService.Read(string.Format("{0}{1}{2}{3}", "Rule://",  "vse_plugins",  "/",  "plugins"));
			vseRules = vsePlugins.GetValueEx("VSE_PLUGIN");
			priorityList = new ArrayList();
			// Cleared here because the method appends one entry per row; without the reset, a
			// reload after a failed move would duplicate the entries.
			vseengineshidden.Value = "";
			bool enabled = false;
			//Check License
			bool evaluation = licenseinfo.IsWholeProductEvaluation;
			// This initial value is replaced for each engine row by the plugin's ENABLERULE value
			// further down.
			enabled = licenseinfo.EmailSecurityStatus == EngineLicenseStatus.Expired;
						
			//Build the priority list
			for(int i=0;i<vseRules.Count;i++)
			{
				//Get each item in vse_plugins and sort it
				string pluginruleFull = (vseRules.GetValue("PLUGINRULEID", i)).ToString();
				int index = Convert.ToInt32(vseRules.GetValue("PLUGININDEX",i));

				//Add the plugin to the list for sorting
				priorityList.Add(String.Format("{0};{1}",index.ToString("D10"),pluginruleFull));
			}
			//Sort the list
			priorityList.Sort();

			//Get each item in the list, get its plugin, read it and populate the list view
			for(int i=0;i<priorityList.Count;i++)
			{
				//Instantiate the row 
				System.Data.DataRow dr = dt.NewRow();
				bool licensed = false;
				string enabledstr = "";
				string vsapienabled = "";

				//Read the rule
				IRule plugin = configurationService.Read(priorityList[i].ToString().Split(';')[1]);
				{
					// A missing plugin rule adds no row and no hidden-field entry.
					if( plugin == null ) continue;

                    //Get the rule string for use in delete, move up and down
                    string rulestring = (plugin.GetValue("RECORDID")).ToString().Replace("<","&lt;").Replace(">","&gt;");
                    //Get the VE type
                    string type = rulestring.Substring(rulestring.LastIndexOf("/") + 1).ToLowerInvariant();
                    // Only the three recognized engine suffixes get a row; any other plugin is
                    // closed and skipped, so row positions and hidden entries count only shown
                    // engines.
                    bool show = (type == "avx" || type == "avira" || type == "sophos" ) ;
                    if(!show) 
                    {
                        plugin.Close();
                        continue;
                    }                    
					//License Checks
					string licensematch = strProvider.GetString("/VirusscanList_aspx.Licensed");                    
					// Each recognized suffix asks the remoting helper whether that specific engine
					// is licensed.
					bool licenseResult= false;
                    //Get the VE type and license
                    switch(rulestring.Substring(rulestring.LastIndexOf("/")+1).ToLowerInvariant())
                    {
                        case "avx":
                            licenseResult = remotingHelper.BitDefenderEnabled();
                        break;
                        case "sophos":
                            licenseResult = remotingHelper.SophosEnabled();
                        break;
                        case "avira":
                            licenseResult = remotingHelper.AviraEnabled();
                        break;
                    }
				    
				    // In whole-product evaluation, a row counts as licensed only while the
				    // email-security status is InEvaluation and the engine itself is licensed;
				    // otherwise it is labelled EvaluationExpired and stays unlicensed.
				    if (licenseinfo.IsWholeProductEvaluation)
					{
						
						if(licenseinfo.EmailSecurityStatus == EngineLicenseStatus.InEvaluation && licenseResult)
						{
							
							licensed = true;
							licensematch = strProvider.GetString("/VirusscanList_aspx.EvaluationLicense");
						}
						else
						{
							licensematch =strProvider.GetString("/VirusscanList_aspx.EvaluationExpired");
						}
										
					}
					else
					{
						// Outside evaluation the row starts as licensed. With a subscription (or
						// pardon), a licensed engine shows Licensed or, if the user count is
						// exceeded, NumberOfLicenseExceeded; without one, the row shows
						// NotLicensed.
						licensed = true;
						if(licenseinfo.IsSubscribed == true || licenseinfo.IsSubscriptionPardoned == true)
                        {
                            if(licenseResult)
							{
								licensematch = strProvider.GetString("/VirusscanList_aspx.Licensed");
								if(licenseinfo.IsNumberOfUsersExceeded == true)
								{
									licensematch = strProvider.GetString("/VirusscanList_aspx.NumberOfLicenseExceeded");
								}
							}
							else
							{
								licensematch = strProvider.GetString("/VirusscanList_aspx.EvaluationExpired");
							}
                        }
                        else 
                        {
							//Unlicensed in full - not installed.
							licensematch = strProvider.GetString("/VirusscanList_aspx.NotLicensed");
						}
					}
					
					// ENABLERULE drives the gateway status text, and SCANINTERNAL drives the
					// internal-scanning text and the hidden entry.
					enabled = Convert.ToBoolean(plugin.GetValue("ENABLERULE"));
					bool scanInternal = Convert.ToBoolean(plugin.GetValue("SCANINTERNAL"));
					
					// Outside evaluation, an engine the remoting helper reports as unlicensed is
					// always forced to NotLicensed and not licensed, whatever the subscription
					// branch chose.
					if(!licenseResult && !licenseinfo.IsWholeProductEvaluation) 					   
					{
						//Show unlicensed plugins in grid but not to be edited
						licensed = false;
						licensematch = strProvider.GetString("/VirusscanList_aspx.NotLicensed");
					}
					if (enabled)
                    {
						enabledstr = strProvider.GetString("Enabled");
                    }
					else
                    {
						enabledstr = strProvider.GetString("Disabled");
                    }

					if (scanInternal)
					{
						vsapienabled = strProvider.GetString("Enabled");
					}
					else
                    {
						vsapienabled = strProvider.GetString("Disabled");
                    }

                    // Comparing against the localized strings means that when the label is
                    // NotLicensed or EvaluationExpired, both status texts show the label instead
                    // of Enabled/Disabled.
                    if(licensematch == strProvider.GetString("/VirusscanList_aspx.NotLicensed"))
                    {
						enabledstr = licensematch;
						vsapienabled = licensematch;
					}
                    if (licensematch == strProvider.GetString("/VirusscanList_aspx.EvaluationExpired"))
                    {
                       enabledstr = licensematch;
					   vsapienabled = licensematch;
					}


					//used for a cross section with the hidden in script below.
					if (scanInternal && licensed == true)
					{
						// The entry is "enabled" only when internal scanning is on and the row is
						// licensed; it is lowercased before being appended.
						vseengineshidden.Value = vseengineshidden.Value + strProvider.GetString("Enabled").ToLowerInvariant() + ";";
					}
					else
					{
						vseengineshidden.Value = vseengineshidden.Value + strProvider.GetString("Disabled").ToLowerInvariant() + ";";
					}

					//Insert the data into the table
					string vsstring = rulestring.Substring(rulestring.LastIndexOf("/")+1);
					//Quick fix for default <virus scan> and id case..
					if(vsstring.ToLowerInvariant() == "&lt;virus scan&gt;")
					{
						// The escaped form of the default "<virus scan>" id becomes "virusscan"
						// for both the ID column and the link's engine parameter.
						vsstring = "virusscan";
					}

                    dr["Image"] = GetImage(rulestring);
                    dr["RuleString"] = rulestring;
					// The link passes the id segment as the engine query value and shows the
					// plugin's DISPLAYNAME as the text.
					dr["Virus Scanning Engine"] = string.Format("<a href='virusscan.aspx?engine={0}'>{1}</a>",vsstring,(plugin.GetValue("DISPLAYNAME")).ToString());
					dr["ID"] = vsstring;
					// The branch depends only on checkvsapi and the version read before the loop,
					// so every row writes the same value to vsedatahidden.
					if(checkvsapi)
					{
						vsedatahidden.Value = "enabled;";
						dr["Status"] = string.Format("{0}: {1}<br/>{2}: {3}",
							strProvider.GetString("/VirusscanList_aspx.GatewayScan"),
							enabledstr,
							strProvider.GetString("/VirusscanList_aspx.ISSAndInternalScanning"),
							vsapienabled);
					}
					else if(exchangeinfoobj.ExchangeVersion==MEC.Configuration.Base.ExchangeVersion.NoExchange)
					{						
						vsedatahidden.Value = "disabled;";
						dr["Status"] = string.Format("{0}: {1}",
							strProvider.GetString("/VirusscanList_aspx.GatewayScan"),
							enabledstr);
					}
					else
					{
						vsedatahidden.Value = "enabled;";
						dr["Status"] = string.Format("{0}: {1}<br/>{2}: {3}",
							strProvider.GetString("/VirusscanList_aspx.GatewayScan"),
							enabledstr,
							strProvider.GetString("/VirusscanList_aspx.InternalScanning"),
							vsapienabled);
					}
					dr["License"] = licensematch;
					// Priority is the row's position in the sorted list, not the stored
					// PLUGININDEX; a skipped plugin leaves a gap, e.g. positions 0 and 2 if
					// position 1 was skipped.
					dr["Priority"] = i;
					dr["VSAPI"] = vsapienabled;
					dr["UpImg"] = "";
					dr["DownImg"] = "";

					//Disable them all if it is installed but not protecting
					if(!enabled && !scanInternal)
                    {
						// The leading '-' is a marker that grdRules_ItemDataBound removes after
						// greying the row; it applies when both gateway and internal scanning are
						// off.
						dr["Status"] = "-" + dr["Status"];
					}

					dt.Rows.Add(dr);					
				}
				plugin.Close();
			}			
			// The table is saved before binding so that Apply and the move handlers can rebind or
			// modify it on later postbacks.
			StoreDataTable(dt);
			Rebind(dt);
			vsePlugins.Close();
			vseRules.Close();
		}

		private void StoreDataTable(System.Data.DataTable dt)
		{
			// The "dt" key is shared with GetDataTable; the table must stay serializable for
			// ViewState.
			ViewState["dt"] = dt;
		}
		private void Rebind(System.Data.DataTable dt)
		{
			grdRules.DataSource = dt;
			grdRules.DataBind();
		}

		private void LoadJavascript()
		{
			// The script embeds the server controls' client ids, so it is rebuilt on every
			// request. validateInput requires a whole number from 1 to 5 while the stop-scanning
			// box is checked, e.g. "2.5" or "7" are rejected with an alert, and otherwise silently
			// resets an invalid value to 5. checkDisabled walks the rows of the 'control2' table
			// from the second row, matching each row's third input against the vseengineshidden
			// entry for that row. If no row with an enabled engine is unchecked, it asks the user
			// to confirm and sets disableisprotection to '1'.
			string scripts = "<script language=\"javascript\" type=\"text/javascript\">\r\n\r\n" +
		            "function setEnabled()\r\n" + 
		            "{\r\n\t" +
					"var thresholdbox = document.getElementById(\"" + this.txtScanThreshold.ClientID + "\");\t\r\n\t" +
					"var thresholdenabled = document.getElementById(\"" + this.chkStopScanning.ClientID + "\");\r\n\t" +
					"var stopscanengine = document.getElementById(\"" + this.chkStopScanEngine.ClientID + "\");\r\n\t" +
					"EnableDisableControl(thresholdbox, thresholdenabled.checked);\r\n\t" +
					"EnableDisableControl(stopscanengine, thresholdenabled.checked);\r\n\t" +
					"var labels = document.getElementsByTagName('label');\r\n\t" +
					"for (i=0; i<labels.length; i++)\r\n\t" +
					"{\r\n\t\t" +
						"if (labels[i].htmlFor == 'chkStopScanEngine')\r\n\t\t\t" +
						"EnableDisableControl(labels[i], thresholdenabled.checked);\r\n\t" +
					"}\r\n" +
				"}\r\n" +
			"function enableAll()\r\n" +
			"{\r\n\t" +
				"var stopscanengine = document.getElementById(\"" + this.chkStopScanning.ClientID + "\");\r\n\t" +
				"var thresholdbox = document.getElementById(\"" + this.txtScanThreshold.ClientID + "\");\r\n\t" +
				"EnableDisableControl(thresholdbox, true);\r\n\t" +
				"EnableDisableControl(stopscanengine, true);\r\n" +
			"}\r\n\r\n" +
		
			"function validateInput()\r\n" +
			"{\r\n\t" +
				"var thresholdbox = document.getElementById(\"" + this.txtScanThreshold.ClientID + "\");\r\n\t" +
				"var thresholdenabled = document.getElementById(\"" + this.chkStopScanning.ClientID + "\");\r\n\r\n\t" +
				"if (thresholdenabled.checked)\r\n\t" +
				"{\r\n\t\t"  +
					"thresholdbox.value = trm(thresholdbox.value)\r\n\t\t" +
					
                    "if (thresholdbox.value < 1 || thresholdbox.value > 5 || isNaN(thresholdbox.value) || thresholdbox.value.indexOf('.')!=-1)\r\n\t\t" +
					"{\r\n\t\t\t" +
						"alert('"+this.strProvider.GetString("/VirusscanList_aspx.ThresholdValue")+"');\r\n\t\t\t"+
						"return false;\r\n\t\t"+
					"}\r\n\t"+
				"}\r\n\t"+
				"else\r\n\t"+
				"{\r\n\t\t"+
					"if (thresholdbox.value < 1 || thresholdbox.value > 5 || isNaN(thresholdbox.value) || thresholdbox.value.indexOf('.')!=-1)\r\n\t\t"+
					"{\r\n\t\t\t"+
						"thresholdbox.value = 5;\r\n\t\t"+
					"}\r\n\t"+
				"}\r\n\t"+
				"enableAll();\r\n\t" +
				"return true;\r\n"+		
			"}\r\n\r\n\r\n\r\n"+		


			"function downloadNotify()\r\n"+
			"{\r\n\t"+
				"alert('"+strProvider.GetString("/VirusscanListUpdates_ascx.DownloadNotifyAlert")+"');\r\n\r\n\t"+
				"return true;\r\n"+
			"}\r\n\r\n"+

			"function checkEnabled()\r\n"+
			"{\r\n\t" +
			   "var hiddenvalue = document.getElementById('vsedatahidden');\r\n\t"+
			   "if (hiddenvalue.value=='disabled;')\r\n\t" +
				"{\r\n\t\t" +
					"alert('" + strProvider.GetString("/VirusscanListUpdates_ascx.CheckEnabled") + "');\r\n\t\t" +
					"return false;\r\n\t" +
				"}\r\n\t" +
				"else\r\n\t" +
				"{\r\n\t\t" +
					"return true;\r\n\t" +
				"}\r\n" +
			"}\r\n\r\n" +

			"function checkDisabled()\r\n" +
			"{\r\n\t" +
				"var ishidden = document.getElementById(\"" + this.vsedatahidden.ClientID + "\");\r\n\t" +
				"var vsehidden = document.getElementById(\"" + this.vseengineshidden.ClientID + "\");\r\n\t" +
				"vsearray = vsehidden.value.split(';');\r\n\t" +
				"var controltable = document.getElementById('control2');\r\n\t" +
				"var controlrows = controltable.getElementsByTagName('tr');\r\n\t" +
				"var disabledflag = false;\r\n\t" +
				"for (var i = 1; i<controlrows.length; i++)\r\n\t" +
				"{\r\n\t\t" +
					"var inputs = controlrows[i].getElementsByTagName('input');\r\n\t\t" +
					"if (inputs[2].checked == false && vsearray[i-1]=='enabled')\r\n\t\t" +
					"{\r\n\t\t\t" +
						"disabledflag = true;\r\n\t\t" +
					"}\r\n\t" +
				"}\r\n\t" +
				"if (disabledflag==false)\r\n\t" +
				"{\r\n\t\t" +
					"if(confirm('" + this.strProvider.GetString("/VirusscanList_aspx.DisableInformation") + "'))\r\n\t\t" +
					"{\r\n\t\t\t" +
						"var disableis = document.getElementById('disableisprotection');\r\n\t\t\t" +
						"disableis.value='1'\r\n\t\t\t" +
						"return true;\r\n\t\t" +
					"}\r\n\t\t" +
					"else\r\n\t\t" +
					"{\r\n\t\t\t" +
						"return false;\r\n\t\t" +
					"}\r\n\t" +
				"}\r\n" +
			"}\r\n\r\n</script>";
			// Registered under the key "js" for this page type, so a second registration in the
			// same request would be ignored.
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "js", scripts);

		}

		private System.Data.DataTable GetDataTable()
		{
			// Returns the table saved by StoreDataTable, or null if nothing was saved in this
			// page's ViewState.
			System.Data.DataTable dt = (System.Data.DataTable)ViewState["dt"];
			return dt;
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				// A localization failure is traced and rethrown, so the page does not render with
				// missing column headers.
				Localize();
			}

			catch(Exception x)
			{
				System.Diagnostics.Trace.WriteLine("VSList Localize Exception: " + x.ToString(), "ConfigurationUI");
				throw x;
			}

			LoadJavascript();
			string expirymessage = "";
			// A false license result disables the whole multipage, which Apply and the AJAX
			// handler then treat as a cancel.
			if(!MasterClass.GetPageLicenseInfo(ref expirymessage,FeatureType.EmailSecurityOnly, strProvider))
			{
				this.RadMultiPage1.Enabled = false;
			}
			if(expirymessage.Length>0)
			{
				lblExpiry.Text = expirymessage;
				lblExpiry.Visible = true;
			}

			// Apply first runs the client validateInput; returning false stops the postback.
			btnApply.Attributes.Add("onclick","return(validateInput());");

			// The threshold controls are filled only on first load so that user changes posted
			// with Apply are not overwritten before btnApply_Click reads them.
			if (!Page.IsPostBack)
			{
				configurationService = MasterClass.GetConfigurationServiceInstance();
				IRule vseRule = configurationService.Read(string.Format("{0}{1}{2}{3}", "Rule://", "vse", "/", "vse"));
				chkStopScanning.Checked = Convert.ToBoolean(vseRule.GetValue("ENABLED"));
				chkStopScanEngine.Checked = Convert.ToBoolean(vseRule.GetValue("STOPSCANENGINE"));
				txtScanThreshold.Text = (vseRule.GetValue("SCANTHRESHOLD")).ToString();
				vseRule.Close();
			}
			
			// Runs on every request, postbacks included, so the ViewState table is refreshed
			// before the click and AJAX handlers run.
			LoadEnginesFromDB();
            //Check to see if the page is not enabled - if so then there is no more to be done
            if(this.RadMultiPage1.Enabled)
            { 
                // Checked only while the page is still enabled; a disabled plugin group disables
                // the page and shows the feature-not-enabled message in the expiry label.
                bool PluginEnabled = MasterClass.IsPluginGroupEnabled(GroupedPlugin.EmailSecurity);
                if( !PluginEnabled )
                {
                    this.RadMultiPage1.Enabled = PluginEnabled;
                    this.lblExpiry.Text = MasterClass.GetFeatureNotEnabledMessage(strProvider);
                    this.lblExpiry.Visible = true;
                }                    
            }

			//Get centralization settings
			if (!Page.IsPostBack)
			{
				CentralizationObj CentSets = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
				
				// The synchronization banner appears only when a multi-node setup is active and
				// antivirus configuration sync is on.
				if (CentSets.MultiNodeSetup.Status != MultiNodeStatus.Disabled && CentSets.ConfigurationSync.IsAvConfigurationEnabled)
				{
					lblSync.Text = MasterClass.GetInfoBubbleStart() +
                        string.Format(strProvider.GetString("centralizedConfigurationMessage"), "<img src='../../Img/feature_synced.gif' style='width:12px' />&nbsp;") + 
						MasterClass.GetBubbleEnd() + "<br/>";
					lblSync.Visible = true;
				}
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// Redirecting to the same path discards any unsaved edits and starts a fresh first
			// load.
			this.Page.Response.Redirect(Request.FilePath);
		}

		private void btnApply_Click(object sender, System.EventArgs e)
		{
			// A page disabled for licensing does not save; it behaves like Cancel.
			if(!this.RadMultiPage1.Enabled)
			{
				btnCancel_Click(sender,e);
				return;
			}
			configurationService = MasterClass.GetConfigurationServiceInstance();
			IRule vseRule = configurationService.Read(string.Format("{0}{1}{2}{3}", "Rule://", "vse", "/", "vse"));
			// The text is converted without a range check, so the 1–5 limit depends on client
			// validation; non-numeric text throws here before anything is written.
			int x = Convert.ToInt32(txtScanThreshold.Text);
			vseRule.SetValue("ENABLED", chkStopScanning.Checked);
			vseRule.SetValue("STOPSCANENGINE", chkStopScanEngine.Checked);
			vseRule.SetValue("SCANTHRESHOLD", x);
			configurationService.Write(vseRule, false);
			vseRule.Close();

			lblSaved.Text = strProvider.GetString("settingsSaved");
			lblSaved.Visible = true;

			// Rebinds from the stored table, since the grid is not reloaded from configuration in
			// this handler.
			this.Rebind(this.GetDataTable());			
            // The same three values just written are passed to the remoting helper after the
            // configuration write.
            VirusScanList virusScanList = new VirusScanList();
            virusScanList.Enabled = chkStopScanning.Checked;
            virusScanList.StopScanEngine = chkStopScanEngine.Checked;
            virusScanList.ScanThreshold = x;

			MasterClass.GetRemotingHelperInstance().SetVirusScanList(virusScanList);
		}
		/// <summary>
		/// Header items are skipped; each data row gets arrow images whose onClick calls MoveUp or
		/// MoveDown with the row index.
		/// </summary>
		protected void grdRules_ItemDataBound(object sender, GridItemEventArgs e)
		{
			if(e.Item.GetType()!=typeof(GridHeaderItem))
			{
				int i = e.Item.RowIndex;
				GridDataItem item = e.Item as GridDataItem;
				//Store the clientid for the javascript controller
				if (item != null)
				{
					//Gray out the ones that are not licensed and enabled
					if (item["Status"].Text[0]=='-')
					{
						e.Item.Style.Add("background", "lightgray");
						item["Status"].Text = item["Status"].Text.Substring(1);
					}

					item["Priority"].Style.Add("text-align","center");

					Image im = new Image();
					// Ids such as imgUp0 and imgDown0 are unique per row because they include the
					// row index.
					im.ID= "imgUp" + i;
					im.ImageUrl = "~/img/arrow_up.gif";
					im.Attributes.Add("onClick","MoveUp('"+ i + "')");
					im.Style.Add("cursor","pointer");
					item["UpImg"].Controls.Add(im);
			
					Image im2 = new Image();
					im2.ID= "imgDown" + i;
					im2.ImageUrl = "~/img/arrow_down.gif";
					im2.Attributes.Add("onClick","MoveDown('"+ i + "')");
					im2.Style.Add("cursor","pointer");
					item["DownImg"].Controls.Add(im2);
				}
			}
		}
		 
		
		protected void grdRules_DataBound(object sender, EventArgs e)
		{

		}
		
		/// <summary>
		/// e.Argument is "MoveUp" or "MoveDown" followed by a number. A disabled page redirects
		/// like Cancel, and any failure during a move is traced and the grid is reloaded from
		/// configuration.
		/// </summary>
		private void radAjaxManager_AjaxRequest(object sender, AjaxRequestEventArgs e)
		{
			if(!this.RadMultiPage1.Enabled)
			{
				btnCancel_Click(sender,e);
				return;
			}
			//Deserialise the arrow and row information and move it up
			if (e.Argument.Substring(0,6)=="MoveUp")
			{
				try 
				{
					int rowindex = int.Parse(e.Argument.Replace("MoveUp",""));
					//Each row has two img controls so we need the rowindex/2 - 1
					int itemrowindex = rowindex/2 - 1;
					DataTable dt = GetDataTable();	
					// Row 0 has no row above it, so moving it up only rebinds.
					if (itemrowindex>0)
					{
						//Get the row that we are moving
						DataRow currentrow = dt.Rows[itemrowindex];
						int currentprior = Convert.ToInt32(currentrow["Priority"]);
						//Get the priority that we are moving
						DataRow priorrow = dt.Rows[itemrowindex-1];
						int priorprior = Convert.ToInt32(priorrow["Priority"]);

						
						// The two rows are rebuilt as new rows. Example with rows [A,B,C], moving
						// C (row 2): removing C and inserting C' at 1 gives [A,C',B]; removing row
						// 2 and inserting B' there gives [A,C',B']. C' gets C's priority minus one
						// and B' gets B's priority plus one.
						DataRow dr = dt.NewRow();
						//Copy the row that is being moved into the row before it
						//without the priority					
						dr["Image"] = currentrow["Image"];
						dr["RuleString"] = currentrow["RuleString"];
						dr["Virus Scanning Engine"] = currentrow["Virus Scanning Engine"];
						dr["ID"] = currentrow["ID"];
						dr["Status"] = currentrow["Status"];
						dr["License"] = currentrow["License"];
						dr["Priority"] = currentprior-1;
						dr["VSAPI"] = currentrow["VSAPI"];
						dr["UpImg"] = currentrow["UpImg"];
						dr["DownImg"] = currentrow["DownImg"];
						dt.Rows.RemoveAt(itemrowindex);
						dt.Rows.InsertAt(dr,itemrowindex-1);
						
						//Copy the priorrow into the row after it with priority
						DataRow dr2 = dt.NewRow();
						dr2["Image"] = priorrow["Image"];
						dr2["RuleString"] = priorrow["RuleString"];
						dr2["Virus Scanning Engine"] = priorrow["Virus Scanning Engine"];
						dr2["ID"] = priorrow["ID"];
						dr2["Status"] = priorrow["Status"];
						dr2["License"] = priorrow["License"];
                        dr2["Priority"] = priorprior+1;
						dr2["VSAPI"] = priorrow["VSAPI"];
						dr2["UpImg"] = priorrow["UpImg"];
						dr2["DownImg"] = priorrow["DownImg"];
						dt.Rows.RemoveAt(itemrowindex);
						dt.Rows.InsertAt(dr2,itemrowindex);

						// The moved row's escaped rule id is persisted first; the table is stored
						// in ViewState only if that save does not throw.
						object rule = dr["RuleString"];
						SaveMoveUpToDB(rule.ToString());
						StoreDataTable(dt);						
					}
					this.Rebind(dt);
				}
				catch(Exception x)
				{
					System.Diagnostics.Trace.WriteLine("Error: radAjaxManager_AjaxRequest - Move up - " + x.ToString(), "ConfigurationUI");
					LoadEnginesFromDB();
				}
			}

					//Deserialise the arrow and row information and move it down
			else if (e.Argument.Substring(0,8)=="MoveDown")
			{
				try 
				{
					int rowindex = int.Parse(e.Argument.Replace("MoveDown",""));
					//Each row has two img controls so we need the rowindex/2 - 1
					int itemrowindex = rowindex/2 - 1;
					DataTable dt = GetDataTable();
					// The last row cannot move down, so in that case the handler only rebinds.
					if (itemrowindex<dt.Rows.Count-1)
					{
						//Get the row that we are moving
						DataRow currentrow = dt.Rows[itemrowindex];
						int currentprior = Convert.ToInt32(currentrow["Priority"]);

						//Get the priority that we are moving
						DataRow priorrow = dt.Rows[itemrowindex+1];
						int priorprior = Convert.ToInt32(priorrow["Priority"]);
						
						// With rows [A,B,C], moving A (row 0): removing A and inserting A' at 1
						// gives [B,A',C]; removing row 0 and inserting B' there gives [B',A',C].
						// A' gets A's priority plus one and B' gets B's priority minus one.
						DataRow dr = dt.NewRow();
						//Copy the row that is being moved into the row before it
						//without the priority
						dr["Image"] = currentrow["Image"];
						dr["RuleString"] = currentrow["RuleString"];
						dr["Virus Scanning Engine"] = currentrow["Virus Scanning Engine"];
						dr["ID"] = currentrow["ID"];
						dr["Status"] = currentrow["Status"];
						dr["License"] = currentrow["License"];
						dr["Priority"] = currentprior+1;
						dr["VSAPI"] = currentrow["VSAPI"];
						dr["UpImg"] = currentrow["UpImg"];
						dr["DownImg"] = currentrow["DownImg"];
						dt.Rows.RemoveAt(itemrowindex);
						dt.Rows.InsertAt(dr,itemrowindex+1);
						
						//Copy the priorrow into the row after it with priority
						DataRow dr2 = dt.NewRow();
						dr2["Image"] = priorrow["Image"];
						dr2["RuleString"] = priorrow["RuleString"];
						dr2["Virus Scanning Engine"] = priorrow["Virus Scanning Engine"];
						dr2["ID"] = priorrow["ID"];
						dr2["Status"] = priorrow["Status"];
						dr2["License"] = priorrow["License"];
                        dr2["Priority"] = priorprior-1;
						dr2["VSAPI"] = priorrow["VSAPI"];
						dr2["UpImg"] = priorrow["UpImg"];
						dr2["DownImg"] = priorrow["DownImg"];
						dt.Rows.RemoveAt(itemrowindex);
						dt.Rows.InsertAt(dr2,itemrowindex);

						// Same order as the move-up path: configuration is saved first, then the
						// updated table is kept in ViewState.
						object rule = dr["RuleString"];
						SaveMoveDownToDB(rule.ToString());
						StoreDataTable(dt);                        
					}
					this.Rebind(dt);
				}
				catch(Exception x)
				{
					System.Diagnostics.Trace.WriteLine("Error: radAjaxManager_AjaxRequest - Move down - " + x.ToString(), "ConfigurationUI");
					LoadEnginesFromDB();
				}
			}
		}
        #region Web Form Designer generated code
		/// <summary>
		/// The handler wiring in InitializeComponent must happen before base.OnInit so that Load,
		/// the button clicks and AjaxRequest reach this page's methods.
		/// </summary>
		protected override void OnInit(EventArgs e)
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
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			((System.ComponentModel.ISupportInitialize)(this.strProvider)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.strProvider)).EndInit();
			this.Load += new System.EventHandler(this.Page_Load);
			this.radAjaxManager.AjaxRequest += new Telerik.Web.UI.RadAjaxControl.AjaxRequestDelegate(this.radAjaxManager_AjaxRequest);

		}
		#endregion
	}

}

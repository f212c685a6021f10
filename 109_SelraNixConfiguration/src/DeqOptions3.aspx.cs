/*
 * Edits one decompression-engine rule, chosen by the deqrule query value, through a tab strip
 * whose pages hold TabPage controls. On the first load, Page_Load removes the tabs that do not
 * apply to that rule. propSheetView_LoadingSettings then reads the stored rule into a DEQInfo and
 * hands that one object to each remaining tab's InitPage. On Apply, the tabs fill a fresh DEQInfo
 * in turn through SavePage. SaveSettings writes the result back to the configuration service and,
 * when multi-node setup is active, queues the change for the other nodes, and the page then
 * redirects to the list page.
 */
namespace SelraNix.Configuration
{
	#region Using Directives
	using System;
	using System.Diagnostics;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Configuration;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Web.UI;
	using MEC.ConfigurationServices;
	using System.Text;
	using System.Text.RegularExpressions;
	using MailEssentials.ControlLists;
	using MEC.Configuration.Base.ContentFilteringRules;
	using MEC.Configuration.Base;
	using System.Linq;

	#endregion

	public class DeqOptions3 : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label	expiry_label;
		protected System.Web.UI.HtmlControls.HtmlInputHidden folderhidden;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hiddenDeqRule;
	
		protected System.Web.UI.WebControls.Button			BTNApply;
		protected System.Web.UI.WebControls.Button			BTNCancel;
		protected System.Web.UI.WebControls.Label			lblError;
		protected System.Web.UI.WebControls.Panel			PN_Space;
		protected Telerik.Web.UI.RadTabStrip				RadTabStrip1;
		protected Telerik.Web.UI.RadMultiPage				RadMultiPage1;
		protected Telerik.Web.UI.RadPageView				PageView1;
		protected DeqOptions31								pv1;
		protected Telerik.Web.UI.RadPageView				Pageview2;
		protected DeqOptions32								Pv2;
		protected Telerik.Web.UI.RadPageView				Pageview3;
		protected SelraNix.Configuration.Deqactions	Pv3;
		protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;


		/// <summary>
		/// Rule number from the deqrule query value, parsed on every request; it picks the rule
		/// path read and written through m_cs and indexes the caption array in
		/// propSheetView_LoadingSettings, so it must be between 0 and 6 when settings are loaded.
		/// </summary>
		private int ruleId;

		//ConfigurationService
		public ConfigurationService m_cs;
		

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Lets SQL Server Compact run inside ASP.NET, which it refuses by default; the flag is
			// set before the configuration services are fetched below.
			AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
			// Each caption is localized only when its tab still exists; the lookup is repeated for
			// the assignment.
			if (RadTabStrip1.Tabs.FindTabByValue("tbGen1", true) != null)
			 	((Telerik.Web.UI.ControlItem)RadTabStrip1.Tabs.FindTabByValue("tbGen1", true)).Text = StringsProvider1.GetString("/DeqOptions_aspx.tbGen1");
			if (RadTabStrip1.Tabs.FindTabByValue("tbGen2", true) != null)
			 	((Telerik.Web.UI.ControlItem)RadTabStrip1.Tabs.FindTabByValue("tbGen2", true)).Text = StringsProvider1.GetString("/DeqOptions_aspx.tbGen2");
			if (RadTabStrip1.Tabs.FindTabByValue("tblAct", true) != null)
			 	((Telerik.Web.UI.ControlItem)RadTabStrip1.Tabs.FindTabByValue("tblAct", true)).Text = StringsProvider1.GetString("/DeqOptions_aspx.tblAct");

			//Get ConfigurationService
			m_cs = MasterClass.GetConfigurationServiceInstance();
			MEC.Configuration.Base.IRemotingHelper rh = MasterClass.GetRemotingHelperInstance();
			//License	
			string strModuleInfo = "";	

			// A failed license check disables the whole multipage but the page still loads;
			// strModuleInfo can be filled either way and is then shown as an expiry notice.
			if (!MasterClass.GetPageLicenseInfo(ref strModuleInfo, FeatureType.Any, StringsProvider1))
				RadMultiPage1.Enabled = false;

			if (strModuleInfo.Length > 0)
			{
				expiry_label.Text = strModuleInfo;
				expiry_label.Visible = true;
			}

			folderhidden.Value = rh.GetProductFolder();

			// Convert.ToInt32 gives 0 for a missing deqrule value and throws for non-numeric text.
			ruleId = Convert.ToInt32(Request.QueryString["deqrule"]);

			// Tab trimming by rule: 1 keeps the second and action tabs, 2 keeps the first and
			// action tabs, 3 to 5 keep the second and action tabs, 6 and above keep only the
			// second tab, and 0 keeps all three. Each removal is guarded by a lookup, so an absent
			// tab is skipped.
			if (ruleId == 1)
			{
				if (this.RadTabStrip1.MultiPage.FindPageViewByID("PageView1") != null)
					this.RadTabStrip1.MultiPage.PageViews.Remove(this.RadTabStrip1.MultiPage.FindPageViewByID("PageView1"));
				if (this.RadTabStrip1.Tabs.FindTabByValue("tbGen1") != null)
					this.RadTabStrip1.Tabs.Remove(this.RadTabStrip1.Tabs.FindTabByValue("tbGen1"));
			}

			if (ruleId == 2)
			{
				if (this.RadTabStrip1.MultiPage.FindPageViewByID("Pageview2") != null)
					this.RadTabStrip1.MultiPage.PageViews.Remove(this.RadTabStrip1.MultiPage.FindPageViewByID("Pageview2"));
				if (this.RadTabStrip1.Tabs.FindTabByValue("tbGen2") != null)
					this.RadTabStrip1.Tabs.Remove(this.RadTabStrip1.Tabs.FindTabByValue("tbGen2"));
			}

			if (ruleId > 2)
			{
				if (this.RadTabStrip1.MultiPage.FindPageViewByID("PageView1") != null)
					this.RadTabStrip1.MultiPage.PageViews.Remove(this.RadTabStrip1.MultiPage.FindPageViewByID("PageView1"));
				if (this.RadTabStrip1.Tabs.FindTabByValue("tbGen1") != null)
					this.RadTabStrip1.Tabs.Remove(this.RadTabStrip1.Tabs.FindTabByValue("tbGen1"));
			}

			// For rules above 5 the first tab was already removed by the block above, so those
			// guards find nothing and only the removal of the action tab has effect here.
			if (ruleId > 5)
			{
				if (this.RadTabStrip1.MultiPage.FindPageViewByID("PageView1") != null)
					this.RadTabStrip1.MultiPage.PageViews.Remove(this.RadTabStrip1.MultiPage.FindPageViewByID("PageView1"));
				if (this.RadTabStrip1.Tabs.FindTabByValue("tbGen1") != null)
					this.RadTabStrip1.Tabs.Remove(this.RadTabStrip1.Tabs.FindTabByValue("tbGen1"));

				if (this.RadTabStrip1.MultiPage.FindPageViewByID("Pageview3") != null)
					this.RadTabStrip1.MultiPage.PageViews.Remove(this.RadTabStrip1.MultiPage.FindPageViewByID("Pageview3"));
				if (this.RadTabStrip1.Tabs.FindTabByValue("tblAct") != null)
					this.RadTabStrip1.Tabs.Remove(this.RadTabStrip1.Tabs.FindTabByValue("tblAct"));

				if (!Page.IsPostBack)
					this.RadTabStrip1.Align = Telerik.Web.UI.TabStripAlign.Left;
			}
			// The rule number is echoed to the client, where the second tab's checkInput script
			// reads it to apply the 2047 limit for rule 4.
			hiddenDeqRule.Value = ruleId.ToString();
			
			

			// Settings are pushed into the tabs only on the first request; on postbacks the
			// controls keep their posted values, which SavePage reads. Index 0 selects whichever
			// tab comes first after trimming.
			if (!Page.IsPostBack)
			{
				propSheetView_LoadingSettings(null, null);
				RadTabStrip1.SelectedIndex = 0; //pv1
				RadTabStrip1.MultiPage.SelectedIndex = 0; //pv1				
			}

			// The Apply button posts back only when the client checkInput function, registered by
			// the tab pages, returns true.
			this.BTNApply.Attributes.Add("onclick", "return(checkInput());");
		}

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
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			// 
			// StringsProvider1
			// 
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();

		}

		// ______________________________________________ standard events _______________________________________________________________
		private void propSheetView_LoadingSettings(object sender, EventArgs e) 
		{
			// Indexed by ruleId: 0 is empty, 1 to 5 are the captions for the password-protected,
			// corrupted, recursive, uncompressed-size and file-count rules, and 6 is the
			// attachment and content filtering caption. A ruleId above 6 throws
			// IndexOutOfRangeException here. The second tab compares against these same strings to
			// choose which field it edits.
			string[] rulestrings=new string[7]{"", StringsProvider1.GetString("/Decompression_aspx.grdDataPassWordProtected"), 
												  StringsProvider1.GetString("/Decompression_aspx.grdDataCorruptedArchives"), 
												  StringsProvider1.GetString("/Decompression_aspx.grdDataRecursive"), 
												  StringsProvider1.GetString("/Decompression_aspx.grdDataUncompressed"), 
												  StringsProvider1.GetString("/Decompression_aspx.grdDataAmountOfFiles"),
												  StringsProvider1.GetString("/DeqOptions_aspx.AttAndContFilRules")};

			DEQInfo pageInfo=new DEQInfo();
			// Stored values are read before rulestring is set, and this single DEQInfo instance is
			// shared by every tab.
			GetCurrentState(ref pageInfo);
			pageInfo.rulestring=rulestrings[ruleId];
			foreach (Telerik.Web.UI.RadPageView pv in this.RadTabStrip1.MultiPage.PageViews)
			{
		        // Only direct children of each page view are checked, so a TabPage nested deeper
		        // would not be initialized.
		        for(int i=0; i < pv.Controls.Count; i++)
				{
					System.Web.UI.Control c = pv.Controls[i];
					if (c is TabPage) 
					{
						TabPage tp=(TabPage)c;
						tp.InitPage("",pageInfo,Page.IsPostBack);
					}
				}
			}
		}

		// ______________________________________________ private helpers _______________________________________________________________

		
		private void GetCurrentState(ref DEQInfo deqInfo)
		{
			
			IRule rule = null;
			
			// Access read-only rules
			try
			{
				rule = m_cs.Read("Rule://deq/<" + ruleId.ToString() + ">");
			}
			catch (Exception ex)
			{
				// Read failures are traced and the user is sent to the error page; Redirect with
				// endResponse true ends the request, so the code below does not run with a null
				// rule.
				System.Diagnostics.Trace.WriteLine("error:" + Request.FilePath + "- Could not access Configuration Services, " + ex.Message, "ConfigurationUI");
				Page.Response.Redirect("error.aspx?id=1", true);
			}
			string s_enabled=rule.GetValue("ENABLERULE").ToString();
			// ENABLERULE is compared as text, so a stored boolean true and the value -1 both count
			// as enabled; anything else, such as 0 or False, disables.
			if (s_enabled == "True" || s_enabled == "-1" /*legacy check*/ ) 
			{
				deqInfo.enabled=true;
			}
			else
			{
				deqInfo.enabled=false;
			}
			// Each value is converted with no fallback, so a stored value that cannot be converted
			// throws.
			deqInfo.actiontype=Convert.ToInt32(rule.GetValue("ACTIONTYPE"));
			deqInfo.notifyuser=Convert.ToBoolean(rule.GetValue("NOTIFYUSER"));
			deqInfo.comprfiles=Convert.ToInt32(rule.GetValue("MAXCOMPRFILES"));
			deqInfo.recursivefiles=Convert.ToInt32(rule.GetValue("MAXRECURSION"));
			deqInfo.sizeoffiles=Convert.ToInt32(rule.GetValue("MAXARCHIVESIZE"));
			deqInfo.logoccurrence=Convert.ToBoolean(rule.GetValue("LOG"));
			deqInfo.logfile=rule.GetValue("LOGFILE").ToString();
		    deqInfo.notifyadmin=Convert.ToBoolean(rule.GetValue("NOTIFYMANAGER"));
            deqInfo.isAutoSantize = Convert.ToBoolean(rule.GetValue("AUTOSANITIZE"));
			deqInfo.isExclusionsEnabled = Convert.ToBoolean(rule.GetValue("ENABLEEXCLUSIONS"));

			// Exclusions are appended, one ENTRY value per index, to whatever list deqInfo already
			// holds; nothing is cleared first.
			IRuleValueList rvl = rule.GetValueEx("EXCLUSIONS");;
			for (int i = 0; i < rvl.Count; i++)
			{
				deqInfo.exclusions.Add(rvl.GetValue("ENTRY", i).ToString());
			}

			// Both handles are closed after reading; SaveSettings opens its own.
			rvl.Close();
			rule.Close();
		}

		private void propSheetView_SavingSettings(object sender, EventArgs e) 
		{
			// Starts from an empty DEQInfo, and each tab receives the object returned by the
			// previous one. Tabs later in page-view order overwrite fields set by earlier ones,
			// and fields that no tab sets keep their DEQInfo defaults.
			DEQInfo pageInfo=new DEQInfo();
			foreach (Telerik.Web.UI.RadPageView pv in this.RadTabStrip1.MultiPage.PageViews)
			{
		        for(int i=0; i < pv.Controls.Count; i++)
				{
					System.Web.UI.Control c = pv.Controls[i];
					if (c is TabPage) 
					{
						TabPage tp=(TabPage)c;
						pageInfo=(DEQInfo)tp.SavePage(pageInfo);
					}
				}
			}
			// Saving happens before the redirect, because RedirectToList ends the request.
			SaveSettings(pageInfo);
			RedirectToList();
		}
		
		private void SaveSettings(DEQInfo deqInfo) 
		{
			// The stored state is read before anything is written, so the old exclusion list can
			// be compared with the new one for the multi-node update.
			DEQInfo oldInfo = new DEQInfo();
			GetCurrentState(ref oldInfo);

			IRule rule = null;

			rule = m_cs.Read("Rule://deq/<" + ruleId.ToString() + ">");
			// The stored limits are kept so that the multi-node payload carries the effective
			// values when a limit is left unchanged below.
			int maxCompressFiles = Convert.ToInt32(rule.GetValue("MAXCOMPRFILES"));
			int maxRecursion = Convert.ToInt32(rule.GetValue("MAXRECURSION"));
			int maxArcSize = Convert.ToInt32(rule.GetValue("MAXARCHIVESIZE"));

			rule.SetValue("ENABLERULE",deqInfo.enabled);
			rule.SetValue("ACTIONTYPE",deqInfo.actiontype);
			rule.SetValue("NOTIFYUSER",deqInfo.notifyuser);
			rule.SetValue("NOTIFYMANAGER",deqInfo.notifyadmin);
			rule.SetValue("LOG",deqInfo.logoccurrence);
			rule.SetValue("LOGFILE",deqInfo.logfile);
            rule.SetValue("AUTOSANITIZE",deqInfo.isAutoSantize);
			// A value of -1 means the tabs supplied no value for this limit, so the stored one is
			// kept. For example, with comprfiles -1 and a stored MAXCOMPRFILES of 50, nothing is
			// written and 50 is sent to the other nodes.
			if (deqInfo.comprfiles != -1)
			{
				rule.SetValue("MAXCOMPRFILES", deqInfo.comprfiles);
				maxCompressFiles = deqInfo.comprfiles;
			}

			if (deqInfo.recursivefiles != -1)
			{
				rule.SetValue("MAXRECURSION", deqInfo.recursivefiles);
				maxRecursion = deqInfo.recursivefiles;
			}

			if (deqInfo.sizeoffiles != -1)
			{
				rule.SetValue("MAXARCHIVESIZE", deqInfo.sizeoffiles);
				maxArcSize = deqInfo.sizeoffiles;
			}

			rule.SetValue("ENABLEEXCLUSIONS", deqInfo.isExclusionsEnabled);

			// The exclusion list is replaced wholesale. Index 0 is deleted count times, since each
			// deletion shifts the remaining entries down, and then the new entries are added in
			// order.
			IRuleValueList rvl = rule.GetValueEx("EXCLUSIONS");
			int count = rvl.Count;
			for (int j = 0; j < count; j++)
			{
				rvl.DeleteValue(0);
			}
			for (int i = 0; i < deqInfo.exclusions.Count; i++)
			{
				rvl.AddValue("ENTRY", deqInfo.exclusions[i].ToString()); 
			}
			rule.SetValueEx("EXCLUSIONS", rvl);
			rvl.Close();

			// The rule is persisted before the multi-node handling, which reads its values back
			// from this same rule object.
			m_cs.Write(rule, false);


			// Replication runs only when multi-node setup is not disabled. BLOCK and MOVETOFOLDER
			// are sent as stored, because this page does not edit them.
			if (MasterClass.GetRemotingHelperInstance().GetCentralizationSettings().MultiNodeSetup.Status != MultiNodeStatus.Disabled)
			{
				string displayName = rule.GetValue("DISPLAYNAME").ToString();

				//We send everything regardless of what changed since it is much easier to overwrite everything
				var newRuleValues = new DecompressionEngine()
				{	ActionType = Convert.ToInt32(rule.GetValue("ACTIONTYPE")),
					AutoSanitize = Convert.ToBoolean(rule.GetValue("AUTOSANITIZE")),
					Block = Convert.ToBoolean(rule.GetValue("BLOCK")),
					DisplayName = displayName,
					Enabled = deqInfo.enabled,
					EnableExclusions = deqInfo.isExclusionsEnabled,
					Log = Convert.ToBoolean(rule.GetValue("LOG")),
					LogFile = rule.GetValue("LOGFILE").ToString(),
					MaxArchiveSize = maxArcSize,
					MaxCompressFiles = maxCompressFiles,
					MaxRecursion = maxRecursion,
					MoveToFolder = rule.GetValue("MOVETOFOLDER").ToString(),
					NotifyManager = Convert.ToBoolean(rule.GetValue("NOTIFYMANAGER")),
					NotifyUser = Convert.ToBoolean(rule.GetValue("NOTIFYUSER")),
				};
				CMultiNodeHandler.AddEntry(newRuleValues, Module.DEQRule, MultiNodeAction.Overwrite);

				//Special case of exclusions since we need to delete specific ones only, we also don't overwrite exclusions for rules
				List<string> deletedExclusions = oldInfo.exclusions.Where(oldExlusion => deqInfo.exclusions.Contains(oldExlusion) == false).ToList();
				// Exclusions are diffed rather than overwritten. With old {a, b} and new {b, c}, a
				// is queued for deletion, c for addition, and b is sent neither way. The
				// comparison is exact, case-sensitive string equality.
				List<string> addedExclusions = deqInfo.exclusions.Where(newExlusion => oldInfo.exclusions.Contains(newExlusion) == false).ToList();


				foreach(string entry in addedExclusions)
				{
					//Hardcoded Add
					CMultiNodeHandler.AddEntry(new DEExclusion() {Entry = entry, RuleDisplayName = displayName }, Module.DEQRuleException, MultiNodeAction.Add);
				}


				foreach (string entry in deletedExclusions)
				{
					//Hardcoded Delete
					CMultiNodeHandler.AddEntry(new DEExclusion() { Entry = entry, RuleDisplayName = displayName }, Module.DEQRuleException, MultiNodeAction.Delete);
				}
			}



			// Closed only after the multi-node payload has read its values from it.
			rule.Close();

			lblError.Visible = true;
			lblError.Text=StringsProvider1.GetString("settingsSaved");
		}

		private void RedirectToList()
		{
			string oldText="deqoptions";
			string newText="decompression";
			// Case-insensitive replacement of every occurrence in the current path; for example,
			// /cfg/DeqOptions3.aspx becomes /cfg/decompression3.aspx.
			string newResult=Regex.Replace(Request.FilePath,oldText,newText,RegexOptions.IgnoreCase);
			Page.Response.Redirect(newResult,true);
		}

        // ______________________________________________ Standard events _______________________________________________________________
        private void propSheetView_Canceling(object sender, EventArgs e)
        {
            RedirectToList();
        }

        protected void BTNApply_Click(object sender, EventArgs e)
        {
            propSheetView_SavingSettings(null, null);
        }

        protected void BTNCancel_Click(object sender, EventArgs e)
        {
            propSheetView_Canceling(null, null);
        }
    }
}

/*
 * Builds a tabbed settings page whose tab pages all load from and save into one shared settings
 * object. On the first request it localizes the tab titles, removes the tab and page-view pairs
 * that do not apply to this install, fills every tab page from the stored state read by
 * GetCurrentState, and marks synced tabs with an icon. Apply passes one SharedSettingsObj through
 * every tab page's SavePage in order. SaveSettings then writes configuration rules and remote
 * settings, reloads all pages from stored state, and puts the user back on the tab they were
 * viewing. Cancel reloads the page, which discards unsaved edits.
 */
using System;
using System.Web;
using System.Collections;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using System.Collections.Generic;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
    /// <summary>
    /// Summary description for General3.
    /// </summary>
    public class General3 : System.Web.UI.Page
    {
        #region Declarations
        /// <summary>
        /// Configuration service used to read and write rules. Page_Load assigns it on every
        /// request, and SetDisplayTabs fetches it again if it is still null.
        /// </summary>
        public ConfigurationService m_cs;
        /// <summary>
        /// Remote helper used for the install type, SMTP servers, cluster state, the domain list,
        /// local users and proxy string encryption.
        /// </summary>
        public IRemotingHelper serverClass;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
        /// <summary>
        /// SaveSettings starts a binding change only when this field posts back "yes" and the
        /// cluster is not active.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden bindingchanged;
        protected System.Web.UI.WebControls.Label expiry_label;
        protected System.Web.UI.WebControls.Label sync_label;
        /// <summary>
        /// GetCurrentState writes "1" or "0" here from the cluster state. The registered script's
        /// checkactivenode reads it to choose between a restart confirm and an alert.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden activenode;
        protected System.Web.UI.WebControls.Button BTNApply;
        protected System.Web.UI.WebControls.Button BTNCancel;
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.WebControls.Panel PN_Space;
        protected RadTabStrip RadTabStrip1;
        /// <summary>
        /// These page view IDs, with their mixed casing, are the exact strings that SetDisplayTabs
        /// and GetPageViewIdForTabValue pass to FindPageViewByID.
        /// </summary>
        protected RadPageView PageView1;
        protected RadPageView Pageview2;
        protected RadPageView Pageview3;
        protected RadPageView Pageview4;
        protected RadPageView Pageview5;
        protected RadPageView Pageview6;
        protected RadMultiPage RadMultiPage1;
        #endregion
		#region Page events

        /// <summary>
        /// Runs on every request. The warning script and the service handles are set up each time.
        /// Tab text, tab removal, settings loading and sync markers run only on the first request,
        /// so postbacks do not rebuild them here.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            // Register button warning scripts
            registerButtonWarningScripts();

            serverClass = MasterClass.GetRemotingHelperInstance();
            m_cs = MasterClass.GetConfigurationServiceInstance();

            if (!this.Page.IsPostBack)
            {
                // Tabs are found by Value with a recursive search. The null check skips any tab
                // that is absent from the markup.
                if(RadTabStrip1.Tabs.FindTabByValue("tbGen",true) != null)
                RadTabStrip1.Tabs.FindTabByValue("tbGen", true).Text = StringsProvider1.GetString("/general_aspx.Tab0");
                
                if (RadTabStrip1.Tabs.FindTabByValue("tbUp", true) != null)
                RadTabStrip1.Tabs.FindTabByValue("tbUp", true).Text = StringsProvider1.GetString("/general_aspx.Tab1");

                if (RadTabStrip1.Tabs.FindTabByValue("tbLd", true) != null)
                RadTabStrip1.Tabs.FindTabByValue("tbLd", true).Text = StringsProvider1.GetString("/general_aspx.Tab2");

                if (RadTabStrip1.Tabs.FindTabByValue("tbBind", true) != null)
                RadTabStrip1.Tabs.FindTabByValue("tbBind", true).Text = StringsProvider1.GetString("/general_aspx.Tab3");

                if (RadTabStrip1.Tabs.FindTabByValue("tbUm", true) != null)
                RadTabStrip1.Tabs.FindTabByValue("tbUm", true).Text = StringsProvider1.GetString("/general_aspx.Tab4");

                if (RadTabStrip1.Tabs.FindTabByValue("tbMs365", true) != null)
                RadTabStrip1.Tabs.FindTabByValue("tbMs365", true).Text = StringsProvider1.GetString("/general_aspx.TabMs365");

                // Removal runs before PropSheetViewLoadingSettings, so InitPage is called only on
                // page views that remain.
                SetDisplayTabs();
            }

            if (!this.Page.IsPostBack)
            {
                // A plain call with null sender and args; it reads the stored state once and gives
                // it to every remaining tab page.
                PropSheetViewLoadingSettings(null, null);
                // Selects the first tab and the first page view together so the strip and the
                // multipage start aligned.
                RadTabStrip1.SelectedIndex = 0;
                RadTabStrip1.MultiPage.SelectedIndex = 0;

                // Check to see if page is part of a configuration set
                // and display information in label_sync_warning if necessary
                CentralizationObj centralizationSettings = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
                // Sync notices appear only when the multi-node status is anything other than
                // NotApplicable.
                if (centralizationSettings.MultiNodeSetup.Status != MultiNodeStatus.NotApplicable)
                {
                    if (centralizationSettings.ConfigurationSync.IsGeneralSettingsEnabled || centralizationSettings.ConfigurationSync.IsLocalDomainsEnabled)
                    {
                        // The localized message's {0} placeholder receives the sync icon markup,
                        // and the whole text is wrapped in the info bubble start and end.
                        sync_label.Text = MasterClass.GetInfoBubbleStart() +
                             String.Format(StringsProvider1.GetString("centralizedConfigurationSomeMessage"),
                            "<img src='../../Img/feature_synced.gif' style='width:12px' />&nbsp;") + MasterClass.GetBubbleEnd() + "<br/>";
                        sync_label.Visible = true;
                    }

                    //Get Required tabs to update Sync Icon
                    RadTab tabGeneral = RadTabStrip1.Tabs.FindTabByValue("tbGen", true);
                    RadTab tabUpdates = RadTabStrip1.Tabs.FindTabByValue("tbUp", true);
                    RadTab tabLocalDomains = RadTabStrip1.Tabs.FindTabByValue("tbLd", true);



                    // General settings sync marks two tabs, General and Updates. Local domains
                    // sync below marks only the Local Domains tab.
                    if (centralizationSettings.ConfigurationSync.IsGeneralSettingsEnabled)
                    {
                        if (tabGeneral != null)
                        {
                            // Appends the icon after the already localized title. For example, a
                            // title "General" becomes "General <img .../>". This runs only on the
                            // first request, so the icon is not appended twice.
                            tabGeneral.Text = string.Format("{0} <img src='../../Img/feature_synced.gif' style='width:12px'/>", RadTabStrip1.Tabs.FindTabByValue("tbGen", true).Text);
                        }

                        if (tabUpdates != null)
                        {
                            tabUpdates.Text = string.Format("{0} <img src='../../Img/feature_synced.gif' style='width:12px'/>", RadTabStrip1.Tabs.FindTabByValue("tbUp", true).Text);
                        }
                    }

                    if (centralizationSettings.ConfigurationSync.IsLocalDomainsEnabled)
                    {
                        if (tabLocalDomains != null)
                        {
                            tabLocalDomains.Text = string.Format("{0} <img src='../../Img/feature_synced.gif' style='width:12px'/>", RadTabStrip1.Tabs.FindTabByValue("tbLd", true).Text);
                        }
                    }
                }
            }
        }

        #endregion
        #region OnInit and InitializeComponent
        /// <summary>
        /// InitializeComponent runs before base.OnInit, so the Load and button handlers are
        /// attached before those events fire.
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
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();

            this.BTNApply.Click += new System.EventHandler(this.BTNApply_Click);
            this.BTNCancel.Click += new System.EventHandler(this.BTNCancel_Click);
            this.Load += new System.EventHandler(this.Page_Load);
		}
        #endregion
        #region Save_Events
        /// <summary>
        /// Clears the message label first, so the label afterwards shows only what this save
        /// produced. It then saves and restores the selected tab, because saving can call
        /// SetDisplayTabs, and its removals shift tab and page-view positions.
        /// </summary>
        void BTNApply_Click(object sender, System.EventArgs e)
        {
            this.lblError.Text = string.Empty;
            MasterClass.LogDebug("Starting Saving");

            // Lưu lại tên tab đang chọn hiện tại (theo Value)
            string currentTabValue = null;
            // If reading the selection fails, currentTabValue stays null and the restore step is
            // skipped.
            try
            {
                if (RadTabStrip1 != null && RadTabStrip1.SelectedTab != null)
                {
                    currentTabValue = RadTabStrip1.SelectedTab.Value;
                }
            }
            catch { }

            // Collects values from every tab page and, if no page threw, writes them and reloads
            // all pages.
            PropSheetViewSavingSettings(null, null);

            // Khôi phục lại tab đang chọn trước khi ghi
            try
            {
                if (RadTabStrip1 != null && !string.IsNullOrEmpty(currentTabValue))
                {
                    var tab = RadTabStrip1.Tabs.FindTabByValue(currentTabValue, true);
                    if (tab != null)
                    {
                        // Đánh dấu tab được chọn
                        tab.Selected = true;

                        // Hiển thị PageView tương ứng với tab theo ID gốc
                        if (RadTabStrip1.MultiPage != null)
                        {
                            // Looks up the page view by ID rather than by position, because
                            // removals change positions. For example, the value tbLd gives
                            // Pageview3, and that view's current index in PageViews is selected.
                            string pageViewId = GetPageViewIdForTabValue(currentTabValue);
                            if (!string.IsNullOrEmpty(pageViewId))
                            {
                                var pageView = RadTabStrip1.MultiPage.FindPageViewByID(pageViewId);
                                if (pageView != null)
                                {
                                    RadTabStrip1.MultiPage.SelectedIndex = RadTabStrip1.MultiPage.PageViews.IndexOf(pageView);
                                }
                            }
                            else
                            {
                                // Fallback an toàn nếu Value mới chưa được ánh xạ ID
                                int idx = RadTabStrip1.Tabs.IndexOf(tab);
                                // For a value with no mapping, the tab's own index is used, but
                                // only when a page view exists at that index.
                                if (idx >= 0 && idx < RadTabStrip1.MultiPage.PageViews.Count)
                                {
                                    RadTabStrip1.MultiPage.SelectedIndex = idx;
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        // Ánh xạ Value tab hiện tại (rename-safe) sang ID của RadPageView gốc
        private static string GetPageViewIdForTabValue(string tabValue)
        {
            // Returns the page view ID paired with each known tab value. Any other value returns
            // null, which sends the caller to the index fallback.
            switch (tabValue)
            {
                case "tbGen":
                    return "PageView1"; // Mặc định cũ khi không rename
                case "tbUp":
                    return "Pageview2";
                case "tbLd":
                    return "Pageview3";
                case "tbBind":
                    return "Pageview4";
                case "tbUm":
                    return "Pageview5";
                case "tbMs365":
                    return "Pageview6";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Removes the tab and page-view pairs that do not apply. It runs on the first load, and
        /// again during save when MODEXCH exceeds 2. Each removal checks for presence first, so a
        /// repeat call where the items are already gone changes nothing.
        /// </summary>
        private void SetDisplayTabs()
        {

            // Logs the page view count before any removal.
            MasterClass.LogDebug("RadTabStrip1.MultiPage.PageViews.Count: "
                + RadTabStrip1.MultiPage.PageViews.Count);
            try
            {

                if (serverClass == null)
                {
                    serverClass = MasterClass.GetRemotingHelperInstance();
                }

                if (m_cs == null)
                {
                    m_cs = MasterClass.GetConfigurationServiceInstance();
                }

                // Non-controlled environment // hide the unmanaged domains tab & page
                if (serverClass.GetInstallType() != "ADO")
                {
                    // The tab and its page view are removed together, which keeps the strip and
                    // the multipage paired one to one.
                    if (RadTabStrip1.Tabs.FindTabByValue("tbUm", true) != null)
                        RadTabStrip1.Tabs.Remove(RadTabStrip1.Tabs.FindTabByValue("tbUm", true));

                    if (RadTabStrip1.MultiPage.FindPageViewByID("Pageview5") != null)
                        RadTabStrip1.MultiPage.PageViews.Remove(RadTabStrip1.MultiPage.FindPageViewByID("Pageview5"));
                }

                // Non-controlled environment // hide the o365 tab & page
                if (serverClass.GetInstallType() != "ADO")
                {
                    if (RadTabStrip1.Tabs.FindTabByValue("tbMs365", true) != null)
                        RadTabStrip1.Tabs.Remove(RadTabStrip1.Tabs.FindTabByValue("tbMs365", true));

                    if (RadTabStrip1.MultiPage.FindPageViewByID("Pageview6") != null)
                        RadTabStrip1.MultiPage.PageViews.Remove(RadTabStrip1.MultiPage.FindPageViewByID("Pageview6"));
                }

                // Check which Exchange version ME is Integrated with - if not 2007 hide the SMTP binding tab
                IRule rbExchenv = m_cs.Read("Rule://exchenv/exchenv");
                // The cast requires the stored MODEXCH value to be a boxed int.
                int ExchangeEnvValue = (int)rbExchenv.GetValue("MODEXCH");
                rbExchenv.Close();

                // The binding tab and Pageview4 are removed when the helper reports
                // IsUsingGFIMESMTP, or when MODEXCH is above 2. For example, a value of 3 removes
                // them, while a value of 2 keeps them unless the first test is true.
                if (serverClass.IsUsingGFIMESMTP() || (ExchangeEnvValue > 2))
                {
                    if (RadTabStrip1.Tabs.FindTabByValue("tbBind", true) != null)
                        RadTabStrip1.Tabs.Remove(RadTabStrip1.Tabs.FindTabByValue("tbBind", true));

                    if (RadTabStrip1.MultiPage.FindPageViewByID("Pageview4") != null)
                        RadTabStrip1.MultiPage.PageViews.Remove(RadTabStrip1.MultiPage.FindPageViewByID("Pageview4"));
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and not rethrown. The remaining removals in the try block
                // are skipped, and the page keeps rendering.
                MasterClass.LogError("General.aspx SetDisplayTabs " + ex);
            }
        }

        /// <summary>
        /// Redirecting to this page's own path with endResponse true ends the request. The
        /// browser's new GET is not a postback, so Page_Load reloads the stored values.
        /// </summary>
        void BTNCancel_Click(object sender, System.EventArgs e)
        {
            Response.Redirect(Request.FilePath, true);
        }
        #endregion
        #region Reading and Saving of Configuration Settings
        /// <summary>
        /// Fills bdInfo from several configuration rules and remote helper calls, and returns true
        /// whenever it returns. If the general rule cannot be read, it logs the error and redirects
        /// to error.aspx with endResponse true, which ends the request before r is used.
        /// </summary>
        private bool GetCurrentState(ref SharedSettingsObj bdInfo)
        {
            IRule r = null;
            //Get the Config Obj for General
            try
            {
                r = m_cs.Read("Rule://general/<General>");
            }
            catch (Exception ex)
            {
                MasterClass.LogError(Request.FilePath + "- Could not access Configuration Services, " + ex);
                this.Page.Response.Redirect("error.aspx?id=1", true);
            }

            // Each value is converted directly, so a missing or null value for these keys would
            // throw here.
            bdInfo.AdministratorEmail = r.GetValue("MANAGEREMAIL").ToString();
            bdInfo.ProxyServer = r.GetValue("SMTPSERVER").ToString();
            bdInfo.ProxyPort = Convert.ToInt32(r.GetValue("SMTPPORT"));
            bdInfo.LocalDomains = serverClass.GetSharedSettingsDomainList();

            //Get the Config Obj for Updates
            IRule ru = m_cs.Read("Rule://autoupdate/<global>");
            IRuleValueList l = ru.GetValueEx("URLLIST");
            string strURLList = MasterClass.GetRemotingHelperInstance().GetServerConstant("URLLIST_SRV");
            string strURLList_Path = MasterClass.GetRemotingHelperInstance().GetServerConstant("URLLIST_PATH");

            for (int i = 0; i < l.Count; i++)
                bdInfo.ServerList.Add(strURLList + strURLList_Path);
            // The preferred site is stored and read as an integer.
            bdInfo.PreferredServer = Convert.ToInt32(ru.GetValue("PREFERREDSITE"));

			// Server Settings
			bdInfo.IsEnableProxy = Convert.ToBoolean(ru.GetValue("PROXYENABLED"));
            bdInfo.ProxyServer = ru.GetValue("PROXYSERVER").ToString();
            bdInfo.ProxyPort = Convert.ToInt32(ru.GetValue("PROXYPORT"));
            bdInfo.IsEnableProxyAuthentication = Convert.ToBoolean(ru.GetValue("PROXYAUTHENABLED"));
            string sUserName = ru.GetValue("PROXYUSER").ToString();
            // An empty stored user name skips decryption, so ProxyUsername keeps its default; the
            // password below follows the same rule.
            if (sUserName != "")
                bdInfo.ProxyUsername = serverClass.DecryptProxyString(sUserName);
            string sPassword = ru.GetValue("PROXYPW").ToString();
            if (sPassword != "")
                bdInfo.ProxyPassword = serverClass.DecryptProxyString(sPassword);
            ru.Close();//Close the opned rule.

			 //Get the Exchange Version - Must Check Binding Tab show SMTP Server instances get SMTP Servers from Core service
            IRule rbExchenv = m_cs.Read("Rule://exchenv/exchenv");
            // EnvValue is used below to decide whether activenode is set.
            int EnvValue = (int)rbExchenv.GetValue("MODEXCH");
            rbExchenv.Close();//Close the opned rule.
			 
            // Binding Part
            if (!serverClass.IsUsingGFIMESMTP())
            {
                // SMTP servers are listed only when IsUsingGFIMESMTP is false. Otherwise
                // SmtpServers keeps its default value.
                ArrayList sArrayList = serverClass.GetSmtpServers();
                bdInfo.SmtpServers = sArrayList;
            }
			
            // For Active Cluster - activenode = 1
            if (EnvValue <= 2)
            {
                // This runs only for MODEXCH values of 2 or less. For higher values, the hidden
                // field keeps the value it already had.
                if (serverClass.IsClusterActive)
                {
                    activenode.Value = "1";
                }
                else
                {
                    activenode.Value = "0";
                }
            }
            // The general rule r stays open until this read is done and is closed below.
            bdInfo.BindingInstance = Convert.ToInt32(r.GetValue("SMTPSVCINSTANCE"));
			
			 // Get API Settings            

			ArrayList arrList = new ArrayList();
			// VSAPIOptions is always this fixed list of four 1 values, in the order named by the
			// comments. It is not read from configuration.
			arrList.Add(1); // Proactive
			arrList.Add(1); // Background
			arrList.Add(1); // Outbound
			arrList.Add(1); // Quarantine 
			bdInfo.VSAPIOptions = arrList;
            
            // Get the Unmanaged Local users                

            string sInstallType1 = serverClass.GetInstallType(); 
            // Local users are loaded and sorted only for install type "ADO". For any other type,
            // LocalUsers keeps its default.
            if (sInstallType1 == "ADO")
            {
                bdInfo.LocalUsers = serverClass.GetLocalUsers();
                bdInfo.LocalUsers.Sort();
            }
		
            r.Close();//Close the opned rule.

            // The two enable flags come from the plugingroups rules. The remote helper then
            // receives the object by ref to fill in the rest.
            ScanningGroupsManagerObj sgManager = new ScanningGroupsManagerObj();

            IRule rAntiMalware = m_cs.Read("Rule://plugingroups/<AntiMalware>");
            sgManager.IsAntiMalwareEnabled = Convert.ToBoolean(rAntiMalware.GetValue("ENABLED"));
            rAntiMalware.Close();//Close the opned rule.

            IRule rAntiSpam = m_cs.Read("Rule://plugingroups/<ContentFiltering>");
            sgManager.IsContentFilteringEnabled  = Convert.ToBoolean(rAntiSpam.GetValue("ENABLED"));
			rAntiSpam.Close();//Close the opned rule.

            IRemotingHelper im = MasterClass.GetRemotingHelperInstance();
            im.GetScanningGroupsInfo(ref sgManager);
            bdInfo.SharedGroupsManager = sgManager;

            return true;
        }
        #endregion

        /// <summary>
        /// MergeArrayLists
        /// </summary>
        /// <param name="oldArray">The old array.</param>
        /// <param name="newArray">The new array.</param>
        /// <returns>The merged array.</returns>
        private Hashtable MergeArrayLists(List<SharedSettingsDomainsObj> oldArray, List<SharedSettingsDomainsObj> newArray)
        {
            // Prepare our tree view
            Hashtable resultMng = new Hashtable();
            List<SharedSettingsDomainsObj> resultAdd = new List<SharedSettingsDomainsObj>();
            ArrayList resultDel = new ArrayList();

            // Find items that were deleted
            int index = 0;
            // An old entry counts as kept when any new entry matches both its Description and its
            // Domain, compared through ToLower. A null Description or Domain would throw.
            foreach (SharedSettingsDomainsObj item1 in oldArray)
            {
                bool IsItemInArray = false;
                foreach (SharedSettingsDomainsObj item2 in newArray)
                {
                    if ((item2.Description.ToLower() == item1.Description.ToLower()) && (item2.Domain.ToLower() == item1.Domain.ToLower()))
                        IsItemInArray = true;
                }

                // Deleted positions are collected in ascending order. For example, old [a,b,c]
                // with new [a,c,d] gives deletedItems [1].
                if (IsItemInArray == false)
                    resultDel.Add(index);

                index++;
            }

            // Find items that were added
            index = 0;
            // The same match in reverse finds added entries. For example, old [a,b,c] with new
            // [a,c,d] gives addedItems [d].
            foreach (SharedSettingsDomainsObj item1 in newArray)
            {
                bool IsItemInArray = false;
                foreach (SharedSettingsDomainsObj item2 in oldArray)
                {
                    if ((item2.Description.ToLower() == item1.Description.ToLower()) && (item2.Domain.ToLower() == item1.Domain.ToLower()))
                        IsItemInArray = true;
                }

                if (IsItemInArray == false)
                    resultAdd.Add(item1);

                index++;
            }
            // These key strings must match the ones SaveSettings reads back.
            resultMng.Add("addedItems" , resultAdd);
            resultMng.Add("deletedItems", resultDel);

            return resultMng;
        }


        /// <summary>
        /// Writes the gathered settings in this order: the whole object to the remote helper, the
        /// admin email and the diffed local domain list, an optional binding change, local users,
        /// and the update and proxy rule. It then sets the result message, may disable VSAPI and
        /// the ews rule, writes the scanning group flags, and finally reloads every tab page from
        /// stored state.
        /// </summary>
        private void SaveSettings(SharedSettingsObj bdInfo)
        {
            // Read before SetSharedSettingsInfo, so the diff baseline is the domain list as it was
            // before this save.
            List<SharedSettingsDomainsObj> oldLocalDomains = serverClass.GetSharedSettingsDomainList();
            serverClass = MasterClass.GetRemotingHelperInstance();
            serverClass.SetSharedSettingsInfo(bdInfo);

            IRule g = m_cs.Read("Rule://general/<General>");
            g.SetValue("MANAGEREMAIL", bdInfo.AdministratorEmail);

            // Local domains
            IRuleValueList ld = g.GetValueEx("LOCALDOMAIN");
            int iOrg = ld.Count;

            // Deleted positions index into oldLocalDomains but are applied to the LOCALDOMAIN
            // value list, so both must list the domains in the same order.
            Hashtable result = MergeArrayLists(oldLocalDomains, bdInfo.LocalDomains);
            ArrayList deletedItems = (ArrayList)result["deletedItems"];
            List<SharedSettingsDomainsObj> addedItems = (List<SharedSettingsDomainsObj>)result["addedItems"];
            
            // Remove ones that you need
            for (int i = deletedItems.Count - 1; i > -1; i--)
            {
                // Deleting from the highest index down keeps lower indexes valid. For example,
                // deleting positions 1 and 3 in ascending order would shift the entry at 3 to 2
                // after 1 is removed.
                ld.DeleteValue(Convert.ToInt32(deletedItems[i]));
            }

            // Add the ones that you need
            foreach (SharedSettingsDomainsObj item in addedItems)
            {
                // Only the Domain is written to the rule; the Description is not stored here.
                ld.AddValue("LOCALDOMAIN", item.Domain);
            }

            // The edited value list is set back into the rule, and Write then stores the rule.
            g.SetValueEx("LOCALDOMAIN", ld);

            m_cs.Write(g, false);
           
            bool bVal = true;
            // bVal stays true when no binding change is attempted, so the normal saved message is
            // shown.
            if (bindingchanged.Value == "yes" && !serverClass.IsClusterActive)
            {
                 bVal = serverClass.ChangeBindingStarter(bdInfo.BindingInstance);

            }

            // Unmanaged local users handling
            string sInstallType = serverClass.GetInstallType(); 
            // Local users are written only for "ADO", which mirrors the read in GetCurrentState.
            if (sInstallType == "ADO")
                serverClass.SetLocalUsers(bdInfo.LocalUsers);

            ld.Close();
            g.Close();


            IRule ru = m_cs.Read("Rule://autoupdate/<global>");
            
            ru.SetValue("PREFERREDSITE", bdInfo.PreferredServer);
            ru.SetValue("PROXYENABLED", bdInfo.IsEnableProxy);
            ru.SetValue("PROXYSERVER", bdInfo.ProxyServer);
            ru.SetValue("PROXYPORT", bdInfo.ProxyPort);
            ru.SetValue("PROXYAUTHENABLED", bdInfo.IsEnableProxyAuthentication);
            // The user name is encrypted and written on every save. The password is written only
            // when it is non-null, so a null password keeps the stored one.
            ru.SetValue("PROXYUSER", serverClass.EncryptProxyString(bdInfo.ProxyUsername));

            if (bdInfo.ProxyPassword != null)
            {
                ru.SetValue("PROXYPW", serverClass.EncryptProxyString(bdInfo.ProxyPassword));
            }

            m_cs.Write(ru, false);
            ru.Close();

            // A false result from ChangeBindingStarter shows the binding-in-progress message
            // instead of settingsSaved.
            if (bVal == false)
            {
                this.lblError.Visible = true;
                this.lblError.Text = StringsProvider1.GetString("/general_aspx.BindingAlreadyProgress");// "Binding is ignored, wait until binding is completed.";
            }
            else
            {
                this.lblError.Visible = true;
                this.lblError.Text = StringsProvider1.GetString("settingsSaved");
            }

            IRemotingHelper remoteClass = MasterClass.GetRemotingHelperInstance();

            LicensingPageObj licenseInfo = remoteClass.GetLicensePageInfo();

            LicenseType currentLicenseType = licenseInfo.LicenseType;

            // If trial or paid license, also enable VSAPI (for anti-malware)
            if (currentLicenseType == LicenseType.Subscription || currentLicenseType == LicenseType.PerpetualNL ||
                (currentLicenseType == LicenseType.PerpetualAS && licenseInfo.EmailSecurityStatus == EngineLicenseStatus.Paid))
            {
                // This runs for Subscription, for PerpetualNL, or for PerpetualAS with paid email
                // security. The stored state is read again because bdInfo holds the UI values, and
                // comparing the two detects a switch from enabled to disabled. It must run before
                // the plugingroups rules are written below, or the stored flag would already equal
                // the new one.
                SharedSettingsObj currentSaveSettings = new SharedSettingsObj();
                GetCurrentState(ref currentSaveSettings);   // Get the settings saved in the core

                // bdInfo.SharedGroupsManager.IsAntiMalwareEnabled was calculated from the input UI
                // If anti-malware has been disabled while still enabled in the core
                if (bdInfo.SharedGroupsManager.IsAntiMalwareEnabled == false && currentSaveSettings.SharedGroupsManager.IsAntiMalwareEnabled)
                {
                    // Also set the API Settings to unregistered
                    if (remoteClass.IsThirdPartyVSAPIDLLRegistered() == false)
                    {
                        // VSAPI is switched off only when no third-party VSAPI DLL is registered.
                        VSAPIObj vsapiSettings = new VSAPIObj();
                        vsapiSettings.IsEnabled = false;
                        vsapiSettings.IsBackgroundScanningEnabled = false;
                        vsapiSettings.IsProactiveScanningEnabled = false;


                        remoteClass.SetVsapiOptions(vsapiSettings);
                        MasterClass.LogDebug("VSAPI unregistered");
                    }

                    // The ews rule is disabled whenever anti-malware is being turned off. The
                    // finally block closes the rule even if the write throws.
                    IRule rule = MasterClass.GetConfigurationServiceInstance().Read("Rule://ews/default");

                    try
                    {
                        rule.SetValue("ENABLED", false);
                        MasterClass.GetConfigurationServiceInstance().Write(rule, false);
                    }
                    finally
                    {
                        rule.Close();
                    }
                }
            }

            // The remote helper gets the scanning groups first, then both plugingroups rules are
            // updated from the same flags.
            remoteClass.SetScanningGroupsInfo(bdInfo.SharedGroupsManager);

                IRule r;
                r = m_cs.Read("Rule://plugingroups/<AntiMalware>");
                r.SetValue("ENABLED", bdInfo.SharedGroupsManager.IsAntiMalwareEnabled);
                m_cs.Write(r, false);
                r.Close();
                
                r = m_cs.Read("Rule://plugingroups/<ContentFiltering>");
                r.SetValue("ENABLED", bdInfo.SharedGroupsManager.IsContentFilteringEnabled);
                m_cs.Write(r, false);
                r.Close();

            if (String.IsNullOrEmpty(this.lblError.Text))
            {
                this.lblError.Visible = true;
                this.lblError.Text = StringsProvider1.GetString("settingsSaved");
            }

            // Reloads every tab page from what is now stored. This calls GetCurrentState again,
            // which also refreshes activenode.
            PropSheetViewLoadingSettings(null, null);            
        }


        /// <summary>
        /// Reads the stored state once and passes the same object to each TabPage that is a direct
        /// child of a page view; controls nested deeper are not reached. IsPostBack is passed
        /// through to InitPage.
        /// </summary>
        private void PropSheetViewLoadingSettings(object sender, System.EventArgs e)
        {
            MasterClass.LogDebug("PropSheetViewLoadingSettings");
            
            SharedSettingsObj curSettings = new SharedSettingsObj();
            GetCurrentState(ref curSettings);

            // Load Settings to all view pages on the current tab
            foreach (RadPageView pv in RadTabStrip1.MultiPage.PageViews)
            {
                for (int ctrlIndex = 0; ctrlIndex < pv.Controls.Count; ctrlIndex++)
                {
                    System.Web.UI.Control ctrl = pv.Controls[ctrlIndex];
                    if (ctrl is TabPage)
                    {
                        TabPage PropForm = (TabPage)ctrl;
                        PropForm.InitPage("", curSettings, IsPostBack);
                    }
                }
            }
        }

        /// <summary>
        /// Starts from an empty SharedSettingsObj and passes it through every TabPage's SavePage in
        /// page-view order; each call returns the object the next one receives. Any exception
        /// counts as a validation error: it is logged, nothing is saved, and the validation message
        /// is shown.
        /// </summary>
        private void PropSheetViewSavingSettings(object sender, System.EventArgs e)
        {
            MasterClass.LogDebug("PropSheetViewSavingSettings");

            SharedSettingsObj curSettings = new SharedSettingsObj();
            IRule r = m_cs.Read("Rule://exchenv/exchenv");
            int EnvValue = (int)r.GetValue("MODEXCH");
            r.Close();
            if (EnvValue > 2)
            {
                // On a postback the removals from the first request are not repeated, so this
                // removes the binding tab and page view again before saving.
                SetDisplayTabs();
            }
            bool bValidationError = false;
            
            try{
            
            int i = 0;
                MasterClass.LogDebug("Number of pages: " + RadTabStrip1.MultiPage.PageViews.Count);
                foreach (RadPageView pv in RadTabStrip1.MultiPage.PageViews)
                {
                    
                    MasterClass.LogDebug("Trying to Save tab index: " + i);
                    for (int ctrlIndex = 0; ctrlIndex < pv.Controls.Count; ctrlIndex++)
                    {
                        System.Web.UI.Control ctrl = pv.Controls[ctrlIndex];
                        if (ctrl is TabPage)
                        {
                            TabPage PropForm = (TabPage)ctrl;
                            // SavePage's result must be a SharedSettingsObj. Any other result
                            // makes the cast throw, which is treated as a validation error.
                            curSettings = (SharedSettingsObj)PropForm.SavePage(curSettings);
                        }
                    }
                    i++;
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogError("General.aspx save " + ex);
                bValidationError = true;
            }
            if (!bValidationError)
                SaveSettings(curSettings);
            

            // Validation Error Page                
            if (bValidationError)
            {
                this.lblError.Visible = true;
                this.lblError.Text = StringsProvider1.GetString("/general_aspx.ValidationError");
            }
        }
        /// <summary>
        /// Wires Apply to doApplyLogic, which needs validate2 to pass and then calls
        /// callWarningPopup('1'). With index '1', the submit proceeds if checkinstance throws or is
        /// not true. Otherwise, when activenode is not "1", a restart confirm decides, and when it
        /// is "1", an alert is shown and the submit proceeds.
        /// </summary>
        private void registerButtonWarningScripts()
        {
            BTNApply.Attributes.Add("onclick","return(doApplyLogic());");
            // Localized texts pass through JavaScriptStringEncode, so quotes in them cannot end
            // the single-quoted JavaScript literals.
            string script = "<SCRIPT type=\"text/javascript\"> \r" +
            "function callWarningPopup(buttonIndex) \r" +
            "{  \r" +
            " if (buttonIndex == '0')\r" +
            " {\r" +
            "           if (confirm('" + System.Web.HttpUtility.JavaScriptStringEncode(StringsProvider1.GetString("/general_aspx.jsAllItemsWillBeApproved")) + "')) \r" +
            "           {return true;} \r" +
            "           else \r" +
            "           {return false;}\r" +
            " }\r" +
            "var theInsatnce = null;try {theInsatnce = checkinstance(); } catch(e) {return true;}" +
            "\tif (theInsatnce!= null && theInsatnce == true)\r" +
            "\t{\r" +
            "\t\tif (checkactivenode() == false)\r" +
            "\t\t{\r" +
            "\t\t\tif (buttonIndex == '1')\r" +
            "\t\t\t{\r" +
            "\t\t\t\tif (confirm('" + System.Web.HttpUtility.JavaScriptStringEncode(StringsProvider1.GetString("/general_aspx.jsRestartingSMTPServer")) + "')) \r" +
            "\t\t\t\t\t{return true;} \r" +
            "\t\t\t\telse \r" +
            "\t\t\t\t\t{return false;}\r" +
            "\t\t\t}\r" +
            "\t\t}\r" +
            "\t\telse\t\t{\r" +
            "\t\t\talert('" + System.Web.HttpUtility.JavaScriptStringEncode(StringsProvider1.GetString("/general_aspx.jsAlertIssAdminService")) + "');\r" +
            "\t\t\treturn true;\t\t}\r" +
            "\t}\r" +
            "\telse\t{\r" +
            "\t\treturn true;\t}\r" +
            " return false;\r" +
            "}\r" +
            "function checkactivenode() { return document.getElementById('" + activenode.ClientID + "').value == '1'; }\r" +
            "function doApplyLogic() { return validate2() && callWarningPopup('1'); }\r" +
            "</SCRIPT>\r";

            if (!this.Page.ClientScript.IsClientScriptBlockRegistered("buttonWarningScripts"))
            {
                // RegisterStartupScript emits the block under the key buttonWarningScripts at the
                // end of the form.
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "buttonWarningScripts", script);
            }
        }
    }
}

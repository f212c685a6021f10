/*
 * The page lets an administrator turn reporting on or off and choose where reporting data is
 * stored: a Firebird file or a Microsoft SQL Server database. On first load it reads the stored
 * settings through the remoting helper, which sets the labels and one of the database radio
 * buttons. It then shows the matching panel and, for SQL, fills in the credentials and lists the
 * databases. Apply first writes the enable flag to the configuration service. It then builds a
 * settings object from the chosen panel, stores it only if the server validates it, and asks each
 * TabPage in the page views to save itself. The SQL password is read from ViewState at save time,
 * and ViewState only holds it after a database list has been fetched. Centralized reporting and
 * licence checks run on every request and can disable parts of the page.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Diagnostics;
using MEC.Configuration.Base;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
		/// <summary>
		/// Code-behind for the reporting database page; the Designer-style protected fields below
		/// are bound to the markup controls by name.
		/// </summary>
		public class reportingnew : System.Web.UI.Page
		{
            protected System.Web.UI.WebControls.Label expiry_label;
            protected System.Web.UI.WebControls.Button BtnApply;
            protected System.Web.UI.WebControls.Button BTN_Cancel;
            protected System.Web.UI.WebControls.Label LBL_Saved;
            protected System.Web.UI.WebControls.Label LBL_Message;
            protected Telerik.Web.UI.RadTabStrip tsTabStrip;
            protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
            protected Telerik.Web.UI.RadPageView pvExploit;
            protected System.Web.UI.WebControls.Label PrefixContainer;
            protected System.Web.UI.WebControls.Label LBL_Desc;
            protected System.Web.UI.WebControls.CheckBox CHK_Enable;
            protected System.Web.UI.WebControls.Label LBL_CurrDbFS;
            protected System.Web.UI.WebControls.Label LBL_CurrDbType;
            protected System.Web.UI.WebControls.Label LBL_CurrDbTypeSet;
            protected System.Web.UI.WebControls.Label LBL_CurrDbLoc;
            protected System.Web.UI.WebControls.Label LBL_CurrDbLocSet;
            protected System.Web.UI.WebControls.Label LBL_NewDbFS;
            protected System.Web.UI.WebControls.Literal LtDbType;
            protected System.Web.UI.WebControls.RadioButton RB_Firebird;
            protected System.Web.UI.WebControls.RadioButton RB_SQL;
            protected System.Web.UI.WebControls.Panel Panel1;
            protected System.Web.UI.WebControls.Literal LtMsSqlSerReporting;
            /// <summary>
            /// LBL_SQLServer and LBL_SqlServerText are the pair of radio buttons that choose
            /// between the DDL_Servers list and the typed server in TXB_ManualServer;
            /// SetRBControls, Button2_Click and SaveSettings all branch on which one is checked.
            /// </summary>
            protected System.Web.UI.WebControls.RadioButton LBL_SQLServer;
            protected System.Web.UI.WebControls.DropDownList DDL_Servers;
            protected System.Web.UI.WebControls.RadioButton LBL_SqlServerText;
            protected System.Web.UI.WebControls.TextBox TXB_ManualServer;
            protected System.Web.UI.WebControls.Label LBL_SQLUser;
            protected System.Web.UI.WebControls.TextBox TXB_SqlUser;
            protected System.Web.UI.WebControls.Label LBL_SQLPassword;
            protected System.Web.UI.WebControls.TextBox TXB_SqlPw;
            protected System.Web.UI.WebControls.Button BTN_DbRefresh;
            protected System.Web.UI.WebControls.Label LBL_SQLDatabase;
            protected System.Web.UI.WebControls.DropDownList DDL_Databases;
            protected System.Web.UI.WebControls.Label LBL_SQLServerOld;
            protected System.Web.UI.WebControls.Label LBL_SQLServerTextOld;
            protected System.Web.UI.WebControls.Panel Panel2;
            protected System.Web.UI.WebControls.Literal LtMsAReporting;
            protected System.Web.UI.WebControls.Label lblFirebirdNote;
            protected System.Web.UI.WebControls.Label LBL_FirebirdFile;
            protected System.Web.UI.WebControls.TextBox TXB_FileLocation;
            protected System.Web.UI.WebControls.Label SuffixContainer;
            protected Telerik.Web.UI.RadPageView rpvAutoPurge;
            /// <summary>
            /// The auto-purge user control sits in its own page view; SaveOtherTabsSettings reaches
            /// it only if it is a TabPage placed directly inside that view.
            /// </summary>
            protected reportAutoPurge reportAutoPurge1;
            /// <summary>
            /// Supplies every localized string on the page; OnInit initializes it before any
            /// handler calls GetString.
            /// </summary>
            protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

            /// <summary>
            /// Remoting helper used to read, validate and store reporting settings, list SQL
            /// servers and databases, and decrypt the stored password; it is fetched again on every
            /// Page_Load.
            /// </summary>
            private IRemotingHelper serverClass;
            /// <summary>
            /// Configuration service that holds the general rule with the ENABLEREPORTS flag; it is
            /// read on first load and written by SaveSettings.
            /// </summary>
            private MEC.ConfigurationServices.ConfigurationService m_cs;

			/// <summary>
			/// A new page instance is created for each request, so both service references are
			/// fetched before anything else uses them, on postbacks too.
			/// </summary>
			protected void Page_Load(object sender, System.EventArgs e)
            {
                LBL_Message.Visible = false;

                m_cs = MasterClass.GetConfigurationServiceInstance();
                serverClass = MasterClass.GetRemotingHelperInstance();

                PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/reportingnew_aspx.Title"), "~/Img/reporting_database.gif");
                SuffixContainer.Text = MasterClass.getLowContainer();

                // The client click returns the result of validateInput, so a false result cancels
                // the postback and BtnApplyClick never runs.
                BtnApply.Attributes.Add("onclick", "return(validateInput());");

                // UpdateLabels must run before SetControls, because SetControls decides which
                // panel to show from RB_Firebird.Checked, which UpdateLabels sets.
                if (!this.Page.IsPostBack)
                {
                    UpdateLabels();
                    SetControls();
                }

                string expirymessage;
                MEC.ConfigurationServices.IRule MyRule;

                // If the enable flag cannot be read, the error is only logged and the checkbox
                // keeps its markup default. Credentials are prefilled only when the stored type
                // selected the SQL button.
                if (!this.IsPostBack)
                {
                    try
                    {
                        MyRule = m_cs.Read("Rule://general/<General>");
                        CHK_Enable.Checked = Convert.ToBoolean(MyRule.GetValue("ENABLEREPORTS"));
                    }
                    catch (Exception exc)
                    {
                        MasterClass.LogError(" in getting reporting function state. " + exc);
                    }
                    if (RB_SQL.Checked == true)
                    {
                        LoadSettings();
                    }
                }

                // This check runs on every request. When reporting is applied centrally and the
                // connection is alive, it links to the central host and locks the auto-purge view
                // and both database type buttons.
                CentralizationObj centralizationObj = MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
                if (centralizationObj.ReportingSettings.Status == CentralizationStatus.apply && MasterClass.GetRemotingHelperInstance().IsQuarAndReportingConnectionAlive)
                {
                    // HostURL fills both the link target prefix and the visible link text.
                    string hostName = string.Format("<a href='{0}/pages/default.aspx?page=MailSecurity/reportingnew.aspx' target='_blank' style='color:black'>{0}</a>", centralizationObj.ReportingSettings.HostURL);
                    expiry_label.Text = MasterClass.GetInfoBubbleStart() + string.Format(StringsProvider1.GetString("/UserCommunicationReport_aspx.CentralizedReportingMessage"), hostName) + MasterClass.GetBubbleEnd() + "<br/>";
                    expiry_label.Visible = true;
                    rpvAutoPurge.Enabled = RB_SQL.Enabled = RB_Firebird.Enabled = false;
                }

                // If the licence check fails, the whole multi-page is disabled, and BtnApplyClick
                // then saves nothing. A non-empty expiry message replaces any centralization text
                // already placed in expiry_label.
                expirymessage = "";
                if (!MasterClass.GetPageLicenseInfo(ref expirymessage, FeatureType.Any /*Either Firebird or SQL*/, StringsProvider1))
                {
                    RadMultiPage1.Enabled = false;
                }
                if (expirymessage.Length > 0)
                {
                    expiry_label.Text = expirymessage;
                    expiry_label.Visible = true;
                }
                // The tab titles are localized on every request; each lookup is done twice, and
                // the null check keeps a missing tab from throwing.
                if (tsTabStrip.Tabs.FindTabByValue("tbRep", true) != null)
                {
                    tsTabStrip.Tabs.FindTabByValue("tbRep", true).Text = StringsProvider1.GetString("/reportingnew_aspx.tbRep");
                }
                if (tsTabStrip.Tabs.FindTabByValue("tbAutPurg", true) != null)
                {
                    tsTabStrip.Tabs.FindTabByValue("tbAutPurg", true).Text = StringsProvider1.GetString("/reportingnew_aspx.tbAutPurg");
                }
            }

            /// <summary>
            /// Every type other than Firebird is shown as SQL. The location is shown as server
            /// backslash database, for example server DBHOST and database Reports give
            /// DBHOST\Reports.
            /// </summary>
            private void UpdateLabels()
            {
                ReportingConfigurationObj currObj = serverClass.GetReportingSettings();
                if (currObj.ReportingDatabaseType == ReportingDatabaseType.Firebird)
                {
                    LBL_CurrDbTypeSet.Text = StringsProvider1.GetString("/reportingnew_aspx.Firebird");
                    LBL_CurrDbLocSet.Text = currObj.FirebirdPath;
                    RB_Firebird.Checked = true;
                }
                else
                {
                    LBL_CurrDbTypeSet.Text = StringsProvider1.GetString("/reportingnew_aspx.MsSql");
                    LBL_CurrDbLocSet.Text = currObj.SQLServer + "\\" + currObj.Database;
                    RB_SQL.Checked = true;
                }
                // The Firebird path is always copied into its text box, so switching to Firebird
                // shows the stored path even when SQL is active.
                TXB_FileLocation.Text = currObj.FirebirdPath;
            }

            /// <summary>
            /// Each call resets the server choice to the drop-down option and shows exactly one
            /// panel. If listing servers fails, the error is swallowed and the list stays empty.
            /// </summary>
            private void SetControls()
            {
                LBL_SQLServer.Checked = true;
                Panel1.Visible = !RB_Firebird.Checked;
                Panel2.Visible = RB_Firebird.Checked;

                if (Panel1.Visible == true)
                {
                    //Load the local SQL server
                    try
                    {
                        DDL_Servers.DataSource = serverClass.GetSqlServers();
                        DDL_Servers.DataBind();
                    }
                    catch
                    { }
                }
            }

            protected void RB_Firebird_CheckedChanged(object sender, System.EventArgs e)
            {
                SetControls();
            }

            /// <summary>
            /// Unlike the Firebird handler, switching to SQL also prefills credentials and reloads
            /// the database list.
            /// </summary>
            protected void RB_SQL_CheckedChanged(object sender, System.EventArgs e)
            {
                SetControls();
                LoadSettings();
            }

            protected void DDL_Servers_SelectedIndexChanged(object sender, System.EventArgs e)
            {

            }

            /// <summary>
            /// The four fields are concatenated only to test whether any of them is non-empty; null
            /// values format as empty, so a settings object with none of them set leaves the SQL
            /// fields untouched.
            /// </summary>
            private void LoadSettings()
            {
                ReportingConfigurationObj obj = serverClass.GetReportingSettings();
                string testStr = string.Format("{0}{1}{2}{3}", obj.SQLServer, obj.Database, obj.SQLUser, obj.SQLPassword);
                if (testStr.Length > 0)
                {

                    TXB_SqlUser.Text = obj.SQLUser;
                    TXB_SqlPw.Text = serverClass.SimpleDecrypt(obj.SQLPassword);
                    // The value attribute puts the decrypted text into the rendered input; a
                    // TextBox in password mode would otherwise render it empty.
                    TXB_SqlPw.Attributes.Add("value", TXB_SqlPw.Text);
                    // A stored server name switches to the manual-entry option, so the database
                    // list below is fetched from that typed server, not from the drop-down.
                    if (obj.SQLServer != "")
                    {
                        LBL_SQLServer.Checked = false;
                        LBL_SqlServerText.Checked = true;
                        TXB_ManualServer.Text = obj.SQLServer;
                    }
                    // The click handler ignores its arguments, so it is called directly here. It
                    // lists the databases and stores the password in ViewState for SaveSettings.
                    Button2_Click(null, null);
                    // Setting SelectedValue to a name that is not in the list throws; the catch
                    // leaves the list's default selection.
                    try
                    {
                        if (obj.Database != "")
                        {
                            DDL_Databases.SelectedValue = obj.Database;
                        }
                    }
                    catch { }
                }
            }

            /// <summary>
            /// Returns true only after the server has validated and stored the new settings. The
            /// enable flag is written first, so it is saved even when the database part then fails.
            /// Any exception ends in the same could-not-connect message and a false result.
            /// </summary>
            private bool SaveSettings(ref ReportingConfigurationObj dbSettings)
            {
                try
                {
                    try
                    {
                        MEC.ConfigurationServices.IRule MyRule;

                        //Save the current state of Enable or Disable Reporting functionality.

                        MyRule = m_cs.Read("Rule://general/<General>");
                        MyRule.SetValue("ENABLEREPORTS", CHK_Enable.Checked);
                        m_cs.Write(MyRule, false);
                        dbSettings.IsEnabled = CHK_Enable.Checked;

                        // The flag goes both into the general rule and to the server, and
                        // dbSettings carries it into the stored reporting settings.
                        serverClass.SetReportingEnabled(dbSettings.IsEnabled);
                    }
                    catch (Exception excep)
                    {
                        MasterClass.LogError("Could not access Configuration Services, " + excep);
                        throw;
                    }

                    // Firebird or SQl
                    if (RB_Firebird.Checked == true)
                    {
                        //Save settings of Firebird
                        dbSettings.ReportingDatabaseType = ReportingDatabaseType.Firebird;
                        dbSettings.FirebirdPath = TXB_FileLocation.Text;
                        dbSettings.SQLServer = "";
                        dbSettings.Database = "";
                        dbSettings.SQLUser = "";
                        dbSettings.SQLPassword = "";
                    }
                    else if (LBL_SQLServer.Checked == true)
                    {
                        // The drop-down branch needs a selected database. An empty selection
                        // throws, and the outer catch turns that into the could-not-connect
                        // message.
                        if (DDL_Databases.SelectedValue.Length > 0)
                        {
                            dbSettings.ReportingDatabaseType = ReportingDatabaseType.MsSql;
                            dbSettings.FirebirdPath = "";
                            dbSettings.SQLServer = DDL_Servers.SelectedValue;
                            dbSettings.Database = DDL_Databases.SelectedValue;
                            dbSettings.SQLUser = TXB_SqlUser.Text;
                            // The password comes from ViewState, which Button2_Click fills only
                            // after a successful listing. If it was never set, ToString throws and
                            // the save fails through the outer catch.
                            dbSettings.SQLPassword = this.ViewState["userpassword"].ToString();
                        }
                        else
                        {
                            throw new Exception("Invalid Database");
                        }
                    }
                    else
                    {
                        // The manual branch checks only that a server name was typed; the database
                        // may still be empty, and validation is left to the server.
                        if (TXB_ManualServer.Text.Length > 0)
                        {
                            dbSettings.ReportingDatabaseType = ReportingDatabaseType.MsSql;
                            dbSettings.FirebirdPath = "";
                            dbSettings.SQLServer = TXB_ManualServer.Text;
                            dbSettings.Database = DDL_Databases.SelectedValue;
                            dbSettings.SQLUser = TXB_SqlUser.Text;
                            dbSettings.SQLPassword = this.ViewState["userpassword"].ToString();
                        }
                        else
                        {
                            throw new Exception("Invalid Database");
                        }
                    }

                    //Validate settings with the server
                    if (serverClass.ValidateReportingSettings(dbSettings))
                    {
                        serverClass.SetReportingSettings(dbSettings);
                        LBL_Saved.Visible = true;
                        LBL_Saved.Text = StringsProvider1.GetString("settingsSaved");
                        LBL_Message.Text = string.Empty;
                        return true;
                    }
                    else
                    {
                        //Can NOT connect
                        LBL_Message.Visible = true;
                        LBL_Message.Text = StringsProvider1.GetString("/reportingnew_aspx.CouldNotConnectDB");
                        LBL_Saved.Text = string.Empty;
                        return false;
                    }
                }
                catch (Exception exp)
                {
                    // Both the explicit "Invalid Database" exceptions and service failures end
                    // here, logged with full details.
                    LBL_Message.Visible = true;
                    LBL_Message.Text = StringsProvider1.GetString("/reportingnew_aspx.CouldNotConnectDB");
                    LBL_Saved.Text = string.Empty;
                    MasterClass.LogError("SaveSettings() - Error: " + exp);
                    return false;
                }
            }
            /// <summary>
            /// Only direct children of each page view are checked, so a TabPage nested deeper is
            /// not saved. The first failure stops the remaining saves, shows the database message
            /// and is logged at debug level.
            /// </summary>
            private void SaveOtherTabsSettings()
            {
                try
                {
                    foreach (RadPageView tempPageView in this.tsTabStrip.MultiPage.PageViews)
                    {
                        for (int loop = 0; loop < tempPageView.Controls.Count; loop++)
                        {
                            Control tempCon = tempPageView.Controls[loop];
                            if (tempCon is TabPage)
                            {
                                TabPage tempTabPage = (TabPage)tempCon;
                                tempTabPage.SavePage();
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    LBL_Message.Visible = true;
                    LBL_Message.Text = StringsProvider1.GetString("/reportingnew_aspx.CouldNotConnectDB");
                    MasterClass.LogDebug("Failed to Save Quarantine Settings: " + exception);
                }
            }

            /// <summary>
            /// When the licence check has disabled the multi-page, Apply does nothing. Otherwise
            /// the other tabs are saved whether or not the reporting settings were accepted.
            /// </summary>
            protected void BtnApplyClick(object sender, System.EventArgs e)
            {
                if (RadMultiPage1.Enabled)
                {
                    ReportingConfigurationObj currObj = new ReportingConfigurationObj();
                    if (SaveSettings(ref currObj) == true)
                    {
                        // An application-wide flag records the change for other code. The labels
                        // are refreshed so they show the newly stored type and location.
                        Application["reportingDbChanged"] = true;
                        UpdateLabels();
                        RegisterRefreshAndClose();
                    }
                    SaveOtherTabsSettings();
                }
            }

            private void RegisterRefreshAndClose()
            {
            }

            #region Configure Sql Server Data Base

            /// <summary>
            /// The list is cleared first, so a failure leaves it empty rather than showing
            /// databases from an earlier server. The server comes from the drop-down or the text
            /// box, depending on the checked radio button.
            /// </summary>
            protected void Button2_Click(object sender, System.EventArgs e)
            {
                DDL_Databases.Items.Clear();
                try
                {
                    if (LBL_SQLServer.Checked == true)
                    {
                        DDL_Databases.DataSource = serverClass.GetDatabases(TXB_SqlUser.Text, TXB_SqlPw.Text, DDL_Servers.SelectedValue);
                    }
                    else
                    {
                        DDL_Databases.DataSource = serverClass.GetDatabases(TXB_SqlUser.Text, TXB_SqlPw.Text, TXB_ManualServer.Text);
                    }
                    // The password is saved in ViewState only after GetDatabases returns without
                    // throwing, so SaveSettings sees a password that was used in the last
                    // successful listing.
                    this.ViewState["userpassword"] = TXB_SqlPw.Text;
                    DDL_Databases.DataBind();
                    LBL_Message.Visible = false;
                }
                catch (Exception exp)
                {
                    LBL_Message.Visible = true;
                    LBL_Message.Text = StringsProvider1.GetString("/reportingnew_aspx.CouldNotConnectSqlCheckCred");
                    System.Diagnostics.Trace.WriteLine("Warning: Button2_Click() - " + exp, "ConfigurationUI");
                }
            }

            #endregion

            /// <summary>
            /// FilePath excludes the query string, so this redirect reloads the page as a fresh
            /// request, drops unsaved edits and re-runs the first-load branch.
            /// </summary>
            protected void BTN_Cancel_Click(object sender, System.EventArgs e)
            {
                this.Page.Response.Redirect(Request.FilePath);
            }

            protected void TXB_ManualServer_TextChanged(object sender, System.EventArgs e)
            {
            }

            protected void LBL_SQLServer_CheckedChanged(object sender, System.EventArgs e)
            {
                SetRBControls();
            }

            protected void LBL_SqlServerText_CheckedChanged(object sender, System.EventArgs e)
            {
                SetRBControls();
            }

            /// <summary>
            /// Exactly one server input is enabled for whichever button is checked; if neither is
            /// checked, both keep their current state.
            /// </summary>
            private void SetRBControls()
            {

                if (LBL_SQLServer.Checked)
                {
                    TXB_ManualServer.Enabled = false;
                    DDL_Servers.Enabled = true;
                }
                if (LBL_SqlServerText.Checked)
                {
                    TXB_ManualServer.Enabled = true;
                    DDL_Servers.Enabled = false;
                }
            }

            /// <summary>
            /// ViewState is encrypted on every request, which covers the password that
            /// Button2_Click stores there. The strings provider is initialized before base.OnInit
            /// so that its strings are ready for Page_Load.
            /// </summary>
            protected override void OnInit(EventArgs e)
            {
                this.ViewStateEncryptionMode = ViewStateEncryptionMode.Always;

                StringsProvider1.BeginInit();
                StringsProvider1.EndInit();
                base.OnInit(e);
            }
        }
}

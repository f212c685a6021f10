using System;
using System.Web.UI;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
    /// <summary>
    /// The host loads the tab through InitPage(tabId, obj, postback) and saves it through
    /// SavePage(obj), and both expect obj to be a QuarantineInfo, since they cast it without a type
    /// check.
    /// </summary>
    public class QuarDirHarvesting : TabPage
    {
        protected System.Web.UI.WebControls.Label PrefixContainer;
        protected System.Web.UI.WebControls.Label lbHeaderNote;
        protected System.Web.UI.WebControls.CheckBox CHK_Enable;
        protected System.Web.UI.WebControls.Literal LtLookupOptions;
        protected System.Web.UI.WebControls.RadioButton RB_Native;
        protected System.Web.UI.WebControls.RadioButton RB_LDAP;
        protected System.Web.UI.WebControls.Label LBL_BlockThreshold;
        protected System.Web.UI.WebControls.TextBox TXB_BlockThreshold;
        protected System.Web.UI.WebControls.Literal LtLdapSettings;
        protected System.Web.UI.WebControls.Label LBL_SrvrTitle;
        protected System.Web.UI.WebControls.TextBox TXB_Server;
        protected System.Web.UI.WebControls.Label LBL_PortTitle;
        protected System.Web.UI.WebControls.TextBox TXB_Port;
        protected System.Web.UI.WebControls.CheckBox CHK_UseSSL;
        protected System.Web.UI.WebControls.Label LBL_BaseDNTitle;
        protected RadComboBox DDL_BaseDns;
        protected System.Web.UI.WebControls.Label LBL_UpdateDNResult;
        protected System.Web.UI.WebControls.CheckBox CHK_AnonymousBind;
        protected System.Web.UI.WebControls.Button BTN_UpdateDns;
        protected System.Web.UI.WebControls.Label LBL_UserTitle;
        protected System.Web.UI.WebControls.TextBox TXB_Username;
        protected System.Web.UI.WebControls.Label LBL_PasswordTitle;
        protected WritablePasswordTextBox TXB_Password;
        protected System.Web.UI.WebControls.Literal LBL_PwNote;
        protected System.Web.UI.WebControls.Literal LtEmailAddTest;
        protected System.Web.UI.WebControls.Label LBL_EmailTest;
        protected System.Web.UI.WebControls.TextBox TXB_EmailTest;
        protected System.Web.UI.WebControls.Button BTN_Test;
        protected System.Web.UI.WebControls.Label LBL_TestResult;
        protected System.Web.UI.WebControls.Literal LtLoggingOptions;
        protected System.Web.UI.WebControls.CheckBox CHK_Log;
        protected System.Web.UI.WebControls.TextBox TXB_LogFile;
        protected System.Web.UI.WebControls.Label SuffixContainer;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;


        /// <summary>
        /// Assigned at the start of every Page_Load. In the ASP.NET page lifecycle, postback event
        /// handlers run after Load, so BTN_Test_Click, BTN_UpdateDns_Click and LoadPasswordFromDB
        /// find it already set.
        /// </summary>
        public IRemotingHelper serverClass;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Both result labels are cleared on every request, so a message appears only when its
            // button's handler sets it during the current postback.
            LBL_TestResult.Text = "";
            LBL_UpdateDNResult.Text = "";

            serverClass = MasterClass.GetRemotingHelperInstance();

            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/QuarDirHarvesting_ascx.Title"), "~/Img/quar_opt_Mal_DirHar.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            int is_ad_enabled = 0;

            // With install type "ADO" the native option is locked off and LDAP is forced.
            // is_ad_enabled then leaves out the client line that toggles the native radio, so
            // setEnabled cannot re-enable a control the server disabled.
            if (serverClass.GetInstallType() == "ADO")
            {
                is_ad_enabled = 1;
                RB_Native.Enabled = false;
                RB_LDAP.Checked = true;
            }

            // Server control ClientIDs are spliced into the script text because the rendered
            // element ids differ from the server IDs. setEnabled switches the controls that depend
            // on the main checkbox and then calls setLdapEnabled, which switches the LDAP fields
            // and calls setAuthEnabled. When anonymous bind is on, setAuthEnabled disables the
            // username and password. Labels tied to checkboxes and radios are found by their
            // htmlFor value because they have no server ID of their own.
            string jscriptblock = @"<script type=""text/javascript"">
function setEnabled()
{
	var dirharvestenabled= document.getElementById(""" + CHK_Enable.ClientID + @""");
	var radioad = document.getElementById(""" + RB_Native.ClientID + @""");
	var radioldap = document.getElementById(""" + RB_LDAP.ClientID + @""");
	var emailtestlabel = document.getElementById(""" + LBL_EmailTest.ClientID + @""");
	var emailtestbox = document.getElementById(""" + TXB_EmailTest.ClientID + @""");
	var chklog = document.getElementById(""" + CHK_Log.ClientID + @""");
	var txblog = document.getElementById(""" + TXB_LogFile.ClientID + @""");
	var emailtestbutton = document.getElementById(""" + BTN_Test.ClientID + @""");
";
            // The native radio gets a client toggle line only when the server left it enabled.
            if (is_ad_enabled == 0)
            {
                jscriptblock += @"EnableDisableControl(radioad, dirharvestenabled.checked);
";
            }
            // The validateInput2 rules apply only while the feature checkbox is on. CheckLogFile
            // runs first. With LDAP selected, the server must be non-empty and pass
            // validateServer, and the port must be numeric, from 1 to 65535, with no dot: "636"
            // passes, while "0", "70000" and "389.0" are rejected. A username is required unless
            // anonymous bind is checked. enableCheckboxes re-enables checkboxes and radios before
            // submit because browsers do not post disabled inputs, so their states would otherwise
            // be lost. CheckLogFile trims the name, requires it when logging is on, rejects the
            // characters " / * ? < > |, and rejects names over 255 characters when logging is on.
            jscriptblock += @"	EnableDisableControl(radioldap, dirharvestenabled.checked);
	EnableDisableControl(emailtestlabel, dirharvestenabled.checked);
	EnableDisableControl(emailtestbox, dirharvestenabled.checked);
	EnableDisableControl(chklog, dirharvestenabled.checked);
	EnableDisableControl(txblog, dirharvestenabled.checked);
	EnableDisableControl(emailtestbutton, dirharvestenabled.checked);
	var labels = document.getElementsByTagName(""label"");
	for (i=0; i<labels.length; i++)
	{
		if (labels[i].htmlFor == """ + RB_LDAP.ClientID +
                                  @""" || labels[i].htmlFor == """ + RB_Native.ClientID +
                                  @""" || labels[i].htmlFor == """ + CHK_Log.ClientID + @""")
			EnableDisableControl(labels[i], dirharvestenabled.checked);
	}
	setLdapEnabled();
	if (dirharvestenabled.checked)
	{
		setLogFileEnabled();
	}
}
function setLdapEnabled()
{
	var radioldap = document.getElementById(""" + RB_LDAP.ClientID + @""");
	var serverlabel = document.getElementById(""" + LBL_SrvrTitle.ClientID + @""");
	var portlabel = document.getElementById(""" + LBL_PortTitle.ClientID + @""");
	var serverbox = document.getElementById(""" + TXB_Server.ClientID + @""");
	var portbox = document.getElementById(""" + TXB_Port.ClientID + @""");
	var sslcheckbox = document.getElementById(""" + CHK_UseSSL.ClientID + @""");
	var anonymousbind = document.getElementById(""" + CHK_AnonymousBind.ClientID + @""");
	var basednlabel = document.getElementById(""" + LBL_BaseDNTitle.ClientID + @""");
	var basedns = document.getElementById(""" + DDL_BaseDns.ClientID + @""");
	var updatedns = document.getElementById(""" + BTN_UpdateDns.ClientID + @""");
	if (radioldap.disabled == false)
	{
       var combo = $find(""" + DDL_BaseDns.ClientID + @""");
       if (combo != null) 
       { 
           if(radioldap.checked) 
               combo.enable(); 
           else combo.disable(); 
       }
		EnableDisableControl(serverlabel, radioldap.checked);
		EnableDisableControl(portlabel, radioldap.checked);
		EnableDisableControl(serverbox, radioldap.checked);
		EnableDisableControl(portbox, radioldap.checked);
		EnableDisableControl(sslcheckbox, radioldap.checked);
		EnableDisableControl(anonymousbind, radioldap.checked);
		EnableDisableControl(basednlabel, radioldap.checked);
		EnableDisableControl(updatedns, radioldap.checked);
		var labels = document.getElementsByTagName(""label"");
		for (i=0; i<labels.length; i++)
		{
			if (labels[i].htmlFor == """ + CHK_UseSSL.ClientID + @""" || labels[i].htmlFor == """ +
                                      CHK_AnonymousBind.ClientID + @""")
				EnableDisableControl(labels[i], radioldap.checked);
		}
	}
	else
	{
       var combo = $find(""" + DDL_BaseDns.ClientID + @""");
       if (combo != null) combo.disable(); 
		EnableDisableControl(serverlabel, false);
		EnableDisableControl(portlabel, false);
		EnableDisableControl(serverbox, false);
		EnableDisableControl(portbox, false);
		EnableDisableControl(sslcheckbox, false);
		EnableDisableControl(anonymousbind, false);
		EnableDisableControl(basednlabel, false);
		EnableDisableControl(updatedns, false);
		var labels = document.getElementsByTagName(""label"");
		for (i=0; i<labels.length; i++)
		{
			if (labels[i].htmlFor == """ + CHK_UseSSL.ClientID + @""" || labels[i].htmlFor == """ +
                                      CHK_AnonymousBind.ClientID + @""")
				EnableDisableControl(labels[i], false);
		}
	}
	setAuthEnabled();
	//var labels
}
function setAuthEnabled()
{
	var anonymousbind = document.getElementById(""" + CHK_AnonymousBind.ClientID + @""");
	var userbox = document.getElementById(""" + TXB_Username.ClientID + @""");
	var passwordbox = document.getElementById(""" + TXB_Password.ClientID + @""");
	var userlabel = document.getElementById(""" + LBL_UserTitle.ClientID + @""");
	var passwordlabel = document.getElementById(""" + LBL_PasswordTitle.ClientID + @""");
	if(anonymousbind.disabled==false)
	{
		EnableDisableControl(userbox, !anonymousbind.checked);
		EnableDisableControl(passwordbox, !anonymousbind.checked);
		EnableDisableControl(userlabel, !anonymousbind.checked);
		EnableDisableControl(passwordlabel, !anonymousbind.checked);
	}
	else
	{
		EnableDisableControl(userbox, false);
		EnableDisableControl(passwordbox, false);
		EnableDisableControl(userlabel, false);
		EnableDisableControl(passwordlabel, false);
	}
}

" +
                                  ScriptHelper.GetValidateServerIPScript(TXB_Server) + @"function validateInput2()
{
	var dirharvestenabled= document.getElementById(""" + CHK_Enable.ClientID + @""");
	var ldapport = document.getElementById(""" + TXB_Port.ClientID + @""");
	var ldapserver = document.getElementById(""" + TXB_Server.ClientID + @""");
	var radioldap = document.getElementById(""" + RB_LDAP.ClientID + @""");
	var anonymousbind = document.getElementById(""" + CHK_AnonymousBind.ClientID + @""");
	var userbox = document.getElementById(""" + TXB_Username.ClientID + @""");
	var passwordbox = document.getElementById(""" + TXB_Password.ClientID + @""");
	if (dirharvestenabled.checked)
	{
		if (CheckLogFile()==true)
		{
			if (radioldap.checked)
			{
				if (ldapserver.value == """" || validateServer(ldapserver.value)==false)
				{
					alert(""" + StringsProvider1.GetString("/QuarDirHarvesting_ascx.jsLdapInvalid") + @""");
					return false;
				}
				if ((isNaN(ldapport.value)) || (ldapport.value < 1) || (ldapport.value > 65535) || (ldapport.value.indexOf(""."") > -1))
				{
					alert(""" + StringsProvider1.GetString("/QuarDirHarvesting_ascx.jsLdapPortInvalid") +
                                  @""");
					return false;
				}
				if (!anonymousbind.checked && (userbox.value==""""))
				{
					alert(""" +
                                  StringsProvider1.GetString("/QuarDirHarvesting_ascx.jsUsernameCannotBeEmpty") + @""");
					return false;
				}
				else
				{
					enableCheckboxes();
					return true;
				}
			}
			else
			{
				return true;
			}
		}
		else
		{
			return false;
		}
	}
	else
	{
		enableCheckboxes();
		return true;
	}
}
function enableCheckboxes()
{
	var anonymousbind = document.getElementById(""" + CHK_AnonymousBind.ClientID + @""");
	var sslcheckbox = document.getElementById(""" + CHK_UseSSL.ClientID + @""");
	var radioad = document.getElementById(""" + RB_Native.ClientID + @""");
	var radioldap = document.getElementById(""" + RB_LDAP.ClientID + @""");
	var chklog = document.getElementById(""" + CHK_Log.ClientID + @""");
	EnableDisableControl(anonymousbind, true);
	EnableDisableControl(sslcheckbox, true);
	EnableDisableControl(radioad, true);
	EnableDisableControl(radioldap, true);
	EnableDisableControl(chklog, true);
}
" +
                                  ScriptHelper.GetSetLdapPortScript(CHK_UseSSL, TXB_Port) +
                                  ScriptHelper.GetVerifyEmailScript(
                                      TXB_EmailTest, StringsProvider1.GetString("/QuarDirHarvesting_ascx.jsEnterValidEmail")) +
                                  @"function updatePage()
{
	if (validateInput2()==true)
	{
		enableMode();
		return true;
	}
	else
	{
		return false;
	}
}
function setLogFileEnabled()
{
	var logBox = document.getElementById(""" + CHK_Log.ClientID + @""");
	var logBoxTxb = document.getElementById(""" + TXB_LogFile.ClientID + @""");
//	var logBrowseButton = document.getElementById(""BTNBrowse"");
	EnableDisableControl(logBoxTxb, logBox.checked);
}
function CheckLogFile()
{
	var LogFileCheckBox = document.getElementById(""" + CHK_Log.ClientID + @""");
	var LogFileTextBox = document.getElementById(""" + TXB_LogFile.ClientID + @""");
	LogFileTextBox.value = trm(LogFileTextBox.value);
	
	if (LogFileCheckBox.checked == true && LogFileTextBox.value.length < 1)
	{
		alert(""" + StringsProvider1.GetString("/QuarMode_ascx.jsEnterFileName") + @""");
		return false;
	}
	if (LogFileTextBox.value.indexOf(""\"""")!=-1 || LogFileTextBox.value.indexOf(""/"")!=-1 || LogFileTextBox.value.indexOf(""*"")!=-1 || LogFileTextBox.value.indexOf(""?"")!=-1 || LogFileTextBox.value.indexOf(""<"")!=-1 || LogFileTextBox.value.indexOf("">"")!=-1 || LogFileTextBox.value.indexOf(""|"")!=-1)
	{
		alert(""" +
                                  StringsProvider1.GetString("/QuarMode_ascx.jsPathHasInvalidCharacters") + @""");
		return false;
	}
	else
	{
		if (LogFileCheckBox.checked == true && LogFileTextBox.value.length>255)
		{
			alert(""" + StringsProvider1.GetString("/QuarMode_ascx.jsPathToLong") + @""");
			return false;
		}
		else
		{	
			return true;
		}

	}
}
</script>";

            // The block is registered under this page type and key "qdh". ClientScript emits a
            // given type and key pair only once per page.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "qdh", jscriptblock);

            // Each button's client handler returns the script's boolean, so a false result stops
            // the postback and the server click handler does not run.
            BTN_Test.Attributes.Add("onclick", "return(verifyEmail())");
            BTN_UpdateDns.Attributes.Add("onclick", "return(updatePage());");

            // The asterisk sentinel is set only on the first request. On postbacks the posted box
            // text is kept, so IsModifiedPassword can tell whether the user typed a new password.
            if (!IsPostBack)
            {
                SetDefaultPassword();
            }

            // The server side mirrors the client rule: the base DN combo is disabled when the
            // feature is off or when the native radio is enabled and selected. In an "ADO" install
            // RB_Native is disabled, so only CHK_Enable decides.
            if ((CHK_Enable.Checked == false) || (RB_Native.Enabled == true && RB_Native.Checked == true))
            {
                DDL_BaseDns.Enabled = false;
            }
            else
            {
                DDL_BaseDns.Enabled = true;
            }

            // The native option's caption comes from the AD settings: one string when they report
            // a local directory, another when they do not.
            if (!serverClass.GetADSettings().IsLocalAD)
            {
                RB_Native.Text = StringsProvider1.GetString("/QuarDirHarvesting_ascx._ctl0:RB_NativeRemoteAD");
            }
            else
            {
                RB_Native.Text = StringsProvider1.GetString("/QuarDirHarvesting_ascx._ctl0:RB_Native");
            }
        }

        /// <summary>
        /// The stored base DN list is bound to the combo and an entry with empty text and value is
        /// appended unless the collection already reports one. If the saved base DN matches an item
        /// value it is selected; otherwise it is placed as free text, so a value missing from the
        /// list is still shown.
        /// </summary>
        public override void InitPage(string tabId, Object obj, bool postback)
        {
            QuarantineInfo quarinfo = (QuarantineInfo) obj;
            DDL_BaseDns.DataSource = quarinfo.basedns;
            DDL_BaseDns.DataBind();
            if (!DDL_BaseDns.Items.Contains(new RadComboBoxItem("", "")))
            {
                DDL_BaseDns.Items.Add(new RadComboBoxItem("", ""));
            }
            if (DDL_BaseDns.Items.FindItemByValue(quarinfo.ldapbasedn) != null)
            {
                DDL_BaseDns.SelectedValue = quarinfo.ldapbasedn;
            }
            else
            {
                DDL_BaseDns.Text = quarinfo.ldapbasedn;
            }
            TXB_Server.Text = quarinfo.ldapserver;
            // A stored port of 0 is shown as 389. Any other value is shown as stored.
            if (quarinfo.ldapport == 0)
            {
                TXB_Port.Text = "389";
            }
            else
            {
                TXB_Port.Text = quarinfo.ldapport.ToString();
            }
            CHK_AnonymousBind.Checked = quarinfo.ldapanonymous;
            CHK_UseSSL.Checked = quarinfo.ldapusessl;
            // Both radios are set explicitly so exactly one of them ends up checked, whatever the
            // markup defaults were.
            if (quarinfo.ldapenabled == true)
            {
                RB_LDAP.Checked = true;
                RB_Native.Checked = false;
            }
            else
            {
                RB_Native.Checked = true;
                RB_LDAP.Checked = false;
            }
            CHK_Enable.Checked = quarinfo.dirharvestenabled;

            TXB_BlockThreshold.Text = quarinfo.dirharvestthreshold.ToString();
            TXB_Username.Text = quarinfo.ldapusername;
            TXB_LogFile.Text = quarinfo.logfile;
            CHK_Log.Checked = quarinfo.log;
        }

        /// <summary>
        /// Writes the control values back onto the same QuarantineInfo passed in and returns it. A
        /// port that does not parse falls back to 389: " 636 " becomes 636 after Trim, and "abc"
        /// becomes 389. The threshold is converted without a catch, so text such as "" or "x"
        /// throws FormatException out of SavePage. The base DN is read from the combo's Text, so a
        /// typed value not in the list is kept.
        /// </summary>
        public override Object SavePage(Object obj)
        {
            QuarantineInfo quarinfo = (QuarantineInfo) obj;
            quarinfo.ldapserver = TXB_Server.Text;
            try
            {
                quarinfo.ldapport = Convert.ToInt32(TXB_Port.Text.Trim());
            }
            catch (Exception)
            {
                quarinfo.ldapport = 389;
            }
            quarinfo.ldapanonymous = CHK_AnonymousBind.Checked;
            quarinfo.ldapusessl = CHK_UseSSL.Checked;
            quarinfo.dirharvestenabled = CHK_Enable.Checked;
            quarinfo.ldapusername = TXB_Username.Text;
            quarinfo.ldapbasedn = DDL_BaseDns.Text;
            quarinfo.dirharvestthreshold = Convert.ToInt32(TXB_BlockThreshold.Text);
            quarinfo.ldapenabled = RB_LDAP.Checked;
            quarinfo.logfile = TXB_LogFile.Text;
            quarinfo.log = CHK_Log.Checked;
            // When the box still holds the sentinel, the stored password is loaded and decrypted,
            // so ldappassword holds plain text in both branches.
            if (IsModifiedPassword() == true)
            {
                quarinfo.ldappassword = TXB_Password.Text;
            }
            else
            {
                quarinfo.ldappassword = LoadPasswordFromDB();
            }
            return quarinfo;
        }

        #region Web Form Designer generated code

        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // InitializeComponent runs before base.OnInit so the strings provider is initialised
            // before the base class's Init processing.
            base.OnInit(e);
        }

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize) (StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize) (StringsProvider1)).EndInit();
        }

        #endregion

        /// <summary>
        /// Tests the current form values without saving them. The typed or stored password is
        /// encrypted with EncryptMSECString before being passed to LookupEmail, along with the
        /// server, port, bind options, base DN text, test address and LDAP choice. The label shows
        /// a found or not-found message for the boolean result. Any exception, including one from
        /// loading or encrypting the password, shows the failure text followed by " - " and the
        /// exception message.
        /// </summary>
        protected void BTN_Test_Click(object sender, EventArgs e)
        {
            try
            {
                String encryptedPass;

                if (IsModifiedPassword() == true)
                {
                    encryptedPass = serverClass.EncryptMSECString(TXB_Password.Text);
                }
                else
                {
                    encryptedPass = serverClass.EncryptMSECString(LoadPasswordFromDB());
                }

                bool mail = serverClass.LookupEmail(TXB_Server.Text, TXB_Port.Text, CHK_AnonymousBind.Checked,
                                                    CHK_UseSSL.Checked,
                                                    TXB_Username.Text, encryptedPass,
                                                    DDL_BaseDns.Text, TXB_EmailTest.Text, 2, RB_LDAP.Checked);
                LBL_TestResult.Visible = true;
                if (mail)
                {
                    LBL_TestResult.Text = StringsProvider1.GetString("/QuarDirHarvesting_ascx.EmailAddFound");
                }
                else
                {
                    LBL_TestResult.Text = StringsProvider1.GetString("/QuarDirHarvesting_ascx.EmailAddNotFound");
                }
            }
            catch (Exception ex)
            {
                LBL_TestResult.Visible = true;
                LBL_TestResult.Text = StringsProvider1.GetString("/DirectoryHarvestingGeneral_ascx._ctl0:TestFail") +
                                      " - " + ex.Message;
            }
        }

        /// <summary>
        /// Refreshes the base DN list from the server described by the form. The base DN to
        /// reselect comes from the stored rule, not from the combo, so the saved value is restored
        /// after the refresh. This read happens before the try block, so a failure there is not
        /// caught by this handler.
        /// </summary>
        protected void BTN_UpdateDns_Click(object sender, EventArgs e)
        {
            string[] dns;
            ConfigurationService configService = MasterClass.GetConfigurationServiceInstance();
            IRule ldapRule = configService.Read("Rule://ldapsettings/1");
            string currentBasedn = ldapRule.GetValue("BASEDN").ToString();
            string password;

            if (IsModifiedPassword())
            {
                password = TXB_Password.Text;
            }
            else
            {
                password = LoadPasswordFromDB();
            }

            try
            {
                dns =
                    serverClass.RetrieveBaseDNs(TXB_Server.Text, TXB_Port.Text, CHK_AnonymousBind.Checked,
                                                CHK_UseSSL.Checked,
                                                TXB_Username.Text, serverClass.EncryptMSECString(password));
            }
            catch (Exception ex)
            {
                dns = new String[0];
                if (CHK_Enable.Checked)
                {
                    LBL_UpdateDNResult.Visible = true;
                    LBL_UpdateDNResult.Text = ex.Message;
                }
            }

            // Selection is reset before the items are cleared and refilled from the retrieved
            // names, with each name used as both text and value.
            DDL_BaseDns.SelectedIndex = 0;
            DDL_BaseDns.SelectedValue = null;
            DDL_BaseDns.Items.Clear();

            foreach (string s in dns)
            {
                DDL_BaseDns.Items.Add(new RadComboBoxItem(s, s));
            }

            try
            {
                // Selects the stored base DN when it is among the retrieved values; otherwise it
                // is kept as free text. If either assignment throws, the handler falls back to the
                // first item.
                if (DDL_BaseDns.FindItemByValue(currentBasedn) != null)
                {
                    DDL_BaseDns.SelectedValue = currentBasedn;
                }
                else
                {
                    DDL_BaseDns.Text = currentBasedn;
                }
            }
            catch (Exception)
            {
                DDL_BaseDns.SelectedIndex = 0;
            }

            // The empty entry is re-added after the refill, as in InitPage, so the list can always
            // show a blank choice.
            if (!DDL_BaseDns.Items.Contains(new RadComboBoxItem("", "")))
            {
                DDL_BaseDns.Items.Add(new RadComboBoxItem("", ""));
            }
        }

        /// <summary>
        /// The sentinel must be exactly the same text that IsModifiedPassword compares against.
        /// Changing one without the other makes every save treat the sentinel as a new password.
        /// </summary>
        private void SetDefaultPassword()
        {
            TXB_Password.Text = "****************";
        }

        /// <summary>
        /// Any text other than the sentinel counts as a new password, including an empty box. An
        /// empty box therefore replaces the stored password with an empty string.
        /// </summary>
        private bool IsModifiedPassword()
        {

            return TXB_Password.Text != "****************";
        }

        private String LoadPasswordFromDB()
        {
            ConfigurationService configService = MasterClass.GetConfigurationServiceInstance();
            IRule ldapRule = configService.Read("Rule://ldapsettings/1");
            String encrypted_pw = ldapRule.GetValue("PASSWORD").ToString();

            if (!String.IsNullOrEmpty(encrypted_pw))
                encrypted_pw = serverClass.DecryptMSECString(encrypted_pw);

            return encrypted_pw;
        }
    }
}

/*
 * Defining TRACE makes the Trace.WriteLine calls below compile in; the code serves three admin
 * pages. Updates31 is a settings tab: InitPage copies update-server and proxy settings from a
 * shared settings object into its controls once, Page_Load emits browser scripts that mask the
 * stored password and validate or toggle the proxy fields, and SavePage copies the controls back.
 * A ViewState flag and a fixed mask string tie those three steps together.
 * UserFunctionalityCategory chains role, remoting, license and anti-spam checks to decide whether
 * the personal whitelist and blacklist are shown. UserLookup3 is a popup that searches users,
 * renders them as an HTML table and writes chosen rows into its opener window.
 */
#define TRACE

namespace SelraNix.Configuration
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Diagnostics;
    using System.ServiceModel;

    /// <summary>
    ///		Summary description for Updates.
    /// </summary>
    public class Updates31 : TabPage
    {
        /// <summary>
        /// PrefixContainer and SuffixContainer receive the container header and footer markup. The
        /// controls between them are the update server list and the proxy fields, and the scripts
        /// in Page_Load look these up by client ID.
        /// </summary>
        protected System.Web.UI.WebControls.Label PrefixContainer;
        protected System.Web.UI.WebControls.DropDownList DDL_Servers;
        protected System.Web.UI.WebControls.Label LBL_ProxyTitle;
        protected System.Web.UI.WebControls.CheckBox CHK_EnableProxy;
        protected System.Web.UI.WebControls.Label LBL_ProxyServer;
        protected System.Web.UI.WebControls.Label LBL_ProxyPort;
        protected System.Web.UI.WebControls.TextBox TXB_ProxyServer;
        protected System.Web.UI.WebControls.TextBox TXB_ProxyPort;
        protected System.Web.UI.WebControls.Label LBL_ProxyAuthTitle;
        protected System.Web.UI.WebControls.Label LBL_ProxyAuthDesc1;
        protected System.Web.UI.WebControls.CheckBox CHK_ProxyAuthEnabled;
        protected System.Web.UI.WebControls.Label LBL_ProxyUser;
        protected System.Web.UI.WebControls.TextBox TXB_ProxyUser;
        protected System.Web.UI.WebControls.Label LBL_ProxyPassword;
        protected System.Web.UI.WebControls.TextBox TXB_ProxyPassword;
        protected System.Web.UI.WebControls.Label LBL_PwNote;
        protected System.Web.UI.WebControls.Label SuffixContainer;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        /// <summary>
        /// Remembers across postbacks whether the stored proxy password is empty. It reads false
        /// when ViewState has no entry or holds a non-bool, so before InitPage has run the page
        /// treats the password as present and masks it.
        /// </summary>
        private bool pwempty { get { return ViewState["pwempty"] is bool b && b; } set { ViewState["pwempty"] = value; } }

        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent runs before base.OnInit, so StringsProvider1 has finished
        /// BeginInit/EndInit before any Init handler or the later Page_Load asks it for localized
        /// strings.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        }
        #endregion

        /// <summary>
        /// Runs on every request and only emits markup and client scripts; it never reads or writes
        /// the settings object, which is the job of InitPage and SavePage.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("Update.ascx Page_Load()", "ConfigurationUI");

            // Wraps the tab in the shared container header, with the localized title and the patch
            // icon, and closes it with the matching footer.
            this.PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/Updates_ascx.Title"), "~/Img/patch_checking.gif");
            this.SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // When a password is stored, the box is refilled in the browser with the
            // sixteen-asterisk mask instead of the real value. SavePage treats that exact mask as
            // "unchanged", so an untouched box keeps the stored password.
            if (pwempty == false)
            {
                // ClientID is used because the rendered element id differs from the server-side
                // field name inside naming containers; a hard-coded id would make getElementById
                // return null.
                string script1 = "<script language=\"javascript\">" + "\r" +
                    "var pwbox = document.getElementById(\"" + this.TXB_ProxyPassword.ClientID + "\"); " + "\r";
                if (pwempty == false)
                {
                    script1 = script1 + "pwbox.value=\"" + "****************" + "\"";
                }
                else
                {
                    script1 = script1 + "pwbox.value=\"\"";
                }
                script1 = script1 + "</script>";

                // A startup script is rendered at the end of the form, after the password box
                // exists in the page, so the lookup succeeds. Registering the same type and key
                // again in one request is ignored.
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "pwscript", script1);
            }

            // validate2 runs only when the proxy checkbox is ticked. The server field must be
            // non-empty and pass validateServer, which comes from the ScriptHelper block appended
            // at the end. The port must be numeric, within 1 to 65535 and contain no dot: "8080"
            // passes, while "0", "80.5" and "abc" alert and return false. With authentication
            // ticked, the user name must be non-empty, but the password is not checked. Any other
            // case returns true.
            string validateScript = @"<script type=""text/javascript"">
function validate2()
{
	var proxyenabled = document.getElementById(""" + this.CHK_EnableProxy.ClientID + @""");
	var proxyport = document.getElementById(""" + this.TXB_ProxyPort.ClientID + @""");
	var proxyserver = document.getElementById(""" + this.TXB_ProxyServer.ClientID + @""");
	var proxyuser = document.getElementById(""" + this.TXB_ProxyUser.ClientID + @""");
	var proxypw = document.getElementById(""" + this.TXB_ProxyPassword.ClientID + @""");
	var proxyauthchk = document.getElementById(""" + this.CHK_ProxyAuthEnabled.ClientID + @""");
	
	if (proxyenabled.checked==true)
	{
		if (proxyserver.value != """" && validateServer(proxyserver.value)==true)
		{		
			if ((isNaN(proxyport.value)) || (proxyport.value < 1) || (proxyport.value > 65535) || (proxyport.value.indexOf(""."") > -1))
			{
				alert('" + StringsProvider1.GetString("/Updates_ascx.jsAlertProcyNumber") + @"');
				return false;
			}
			else
			{
				if (proxyauthchk.checked==true)
				{
					if (proxyuser.value == """")
					{
						alert('" + StringsProvider1.GetString("/Updates_ascx.jsAlertProxyAuthentication") + @"');
						return false;
					}
				}
			}
		}
		else
		{
				alert(""" + StringsProvider1.GetString("/Updates_ascx.jsAlertProxyInvalid") + @""");
				return false;		
		}
	}
	return true;
}
" + ScriptHelper.GetValidateServerIPScript(this.TXB_ProxyServer) + @"</script>";

            // This is a client script block, emitted near the start of the form. That works
            // because validate2 only defines a function and touches no element until something
            // calls it.
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "validatescript", validateScript);

            // setProxyEnabled keeps the form consistent with the two checkboxes. Server, port,
            // their labels, the auth checkbox and its description follow the proxy checkbox. User,
            // password, their labels and the note are enabled only when both boxes are ticked.
            // enableAll enables every listed control except the note, whatever the checkbox state.
            string updateScript = @"<script type=""text/javascript"">
function setProxyEnabled()
{
	var proxychk = document.getElementById(""" + this.CHK_EnableProxy.ClientID + @""");
	var proxyserver = document.getElementById(""" + this.TXB_ProxyServer.ClientID + @""");
	var proxyport = document.getElementById(""" + this.TXB_ProxyPort.ClientID + @""");
	var proxyserverlbl = document.getElementById(""" + this.LBL_ProxyServer.ClientID + @""");
	var proxyportlbl = document.getElementById(""" + this.LBL_ProxyPort.ClientID + @""");
	var proxyuserlbl = document.getElementById(""" + this.LBL_ProxyUser.ClientID + @""");
	var proxypwlbl = document.getElementById(""" + this.LBL_ProxyPassword.ClientID + @""");
	var proxyuser = document.getElementById(""" + this.TXB_ProxyUser.ClientID + @""");
	var proxypw = document.getElementById(""" + this.TXB_ProxyPassword.ClientID + @""");
	var proxyauthchk = document.getElementById(""" + this.CHK_ProxyAuthEnabled.ClientID + @""");
	var proxyauthtitle = document.getElementById(""" + this.LBL_ProxyAuthTitle.ClientID + @""");
	var proxyauthdesc1 = document.getElementById(""" + this.LBL_ProxyAuthDesc1.ClientID + @""");
	var pwnote = document.getElementById(""" + this.LBL_PwNote.ClientID + @""");
	
	EnableDisableControl(proxyserver, proxychk.checked);
	EnableDisableControl(proxyport, proxychk.checked);
	EnableDisableControl(proxyserverlbl, proxychk.checked);
	EnableDisableControl(proxyportlbl, proxychk.checked);
	EnableDisableControl(proxyauthchk, proxychk.checked);
	EnableDisableControl(proxyauthdesc1, proxychk.checked); 
	var labels = document.getElementsByTagName(""label"");
	for (i=0; i<labels.length; i++)
	{
		if (labels[i].htmlFor == """ + this.CHK_ProxyAuthEnabled.ClientID + @""")
			EnableDisableControl(labels[i], proxychk.checked);
	}
	if (proxyauthchk.checked==true && proxychk.checked==true)
	{
		EnableDisableControl(proxypwlbl, true);
		EnableDisableControl(proxyuserlbl, true);
		EnableDisableControl(proxyuser, true);
		EnableDisableControl(proxypw, true);
		EnableDisableControl(pwnote, true); 
	}
	else
	{
		EnableDisableControl(proxypwlbl, false);
		EnableDisableControl(proxyuserlbl, false);
		EnableDisableControl(proxyuser, false);
		EnableDisableControl(proxypw, false);
		EnableDisableControl(pwnote, false); 	
	}
}
function enableAll()
{
	var proxychk = document.getElementById(""" + this.CHK_EnableProxy.ClientID + @""");
	var proxyserver = document.getElementById(""" + this.TXB_ProxyServer.ClientID + @""");
	var proxyport = document.getElementById(""" + this.TXB_ProxyPort.ClientID + @""");
	var proxyserverlbl = document.getElementById(""" + this.LBL_ProxyServer.ClientID + @""");
	var proxyportlbl = document.getElementById(""" + this.LBL_ProxyPort.ClientID + @""");
	var proxyuserlbl = document.getElementById(""" + this.LBL_ProxyUser.ClientID + @""");
	var proxypwlbl = document.getElementById(""" + this.LBL_ProxyPassword.ClientID + @""");
	var proxyuser = document.getElementById(""" + this.TXB_ProxyUser.ClientID + @""");
	var proxypw = document.getElementById(""" + this.TXB_ProxyPassword.ClientID + @""");
	var proxyauthchk = document.getElementById(""" + this.CHK_ProxyAuthEnabled.ClientID + @""");
	var proxyauthtitle = document.getElementById(""" + this.LBL_ProxyAuthTitle.ClientID + @""");
	var proxyauthdesc1 = document.getElementById(""" + this.LBL_ProxyAuthDesc1.ClientID + @""");
	EnableDisableControl(proxychk, true);
	EnableDisableControl(proxyserver, true);
	EnableDisableControl(proxyport, true);
	EnableDisableControl(proxyserverlbl, true);
	EnableDisableControl(proxyportlbl, true);
	EnableDisableControl(proxyuserlbl, true);
	EnableDisableControl(proxypwlbl, true);
	EnableDisableControl(proxyuser, true);
	EnableDisableControl(proxypw, true);
	EnableDisableControl(proxyauthchk, true);
	EnableDisableControl(proxyauthtitle, true);
	EnableDisableControl(proxyauthdesc1, true);
}
</script>";

            // Both functions read ClientIDs that are fixed for this control instance, so one
            // registration per request under the "updatescript" key is enough.
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "updatescript", updateScript);
        }

        /// <summary>
        /// Fills the controls from obj, which must be a SharedSettingsObj or the cast throws
        /// InvalidCastException. Because of the guard below, this happens only on the first call
        /// whose server list is still empty.
        /// </summary>
        public override void InitPage(String tabid, Object obj, Boolean postback)
        {
            System.Diagnostics.Trace.WriteLine("Update.ascx InitPage()", "ConfigurationUI");

            // The drop-down's items persist in ViewState, so on later postbacks the list is
            // non-empty. The copy is then skipped, and values the user edited are not overwritten
            // by the stored ones.
            if (this.DDL_Servers.Items.Count < 1)
            {
                MEC.Configuration.Base.SharedSettingsObj c = (MEC.Configuration.Base.SharedSettingsObj)obj;
                for (int i = 0; i < c.ServerList.Count; i++)
                {
                    // Each server entry is shown by its ToString text, in list order, so the item
                    // index matches the index used for PreferredServer.
                    this.DDL_Servers.Items.Add(c.ServerList[i].ToString());
                }
                // PreferredServer is used directly as the selected index, which assumes it is a
                // valid index into the list just built.
                this.DDL_Servers.SelectedIndex = c.PreferredServer;
                this.CHK_EnableProxy.Checked = c.IsEnableProxy;
                this.TXB_ProxyServer.Text = c.ProxyServer;
                this.TXB_ProxyPort.Text = c.ProxyPort.ToString();
                this.CHK_ProxyAuthEnabled.Checked = c.IsEnableProxyAuthentication;
                this.TXB_ProxyUser.Text = c.ProxyUsername;
                this.TXB_ProxyPassword.Text = c.ProxyPassword;

                // Only an empty string counts as "no password" here; this sets the flag that
                // Page_Load uses to decide whether to put the mask into the box.
                if (c.ProxyPassword != "")
                {
                    pwempty = false;
                }
                else
                {
                    pwempty = true;
                }
            }
        }

        /// <summary>
        /// Writes the form values into the same settings object it receives and returns it. Only
        /// the password is conditional; every other proxy field is overwritten with the current
        /// control values.
        /// </summary>
        public override object SavePage(Object obj)
        {
            MasterClass.LogDebug("Updates.ascx SavePage");

            MEC.Configuration.Base.SharedSettingsObj c = (MEC.Configuration.Base.SharedSettingsObj)obj;
            c.ProxyServer = this.TXB_ProxyServer.Text;
            try
            {
                // int.Parse throws on empty, non-numeric or out-of-range text, so "" or "abc" is
                // stored as port 0. Text like "99999" parses and is stored as 99999, because the 1
                // to 65535 range is enforced only by validate2 in the browser.
                c.ProxyPort = int.Parse(this.TXB_ProxyPort.Text);
            }
            catch (Exception)
            {
                c.ProxyPort = 0;
            }
            c.IsEnableProxy = this.CHK_EnableProxy.Checked;
            c.IsEnableProxyAuthentication = this.CHK_ProxyAuthEnabled.Checked;
            c.ProxyUsername = this.TXB_ProxyUser.Text;
            // A box that still holds the mask means the user left the password alone, so the
            // stored value is kept. Any other text, including an empty box, replaces it, and
            // clearing the box stores an empty password.
            if (this.TXB_ProxyPassword.Text != "****************")
            {
                c.ProxyPassword = this.TXB_ProxyPassword.Text;
                if (c.ProxyPassword != "")
                {
                    pwempty = false;
                }
                else
                {
                    pwempty = true;
                }
                // This rebuilds the same mask script as Page_Load so the box shows the mask, or
                // blank, that matches the newly saved value. The separate key "pwscriptsave" keeps
                // it from being dropped as a duplicate of "pwscript".
                string script1 = "<script language=\"javascript\">" + "\r" +
                        "var pwbox = document.getElementById(\"" + this.TXB_ProxyPassword.ClientID + "\"); " + "\r";
                if (pwempty == false)
                {
                    script1 = script1 + "pwbox.value=\"" + "****************" + "\"";
                }
                else
                {
                    script1 = script1 + "pwbox.value=\"\"";
                }
                script1 = script1 + "</script>";

                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "pwscriptsave", script1);

            }
            // The caller gets back the same instance it passed in, now holding the updated proxy
            // fields.
            return c;
        }

        /// <summary>
        /// Accepts every page state; the only input checks in this tab are validate2 in the browser
        /// and the port parse fallback in SavePage.
        /// </summary>
        public override Boolean ValidatePage()
        {
            return true;
        }
    }

    /// <summary>
    /// Category page for user console functions. Its main job is to decide whether the personal
    /// whitelist/blacklist entry should be offered.
    /// </summary>
    public class UserFunctionalityCategory : System.Web.UI.Page
    {
        /// <summary>
        /// Starts false and becomes true only if every stage in Page_Load agrees, so any failed
        /// check leaves the whitelist and blacklist hidden.
        /// </summary>
        public bool ShowPwbl = false;

        protected Telerik.Web.UI.RadTabStrip RadTabStrip1;
        protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
        protected Telerik.Web.UI.RadPageView PageView1;
        protected System.Web.UI.WebControls.Literal PrefixContainer;
        protected System.Web.UI.WebControls.Label lbPwBl;
        protected System.Web.UI.WebControls.Label lbPwBlDesc;
        protected System.Web.UI.WebControls.Label lbQuarSearch;
        protected System.Web.UI.WebControls.Label lbQuarSearchDesc;
        protected System.Web.UI.WebControls.Label lbMI;
        protected System.Web.UI.WebControls.Label lbMIDesc;
        protected System.Web.UI.WebControls.Label lbHelp;
        protected System.Web.UI.WebControls.Label lbHelpDesc;
        protected System.Web.UI.WebControls.Literal SuffixContainer;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        /// <summary>
        /// The strings provider is initialized before base.OnInit raises Init, so localized lookups
        /// in Page_Load have a ready provider.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            this.StringsProvider1.BeginInit();
            this.StringsProvider1.EndInit();
            base.OnInit(e);
        }

        /// <summary>
        /// The order matters: role check first, then the list status, then the license, then the
        /// anti-spam switch. Each later stage runs only when the earlier ones left ShowPwbl true.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            if (!Context.User.IsInRole("BasicUser"))
            {
                // Response.Redirect with only a URL ends the response, so users without the
                // BasicUser role never reach the checks below.
                Response.Redirect("~/AccessDenied.aspx");
            }

            // Whitelist and blacklist don't requires anti-spam
            // Thus check software license on anti-spam ONLY if there is pwbl
                                  
            MEC.Configuration.Base.IRemotingHelper ml = MasterClass.GetRemotingHelperInstance();
            
            // A false return means the status was read, and the out flags decide the result. For
            // example, whitelist true and blacklist false sets ShowPwbl to true, while both false
            // leaves it false.
            if (!ml.GetWhiteListAndBlackListEnabledStatus(out bool isWhitelistEnabled, out bool isBlacklistEnabled))
            {
                // check if whitelist and black list not disabled
                if (isWhitelistEnabled || isBlacklistEnabled)
                {
                    this.ShowPwbl = true;
                }
            }
            else
            {
                // show pwbl as invocation failed, let the webservice fail when accessed
                this.ShowPwbl = true;
            }

            if (ShowPwbl)
            {
                //check software license for anti-spam ONLY if pwbl is enabled
                string licenseInfo = "";
                // The license result replaces ShowPwbl outright. The licenseInfo text is filled by
                // reference but not used further on this page.
                this.ShowPwbl = MasterClass.GetPageLicenseInfo(ref licenseInfo, FeatureType.AntiSpamOnly, this.StringsProvider1);
            }

            // Show pwbl if user console Antispam functionality is enabled           
            if (ShowPwbl)
            {
                // This is a second remoting call, made only after the license check passed;
                // disabled anti-spam hides the lists even when licensed.
                this.ShowPwbl = MasterClass.GetRemotingHelperInstance().IsAntiSpamEnabled();
            }

            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/UserFunctionalityCategory_aspx.title"), "~/Img/userFunc.gif");
            SuffixContainer.Text = MasterClass.getLowContainer();
            // Relabels the tab whose value is "User Console" with localized text; the value string
            // must match the tab defined for RadTabStrip1.
            RadTabStrip1.FindTabByValue("User Console").Text = StringsProvider1.GetString("/UserFunctionalityCategory_aspx.UserConsoleTab");
        }
    }

    /// <summary>
    /// Popup user lookup. Button1_Click renders the search results as a table with the id
    /// usersList, and the scripts emitted in Page_Load read that table and copy the chosen users
    /// into the opener page's fields named by the query string.
    /// </summary>
    public class UserLookup3 : System.Web.UI.Page
    {
        protected Telerik.Web.UI.RadTabStrip rtb1;
        protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
        protected Telerik.Web.UI.RadPageView RadPageView1;
        protected System.Web.UI.WebControls.Label PrefixContainer;
        protected System.Web.UI.WebControls.TextBox TextBox1;
        protected System.Web.UI.WebControls.Button BtnSearch;
        protected System.Web.UI.WebControls.Button BtnCloseWindow;
        protected System.Web.UI.WebControls.Label LBL_Table;
        protected System.Web.UI.WebControls.Label SuffixContainer;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        /// <summary>
        /// Registers the client scripts and labels on every request; the search itself happens only
        /// in Button1_Click.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // closeWindow looks up two elements in the opener document. The field1 element
            // receives display text, and the field2 element receives the value of each checked
            // row's userguid attribute. Both ids are JavaScript-string-encoded because they sit
            // inside a quoted literal.
            string script1 = "<script type=\"text/javascript\"> \r\n" +
                "document.title = '" + StringsProvider1.GetString("ProductName") + "'; \r\n" +
                "function closeWindow() \r \n" +
                "{\r\n" +
                "   try \r\n   " +
                "{ \r\n" +
                "   var callerDoc = window.opener.document; \r\n" +
                "   var testBox = callerDoc.getElementById(\"" + HttpUtility.JavaScriptStringEncode(this.Request.QueryString["field1"]) + "\"); \r\n" +
                "   var txtBox = callerDoc.getElementById(\"" + HttpUtility.JavaScriptStringEncode(this.Request.QueryString["field2"]) + "\"); \r\n" +
                "   var emailonly = ''; \r\n";
            // When present, emailonly replaces the empty default. A value of only word characters,
            // such as "1" or "true", is emitted unquoted as a script token. Anything else, such as
            // "a-b", becomes the quoted string 'a-b'. Leaving it out keeps '' and selects the
            // name-and-email display text.
            string emailonly = this.Request.QueryString["emailonly"];
            if (emailonly != null)
            {
                if (!System.Text.RegularExpressions.Regex.IsMatch(emailonly, @"^\w+$"))
                    emailonly = "'" + HttpUtility.JavaScriptStringEncode(emailonly) + "'";
                script1 = script1 + "   emailonly = " + emailonly + "; \r\n";
            }
            script1 = script1 +
                "   var checktable = document.getElementById(\"usersList\"); \r\n" +
                "   var i = 0; \r\n" +
                "   var trs = checktable.getElementsByTagName(\"tr\"); \r\n" +
                "   var isLabel = false; \r\n" +
                "   var isTextbox = false; \r\n" +
                "   var isHiddenField = false; \r\n" +
                "   if (txtBox.tagName == 'SPAN') \r\n       isLabel = true; \r\n" +
                "   if (txtBox.type == 'text') \r\n       isTextbox = true; \r\n" +
                "   if (txtBox.type == 'hidden') \r\n       isTextbox = true; \r\n" +



                "   for(i=1;i<trs.length;i+=2) \r\n" +
                "   { \r\n" +
                "       tds = trs[i].getElementsByTagName(\"td\"); \r\n" +
                "       cbs = tds[0].getElementsByTagName(\"input\"); \r\n" +
                "       if (cbs[0].checked==true) \r\n" +
                "       {\r\n" +
                "           var useremail = cbs[0].attributes[\'userguid\'].nodeValue; \r //userguid;\r\n" +


                "           var exists = false; \r\n" +
                //if this is a display field (like a label, IE users use innerText, FF users innerHTML
                "           if (isLabel == true) \r\n" +
                "           { \r\n" +


                "               txtBox.innerHTML =  useremail; \r\n" +
                "               if (emailonly != '') \r\n" +
                "                   testBox.innerHTML = tds[3].innerText;\r\n" +
                "               else \r\n" +
                "               { \r\n" +
                "                  if (tds[2].innerText!=\"\") \r\n" +
                "                  { \r\n" +
                "                       if(tds[3].innerText != \"\")\r\n" +
                "                       { \r\n" +
                "                           testBox.innerHTML = tds[2].innerText+\" (\"+tds[3].innerText+\")\"; \r\n" +
                "                       } \r\n" +
                "                       else  \r\n" +
                "                       { \r\n" +
                "                           testBox.innerHTML = tds[2].innerText; \r\n" +
                "                       }\r\n" +
                "                  } \r\n" +
                "                  else \r\n" +
                "                  { \r\n" +
                "                     testBox.innerHTML = tds[3].innerText; \r\n" +
                "                  } \r\n" +
                "               } \r\n" +
                "              break; \r\n" +
                "           } \r\n" +
                //if this is a textbox, use the value attribute
                "           if (isTextbox == true) \r\n" +
                "           { \r\n" +


                "               txtBox.value =  useremail; \r\n" +
                "               if (emailonly != '') \r\n" +
                "                   testBox.value = tds[3].innerText;\r\n" +
                "               else \r\n" +
                "               { \r\n" +
                "                  if (tds[2].innerText!=\"\") \r\n" +
                "                  { \r\n" +
                "                       if(tds[3].innerText != \"\")\r\n" +
                "                       { \r\n" +
                "                           testBox.value = tds[2].innerText+\" (\"+tds[3].innerText+\")\"; \r\n" +
                "                       } \r\n" +
                "                       else  \r\n" +
                "                       { \r\n" +
                "                           testBox.value = tds[2].innerText; \r\n" +
                "                       }\r\n" +
                "                  } \r\n" +
                "                  else \r\n" +
                "                  { \r\n" +
                "                     testBox.value = tds[3].innerText; \r\n" +
                "                  } \r\n" +
                "               } \r\n" +
                "               break; \r\n" +
                "           } \r\n" +
                //if this is a multi select, be prepared for duplicates
                "           for (j=0; j<txtBox.options.length; j++) \r\n" +
                "           { \r\n" +
                "               if (useremail.toLowerCase() == txtBox.options[j].value.toLowerCase()) \r\n" +
                "               \texists=true; \r\n" +
                "               } \r\n" +
                "               if (exists != true) \r\n" +
                "               { \r\n" +


                "                  var extension = callerDoc.createElement(\"OPTION\"); \r\n" +
                "                  extension.value=useremail;\r\n" +
                "                  if (tds[2].innerText!=\"\") \r\n" +
                "                  { \r\n" +
                "                       if(tds[3].innerText != \"\")\r\n" +
                "                      {extension.text=tds[2].innerText+\" (\"+tds[3].innerText+\")\";} \r\n" +
                "                       else {extension.text=tds[2].innerText;}\r\n" +
                "                  } \r\n" +
                "                  else \r\n" +
                "                  { \r\n" +
                "                      extension.text=tds[3].innerText; \r\n" +
                "                  } \r\n" +
                "                  txtBox.options.add(extension);\r\n" +
                "                  testBox.value = testBox.value+useremail+\";\";\r\n" +
                "               }\r\n" +
                "       }\r\n" +
                "   }\r\n" +
                "   window.close();\r\n" +
                "   } \r\n" +
                "   catch(err) \r\n" +
                "   { \r\n" +
                "       alert(err); \r\n" +
                "   } \r\n" +
                "}\r\n" +


                @"function checkLength() {                                          
        return true;                                              
}                                                                 
                                                                  
function checkAll(cba) {                                          
    var table = document.getElementById('usersList');             
    var rows = table.getElementsByTagName('tr');                  
    for (x = 1; x < rows.length; x += 2) {                        
        var checkboxes = rows[x].getElementsByTagName('input');   
        var cb = checkboxes[0];                                   
        cb.checked = cba.checked                                  
    }                                                             
}                                                                 
                                                                  
function showAliases(boxName) {                                   
    var floatFrame = document.getElementById(boxName);            
    floatFrame.style.visibility = 'visible';                      
    floatFrame.style.left = event.clientX - 150;                  
    floatFrame.style.top = event.clientY + 9;                     
                                                                  
                                                                  
}                                                                 
function hideAliases(boxName) {                                   
    var floatFrame = document.getElementById(boxName);            
    floatFrame.style.visibility = 'hidden';                       
}                                                                 
function clickedRow(rowId) {                                      
    var table = document.getElementById('usersList');             
    var row = table.getElementsByTagName('tr')[rowId];            
    var checkboxes = row.getElementsByTagName('input');           
    var cb = checkboxes[0];                                       
    if (cb.checked == true) {                                     
        cb.checked = false;                                       
    }                                                             
    else {                                                        
        cb.checked = true;                                        
    }                                                             
}                                                                 
</script>
";
            // checkLength always returns true, so the search button never blocks its postback.
            // checkAll and clickedRow flip the first input of the user rows, and showAliases
            // positions a floating box near the pointer using the global event object.
            if (!this.Page.ClientScript.IsClientScriptBlockRegistered("texthtmlScript"))
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "texthtmlScript", script1);

            // showAliasesList toggles a container between empty and the value of a given input,
            // tracking the state in an isOpen expando of "0" or "1" and swapping the plus and
            // minus images. Image URLs are resolved on the server so they work from any page
            // depth.
            string script3 = "<script language=javascript type=\"text/javascript\"> \r" +
                "function showAliasesList(containerID, valueID, imageID) \r" +
                "{ \r" +
                "   var containerelement = document.getElementById(containerID); \r" +
                "   var inputelement= document.getElementById(valueID); \r" +
                "   var imageelement= document.getElementById(imageID); \r" +
                "   if (containerelement.isOpen==\"0\")\r" +
                "   {\r" +
                "   \tcontainerelement.innerHTML=inputelement.value;\r" +
                "   \tcontainerelement.isOpen=\"1\";\r" +
                "   \timageelement.src=\"" + this.Page.ResolveUrl("~/Img/SingleMinus.gif") + "\";\r" +
                "   }\r" +
                "   else\r" +
                "   {\r" +
                "   \tcontainerelement.innerHTML='';\r" +
                "   \tcontainerelement.isOpen=\"0\";\r" +
                "   \timageelement.src=\"" + this.Page.ResolveUrl("~/Img/SinglePlus.gif") + "\";\r" +
                "   }\r" +
                "}\r" +
                "</script>\r";

            if (!this.Page.ClientScript.IsClientScriptBlockRegistered("aliasesScriptCode"))
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "aliasesScriptCode", script3);

            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/ACLUserLookup_ascx.Title"), "~/Img/configure_users.gif");
            SuffixContainer.Text = MasterClass.getLowContainer();
            // Attaching the client handlers here means the attributes are rendered on every
            // request, including postbacks from the search button.
            BtnSearch.Attributes.Add("onclick", "return checkLength()");
            // The close button runs closeWindow, which copies the selection and then closes the
            // popup. If any step throws, the error is shown in an alert and the window stays open.
            BtnCloseWindow.Attributes.Add("onclick", "closeWindow();");
            // Finds the tab by its "tbUserLookups" value and gives it the localized small title.
            rtb1.Tabs.FindTabByValue("tbUserLookups").Text = StringsProvider1.GetString("/ACLUserLookup_ascx.smallTitle");
        }

        /// <summary>
        /// Same provider initialization order as the other pages: BeginInit and EndInit complete
        /// before base.OnInit raises Init.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            StringsProvider1.BeginInit();
            StringsProvider1.EndInit();
            base.OnInit(e);
        }

        /// <summary>
        /// Runs the search and rebuilds the whole results table as one HTML string in LBL_Table.
        /// The close button is made visible before the search, so it also shows when the search
        /// fails.
        /// </summary>
        protected void Button1_Click(object sender, System.EventArgs e)
        {
            BtnCloseWindow.Visible = true;
            MEC.Configuration.Base.IRemotingHelper autoUpdateService = MasterClass.GetRemotingHelperInstance();
            System.Collections.ArrayList arr = new System.Collections.ArrayList();
            try
            {
                // FindUser returns an ArrayList whose items are string arrays: index 0 is the
                // kind, 1 the name, 2 the email, 3 the ';'-separated aliases and 4 the user GUID.
                arr = autoUpdateService.FindUser(TextBox1.Text, 2);

            }
            catch (System.Exception ex)
            {
                // On failure the exception is traced, and its HTML-encoded message replaces the
                // table. Returning here also leaves the search text in place, because the clearing
                // step at the end is skipped.
                System.Diagnostics.Trace.WriteLine("Error: Button1_Click - " + ex, "ConfigurationUI");
                LBL_Table.Text = HttpUtility.HtmlEncode(ex.Message);
                return;
            }
            string s1;
            string s3; //current alias
            string s4 = ""; //all aliases
            // The id usersList is the hook that closeWindow, checkAll and clickedRow use to find
            // this table, so it must not change.
            s1 = "<table class=\"userlookupTable\" cellspacing=\"0\" id=\"usersList\" bordercolor=\"silver\" border=\"0\" style=\"BORDER-RIGHT:silver 1px solid; BORDER-TOP:silver 1px solid; BORDER-LEFT:silver 1px solid; BORDER-BOTTOM:silver 1px solid\" rules=\"rows\">"; //border only in header

            s4 = "";
            // The header row is row 0, which every script skips. Its CheckboxAll box calls
            // checkAll to tick or untick every user row.
            s1 += "<tr class=\"userlookupHeaderRow\" bgcolor=\"gainsboro\">" +
                "<td width=\"10px\" align=\"left\">" +
                    "<input id=\"CheckboxAll\" type=\"checkbox\" onclick=\"checkAll(this)\">" +
                    "</td>" +
                    "<td width=\"10px\" align=\"left\">" +
                    "</td>";

            s1 += "<td width=\"200px\" align=\"left\">" + StringsProvider1.GetString("/ACLUserLookup_ascx.grd2") + "</td>";
            s1 += "<td width=\"250px\" align=\"left\">" + StringsProvider1.GetString("/ACLUserLookup_ascx.grdEmail") + "</td>" +
                "<td width=\"100px\"align=\"left\">" + StringsProvider1.GetString("/ACLUserLookup_ascx.grdAlias") + "</td>" +
                "</tr>";

            // Each result adds two rows, a user row and an alias row. That pairing is why the
            // client scripts step through the rows by 2.
            for (int i = 0; i < arr.Count; i++)
            {
                string[] arr1 = (string[])arr[i];
                // The GUID is attribute-encoded because it goes into the quoted userguid
                // attribute, which closeWindow reads back as the selected value.
                string userGuid = HttpUtility.HtmlAttributeEncode(arr1[4]);
                string s5 = "";
                // The icon depends on the kind field: "ADGroup" and "PublicFolder" get their own
                // icons, and any other value falls back to the user icon.
                if (arr1[0] == "ADGroup")
                {
                    s5 = "unsgroup.gif";
                }
                else if (arr1[0] == "PublicFolder")
                {
                    s5 = "unspfolder.gif";
                }
                else
                    s5 = "unsuser.gif";
                s1 += "<tr class=\"userlookupItemRow\">";
                

                    


                // With exactly one result its checkbox is pre-ticked, so closing the window right
                // away selects that user.
                if (arr.Count == 1)
                {
                    // An OnlyOne query parameter, with any value, adds the UntickOthers handler
                    // and a shared name to each checkbox.
                    if (Request.QueryString["OnlyOne"] != null)
                    {
                        s1 += "<td class=\"userlookupItemCellText\" width=\"10px\" onmouseover = \"this.style.cursor = 'hand';\">" +
                            "<input id=\"CheckBox0\" userguid=\"" + userGuid + "\" type=\"checkbox\" onclick='UntickOthers(this);' name='UserCheckBox' checked>" +
                            "</td>";
                    }
                    else
                    {
                        s1 += "<td class=\"userlookupItemCellText\" width=\"10px\" onmouseover = \"this.style.cursor = 'hand';\">" +
                            "<input id=\"CheckBox0\" userguid=\"" + userGuid + "\" type=\"checkbox\" checked>" +
                            "</td>";

                    }
                }
                else
                {
                    if (Request.QueryString["OnlyOne"] != null)
                    {
                        s1 += "<td class=\"userlookupItemCellText\" width=\"10px\" onmouseover = \"this.style.cursor = 'hand';\">" +
                            "<input id=\"CheckBox0\" userguid=\"" + userGuid + "\" type=\"checkbox\" onclick='UntickOthers(this);' name='UserCheckBox'>" +
                            "</td>";
                    }
                    else
                    {
                        s1 += "<td class=\"userlookupItemCellText\" width=\"10px\" onmouseover = \"this.style.cursor = 'hand';\">" +
                            "<input id=\"CheckBox0\" userguid=\"" + userGuid + "\" type=\"checkbox\">" +
                            "</td>";
                    }
                }

                s1 += "<td class=\"userlookupItemCellText\" width=\"10px\" onclick = \"\";\">" +
                    "<img src=\"" + this.Page.ResolveUrl("~/Img/" + s5) + "\">" +
                    "</td>";
                // Name and email are HTML-encoded before they go into the cells, and closeWindow
                // later reads them back through innerText as cells 2 and 3.
                s1 += "<td class=\"userlookupItemCellText\" width=\"200px\" onclick = \"\";\">" + HttpUtility.HtmlEncode(arr1[1]) + "</td>";
                s1 += "<td class=\"userlookupItemCellText\" width=\"250px\" onclick = \"\";\">" + HttpUtility.HtmlEncode(arr1[2]) + "</td>";
                s3 = string.Join("<br>", Array.ConvertAll(arr1[3].Split(';'), alias => HttpUtility.HtmlEncode(alias))) ?? "";
                s4 = s3;
                if (arr1[0] != "ADGroup")
                {
                    // An alias string of two characters or fewer, such as "" or ";", shows the
                    // localized "no aliases" text instead of the list.
                    if (arr1[3].Length > 2)
                        s1 += "<td class=\"userlookupItemCellText forceWrap\" width=\"40%\"align=left>" + s4 + "</td>";
                    else
                        s1 += "<td class=\"userlookupItemCellText\" width=\"100px\"align=left>" + StringsProvider1.GetString("/ACLUserLookup_ascx.NoAliases") + "</td>";
                }
                else
                {
                    // Group rows always get an empty alias cell, whatever the alias field holds.
                    s1 += "<td class=\"userlookupItemCellText\" width=\"100px\"align=left></td>";
                }
                s1 += "</tr>";
                // Each alias row holds an aliasList cell numbered by result index, with isOpen set
                // to "0", which matches the closed state that showAliasesList expects.
                s1 += "<tr>" +
                    "<td colspan=\"4\">" +
                    "</td>" +
                    "<td id=\"aliasList" + i.ToString() + "\" isOpen=\"0\">" +
                    "</td>" +
                    "</tr>";
            }
            s1 += "</TABLE>";
            // The table is written as raw label text, so every piece of data inside it must
            // already be encoded; the search box is cleared for the next query.
            LBL_Table.Text = s1;
            TextBox1.Text = "";
        }

        private string ExtractEmail(string usertext)
        {
            string Email = usertext;
            // extract email from ad user "display name (email@email.com)"
            if (usertext.IndexOf("(") > -1)
                Email = usertext.Substring(usertext.IndexOf("(")).Trim('(', ')');

            return Email;
        }
    }


}

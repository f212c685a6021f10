/*
 * Edits the public-folder scanning part of the anti-spam settings as one tab of a configuration
 * page, with MAPI, IMAP, WebDAV or Web Services polling. InitPage copies the settings object into
 * the controls and records whether each stored password is empty. Page_Load uses those flags,
 * emits client script that toggles panels, adjusts default ports, previews URLs and validates
 * input, and masks non-empty passwords. SavePage reads the controls back into the same object,
 * rebuilding only the selected protocol's block and assigning a password only when the box holds
 * something other than the mask. The Test and Scan buttons call remote helpers or training
 * instances obtained from MasterClass.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Mail;
using MEC.Configuration.Base;
using SelraNix.ML.AST.WdPFolders;
using SelraNix.ML.AST.EWSPFolders;
using System.Web.UI;
using System.Web.UI.WebControls;
namespace SelraNix.Configuration
{
    /// <summary>
    /// Tab page whose InitPage and SavePage overrides receive the settings object and cast it to
    /// AntiSpamSettingsObj. Only its PublicFolderScanning part is read or written here.
    /// </summary>
    public class AntiSpamSettingsPublicFolder : TabPage
    {
        /// <summary>
        /// True when the stored WebDAV password is empty. InitPage and SavePage set it, and
        /// Page_Load reads it to decide whether to put the sixteen-asterisk mask into the password
        /// box. Left at its default false, it makes Page_Load inject the mask.
        /// </summary>
        private bool pwDAVempty;
        /// <summary>
        /// Same role as pwDAVempty, for the Web Services password box.
        /// </summary>
        private bool pwServicesempty;
        /// <summary>
        /// Same role as pwDAVempty, for the IMAP password box.
        /// </summary>
        private bool pwIMAPempty;

        /// <summary>
        /// Filled in Page_Load with header HTML from MasterClass.getTopContainerHeader.
        /// SuffixContainer gets the matching lower part from getLowContainerHeader.
        /// </summary>
        protected System.Web.UI.WebControls.Label PrefixContainer;        
        protected System.Web.UI.WebControls.Panel PN_Languages;

        protected System.Web.UI.WebControls.Label lblPublicFolderHeader;
        protected System.Web.UI.WebControls.CheckBox chkEnabled;
        protected System.Web.UI.WebControls.Label lblIntervalTitle;
        protected System.Web.UI.WebControls.TextBox txtInterval;
        protected System.Web.UI.WebControls.Label LbIntervalUnit;
        protected System.Web.UI.WebControls.Label lblPublicFoldersVia;
        protected System.Web.UI.WebControls.DropDownList ddlPublicFolderPolling;
        protected System.Web.UI.WebControls.Button btnScan;
        protected System.Web.UI.WebControls.Label lblScanResult;
        protected System.Web.UI.WebControls.Label lblIMAPHeader;
        protected System.Web.UI.WebControls.Label lblIMAPServerTitle;
        protected System.Web.UI.WebControls.TextBox txtIMAPServer;
        protected System.Web.UI.WebControls.Label lblIMAPPortTitle;
        protected System.Web.UI.WebControls.TextBox txtIMAPPort;
        protected System.Web.UI.WebControls.CheckBox chkIMAPSSL;
        protected System.Web.UI.WebControls.Label lblIMAPUserTitle;
        protected System.Web.UI.WebControls.TextBox txtIMAPUsername;
        protected System.Web.UI.WebControls.Label lblIMAPPasswordTitle;
        protected System.Web.UI.WebControls.TextBox txtIMAPPassword;
        protected System.Web.UI.WebControls.Label lblIMAPTest;
        protected System.Web.UI.WebControls.Button btnTestIMAP;
        protected System.Web.UI.WebControls.Label lblIMAPNote;
        protected System.Web.UI.WebControls.Label lblWebDAVHeader;
        protected System.Web.UI.WebControls.Label lblWebDavServerTitle;
        protected System.Web.UI.WebControls.TextBox txtWebDAVServer;
        protected System.Web.UI.WebControls.Label lblWebDAVPortTitle;
        protected System.Web.UI.WebControls.TextBox txtWebDAVPort;
        protected System.Web.UI.WebControls.Label lblWebDAVDomainTitle;
        protected System.Web.UI.WebControls.TextBox txtWebDAVDomain;
        protected System.Web.UI.WebControls.CheckBox chkWebDAVSSL;
        protected System.Web.UI.WebControls.Label lblWebDAVUsernameTitle;
        protected System.Web.UI.WebControls.TextBox txtWebDAVUsername;
        protected System.Web.UI.WebControls.Label lblWebDAVPasswordTitle;
        protected System.Web.UI.WebControls.TextBox txtWebDAVPassword;
        protected System.Web.UI.WebControls.Label lblWebDAVURLTitle;
        protected System.Web.UI.WebControls.Label lblDAVUrlPart;
        protected System.Web.UI.WebControls.TextBox txtWebDAVURL;
        protected System.Web.UI.WebControls.Label lblWebDAVTest;
        protected System.Web.UI.WebControls.Button btnTextWebDAV;
        protected System.Web.UI.WebControls.Label lblWebDevNote;

        protected System.Web.UI.WebControls.Label lblWebServicesHeader;
        protected System.Web.UI.WebControls.Label lblWebServicesServerTitle;
        protected System.Web.UI.WebControls.TextBox txtWebServicesServer;
        protected System.Web.UI.WebControls.Label lblWebServicesPortTitle;
        protected System.Web.UI.WebControls.TextBox txtWebServicesPort;
        protected System.Web.UI.WebControls.Label lblWebServicesDomainTitle;
        protected System.Web.UI.WebControls.TextBox txtWebServicesDomain;
        protected System.Web.UI.WebControls.CheckBox chkWebServicesSSL;
        protected System.Web.UI.WebControls.Label lblWebServicesUsernameTitle;
        protected System.Web.UI.WebControls.TextBox txtWebServicesUsername;
        protected System.Web.UI.WebControls.Label lblWebServicesPasswordTitle;
        protected System.Web.UI.WebControls.TextBox txtWebServicesPassword;
        protected System.Web.UI.WebControls.Label lblWebServicesURLTitle;
        protected System.Web.UI.WebControls.Label lblServicesUrlPart;
        protected System.Web.UI.WebControls.TextBox txtWebServicesURL;
        protected System.Web.UI.WebControls.Label lblWebServicesTest;
        protected System.Web.UI.WebControls.Button btnTextWebServices;
        protected System.Web.UI.WebControls.Label lblWebServicesNote;
        /// <summary>
        /// Source of the localized texts for this tab. They are used both for server-side labels
        /// and list items and for alert and tooltip strings embedded in the generated script.
        /// OnInit runs its BeginInit/EndInit pair before any of this.
        /// </summary>
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
        protected System.Web.UI.WebControls.Label lblSpamTagNote;

        protected System.Web.UI.WebControls.Label SuffixContainer;
        /// <summary>
        /// Builds the tab's chrome, registers the client script and the password masks, clears the
        /// result labels and localizes the protocol list. In the ASP.NET page cycle, control click
        /// handlers run after Load. A test or scan message written by a handler therefore survives,
        /// while messages from earlier requests are wiped here.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Label text is rendered unencoded, so the HTML returned by MasterClass becomes part
            // of the page. The image path and the localized title are passed in with the page.
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page,StringsProvider1.GetString("/AntiSpamSettingsPublicFolder_ascx._ctl0:Header"),"~/Img/antispam_settings_public.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // Server control ids are spliced in through ClientID, so the script finds controls
            // whatever naming container they sit in. The protocol tables use fixed element ids.
            // showHidePolls shows only the selected protocol's table, and none for MAPI. For IMAP
            // it makes Scan follow the Test button's state. For WebDAV and Web Services it
            // regenerates the URL preview, which disables both buttons, and then restores them to
            // the Test button's earlier state. setPublicFolderEnabled enables or disables the
            // interval, the protocol list, Scan and the selected protocol's fields to match the
            // Enabled box.
            string publicscript = "<script type=\"text/javascript\">\r\n" +
                "function showHidePolls()\r\n" +
                "{\r\n" +
                "   var imaptbl = document.getElementById(\"tblIMAP\");\r\n" +
                "   var webdavtbl = document.getElementById(\"tblWebDAV\");\r\n" +
                "   var webservicestbl = document.getElementById(\"tblWebServices\");\r\n" +
                "\tvar pollsddl = document.getElementById(\"" + ddlPublicFolderPolling.ClientID + "\");\r\n" +
                "   var scanbtn = document.getElementById(\"" + btnScan.ClientID + "\");\r\n" +

                "   var selIndex = pollsddl.selectedIndex; \r\n" +
                "   comboValue = pollsddl.options[selIndex].value; \r\n" +
                "   if(comboValue == 'MAPI') \r\n" +
                "   { \r\n" +
                "       document.getElementById('tblIMAP').style.display='none'; \r\n" +
                "       document.getElementById('tblWebDAV').style.display='none'; \r\n" +
                "       document.getElementById('tblWebServices').style.display='none'; \r\n" +
                
                "   } \r\n" +
                "   if(comboValue == 'IMAP') \r\n" +
                "   { \r\n" +
                "       document.getElementById('tblIMAP').style.display='block'; \r\n" +
                "       document.getElementById('tblWebDAV').style.display='none'; \r\n" +
                "       document.getElementById('tblWebServices').style.display='none'; \r\n" +
                "       var testbtn = document.getElementById(\"" + btnTestIMAP.ClientID + "\");\r\n" +
                "       EnableDisableControl(scanbtn, !testbtn.disabled); \r\n" +
                "   } \r\n" +
                "   if(comboValue == 'WebDAV') \r\n" +
                "   { \r\n" +
                "       document.getElementById('tblIMAP').style.display='none'; \r\n" +
                "       document.getElementById('tblWebDAV').style.display='block'; \r\n" +
                "       document.getElementById('tblWebServices').style.display='none'; \r\n" +
                "       var testbtn = document.getElementById(\"" + btnTextWebDAV.ClientID + "\");\r\n" +
                "       var prevalue = testbtn.disabled; \r\n" +
                "       generateWebDAVURLPart(); \r\n" +
                "       EnableDisableControl(testbtn, !prevalue); \r\n" +
                "       EnableDisableControl(scanbtn, !prevalue); \r\n" +
                "   } \r\n" +
                "   if(comboValue == 'Web Services') \r\n" +
                "   { \r\n" +
                "       document.getElementById('tblIMAP').style.display='none'; \r\n" +
                "       document.getElementById('tblWebDAV').style.display='none'; \r\n" +
                "       document.getElementById('tblWebServices').style.display='block'; \r\n" +
                "       var testbtn = document.getElementById(\"" + btnTextWebServices.ClientID + "\");\r\n" +
                "       var prevalue = testbtn.disabled; \r\n" +
                "       generateWebServiceURLPart(); \r\n" +
                "       EnableDisableControl(testbtn, !prevalue); \r\n" +
                "       EnableDisableControl(scanbtn, !prevalue); \r\n" +
                "   } \r\n" +
                "}\r\n" +
                
                "function setPublicFolderEnabled()\r\n" +
                "{\r\n" +
                "\tvar enabledchk = document.getElementById(\"" + chkEnabled.ClientID + "\");\r\n" +
                "\tvar intervaltxt = document.getElementById(\"" + txtInterval.ClientID + "\");\r\n" +
                "   var pollsddl = document.getElementById(\"" + ddlPublicFolderPolling.ClientID + "\");\r\n" +
                "   var scanbtn = document.getElementById(\"" + btnScan.ClientID + "\");\r\n" +

                "   var imaptbl = document.getElementById('tblIMAP');\r\n" +
                "   var webdavtbl = document.getElementById('tblWebDAV');\r\n" +
                "   var webservicestbl = document.getElementById('tblWebServices');\r\n" +

                "   var selIndex = pollsddl.selectedIndex; \r\n" +
                "   comboValue = pollsddl.options[selIndex].value; \r\n" +
                "   if(comboValue == 'MAPI') \r\n" +
                "   { \r\n" +
                "       EnableDisableControl(scanbtn, enabledchk.checked); " +
                "       EnableDisableControl(pollsddl, enabledchk.checked); " +
                "       EnableDisableControl(intervaltxt, enabledchk.checked); " +
                "   } \r\n" +
                "   if(comboValue == 'IMAP') \r\n" +
                "   { \r\n" +
                "       var servertxt = document.getElementById(\"" + txtIMAPServer.ClientID + "\");\r\n" +
                "       var porttxt = document.getElementById(\"" + txtIMAPPort.ClientID + "\");\r\n" +
                "       var sslchk = document.getElementById(\"" + chkIMAPSSL.ClientID + "\");\r\n" +
                "       var usertxt = document.getElementById(\"" + txtIMAPUsername.ClientID + "\");\r\n" +
                "       var passwordtxt = document.getElementById(\"" + txtIMAPPassword.ClientID + "\");\r\n" +
                "       var testbtn = document.getElementById(\"" + btnTestIMAP.ClientID + "\");\r\n" +

                "       EnableDisableControl(servertxt, enabledchk.checked); \r\n" +
                "       EnableDisableControl(porttxt, enabledchk.checked); \r\n" +
                "       EnableDisableControl(sslchk, enabledchk.checked); \r\n" +
                "       EnableDisableControl(usertxt, enabledchk.checked); \r\n" +
                "       EnableDisableControl(passwordtxt, enabledchk.checked); \r\n" +
                "       EnableDisableControl(testbtn, enabledchk.checked); \r\n" +
                "       EnableDisableControl(scanbtn, enabledchk.checked); \r\n" +
                "       EnableDisableControl(pollsddl, enabledchk.checked); \r\n" +
                "       EnableDisableControl(intervaltxt, enabledchk.checked); \r\n" +
                "   } \r\n" +
                "   if(comboValue == 'WebDAV') \r\n" +
                "   { \r\n" +
                "       var servertxt = document.getElementById(\"" + txtWebDAVServer.ClientID + "\");\r\n" +
                "       var domaintxt = document.getElementById(\"" + txtWebDAVDomain.ClientID + "\");\r\n" +
                "       var porttxt = document.getElementById(\"" + txtWebDAVPort.ClientID + "\");\r\n" +
                "       var sslchk = document.getElementById(\"" + chkWebDAVSSL.ClientID + "\");\r\n" +
                "       var urltxt = document.getElementById(\"" + txtWebDAVURL.ClientID + "\");\r\n" +
                "       var usertxt = document.getElementById(\"" + txtWebDAVUsername.ClientID + "\");\r\n" +
                "       var passwordtxt = document.getElementById(\"" + txtWebDAVPassword.ClientID + "\");\r\n" +
                "       var testbtn = document.getElementById(\"" + btnTextWebDAV.ClientID + "\");\r\n" +

                "       EnableDisableControl(servertxt, enabledchk.checked); \r\n" +
                "       EnableDisableControl(domaintxt, enabledchk.checked); \r\n" +
                "       EnableDisableControl(porttxt, enabledchk.checked); \r\n" +
                "       EnableDisableControl(sslchk, enabledchk.checked); \r\n" +
                "       EnableDisableControl(urltxt, enabledchk.checked); \r\n" +
                "       EnableDisableControl(usertxt, enabledchk.checked); \r\n" +
                "       EnableDisableControl(passwordtxt, enabledchk.checked); \r\n" +
                "       EnableDisableControl(testbtn, enabledchk.checked); \r\n" +
                "       EnableDisableControl(scanbtn, enabledchk.checked); \r\n" +
                "       EnableDisableControl(pollsddl, enabledchk.checked); \r\n" +
                "       EnableDisableControl(intervaltxt, enabledchk.checked); \r\n" +
                "   } \r\n" +
                "   if(comboValue == 'Web Services') \r\n" +
                "   { \r\n" +
                "       var servertxt = document.getElementById(\"" + txtWebServicesServer.ClientID + "\");\r\n" +
                "       var domaintxt = document.getElementById(\"" + txtWebServicesDomain.ClientID + "\");\r\n" +
                "       var porttxt = document.getElementById(\"" + txtWebServicesPort.ClientID + "\");\r\n" +
                "       var sslchk = document.getElementById(\"" + chkWebServicesSSL.ClientID + "\");\r\n" +
                "       var urltxt = document.getElementById(\"" + txtWebServicesURL.ClientID + "\");\r\n" +
                "       var usertxt = document.getElementById(\"" + txtWebServicesUsername.ClientID + "\");\r\n" +
                "       var passwordtxt = document.getElementById(\"" + txtWebServicesPassword.ClientID + "\");\r\n" +
                "       var testbtn = document.getElementById(\"" + btnTextWebServices.ClientID + "\");\r\n" +

                "       EnableDisableControl(servertxt, enabledchk.checked); \r\n" +
                "       EnableDisableControl(domaintxt, enabledchk.checked); \r\n" +
                "       EnableDisableControl(porttxt, enabledchk.checked); \r\n" +
                "       EnableDisableControl(sslchk, enabledchk.checked); \r\n" +
                "       EnableDisableControl(urltxt, enabledchk.checked); \r\n" +
                "       EnableDisableControl(usertxt, enabledchk.checked); \r\n" +
                "       EnableDisableControl(passwordtxt, enabledchk.checked); \r\n" +
                "       EnableDisableControl(testbtn, enabledchk.checked); \r\n" +
                "       EnableDisableControl(scanbtn, enabledchk.checked); \r\n" +
                "       EnableDisableControl(pollsddl, enabledchk.checked); \r\n" +
                "       EnableDisableControl(intervaltxt, enabledchk.checked); \r\n" +
                "   } \r\n" +
                "}\r\n" +

                "function OnValueChangeTest() \r\n" +
                "{ \r\n" +
                "\tvar pollsddl = document.getElementById(\"" + ddlPublicFolderPolling.ClientID + "\");\r\n" +
                "   var selIndex = pollsddl.selectedIndex; \r\n" +
                "   comboValue = pollsddl.options[selIndex].value; \r\n" +
                "   var scanbtn = document.getElementById(\"" + btnScan.ClientID + "\");\r\n" +
                "   if(comboValue == 'MAPI') \r\n" +
                "   { \r\n" +
                "       EnableDisableControl(scanbtn, true); \r\n" +
                "   } \r\n" +
                "   if(comboValue == 'IMAP') \r\n" +
                "   { \r\n" +
                "       var testbtn = document.getElementById(\"" + btnTestIMAP.ClientID + "\");\r\n" +
                "\t    var sslchk = document.getElementById(\"" + chkIMAPSSL.ClientID + "\");\r\n" +
                "\t    var porttxt = document.getElementById(\"" + txtIMAPPort.ClientID + "\");\r\n" +
                "       if (sslchk.checked) \r\n" +
                "       { \r\n" +
                "           if (porttxt.value == '143') \r\n" +
                "               porttxt.value = '993' \r\n" +
                "       } \r\n" +
                "       else \r\n" +
                "       { \r\n" +
                "           if (porttxt.value == '993') \r\n" +
                "               porttxt.value = '143' \r\n" +
                "       } \r\n" +
                "       EnableDisableControl(testbtn, false); \r\n" +
                "       EnableDisableControl(scanbtn, false); \r\n" +
                "       testbtn.title = testbtn.alt = '" + StringsProvider1.GetString("/AntiSpamSettingsPublicFolder_ascx._ctl0:settingSavedBeforeTested") + "'; \r\n" +
                "       scanbtn.title = scanbtn.alt = '" + StringsProvider1.GetString("/AntiSpamSettingsPublicFolder_ascx._ctl0:settingSavedBeforeScanned") + "'; \r\n" +
                "   } \r\n" +
                "   if(comboValue == 'WebDAV') \r\n" +
                "   { \r\n" +
                "       var testbtn = document.getElementById(\"" + btnTextWebDAV.ClientID + "\");\r\n" +
                "\t    var sslchk = document.getElementById(\"" + chkWebDAVSSL.ClientID + "\");\r\n" +
                "\t    var porttxt = document.getElementById(\"" + txtWebDAVPort.ClientID + "\");\r\n" +
                "       if (sslchk.checked) \r\n" +
                "       { \r\n" +
                "           if (porttxt.value == '80') \r\n" +
                "               porttxt.value = '443' \r\n" +
                "       } \r\n" +
                "       else \r\n" +
                "       { \r\n" +
                "           if (porttxt.value == '443') \r\n" +
                "               porttxt.value = '80' \r\n" +
                "       } \r\n" +
                "       EnableDisableControl(testbtn, false); \r\n" +
                "       EnableDisableControl(scanbtn, false); \r\n" +
                "       testbtn.title = testbtn.alt = '" + StringsProvider1.GetString("/AntiSpamSettingsPublicFolder_ascx._ctl0:settingSavedBeforeTested") + "'; \r\n" +
                "       scanbtn.title = scanbtn.alt = '" + StringsProvider1.GetString("/AntiSpamSettingsPublicFolder_ascx._ctl0:settingSavedBeforeScanned") + "'; \r\n" +
                "   } \r\n" +
                "   if(comboValue == 'Web Services') \r\n" +
                "   { \r\n" +
                "       var testbtn = document.getElementById(\"" + btnTextWebServices.ClientID + "\");\r\n" +
                "\t    var sslchk = document.getElementById(\"" + chkWebServicesSSL.ClientID + "\");\r\n" +
                "\t    var porttxt = document.getElementById(\"" + txtWebServicesPort.ClientID + "\");\r\n" +
                "       if (sslchk.checked) \r\n" +
                "       { \r\n" +
                "           if (porttxt.value == '80') \r\n" +
                "               porttxt.value = '443' \r\n" +
                "       } \r\n" +
                "       else \r\n" +
                "       { \r\n" +
                "           if (porttxt.value == '443') \r\n" +
                "               porttxt.value = '80' \r\n" +
                "       } \r\n" +
                "       EnableDisableControl(testbtn, false); \r\n" +
                "       EnableDisableControl(scanbtn, false); \r\n" +
                "       testbtn.title = testbtn.alt = '" + StringsProvider1.GetString("/AntiSpamSettingsPublicFolder_ascx._ctl0:settingSavedBeforeTested") + "'; \r\n" +
                "       scanbtn.title = scanbtn.alt = '" + StringsProvider1.GetString("/AntiSpamSettingsPublicFolder_ascx._ctl0:settingSavedBeforeScanned") + "'; \r\n" +
                "   } \r\n" +
                "} \r\n" +

                "function generateWebDAVURLPart() \r\n" +
                "{ \r\n" +
                "\tvar servertxt = document.getElementById(\"" + txtWebDAVServer.ClientID + "\");\r\n" +
                "\tvar porttxt = document.getElementById(\"" + txtWebDAVPort.ClientID + "\");\r\n" +
                "\tvar sslchk = document.getElementById(\"" + chkWebDAVSSL.ClientID + "\");\r\n" +
                "\tvar urllbl = document.getElementById(\"" + lblDAVUrlPart.ClientID + "\");\r\n" +
                "\tvar txtUrl = document.getElementById(\"" + txtWebDAVURL.ClientID + "\");\r\n" +

                "txtUrl.value = 'public'; \r\n" +
                "   OnValueChangeTest(); \r\n" +
                "   var partUrl = ''; \r\n" +
                "   if (sslchk.checked) \r\n" +
                "   { \r\n" +
                "       partUrl = 'https://'; \r\n" +
                "   } \r\n" +
                "   else \r\n" +
                "   { \r\n" +
                "       partUrl = 'http://'; \r\n" +
                "   } \r\n" +
                "   if (servertxt.value == '') \r\n" +
                "   { \r\n" +
                "       partUrl += '[SERVER]'; \r\n" +
                "   } \r\n" +
                "   else  \r\n" +
                "   { \r\n" +
                "       partUrl += servertxt.value; \r\n" +
                "   } \r\n" +
                "   partUrl += ':'; \r\n" +
                "   if (porttxt.value == '')  \r\n" +
                "   { \r\n" +
                "       partUrl += '[PORT]'; \r\n" +
                "   } \r\n" +
                "   else  \r\n" +
                "   { \r\n" +
                "       partUrl += porttxt.value; \r\n" +
                "   } \r\n" +
                "   partUrl += '/'; \r\n" +
                "   urllbl.innerText = partUrl; \r\n" +
                "} \r\n" +

                "function generateWebServiceURLPart() \r\n" +
                "{ \r\n" +
                "\tvar servertxt = document.getElementById(\"" + txtWebServicesServer.ClientID + "\");\r\n" +
                "\tvar porttxt = document.getElementById(\"" + txtWebServicesPort.ClientID + "\");\r\n" +
                "\tvar sslchk = document.getElementById(\"" + chkWebServicesSSL.ClientID + "\");\r\n" +
                "\tvar urllbl = document.getElementById(\"" + lblServicesUrlPart.ClientID + "\");\r\n" +
                "\tvar txtUrl = document.getElementById(\"" + txtWebServicesURL.ClientID + "\");\r\n" +

                "   txtUrl.value = 'EWS/Exchange.asmx'; \r\n" +
                "   OnValueChangeTest(); \r\n" +
                "   var partUrl = ''; \r\n" +
                "   if (sslchk.checked) \r\n" +
                "   { \r\n" +
                "       partUrl = 'https://'; \r\n" +
                "       if (porttxt.value == '80') \r\n" +
                "           porttxt.value = '443' \r\n" +
                "   } \r\n" +
                "   else \r\n" +
                "   { \r\n" +
                "       partUrl = 'http://'; \r\n" +
                "       if (porttxt.value == '443') \r\n" +
                "           porttxt.value = '80' \r\n" +
                "   } \r\n" +
                "   if (servertxt.value == '') \r\n" +
                "   { \r\n" +
                "       partUrl += '[SERVER]'; \r\n" +
                "   } \r\n" +
                "   else  \r\n" +
                "   { \r\n" +
                "       partUrl += servertxt.value; \r\n" +
                "   } \r\n" +
                "   partUrl += ':'; \r\n" +
                "   if (porttxt.value == '')  \r\n" +
                "   { \r\n" +
                "       partUrl += '[PORT]'; \r\n" +
                "   } \r\n" +
                "   else  \r\n" +
                "   { \r\n" +
                "       partUrl += porttxt.value; \r\n" +
                "   } \r\n" +
                "   partUrl += '/'; \r\n" +
                "   urllbl.innerText = partUrl; \r\n" +
                "} \r\n" +

                "function validatePublicFolder() \r\n" +
                "{ \r\n" +
                "\tvar enabledchk = document.getElementById(\"" + chkEnabled.ClientID + "\");\r\n" +
                "\tvar intervaltxt = document.getElementById(\"" + txtInterval.ClientID + "\");\r\n" +
                "\tvar pollsddl = document.getElementById(\"" + ddlPublicFolderPolling.ClientID + "\");\r\n" +
                "   var selIndex = pollsddl.selectedIndex; \r\n" +
                "   comboValue = pollsddl.options[selIndex].value; \r\n" +
                "   if(enabledchk.checked) \r\n" +
                "   { \r\n" +
                "       if(isNaI(intervaltxt.value) || (intervaltxt.value < 1) || (intervaltxt.value > 24)) \r\n" +
                "       { \r\n" +
                "           alert('" + StringsProvider1.GetString("/AntiSpamSettingsPublicFolder_ascx._ctl0:integerBetween1And24") + "'); \r\n" +
                "           return false; \r\n" +
                "       } \r\n" +
                "       if(comboValue == 'IMAP') \r\n" +
                "       { \r\n" +
                "\t        var servertxt = document.getElementById(\"" + txtIMAPServer.ClientID + "\");\r\n" +
                "\t        var porttxt = document.getElementById(\"" + txtIMAPPort.ClientID + "\");\r\n" +
                "\t        var usernametxt = document.getElementById(\"" + txtIMAPUsername.ClientID + "\");\r\n" +
                "\t        var passwordtxt = document.getElementById(\"" + txtIMAPPassword.ClientID + "\");\r\n" +

                "           if(!CheckServerAddress(servertxt.value)) \r\n" +
                "           { \r\n" +
                "              alert('Invalid server!'); \r\n" +
                "              return false; \r\n" +
                "           } \r\n" +
                "           if(isNaN(porttxt.value) || (porttxt.value < 1) || (porttxt.value > 65535)) \r\n" +
                "           { \r\n" +
                "              alert('" + StringsProvider1.GetString("/AntiSpamSettingsPublicFolder_ascx._ctl0:portBetween1and65535") + "'); \r\n" +
                "              return false; \r\n" +
                "           } \r\n" +
                "           if(trm(usernametxt.value).length == 0) \r\n" +
                "           { \r\n" +
                "              alert('" + StringsProvider1.GetString("usernameEmpty") + "'); \r\n" +
                "              return false; \r\n" +
                "           } \r\n" +
                "           if(passwordtxt.value.length == 0) \r\n" +
                "           { \r\n" +
                "              alert('" + StringsProvider1.GetString("passwordEmpty") + "'); \r\n" +
                "              return false; \r\n" +
                "           } \r\n" +
                "       } \r\n" +
                "       else if(comboValue == 'WebDAV') \r\n" +
                "       { \r\n" +
                "\t        var servertxt = document.getElementById(\"" + txtWebDAVServer.ClientID + "\");\r\n" +
                "\t        var domaintxt = document.getElementById(\"" + txtWebDAVDomain.ClientID + "\");\r\n" +
                "\t        var porttxt = document.getElementById(\"" + txtWebDAVPort.ClientID + "\");\r\n" +
                "\t        var usernametxt = document.getElementById(\"" + txtWebDAVUsername.ClientID + "\");\r\n" +
                "\t        var passwordtxt = document.getElementById(\"" + txtWebDAVPassword.ClientID + "\");\r\n" +
                GetValidationScript() +
                "       } \r\n" +
                "       else if(comboValue == 'Web Services') \r\n" +
                "       { \r\n" +
                "\t        var servertxt = document.getElementById(\"" + txtWebServicesServer.ClientID + "\");\r\n" +
                "\t        var domaintxt = document.getElementById(\"" + txtWebServicesDomain.ClientID + "\");\r\n" +
                "\t        var porttxt = document.getElementById(\"" + txtWebServicesPort.ClientID + "\");\r\n" +
                "\t        var usernametxt = document.getElementById(\"" + txtWebServicesUsername.ClientID + "\");\r\n" +
                "\t        var passwordtxt = document.getElementById(\"" + txtWebServicesPassword.ClientID + "\");\r\n" +
                GetValidationScript() +
                "       } \r\n" +
                "   } \r\n" +
                "   return true; \r\n" +
                "} \r\n" +
                "function visibleTestLoader(isVisible) \r\n" +
                "{ \r\n" +
                "   if (isVisible) \r\n" +
                "   { \r\n" +
                "       document.getElementById(\"imgWebDAVLoader\").style.display='block'; \r\n" +
                "       document.getElementById(\"imgWebServices\").style.display='block'; \r\n" +
                "       document.getElementById(\"imgIMAPLoader\").style.display='block'; \r\n" +
                "   } \r\n" +
                "   else \r\n" +
                "   { \r\n" +
                "       document.getElementById(\"imgWebDAVLoader\").style.display='none'; \r\n" +
                "       document.getElementById(\"imgWebServices\").style.display='none'; \r\n" +
                "       document.getElementById(\"imgIMAPLoader\").style.display='none'; \r\n" +
                "   } \r\n" +
                "} \r\n" +
                "</script>";

            Page.ClientScript.RegisterClientScriptBlock(GetType(), "AntiSpamSettingsPublicFolder", publicscript);

            // Add placeholders on password for WebDAV, Web Services, IMAP
            if (!pwDAVempty)
            {
                // The mask is set by a startup script, which runs after the password box exists in
                // the page. Neither InitPage nor SavePage puts the real password into the box.
                // SavePage recognizes the mask coming back unchanged and then leaves the password
                // unassigned.
                string pwDAVstring = "<script language=\"javascript\">\r" +
                    "var pwDAVbox = document.getElementById(\"" + txtWebDAVPassword.ClientID + "\"); \r";
                if (!pwDAVempty)
                {
                    pwDAVstring += "pwDAVbox.value=\"****************\"";
                }
                else
                {
                    pwDAVstring += "pwDAVbox.value=\"\"";
                }
                pwDAVstring += "</script>";
                // SavePage registers under the same key pwDAVstring. ASP.NET keeps only the first
                // startup script registered under a given type and key during a request.
                Page.ClientScript.RegisterStartupScript(GetType(), "pwDAVstring", pwDAVstring);
            }

            // Same masking for the Web Services password box, driven by pwServicesempty and
            // registered under the key pwServicesstring.
            if (!pwServicesempty)
            {
                string pwServicesstring = "<script language=\"javascript\">\r" +
                    "var pwServicesbox = document.getElementById(\"" + txtWebServicesPassword.ClientID + "\"); \r";
                if (!pwServicesempty)
                {
                    pwServicesstring += "pwServicesbox.value=\"****************\"";
                }
                else
                {
                    pwServicesstring += "pwServicesbox.value=\"\"";
                }
                pwServicesstring += "</script>";
                Page.ClientScript.RegisterStartupScript(GetType(), "pwServicesstring", pwServicesstring);
            }

            // Same masking for the IMAP password box, driven by pwIMAPempty and registered under
            // the key pwIMAPstring.
            if (!pwIMAPempty)
            {
                string pwIMAPstring = "<script language=\"javascript\">\r" +
                    "var pwIMAPbox = document.getElementById(\"" + txtIMAPPassword.ClientID + "\"); \r";
                if (!pwIMAPempty)
                {
                    pwIMAPstring += "pwIMAPbox.value=\"****************\"";
                }
                else
                {
                    pwIMAPstring += "pwIMAPbox.value=\"\"";
                }
                pwIMAPstring += "</script>";
                Page.ClientScript.RegisterStartupScript(GetType(), "pwIMAPstring", pwIMAPstring);
            }

            // Label text persists across postbacks through view state, so the results of an
            // earlier test or scan are blanked here. The click handler for the current postback
            // runs later and refills the one label that applies.
            lblScanResult.Text = "";
            lblIMAPTest.Text = "";
            lblWebDAVTest.Text = "";
            lblWebServicesTest.Text = "";

            // InitPage removes the MAPI item when IsExchange2003 is false, so FindByValue can
            // return null here. The next three lines do not check for null, so the IMAP, WebDAV
            // and Web Services items must be present in the list.
            if (ddlPublicFolderPolling.Items.FindByValue("MAPI") != null)
            {
                ddlPublicFolderPolling.Items.FindByValue("MAPI").Text = StringsProvider1.GetString("/AntiSpamSettingsPublicFolder_ascx._ctl0:ddlPublicFolderPollingMAPI");
            }
            // Only the display text is localized. The values IMAP, WebDAV and Web Services stay
            // fixed, because the script, SavePage and btnScan_Click compare against them.
            ddlPublicFolderPolling.Items.FindByValue("IMAP").Text = StringsProvider1.GetString("/AntiSpamSettingsPublicFolder_ascx._ctl0:ddlPublicFolderPollingIMAP");
            ddlPublicFolderPolling.Items.FindByValue("WebDAV").Text = StringsProvider1.GetString("/AntiSpamSettingsPublicFolder_ascx._ctl0:ddlPublicFolderPollingWebDAV");
            ddlPublicFolderPolling.Items.FindByValue("Web Services").Text = StringsProvider1.GetString("/AntiSpamSettingsPublicFolder_ascx._ctl0:ddlPublicFolderPollingWebServices");

            // The alert only informs the user; it does not cancel the postback, so btnScan_Click
            // still runs and starts the scan.
            btnScan.Attributes.Add("onclick", "alert('" + StringsProvider1.GetString("/AntiSpamSettingsPublicFolder_ascx._ctl0:pfScanningBackground") + "');"); 
        }
        /// <summary>
        /// Returns the checks shared by the WebDAV and Web Services branches of
        /// validatePublicFolder. That function alerts and returns false at the first failure, and
        /// runs its checks only when Enabled is checked, after requiring an interval from 1 to 24.
        /// The checks are a server address accepted by CheckServerAddress, a non-blank domain, a
        /// numeric port from 1 to 65535, a non-blank username and a non-empty password. A masked
        /// password box is non-empty and passes. The snippet refers to servertxt, domaintxt,
        /// porttxt, usernametxt and passwordtxt, so it only works spliced after the var lines that
        /// declare them.
        /// </summary>
        private string GetValidationScript()
        {
            StringBuilder sb = new StringBuilder();
            // Each check returns false, so later checks are skipped and the user sees one alert
            // per attempt. Username and domain are trimmed before the length test, but the
            // password is not. A password of spaces is accepted, while a username of spaces is
            // rejected.
            sb.AppendLine("           if(!CheckServerAddress(servertxt.value)) ")
                .AppendLine("           { ")
                .AppendLine(string.Format("              alert('{0}'); ", StringsProvider1.GetString("invalidServer")))
                .AppendLine("              return false; ")
                .AppendLine("           } ")
                .AppendLine("           if(trm(domaintxt.value).length == 0) ")
                .AppendLine("           { ")
                .AppendLine(string.Format("              alert('{0}'); ", StringsProvider1.GetString("domainInvalid")))
                .AppendLine("              return false; ")
                .AppendLine("           } ")
                .AppendLine("           if(isNaN(porttxt.value) || (porttxt.value < 1) || (porttxt.value > 65535)) ")
                .AppendLine("           { ")
                .AppendLine(string.Format("              alert('{0}'); ", StringsProvider1.GetString("/AntiSpamSettingsPublicFolder_ascx._ctl0:portBetween1and65535")))
                .AppendLine("              return false; ")
                .AppendLine("           } ")
                .AppendLine("           if(trm(usernametxt.value).length == 0) ")
                .AppendLine("           { ")
                .AppendLine(string.Format("              alert('{0}'); ", StringsProvider1.GetString("usernameEmpty")))
                .AppendLine("              return false; ")
                .AppendLine("           } ")
                .AppendLine("           if(passwordtxt.value.length == 0) ")
                .AppendLine("           { ")
                .AppendLine(string.Format("              alert('{0}'); ", StringsProvider1.GetString("passwordEmpty")))
                .AppendLine("              return false; ")
                .AppendLine("           } ");


            return sb.ToString();
        }
        /// <summary>
        /// Copies PublicFolderScanning into the controls, overwriting whatever they hold whenever
        /// it is called. Passwords are never written into the boxes. Only their emptiness is
        /// recorded, for Page_Load to turn into a mask or an empty box.
        /// </summary>
        public override void InitPage(String tabId, Object obj, bool postback)
        {
            // Direct cast: obj must be an AntiSpamSettingsObj, otherwise an InvalidCastException
            // is thrown. Its PublicFolderScanning must also be non-null for the lines below.
            AntiSpamSettingsObj antiSpamInfo = (AntiSpamSettingsObj)obj;

            chkEnabled.Checked = antiSpamInfo.PublicFolderScanning.IsEnabled;
            // The interval is shown as an integer. validatePublicFolder later requires it to be
            // between 1 and 24 when scanning is enabled.
            txtInterval.Text = antiSpamInfo.PublicFolderScanning.Interval.ToString();

            // MAPI stays offered only when IsExchange2003 is true. If no matching item is in the
            // list, Remove does nothing.
            if (!antiSpamInfo.PublicFolderScanning.IsExchange2003)
            {
                ddlPublicFolderPolling.Items.Remove("MAPI");
            }
            // An enum value not listed below leaves the list selection unchanged.
            PublicFolderPollingType type = antiSpamInfo.PublicFolderScanning.PublicFolderPollingType;
            switch (type)
            {
                case PublicFolderPollingType.MAPI:
                    // Setting SelectedValue to a value no item has throws
                    // ArgumentOutOfRangeException. The MAPI item was just removed when
                    // IsExchange2003 is false, so a stored MAPI type then keeps the default
                    // selection instead.
                    if (antiSpamInfo.PublicFolderScanning.IsExchange2003)
                    {
                        ddlPublicFolderPolling.SelectedValue = "MAPI";
                    }
                    break;
                case PublicFolderPollingType.IMAP:
                    ddlPublicFolderPolling.SelectedValue = "IMAP";
                    break;
                case PublicFolderPollingType.WebDAV:
                    ddlPublicFolderPolling.SelectedValue = "WebDAV";
                    break;
                case PublicFolderPollingType.WebServices:
                    ddlPublicFolderPolling.SelectedValue = "Web Services";
                    break;
            }

            // Each protocol block is checked for null separately. A missing block leaves its
            // controls and its password flag unchanged, and a false flag still produces a mask in
            // Page_Load.
            if (antiSpamInfo.PublicFolderScanning.PublicFolderIMAP != null)
            {
                txtIMAPServer.Text = antiSpamInfo.PublicFolderScanning.PublicFolderIMAP.Server;
                txtIMAPPort.Text = antiSpamInfo.PublicFolderScanning.PublicFolderIMAP.Port.ToString();
                chkIMAPSSL.Checked = antiSpamInfo.PublicFolderScanning.PublicFolderIMAP.IsUseSSL;
                txtIMAPUsername.Text = antiSpamInfo.PublicFolderScanning.PublicFolderIMAP.Username;
                // Only emptiness is recorded. A null password compares unequal to "" and so counts
                // as non-empty and gets the mask.
                if (antiSpamInfo.PublicFolderScanning.PublicFolderIMAP.Password != "")
                {
                    pwIMAPempty = false;
                }
                else
                {
                    pwIMAPempty = true;
                }
            }
            
            // The WebDAV port and path are taken from the saved URL, not from separate fields.
            // SavePage joins them back together in the same layout.
            if (antiSpamInfo.PublicFolderScanning.PublicFolderWebDAV != null)
            {
                txtWebDAVServer.Text = antiSpamInfo.PublicFolderScanning.PublicFolderWebDAV.Server;
                txtWebDAVDomain.Text = antiSpamInfo.PublicFolderScanning.PublicFolderWebDAV.Domain;                
                chkWebDAVSSL.Checked = antiSpamInfo.PublicFolderScanning.PublicFolderWebDAV.IsUseSSL;
                txtWebDAVUsername.Text = antiSpamInfo.PublicFolderScanning.PublicFolderWebDAV.Username;
                if (antiSpamInfo.PublicFolderScanning.PublicFolderWebDAV.Password != "")
                {
                    pwDAVempty = false;
                }
                else
                {
                    pwDAVempty = true;
                }
                // The catch handles any exception from parsing, such as a null, empty or relative
                // URL.
                try
                {
                    Uri uri = new Uri(antiSpamInfo.PublicFolderScanning.PublicFolderWebDAV.URL);
                    // Uri.Port returns the scheme's default port, 80 for http or 443 for https,
                    // when the URL has no explicit port. The box therefore always gets a number on
                    // this path.
                    txtWebDAVPort.Text = uri.Port.ToString();
                    string parturi = uri.Scheme + "://" + uri.Host + ":" + uri.Port;
                    string purl = uri.Scheme + "://" + uri.Host;
                    string hurl = antiSpamInfo.PublicFolderScanning.PublicFolderWebDAV.URL.Replace(parturi, "").Replace(purl, "");
                    // Drops one leading slash, so /public becomes public. This matches the preview
                    // label, which already ends in a slash, and SavePage, which inserts one before
                    // the path.
                    if(hurl.Length > 0 && hurl[0] == '/')
                        hurl = hurl.Remove(0,1);
                    txtWebDAVURL.Text = hurl;
                }
                catch
                {
                    // On a URL that cannot be parsed, the port falls back to the HTTP default
                    // matching the SSL box, 443 or 80. The whole stored string goes into the path
                    // box unchanged.
                    if (chkWebDAVSSL.Checked)
                    {
                        txtWebDAVPort.Text = "443";
                    }
                    else
                    {
                        txtWebDAVPort.Text = "80";
                    }
                    txtWebDAVURL.Text = antiSpamInfo.PublicFolderScanning.PublicFolderWebDAV.URL;
                }
            }

            // Same loading for Web Services: server, domain, SSL, username and the password flag,
            // then port and path recovered from the saved URL.
            if (antiSpamInfo.PublicFolderScanning.PublicFolderWebServices != null)
            {
                txtWebServicesServer.Text = antiSpamInfo.PublicFolderScanning.PublicFolderWebServices.Server;
                txtWebServicesDomain.Text = antiSpamInfo.PublicFolderScanning.PublicFolderWebServices.Domain;
                chkWebServicesSSL.Checked = antiSpamInfo.PublicFolderScanning.PublicFolderWebServices.IsUseSSL;
                txtWebServicesUsername.Text = antiSpamInfo.PublicFolderScanning.PublicFolderWebServices.Username;
                if (antiSpamInfo.PublicFolderScanning.PublicFolderWebServices.Password != "")
                {
                    pwServicesempty = false;
                }
                else
                {
                    pwServicesempty = true;
                }
                try
                {
                    Uri uri = new Uri(antiSpamInfo.PublicFolderScanning.PublicFolderWebServices.URL);
                    txtWebServicesPort.Text = uri.Port.ToString();
                    string parturi = uri.Scheme + "://" + uri.Host + ":" + uri.Port;
                    string purl = uri.Scheme + "://" + uri.Host;
                    string hurl = antiSpamInfo.PublicFolderScanning.PublicFolderWebServices.URL.Replace(parturi, "").Replace(purl, "");
                    if (hurl.Length > 0 && hurl[0] == '/')
                        hurl = hurl.Remove(0, 1);
                    txtWebServicesURL.Text = hurl;
                }
                catch
                {
                    // Unparseable Web Services URL: same fallback to 443 or 80, with the raw
                    // string shown as the path.
                    if (chkWebServicesSSL.Checked)
                    {
                        txtWebServicesPort.Text = "443";
                    }
                    else
                    {
                        txtWebServicesPort.Text = "80";
                    }
                    txtWebServicesURL.Text = antiSpamInfo.PublicFolderScanning.PublicFolderWebServices.URL;
                }
            }
        }
        /// <summary>
        /// Writes the controls into the same object it was given and returns it. Only the block for
        /// the selected protocol is replaced with a fresh object. Blocks of the other protocols are
        /// left as they were, passwords included.
        /// </summary>
        public override Object SavePage(Object obj)
        {
            AntiSpamSettingsObj antiSpamInfo = (AntiSpamSettingsObj)obj;

            antiSpamInfo.PublicFolderScanning.IsEnabled = chkEnabled.Checked;
            // int.Parse throws FormatException on non-numeric text and OverflowException on values
            // outside the Int32 range. In either case nothing after this line is applied.
            antiSpamInfo.PublicFolderScanning.Interval = int.Parse(txtInterval.Text);

            // The cases use the item values, not the localized texts set in Page_Load. MAPI only
            // records the type and builds no connection block.
            switch (ddlPublicFolderPolling.SelectedValue)
            {
                case "MAPI":
                    antiSpamInfo.PublicFolderScanning.PublicFolderPollingType = PublicFolderPollingType.MAPI;
                    break;
                case "IMAP":
                    antiSpamInfo.PublicFolderScanning.PublicFolderPollingType = PublicFolderPollingType.IMAP;
                    // The new PublicFolderIMAP replaces any previous one. Fields not set below
                    // keep the new object's defaults, including Password when the mask is
                    // submitted unchanged.
                    antiSpamInfo.PublicFolderScanning.PublicFolderIMAP = new PublicFolderIMAP();
                    antiSpamInfo.PublicFolderScanning.PublicFolderIMAP.Server = txtIMAPServer.Text;
                    // The IMAP port is stored as a number. A non-numeric port throws
                    // FormatException here, after earlier fields have already been written to the
                    // object.
                    antiSpamInfo.PublicFolderScanning.PublicFolderIMAP.Port = int.Parse(txtIMAPPort.Text);
                    antiSpamInfo.PublicFolderScanning.PublicFolderIMAP.IsUseSSL = chkIMAPSSL.Checked;
                    antiSpamInfo.PublicFolderScanning.PublicFolderIMAP.Username = txtIMAPUsername.Text;
                    // The exact mask means the user did not retype the password. Any other value,
                    // including empty, is stored as typed and decides whether the mask is shown
                    // again.
                    if (txtIMAPPassword.Text != "****************")
                    {
                        antiSpamInfo.PublicFolderScanning.PublicFolderIMAP.Password = txtIMAPPassword.Text;
                        if (antiSpamInfo.PublicFolderScanning.PublicFolderIMAP.Password != "")
                        {
                            pwIMAPempty = false;
                        }
                        else
                        {
                            pwIMAPempty = true;
                        }
                        // Add placeholders on password for IMAP
                        string pwIMAPstring = "<script language=\"javascript\">\r" +
                            "var pwIMAPbox = document.getElementById(\"" + txtIMAPPassword.ClientID + "\"); \r";
                        // The mask script is registered under the same key as in Page_Load.
                        // Whichever registration comes first in the request is the one ASP.NET
                        // keeps.
                        if (!pwIMAPempty)
                        {
                            pwIMAPstring += "pwIMAPbox.value=\"****************\"";
                        }
                        else
                        {
                            pwIMAPstring += "pwIMAPbox.value=\"\"";
                        }
                        pwIMAPstring += "</script>";
                        Page.ClientScript.RegisterStartupScript(GetType(), "pwIMAPstring", pwIMAPstring);
                    }
                    break;
                case "WebDAV":
                    antiSpamInfo.PublicFolderScanning.PublicFolderPollingType = PublicFolderPollingType.WebDAV;
                    // As with IMAP, a fresh WebDAV block replaces the old one. The URL is rebuilt
                    // below from the separate boxes.
                    antiSpamInfo.PublicFolderScanning.PublicFolderWebDAV = new PublicFolderWebDAV();
                    antiSpamInfo.PublicFolderScanning.PublicFolderWebDAV.Server = txtWebDAVServer.Text;
                    antiSpamInfo.PublicFolderScanning.PublicFolderWebDAV.Domain = txtWebDAVDomain.Text;
                    antiSpamInfo.PublicFolderScanning.PublicFolderWebDAV.IsUseSSL = chkWebDAVSSL.Checked;
                    antiSpamInfo.PublicFolderScanning.PublicFolderWebDAV.Username = txtWebDAVUsername.Text;
                    // Same mask test as for IMAP. An unchanged mask leaves Password unassigned on
                    // the new object.
                    if (txtWebDAVPassword.Text != "****************")
                    {
                        antiSpamInfo.PublicFolderScanning.PublicFolderWebDAV.Password = txtWebDAVPassword.Text;
                        if (antiSpamInfo.PublicFolderScanning.PublicFolderWebDAV.Password != "")
                        {
                            pwDAVempty = false;
                        }
                        else
                        {
                            pwDAVempty = true;
                        }

                        // Add placeholders on password for WebDAv
                        string pwDAVstring = "<script language=\"javascript\">\r" +
                            "var pwDAVbox = document.getElementById(\"" + txtWebDAVPassword.ClientID + "\"); \r";
                        // Mask or empty value for the WebDAV box is chosen from the flag just
                        // updated.
                        if (!pwDAVempty)
                        {
                            pwDAVstring += "pwDAVbox.value=\"****************\"";
                        }
                        else
                        {
                            pwDAVstring += "pwDAVbox.value=\"\"";
                        }
                        pwDAVstring += "</script>";
                        Page.ClientScript.RegisterStartupScript(GetType(), "pwDAVstring", pwDAVstring);
                    }
                    if (antiSpamInfo.PublicFolderScanning.PublicFolderWebDAV.IsUseSSL)
                    {
                        antiSpamInfo.PublicFolderScanning.PublicFolderWebDAV.URL = "https://";
                    }
                    else
                    {
                        antiSpamInfo.PublicFolderScanning.PublicFolderWebDAV.URL = "http://";
                    }
                    antiSpamInfo.PublicFolderScanning.PublicFolderWebDAV.URL += txtWebDAVServer.Text;
                    antiSpamInfo.PublicFolderScanning.PublicFolderWebDAV.URL += ":";
                    antiSpamInfo.PublicFolderScanning.PublicFolderWebDAV.URL += txtWebDAVPort.Text;
                    antiSpamInfo.PublicFolderScanning.PublicFolderWebDAV.URL += "/";
                    antiSpamInfo.PublicFolderScanning.PublicFolderWebDAV.URL += txtWebDAVURL.Text;
                    break;
                case "Web Services":
                    antiSpamInfo.PublicFolderScanning.PublicFolderPollingType = PublicFolderPollingType.WebServices;
                    // A fresh Web Services block replaces the old one, filled the same way as
                    // WebDAV.
                    antiSpamInfo.PublicFolderScanning.PublicFolderWebServices = new PublicFolderWebServices();
                    antiSpamInfo.PublicFolderScanning.PublicFolderWebServices.Server = txtWebServicesServer.Text;
                    antiSpamInfo.PublicFolderScanning.PublicFolderWebServices.Domain = txtWebServicesDomain.Text;
                    antiSpamInfo.PublicFolderScanning.PublicFolderWebServices.IsUseSSL = chkWebServicesSSL.Checked;
                    antiSpamInfo.PublicFolderScanning.PublicFolderWebServices.Username = txtWebServicesUsername.Text;
                    // Same mask test. An unchanged mask leaves Password unassigned on the new Web
                    // Services object.
                    if (txtWebServicesPassword.Text != "****************")
                    {
                        antiSpamInfo.PublicFolderScanning.PublicFolderWebServices.Password = txtWebServicesPassword.Text;
                        if (antiSpamInfo.PublicFolderScanning.PublicFolderWebServices.Password != "")
                        {
                            pwServicesempty = false;
                        }
                        else
                        {
                            pwServicesempty = true;
                        }
                        // Add placeholders on password for Services
                        string pwServicesstring = "<script language=\"javascript\">\r" +
                            "var pwServicesbox = document.getElementById(\"" + txtWebServicesPassword.ClientID + "\"); \r";
                        // Mask or empty value for the Web Services box is chosen from
                        // pwServicesempty as just updated.
                        if (!pwServicesempty)
                        {
                            pwServicesstring += "pwServicesbox.value=\"****************\"";
                        }
                        else
                        {
                            pwServicesstring += "pwServicesbox.value=\"\"";
                        }
                        pwServicesstring += "</script>";
                        Page.ClientScript.RegisterStartupScript(GetType(), "pwServicesstring", pwServicesstring);
                    }
                    if (antiSpamInfo.PublicFolderScanning.PublicFolderWebServices.IsUseSSL)
                    {
                        antiSpamInfo.PublicFolderScanning.PublicFolderWebServices.URL = "https://";
                    }
                    else
                    {
                        antiSpamInfo.PublicFolderScanning.PublicFolderWebServices.URL = "http://";
                    }
                    antiSpamInfo.PublicFolderScanning.PublicFolderWebServices.URL += txtWebServicesServer.Text;
                    antiSpamInfo.PublicFolderScanning.PublicFolderWebServices.URL += ":";
                    antiSpamInfo.PublicFolderScanning.PublicFolderWebServices.URL += txtWebServicesPort.Text;
                    antiSpamInfo.PublicFolderScanning.PublicFolderWebServices.URL += "/";
                    antiSpamInfo.PublicFolderScanning.PublicFolderWebServices.URL += txtWebServicesURL.Text;
                    break;
            }

            return antiSpamInfo;
        }
        /// <summary>
        /// Tests the WebDAV configuration held by the training instance from MasterClass.
        /// TestConfig takes no arguments, so the values in the boxes are not passed. The client
        /// script disables this button after edits and shows the settingSavedBeforeTested tooltip.
        /// </summary>
        protected void btnTextWebDAV_Click(object sender, EventArgs e)
        {
            SelraNix.ML.AST.WdPFolders.PublicFolderTraining fTraining = MasterClass.GetWDPFolderTrainingInstance();
            // Success is shown in black and failure in red. The label was blanked in Page_Load,
            // which runs before this handler.
            if (fTraining.TestConfig() == true)
            {
                lblWebDAVTest.ForeColor = System.Drawing.Color.Black;
                lblWebDAVTest.Text = StringsProvider1.GetString("testSuccessful");
            }
            else
            {
                lblWebDAVTest.ForeColor = System.Drawing.Color.Red;
                lblWebDAVTest.Text = StringsProvider1.GetString("testFailed");
            }
        }
        /// <summary>
        /// Same test for Web Services, using the configuration held by the training instance that
        /// MasterClass returns.
        /// </summary>
        protected void btnTextWebServices_Click(object sender, EventArgs e)
        {
            SelraNix.ML.AST.EWSPFolders.PublicFolderTraining fTraining = MasterClass.GetEWSFolderTrainingInstance();
            if (fTraining.TestConfig() == true)
            {
                lblWebServicesTest.ForeColor = System.Drawing.Color.Black;
                lblWebServicesTest.Text = StringsProvider1.GetString("testSuccessful");
            }
            else
            {
                lblWebServicesTest.ForeColor = System.Drawing.Color.Red;
                lblWebServicesTest.Text = StringsProvider1.GetString("testFailed");
            }
        }
        /// <summary>
        /// Unlike the WebDAV and Web Services tests, this test passes the server, username, port
        /// and SSL setting typed in the boxes to the remote helper.
        /// </summary>
        protected void btnTestIMAP_Click(object sender, EventArgs e)
        {
            IRemotingHelper antiSpamImp = MasterClass.GetRemotingHelperInstance();
            string password = "";
            // A mask or an empty box means no new password was typed. The saved password is then
            // fetched and decrypted with the PublicFolders key. If no IMAP block is saved, the
            // test runs with an empty password.
            if (txtIMAPPassword.Text == "****************" || txtIMAPPassword.Text == "")
            {
                PublicFolderScanningObj pfs = antiSpamImp.GetPublicFolderScanningInfo();
                if (pfs.PublicFolderIMAP != null)
                    password = antiSpamImp.DecryptMEPassword(MEEncryptKeys.PublicFolders, pfs.PublicFolderIMAP.Password);
            }
            else
            {
                password = txtIMAPPassword.Text;
            }
            // int.Parse throws FormatException on a non-numeric port before the remote call. The
            // result label is then left blank.
            if (antiSpamImp.TestPublicFolderIMAP(txtIMAPServer.Text, txtIMAPUsername.Text, password,
                int.Parse(txtIMAPPort.Text), chkIMAPSSL.Checked))
            {
                lblIMAPTest.ForeColor = System.Drawing.Color.Black;
                lblIMAPTest.Text = StringsProvider1.GetString("testSuccessful");
            }
            else
            {
                lblIMAPTest.ForeColor = System.Drawing.Color.Red;
                lblIMAPTest.Text = StringsProvider1.GetString("testFailed");
            }          
        }
        /// <summary>
        /// Starts a scan for the protocol selected in the list, which can differ from the saved
        /// polling type.
        /// </summary>
        protected void btnScan_Click(object sender, EventArgs e)
        {
            IRemotingHelper antiSpamImp = MasterClass.GetRemotingHelperInstance();
            switch (ddlPublicFolderPolling.SelectedValue)
            {
                case "MAPI":
                    // MAPI scanning takes no connection parameters here.
                    antiSpamImp.ScanPublicFolderMAPI();
                    break;
                case "IMAP":
                    // The password is resolved as in btnTestIMAP_Click: the saved and decrypted
                    // password when the box is masked or empty, otherwise the typed text.
                    string password = "";
                    if (txtIMAPPassword.Text == "****************" || txtIMAPPassword.Text == "")
                    {
                        PublicFolderScanningObj pfs = antiSpamImp.GetPublicFolderScanningInfo();
                        if (pfs.PublicFolderIMAP != null)
                            password = antiSpamImp.DecryptMEPassword(MEEncryptKeys.PublicFolders, pfs.PublicFolderIMAP.Password);
                    }
                    else
                    {
                        password = txtIMAPPassword.Text;
                    }
                    antiSpamImp.ScanPublicFolderIMAP(txtIMAPServer.Text, txtIMAPUsername.Text, password,
                        int.Parse(txtIMAPPort.Text), chkIMAPSSL.Checked);
                    break;
                case "WebDAV":
                    // WebDAV and Web Services scans use the configuration held by their training
                    // instances, like the matching test buttons.
                    SelraNix.ML.AST.WdPFolders.PublicFolderTraining fTraining = MasterClass.GetWDPFolderTrainingInstance();
                    fTraining.ScanNow();
                    break;
                case "Web Services":
                    SelraNix.ML.AST.EWSPFolders.PublicFolderTraining fTraining2 = MasterClass.GetEWSFolderTrainingInstance();
                    fTraining2.ScanNow();
                    break;

            }
        }
        /// <summary>
        /// BeginInit and EndInit run on the strings provider before base.OnInit. It is therefore
        /// initialized before Page_Load reads localized texts from it.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
            base.OnInit(e);
        }
    }
}

/*
 * Drives a settings tab for directory harvesting, where recipient addresses are looked up either
 * natively or against an LDAP server. InitPage copies a DirectoryHarvestingObj into the controls,
 * and SavePage copies the controls back into it. Page_Load runs on every request and registers a
 * browser script that links the enable states of the control groups and checks the input before
 * submit; element IDs in that script come from each control's ClientID. The stored password is
 * never written into the page. A fixed mask is shown instead, and any code that needs the password
 * uses the typed text only when it differs from that mask; otherwise it reloads and decrypts the
 * saved one through the remoting helper.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using MailEssentials.StringsProvider;
using MEC.Configuration.Base;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
    public class DirectoryHarvestingGeneral : TabPage
    {
        /// <summary>
        /// Remoting helper for this request, set in Page_Load and used by the click handlers and
        /// LoadPasswordFromDB. BTN_UpdateDns_Click assigns it again at its start, so it also works
        /// when InitPage calls that handler directly.
        /// </summary>
        IRemotingHelper remoteServerClass;
        /// <summary>
        /// Receives the header markup built by MasterClass in Page_Load; SuffixContainer receives
        /// the matching closing markup.
        /// </summary>
        protected System.Web.UI.WebControls.Literal PrefixContainer;

        protected CheckBox chkEnable;
        protected Label lblLookupOptionsHeader;
        protected RadioButton RB_Native;
        protected RadioButton RB_LDAP;
        protected Label lblLDAPSettingsHeader;
        protected Label LBL_SrvrTitle;
        protected TextBox TXB_Server;
        protected Label LBL_PortTitle;
        protected TextBox TXB_Port;
        protected CheckBox CHK_UseSSL;
        protected Label LBL_VersionTitle;
        protected DropDownList DDL_Version;
        protected Label LBL_BaseDNTitle;
        protected RadComboBox DDL_BaseDns;
        protected Label LBL_UpdateDNResult;
        protected CheckBox CHK_AnonymousBind;
        protected Button BTN_UpdateDns;
        protected Label LBL_UserTitle;
        protected TextBox TXB_Username;
        protected Label LBL_PasswordTitle;
        /// <summary>
        /// Holds either the mask written by SetDefaultPassword or a password the user typed;
        /// IsModifiedPassword tells the two apart.
        /// </summary>
        protected WritablePasswordTextBox TXB_Password;
        protected Label LBL_PwNote;
        protected Label lblNonExistentTitle;
        /// <summary>
        /// The browser check accepts only 1 to 9 here; SavePage stores 0 when the text does not
        /// parse as an integer.
        /// </summary>
        protected TextBox txtNonExistentRecipients;
        protected Label lblEmailTestHeader;
        protected Label LBL_EmailTest;
        protected TextBox TXB_EmailTest;
        protected Button BTN_Test;
        protected Label LBL_TestResult;
        protected System.Web.UI.WebControls.Literal SuffixContainer;
        /// <summary>
        /// Source of every localized label, alert text and result message on this tab, looked up by
        /// key.
        /// </summary>
        protected MEStringsProvider StringsProvider1;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Both result labels are cleared on every request so an earlier message does not stay
            // across postbacks; click handlers run after Page_Load and can still set new text.
            this.LBL_TestResult.Text = "";
            this.LBL_UpdateDNResult.Text = "";

            // Fetched again on each request because the field does not survive between requests.
            remoteServerClass = MasterClass.GetRemotingHelperInstance();

            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, this.StringsProvider1.GetString("/DirectoryHarvestingGeneral_ascx._ctl0:Header"), "~/Img/dir_harv.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            
            int RB_Native_Enabled = 0;
            if (remoteServerClass.GetInstallType() == "ADO")
            {
                RB_Native_Enabled = 1;
                this.RB_Native.Enabled = false;
                this.RB_LDAP.Checked = true;
            }

            // Opens the script block and setOptionsEnabled, which looks up elements by the
            // server-side ClientIDs so it matches the rendered IDs. It changes nothing when the
            // enable checkbox is itself disabled; otherwise it sets the lookup radios, test
            // controls, version and recipient fields to the enable checkbox's state.
            string script_1 = "<script language=\"javascript\" type=\"text/javascript\">\r\n" + 
"function setOptionsEnabled()\r\n" + 
"{\r\n" + 
"	var dirharvestenabled= document.getElementById(\"" + this.chkEnable.ClientID + "\");\r\n" + 
"   if (!dirharvestenabled.disabled){ \r\n" + 
"	    var radioad = document.getElementById(\"" + this.RB_Native.ClientID + "\");\r\n" + 
"	    var radioldap = document.getElementById(\"" + this.RB_LDAP.ClientID + "\");\r\n" + 
"	    var emailtestlabel = document.getElementById(\"" + this.LBL_EmailTest.ClientID + "\");\r\n" + 
"	    var emailtestbox = document.getElementById(\"" + this.TXB_EmailTest.ClientID + "\");\r\n" + 
"	    var emailtestbutton = document.getElementById(\"" + this.BTN_Test.ClientID + "\");\r\n" + 
"	    var nonexistentrectxt = document.getElementById(\"" + this.txtNonExistentRecipients.ClientID + "\");\r\n" + 
"	    var versionlabel = document.getElementById(\"" + this.LBL_VersionTitle.ClientID + "\");\r\n" + 
"	    var nonexistentlabel = document.getElementById(\"" + this.lblNonExistentTitle.ClientID + "\");\r\n" + 
"       var versionddl = document.getElementById(\"" + this.DDL_Version.ClientID + "\");\r\n";

            // With the flag at 0 the native radio follows the enable checkbox; with 1 it stays as
            // rendered, which is disabled.
            if (RB_Native_Enabled == 0)
            {
                script_1 = script_1 + "EnableDisableControl(radioad, dirharvestenabled.checked);\r\n";
            }

            // Finishes setOptionsEnabled and defines a chain in which each level turns its group
            // off when the level above is off: setOptionsEnabled calls setLdapEnabled, which calls
            // setAuthEnabled. Label loops search every label element by htmlFor because the text
            // of a radio or checkbox renders as a separate label. setLdapEnabled also enables or
            // disables the Telerik base-DN combo through its client object when $find returns one.
            // setAuthEnabled turns on username and password only when anonymous bind is enabled
            // and unchecked.
            string script_2 = "	EnableDisableControl(radioldap, dirharvestenabled.checked);\r\n" + 
"	    EnableDisableControl(emailtestlabel, dirharvestenabled.checked);\r\n" + 
"	    EnableDisableControl(emailtestbox, dirharvestenabled.checked);\r\n" + 
"	    EnableDisableControl(versionddl, dirharvestenabled.checked);\r\n" + 
"	    EnableDisableControl(nonexistentrectxt, dirharvestenabled.checked);\r\n" + 
"	    EnableDisableControl(emailtestbutton, dirharvestenabled.checked);\r\n" + 
"	    EnableDisableControl(versionlabel, dirharvestenabled.checked);\r\n" + 
"	    EnableDisableControl(nonexistentlabel, dirharvestenabled.checked);\r\n" + 
"	    var labels = document.getElementsByTagName(\"label\");\r\n" + 
"	    for (i=0; i<labels.length; i++)\r\n" + 
"	    {\r\n" + 
"	    	if (labels[i].htmlFor == \"" + this.RB_LDAP.ClientID + "\" || labels[i].htmlFor == \"" + this.RB_Native.ClientID + "\" || labels[i].htmlFor == \"" + this.DDL_Version.ClientID + "\" )\r\n" + 
"	    		EnableDisableControl(labels[i], dirharvestenabled.checked);\r\n" + 
"	    }\r\n" + 
"	    setLdapEnabled();\r\n" + 
"   } \r\n" + 
"}\r\n" + 
"function setLdapEnabled()\r\n" + 
"{\r\n" + 
"	var radioldap = document.getElementById(\"" + this.RB_LDAP.ClientID + "\");\r\n" + 
"	var serverlabel = document.getElementById(\"" + this.LBL_SrvrTitle.ClientID + "\");\r\n" + 
"	var portlabel = document.getElementById(\"" + this.LBL_PortTitle.ClientID + "\");\r\n" + 
"	var serverbox = document.getElementById(\"" + this.TXB_Server.ClientID + "\");\r\n" + 
"	var portbox = document.getElementById(\"" + this.TXB_Port.ClientID + "\");\r\n" + 
"	var sslcheckbox = document.getElementById(\"" + this.CHK_UseSSL.ClientID + "\");\r\n" + 
"	var anonymousbind = document.getElementById(\"" + this.CHK_AnonymousBind.ClientID + "\");\r\n" + 
"	var basednlabel = document.getElementById(\"" + this.LBL_BaseDNTitle.ClientID + "\");\r\n" + 
"	var basedns = document.getElementById(\"" + ((System.Web.UI.Control) (this.DDL_BaseDns)).ClientID + "\");\r\n" + 
"	var updatedns = document.getElementById(\"" + this.BTN_UpdateDns.ClientID + "\");\r\n" + 
"   var versionddl = document.getElementById(\"" + this.DDL_Version.ClientID + "\");\r\n" + 
"	var versionlabel = document.getElementById(\"" + this.LBL_VersionTitle.ClientID + "\");\r\n" + 
"	if (radioldap.disabled == false)\r\n" + 
"	{\r\n" + 
"       var combo = $find(\"" + ((System.Web.UI.Control) (this.DDL_BaseDns)).ClientID + "\");\r\n" + 
"       if (combo != null) \r\n" + 
"       { \r\n" + 
"           if(radioldap.checked) \r\n" + 
"               combo.enable(); \r\n" + 
"           else combo.disable(); \r\n" + 
"       }\r\n" + 
"		EnableDisableControl(serverlabel, radioldap.checked);\r\n" + 
"		EnableDisableControl(portlabel, radioldap.checked);\r\n" + 
"		EnableDisableControl(serverbox, radioldap.checked);\r\n" + 
"		EnableDisableControl(portbox, radioldap.checked);\r\n" + 
"		EnableDisableControl(sslcheckbox, radioldap.checked);\r\n" + 
"		EnableDisableControl(anonymousbind, radioldap.checked);\r\n" + 
"		EnableDisableControl(basednlabel, radioldap.checked);\r\n" + 
"		EnableDisableControl(updatedns, radioldap.checked);\r\n" + 
"		EnableDisableControl(versionddl, radioldap.checked);\r\n" + 
"	    EnableDisableControl(versionlabel, radioldap.checked);\r\n" + 
"		var labels = document.getElementsByTagName(\"label\");\r\n" + 
"		for (i=0; i<labels.length; i++)\r\n" + 
"		{\r\n" + 
"			if (labels[i].htmlFor == \"" + this.CHK_UseSSL.ClientID + "\" || labels[i].htmlFor == \"" + this.CHK_AnonymousBind.ClientID + "\" || labels[i].htmlFor == \"" + this.DDL_Version.ClientID + "\" )\r\n" + 
"				EnableDisableControl(labels[i], radioldap.checked);\r\n" + 
"		}\r\n" + 
"	}\r\n" + 
"	else\r\n" + 
"	{\r\n" + 
"       var combo = $find(\"" + ((System.Web.UI.Control) (this.DDL_BaseDns)).ClientID + "\");\r\n" + 
"       if (combo != null) combo.disable(); \r\n" + 
"		EnableDisableControl(serverlabel, false);\r\n" + 
"		EnableDisableControl(portlabel, false);\r\n" + 
"		EnableDisableControl(serverbox, false);\r\n" + 
"		EnableDisableControl(portbox, false);\r\n" + 
"		EnableDisableControl(sslcheckbox, false);\r\n" + 
"		EnableDisableControl(anonymousbind, false);\r\n" + 
"		EnableDisableControl(basednlabel, false);\r\n" + 
"		EnableDisableControl(updatedns, false);\r\n" + 
"		EnableDisableControl(versionddl, false);\r\n" + 
"	    EnableDisableControl(versionlabel, false);\r\n" + 
"		var labels = document.getElementsByTagName(\"label\");\r\n" + 
"		for (i=0; i<labels.length; i++)\r\n" + 
"		{\r\n" + 
"			if (labels[i].htmlFor == \"" + this.CHK_UseSSL.ClientID + "\" || labels[i].htmlFor == \"" + this.CHK_AnonymousBind.ClientID + "\" || labels[i].htmlFor == \"" + this.DDL_Version.ClientID + "\" )\r\n" + 
"				EnableDisableControl(labels[i], false);\r\n" + 
"		}\r\n" + 
"	}\r\n" + 
"	setAuthEnabled();\r\n" + 
"	//var labels\r\n" + 
"}\r\n" + 
"function setAuthEnabled()\r\n" + 
"{\r\n" + 
"	var anonymousbind = document.getElementById(\"" + this.CHK_AnonymousBind.ClientID + "\");\r\n" + 
"	var userbox = document.getElementById(\"" + this.TXB_Username.ClientID + "\");\r\n" + 
"	var passwordbox = document.getElementById(\"" + this.TXB_Password.ClientID + "\");\r\n" + 
"	var userlabel = document.getElementById(\"" + this.LBL_UserTitle.ClientID + "\");\r\n" + 
"	var passwordlabel = document.getElementById(\"" + this.LBL_PasswordTitle.ClientID + "\");\r\n" + 
"	var passwordnote = document.getElementById(\"" + this.LBL_PwNote.ClientID + "\");\r\n" + 
"	if(anonymousbind.disabled==false)\r\n" + 
"	{\r\n" + 
"		EnableDisableControl(userbox, !anonymousbind.checked);\r\n" + 
"		EnableDisableControl(passwordbox, !anonymousbind.checked);\r\n" + 
"		EnableDisableControl(userlabel, !anonymousbind.checked);\r\n" + 
"		EnableDisableControl(passwordlabel, !anonymousbind.checked);\r\n" + 
"		EnableDisableControl(passwordnote, !anonymousbind.checked);\r\n" + 
"	}\r\n" + 
"	else\r\n" + 
"	{\r\n" + 
"		EnableDisableControl(userbox, false);\r\n" + 
"		EnableDisableControl(passwordbox, false);\r\n" + 
"		EnableDisableControl(userlabel, false);\r\n" + 
"		EnableDisableControl(passwordlabel, false);\r\n" + 
"		EnableDisableControl(passwordnote, false);\r\n" + 
"	}\r\n" + 
"}\r\n" + 
"\r\n" + 
"function validateServer(strserver)\r\n" + 
"{\r\n" + 
"	var serverregex = /(^[0-9A-Za-z][\\w\\.-]*[0-9A-Za-z]$)|([0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3})/;\r\n" + 
"	if (serverregex.test(strserver)==true)\r\n" + 
"	{\r\n" + 
"		return true;\r\n" + 
"	}\r\n" + 
"	else if(validateIPv6(strserver))\r\n" + 
"	{\r\n" + 
"	return true;\r\n" + 
"	}\r\n" + 
"	else\r\n" + 
"	{\r\n" + 
"		return false;\r\n" + 
"	}\r\n" + 
"}\r\n" + 
"function validateRecipientNumber()\r\n" + 
"{\r\n" + 
"	var nonExistRecipients = document.getElementById(\"" + this.txtNonExistentRecipients.ClientID + "\");\r\n" + 
"   if (isNaN(nonExistRecipients.value)) \r\n" + 
"   { \r\n" + 
"       alert('" + System.Web.HttpUtility.JavaScriptStringEncode(this.StringsProvider1.GetString("enterValue1To9")) + "'); \r\n" + 
"       return false; \r\n" + 
"   } \r\n" + 
"   else \r\n" + 
"   { \r\n" + 
"       if ((nonExistRecipients.value < 1)||(nonExistRecipients.value > 9))\r\n" + 
"       { \r\n" + 
"           alert('" + System.Web.HttpUtility.JavaScriptStringEncode(this.StringsProvider1.GetString("enterValue1To9")) + "'); \r\n" + 
"           return false; \r\n" + 
"       }\r\n" + 
"   } \r\n" + 
"   return true; \r\n" + 
"}\r\n" + 
"function validateIPv6(strServer)\r\n" + 
"{\r\n" + 
"	var startpos =0;\r\n" + 
"	var findpos = 0;\r\n" + 
"	var prevpos = -10;\r\n" + 
"	var arraypos = 0;\r\n" + 
"	doublecolon = false;\r\n" + 
"	invalidchar = false;\r\n" + 
"	var colons = new Array();\r\n" + 
"	strServer = strServer.replace(/[[]/, '');\r\n" + 
"	strServer = strServer.replace(/]/, '');\r\n" + 
"do\r\n" + 
"{\r\n" + 
"	findpos = strServer.indexOf(':', startpos);\r\n" + 
"	if (prevpos+1 == findpos)\r\n" + 
"	{\r\n" + 
"	if (doublecolon)\r\n" + 
"	{\r\n" + 
"		invalidchar = true;\r\n" + 
"	}\r\n" + 
"		doublecolon = true;\r\n" + 
"	}\r\n" + 
"	if(findpos != -1)\r\n" + 
"	{\r\n" + 
"		colons[arraypos] = findpos;\r\n" + 
"		startpos = findpos + 1;\r\n" + 
"		prevpos = findpos;\r\n" + 
"		arraypos ++;\r\n" + 
"	}\r\n" + 
"}while((findpos != -1) && (!invalidchar))\r\n" + 
"if(invalidchar)\r\n" + 
"{\r\n" + 
"return false;\r\n" + 
"}\r\n" + 
"if(colons.length > 7)\r\n" + 
"{\r\n" + 
"	return false;\r\n" + 
"}\r\n" + 
"if((colons.length < 7) && (!doublecolon))\r\n" + 
"{\r\n" + 
"	return false;\r\n" + 
"}\r\n" + 
"if (colons[colons.length-1] == strServer.length-1)\r\n" + 
"{\r\n" + 
"	if (colons[colons.length-1] != colons[colons.length-2]+1)\r\n" + 
"	{\r\n" + 
"		return false;\r\n" + 
"	}\r\n" + 
"}\r\n" + 
"colons[arraypos] = strServer.length;\r\n" + 
"prevpos = 0;\r\n" + 
"startpos = 0;\r\n" + 
"for(var i = 0; i < colons.length; i++)\r\n" + 
"{\r\n" + 
"	startpos = colons[i];\r\n" + 
"	if((startpos-prevpos)> 4)\r\n" + 
"	{\r\n" + 
"		return false;\r\n" + 
"	}\r\n" + 
"	prevpos = startpos+1;\r\n" + 
"}\r\n" + 
"var tempchar = '';\r\n" + 
"var tempstr = '';\r\n" + 
"for(var j=0; j<strServer.length; j++)\r\n" + 
"{\r\n" + 
"	tempstr=strServer.toLowerCase();\r\n" + 
"	tempchar=tempstr.charAt(j);\r\n" + 
"	if(((!isNaN(tempchar)) || ((tempchar >= 'a') && (tempchar <= 'f'))) || tempchar == ':')\r\n" + 
"	{}\r\n" + 
"	else\r\n" + 
"	{return false;}\r\n" + 
"}\r\n" + 
"strServer= '[' + strServer + ']';\r\n" + 
"document.getElementById(\"" + this.TXB_Server.ClientID + "\").value = strServer;\r\n" + 
"return true\r\n" + 
"}\r\n" + 
"function validateInput2()\r\n" + 
"{\r\n" + 
"	var dirharvestenabled= document.getElementById(\"" + this.chkEnable.ClientID + "\");\r\n" + 
"	var ldapport = document.getElementById(\"" + this.TXB_Port.ClientID + "\");\r\n" + 
"	var ldapserver = document.getElementById(\"" + this.TXB_Server.ClientID + "\");\r\n" + 
"	var radioldap = document.getElementById(\"" + this.RB_LDAP.ClientID + "\");\r\n" + 
"	var anonymousbind = document.getElementById(\"" + this.CHK_AnonymousBind.ClientID + "\");\r\n" + 
"	var userbox = document.getElementById(\"" + this.TXB_Username.ClientID + "\");\r\n" + 
"	var passwordbox = document.getElementById(\"" + this.TXB_Password.ClientID + "\");\r\n" + 
"	if (dirharvestenabled.checked)\r\n" + 
"	{\r\n" + 
"           if (!validateRecipientNumber())\r\n" + 
"			{\r\n" + 
"			    return false;\r\n" + 
"			}\r\n" + 
"			if (radioldap.checked)\r\n" + 
"			{\r\n" + 
"				if (ldapserver.value == \"\" || validateServer(ldapserver.value)==false)\r\n" + 
"				{\r\n" + 
"					alert('" + System.Web.HttpUtility.JavaScriptStringEncode(this.StringsProvider1.GetString("/DirectoryHarvestingGeneral_ascx._ctl0:LDAPInvalidServerError")) + "');\r\n" + 
"					return false;\r\n" + 
"				}\r\n" + 
"				if ((isNaN(ldapport.value)) || (ldapport.value < 1) || (ldapport.value > 65535) || (ldapport.value.indexOf(\".\") > -1))\r\n" + 
"				{\r\n" + 
"					alert('" + System.Web.HttpUtility.JavaScriptStringEncode(this.StringsProvider1.GetString("/DirectoryHarvestingGeneral_ascx._ctl0:LDAPInvalidPortError")) + "');\r\n" + 
"					return false;\r\n" + 
"				}\r\n" + 
"				if (!anonymousbind.checked && (userbox.value==\"\"))\r\n" + 
"				{\r\n" + 
"					alert('" + System.Web.HttpUtility.JavaScriptStringEncode(this.StringsProvider1.GetString("/DirectoryHarvestingGeneral_ascx._ctl0:UsernameEmpty")) + "');\r\n" + 
"					return false;\r\n" + 
"				}\r\n" + 
"				else\r\n" + 
"				{\r\n" + 
"					enableCheckboxes();\r\n" + 
"					return true;\r\n" + 
"				}\r\n" + 
"			}\r\n" + 
"			else\r\n" + 
"			{\r\n" + 
"				return true;\r\n" + 
"			}\r\n" + 
"	}\r\n" + 
"	else\r\n" + 
"	{\r\n" + 
"		enableCheckboxes();\r\n" + 
"		return true;\r\n" + 
"	}\r\n" + 
"}\r\n" + 
"function enableCheckboxes()\r\n" + 
"{\r\n" + 
"	var anonymousbind = document.getElementById(\"" + this.CHK_AnonymousBind.ClientID + "\");\r\n" + 
"	var sslcheckbox = document.getElementById(\"" + this.CHK_UseSSL.ClientID + "\");\r\n" + 
"	var radioad = document.getElementById(\"" + this.RB_Native.ClientID + "\");\r\n" + 
"	var radioldap = document.getElementById(\"" + this.RB_LDAP.ClientID + "\");\r\n" + 
"	EnableDisableControl(anonymousbind, true);\r\n" + 
"	EnableDisableControl(sslcheckbox, true);\r\n" + 
"	EnableDisableControl(radioad, true);\r\n" + 
"	EnableDisableControl(radioldap, true);\r\n" + 
"}\r\n" + 

            ScriptHelper.GetSetLdapPortScript(this.CHK_UseSSL, this.TXB_Port) +
            ScriptHelper.GetVerifyEmailScript(this.TXB_EmailTest, this.StringsProvider1.GetString("actionsInvalidEmail")) + 

"function updatePage()\r\n" + 
"{\r\n" + 
"	if (validateInput2()==true)\r\n" + 
"	{\r\n" + 
"		enableMode();\r\n" + 
"		return true;\r\n" + 
"	}\r\n" + 
"	else\r\n" + 
"	{\r\n" + 
"		return false;\r\n" + 
"	}\r\n" + 
"}\r\n" + 
"function CheckTestEmailAddress()\r\n" + 
"{\r\n" + 
"   var emailtxt = document.getElementById(\"" + this.TXB_EmailTest.ClientID + "\");\r\n" + 
"   emailtxt.value = emailtxt.value.trim();\r\n" + 
"	    if(CheckEmailAddressMaster(emailtxt.value) == false) {\r\n" + 
"	     alert('" + System.Web.HttpUtility.JavaScriptStringEncode(this.StringsProvider1.GetString("actionsInvalidEmail")) + "');\r\n" + 
"	        return false;\r\n" + 
"	    }\r\n" + 
"	return true;\r\n" + 
"}\r\n" + 
"function FormatTelerikComboBox() \r\n" + 
"{\r\n" + 
"   var input = document.getElementById('ctl00_ContentPlaceHolder1_pv1_DDL_BaseDns_Input');  \r\n" + 
"   input.setAttribute('class', 'control_text');   \r\n" + 
"   input.setAttribute('width', '100%');   \r\n" + 
"   var arrow = document.getElementById('ctl00_ContentPlaceHolder1_pv1_DDL_BaseDns_Arrow');   \r\n" + 
"}\r\n" + 
"setOptionsEnabled();\r\n" + 
"</script>";

            // The joined script also holds the checks run before submit. updatePage calls
            // validateInput2, which, only while harvesting is enabled, requires 1 to 9
            // non-existent recipients and, for LDAP, a valid server, a whole-number port from 1 to
            // 65535 and a username unless binding anonymously. validateIPv6 strips brackets,
            // counts colons and the "::" gap, and limits each group to four hex digits. For
            // example, "fe80::1" has colons at 4 and 5, so it passes and the server box is
            // rewritten to "[fe80::1]".
            string script = script_1 + script_2;

            // The script is registered as a startup script under the key "qdh", so it renders
            // after the form's controls. The setOptionsEnabled() call at its end can therefore
            // find them and apply the initial enable states. enableCheckboxes re-enables the
            // checkboxes and radios on the paths that call it before submit, because browsers do
            // not post disabled inputs, and the server would read them as unchecked.
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "qdh", script);
  
            // The mask is written only on the first load. On a postback the box keeps whatever the
            // request carried, so IsModifiedPassword compares against that.
            if (!IsPostBack)
            {
                SetDefaultPassword();
            }

            // Mirrors the browser script on the server side. The base-DN combo is disabled when
            // harvesting is off or when the native option is both selectable and chosen, and
            // enabled otherwise.
            if (!this.chkEnable.Checked || (this.RB_Native.Enabled && this.RB_Native.Checked))
            {
                this.DDL_BaseDns.Enabled = false;
            }
            else
            {
                this.DDL_BaseDns.Enabled = true;
            }

            // The caption of the native option depends on whether the remoting helper reports the
            // AD as local.
            if (!remoteServerClass.GetADSettings().IsLocalAD)
            {
                RB_Native.Text = this.StringsProvider1.GetString("/DirectoryHarvestingGeneral_ascx._ctl0:RB_NativeRemoteAD");
            }
            else
            {
                RB_Native.Text = this.StringsProvider1.GetString("/DirectoryHarvestingGeneral_ascx._ctl0:RB_Native");
            }
        }
        /// <summary>
        /// Fills the controls from a DirectoryHarvestingObj. The version list is rebuilt from
        /// AvailableVersion before the stored Version is selected, so that value is expected to be
        /// in the list. For LDAP the base-DN list is fetched live from the server first, and the
        /// stored BaseDN is then selected if it is listed or kept as free text if not.
        /// </summary>
        public override void InitPage(string tabId, Object obj, bool postback)
        {
            MEC.Configuration.Base.DirectoryHarvestingObj DirecObj = (MEC.Configuration.Base.DirectoryHarvestingObj)obj;
            this.chkEnable.Checked = DirecObj.IsEnabled;
            // Any lookup type other than NATIVE and LDAP leaves both radios unchanged.
            switch (DirecObj.DirectoryHarvestingLookupType)
            {
                case DirectoryHarvestingLookupType.NATIVE:
                    this.RB_Native.Checked = true;
                    break;
                case DirectoryHarvestingLookupType.LDAP:
                    this.RB_LDAP.Checked = true;
                    break;
            }
            this.TXB_Server.Text = DirecObj.Server;
            this.TXB_Port.Text = DirecObj.Port.ToString();
            this.DDL_Version.Items.Clear();
            foreach (int ver in DirecObj.AvailableVersion)
            {
                this.DDL_Version.Items.Add(ver.ToString());
            }
            this.DDL_Version.SelectedValue = DirecObj.Version.ToString();
            this.CHK_UseSSL.Checked = DirecObj.IsSLL;
            this.CHK_AnonymousBind.Checked = DirecObj.IsAnonymouseBind;
            this.TXB_Username.Text = DirecObj.UserName;
            this.txtNonExistentRecipients.Text = DirecObj.BlockNonExistentNumber.ToString();
            if (DirecObj.DirectoryHarvestingLookupType == DirectoryHarvestingLookupType.LDAP)
            {
                // Runs the refresh handler directly with null arguments. It uses the current
                // control values, so the server, port, SSL, bind and username fields above must be
                // set before this call.
                BTN_UpdateDns_Click(null, null);
                if (this.DDL_BaseDns.Items.FindItemByValue(DirecObj.BaseDN) != null)
                {
                    this.DDL_BaseDns.SelectedValue = DirecObj.BaseDN;
                }
                else
                {
                    this.DDL_BaseDns.Text = DirecObj.BaseDN;
                }
            }
        }
        /// <summary>
        /// Writes the control values back into the object and returns it. The radios are checked in
        /// order, so if neither is checked the lookup type keeps its previous value. Port and
        /// recipient count fall back to 0 when parsing fails; for example, a port of "abc" saves as
        /// 0. Version uses int.Parse and throws on an empty selection. BaseDN takes the combo's
        /// Text, so a typed DN that is not in the list is saved as well.
        /// </summary>
        public override object SavePage(object obj)
        {
            MEC.Configuration.Base.DirectoryHarvestingObj DirecObj = (MEC.Configuration.Base.DirectoryHarvestingObj)obj;
            DirecObj.IsEnabled = this.chkEnable.Checked;
            if (this.RB_Native.Checked)
            {
                DirecObj.DirectoryHarvestingLookupType = DirectoryHarvestingLookupType.NATIVE;
            }
            if (this.RB_LDAP.Checked)
            {
                DirecObj.DirectoryHarvestingLookupType = DirectoryHarvestingLookupType.LDAP;
            }
            DirecObj.Server = this.TXB_Server.Text;
            int portNumber = 0;
            int.TryParse(this.TXB_Port.Text, out portNumber);
            DirecObj.Port = portNumber;
            DirecObj.Version = int.Parse(this.DDL_Version.SelectedValue);
            DirecObj.IsSLL = this.CHK_UseSSL.Checked;
            DirecObj.BaseDN = this.DDL_BaseDns.Text;
            DirecObj.IsAnonymouseBind = this.CHK_AnonymousBind.Checked;
            DirecObj.UserName = this.TXB_Username.Text;
            int recipients = 0;
            int.TryParse(this.txtNonExistentRecipients.Text, out recipients);
            DirecObj.BlockNonExistentNumber = recipients;

            // When the box still shows the mask, the saved password is decrypted and written back,
            // so saving without retyping keeps the existing password.
            if (IsModifiedPassword())
            {
                DirecObj.Password = this.TXB_Password.Text;
            }
            else
            {
                DirecObj.Password = LoadPasswordFromDB();
            }
            return DirecObj;
        }
        /// <summary>
        /// Asks the LDAP server for its base DNs using the values currently in the form and the
        /// encrypted password, then rebuilds the combo. On any error the list becomes empty, and
        /// the exception message is shown only while harvesting is enabled. The entry selected
        /// afterwards is the BaseDN from the saved settings, not from the form.
        /// </summary>
        protected void BTN_UpdateDns_Click(object sender, EventArgs e)
        {
            this.remoteServerClass = MasterClass.GetRemotingHelperInstance();
            string[] BaseDnList;
            MEC.Configuration.Base.DirectoryHarvestingObj oldFrame = remoteServerClass.GetDirectoryHarvestingInfo();
            string pw = "";
            if (IsModifiedPassword())
            {
                pw = TXB_Password.Text;
            }
            else
            {
                pw = LoadPasswordFromDB();
            }

            try
            {
                BaseDnList = remoteServerClass.RetrieveBaseDNs(this.TXB_Server.Text, this.TXB_Port.Text, this.CHK_AnonymousBind.Checked, this.CHK_UseSSL.Checked, this.TXB_Username.Text, remoteServerClass.EncryptMSECString(pw));
            }
            catch (Exception Ex)
            {
                BaseDnList = new string[0];
                if (this.chkEnable.Checked)
                {
                    this.LBL_UpdateDNResult.Visible = true;
                    this.LBL_UpdateDNResult.Text = Ex.Message;
                }
            }
            // The selection is reset before the items are cleared so no selected value is carried
            // over into the new list.
            this.DDL_BaseDns.SelectedIndex = 0;
            this.DDL_BaseDns.SelectedValue = null;
            this.DDL_BaseDns.Items.Clear();
            foreach (string dn in BaseDnList)
            {
                this.DDL_BaseDns.Items.Add(new RadComboBoxItem(dn, dn));
            }

            // Selects the saved DN when the new list contains it; otherwise the DN is kept as free
            // text in the combo. If either step throws, the first item is selected.
            try
            {
                if (DDL_BaseDns.FindItemByValue(oldFrame.BaseDN) != null)
                {
                    this.DDL_BaseDns.SelectedValue = oldFrame.BaseDN;
                }
                else
                {
                    DDL_BaseDns.Text = oldFrame.BaseDN;
                }
            }
            catch (Exception)
            { 
                DDL_BaseDns.SelectedIndex = 0;
            }
            // Appends an empty entry unless the collection already reports one, so the user can
            // choose no base DN.
            if (!DDL_BaseDns.Items.Contains(new RadComboBoxItem("", "")))
            {
                DDL_BaseDns.Items.Add(new RadComboBoxItem("", ""));
            }
        }
        /// <summary>
        /// Runs a test lookup of the address in TXB_EmailTest with the unsaved form values, and
        /// passes RB_LDAP.Checked so the helper knows which lookup mode to use. The password is
        /// encrypted before it is sent, and the version falls back to 2 when the dropdown value
        /// does not parse. A found address shows a black message, while a missed address or any
        /// exception shows a red one; an exception's message is appended after the localized
        /// failure text.
        /// </summary>
        protected void BTN_Test_Click(object sender, EventArgs e)
        {
            try
            {
                MEC.Configuration.Base.DirectoryHarvestingObj oldFrame = remoteServerClass.GetDirectoryHarvestingInfo();
                string pw = "";
                remoteServerClass = MasterClass.GetRemotingHelperInstance();

                if (IsModifiedPassword())
                {
                    pw = remoteServerClass.EncryptMSECString(this.TXB_Password.Text);
                }
                else
                {
                    pw = remoteServerClass.EncryptMSECString(LoadPasswordFromDB());
                }

                int version;
                try
                {
                    version = int.Parse(this.DDL_Version.SelectedValue);
                }
                catch (Exception)
                {
                    version = 2;
                }
                bool test = remoteServerClass.LookupEmail(this.TXB_Server.Text, this.TXB_Port.Text, this.CHK_AnonymousBind.Checked, this.CHK_UseSSL.Checked, this.TXB_Username.Text, pw, this.DDL_BaseDns.Text, this.TXB_EmailTest.Text, version, this.RB_LDAP.Checked);
                this.LBL_TestResult.Visible = true;
                if (test)
                {
                    this.LBL_TestResult.Text = this.StringsProvider1.GetString("/DirectoryHarvestingGeneral_ascx._ctl0:TestEmailFound");
                    this.LBL_TestResult.ForeColor = Color.Black;
                }
                else
                {
                    this.LBL_TestResult.Text = this.StringsProvider1.GetString("/DirectoryHarvestingGeneral_ascx._ctl0:TestEmailNotFound");
                    this.LBL_TestResult.ForeColor = Color.Red;
                }
            }
            catch (Exception Ex)
            {
                this.LBL_TestResult.Visible = true;
                this.LBL_TestResult.Text = this.StringsProvider1.GetString("/DirectoryHarvestingGeneral_ascx._ctl0:TestFail") + " - " + Ex.Message;
                this.LBL_TestResult.ForeColor = Color.Red;
            }
        }
        /// <summary>
        /// Puts the fixed mask into the password box so the real password is never sent to the
        /// browser.
        /// </summary>
        private void SetDefaultPassword()
        {
            this.TXB_Password.Text = "****************";
        }
        /// <summary>
        /// The password counts as changed whenever the text differs from the mask; text typed
        /// exactly equal to the mask is treated as unchanged.
        /// </summary>
        private bool IsModifiedPassword()
        {
            return this.TXB_Password.Text != "****************";
        }
        /// <summary>
        /// Reads the saved settings through the remoting helper and decrypts their password with
        /// the LDAPLookups key. Each call makes a fresh request to the helper.
        /// </summary>
        private string LoadPasswordFromDB()
        {
            MEC.Configuration.Base.DirectoryHarvestingObj oldFrame = remoteServerClass.GetDirectoryHarvestingInfo();
            string pw = oldFrame.Password;
            string password = remoteServerClass.DecryptMEPassword(MEEncryptKeys.LDAPLookups, pw);
            return password;
        }
        /// <summary>
        /// Runs the strings provider's ISupportInitialize begin and end pair right after base
        /// initialization, before Page_Load asks it for any strings.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        }
    }
}

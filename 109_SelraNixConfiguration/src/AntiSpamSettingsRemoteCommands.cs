/*
 * Edits the remote-commands part of the anti-spam settings on one tab page. InitPage copies the
 * settings object into the controls, Page_Load emits the client script that toggles, validates and
 * prunes the form and masks the password box, and SavePage copies the controls back onto the same
 * object. The sender list is held twice: as list box options, and as hiddenInput1, a string of
 * option values each followed by ';'. Client script keeps the two in step, and SavePage reads only
 * the hidden field. pwempty links InitPage to Page_Load: the mask is written only while pwempty is
 * false, its default, so InitPage's value counts only when InitPage runs before Page_Load.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
    public class AntiSpamSettingsRemoteCommands : TabPage
    {
        protected System.Web.UI.WebControls.Label PrefixContainer;
        protected System.Web.UI.WebControls.Panel PN_Languages;
        protected Label lblRemoteCommandHeader;
        protected CheckBox chkEnable;
        protected Label lblDesc;
        protected TextBox txtEmail;
        protected Label lblRec;
        protected CheckBox chkIsSharedPassword;
        protected TextBox txtPassword;
        protected CheckBox chkIsSecurityBased;
        protected Label lblSendersTitle;
        protected ListBox lbxUserList;
        protected HtmlInputButton btnAddUser;
        protected HtmlInputButton btnRemoveUser;
        protected System.Web.UI.WebControls.Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;

        protected HtmlInputHidden hiddenInput1;
        /// <summary>
        /// True when the stored shared password is empty; set by InitPage and SavePage and read by
        /// Page_Load to decide whether the mask script is emitted.
        /// </summary>
        private bool pwempty = false;

        #region PageLoad

        protected void Page_Load(System.Object sender, System.EventArgs e)
        {
            //add banner
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/AntiSpamSettingsRemoteCommands_ascx._ctl0:Header"), "~/Img/antispam_settings_remote.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();


            // setRemoteCommandsEnabled first sets every dependent control to the master checkbox.
            // When that box is checked, it then narrows the password box to the shared-password
            // checkbox, and the list and both buttons to the sender-security checkbox. removeuser
            // drops the selected option and rebuilds the hidden field from what remains, so
            // removing b from a, b, c leaves "a;c;". validateRemoteCommands trims the address and
            // rejects it through the page's CheckEmailAddress function. It rejects an empty
            // password only when the shared-password box is ticked, and a box still holding the
            // mask passes.
            string strJS = "<script language=\"javascript\" type=\"text/javascript\">\r\n" +
                   "function setRemoteCommandsEnabled()\r\n" +
                   "{\r\n" +
                     "	var enablechk = document.getElementById(\"" + chkEnable.ClientID + "\");\r\n" +
                     "	var emailtxt = document.getElementById(\"" + txtEmail.ClientID + "\");\r\n" +
                     "	var passwordchk = document.getElementById(\"" + chkIsSharedPassword.ClientID + "\");\r\n" +
                     "	var passwordtxt = document.getElementById(\"" + txtPassword.ClientID + "\");\r\n" +
                     "	var securitychk = document.getElementById(\"" + chkIsSecurityBased.ClientID + "\");\r\n" +
                     "	var userlst = document.getElementById(\"" + lbxUserList.ClientID + "\");\r\n" +
                     "	var addbtn = document.getElementById(\"" + btnAddUser.ClientID + "\");\r\n" +
                     "	var removebtn = document.getElementById(\"" + btnRemoveUser.ClientID + "\");\r\n" +

                   "   EnableDisableControl(emailtxt, enablechk.checked);  \r\n" +
                   "   EnableDisableControl(passwordchk, enablechk.checked);  \r\n" +
                   "   EnableDisableControl(passwordtxt, enablechk.checked);  \r\n" +
                   "   EnableDisableControl(securitychk, enablechk.checked);  \r\n" +
                   "   EnableDisableControl(userlst, enablechk.checked);  \r\n" +
                   "   EnableDisableControl(addbtn, enablechk.checked);  \r\n" +
                   "   EnableDisableControl(removebtn, enablechk.checked);  \r\n" +

                   "   if(enablechk.checked) \r\n" +
                   "   { \r\n" +
                   "       EnableDisableControl(passwordtxt, passwordchk.checked); \r\n" +
                   "       EnableDisableControl(addbtn, securitychk.checked); \r\n" +
                   "       EnableDisableControl(removebtn, securitychk.checked); \r\n" +
                   "       EnableDisableControl(userlst, securitychk.checked); \r\n" +
                   "   } \r\n" +
                   "}\r\n" +

                   "function removeuser()\r\n" +
                   "{\r\n" +
                     "	var list = document.getElementById(\"" + lbxUserList.ClientID + "\");\r\n" +
                     "	if (list.selectedIndex > -1)\r\n" +
                     "	{\r\n" +
                     "	list.remove(list.selectedIndex);\r\n" +
                     "	var testBox = document.getElementById(\"" + hiddenInput1.ClientID + "\");\r\n" +
                     "	testBox.value=\"\";\r\n" +
                     "	var i;\r\n" +
                     "	for (i=0;i<list.options.length;i++)\r\n" +
                     "	{\r\n" +
                     "		testBox.value=testBox.value+list.options[i].value+\";\";\r\n" +
                     "	}\r\n" +
                     "	}\r\n" +
                  "}\r\n" +
                   "function validateRemoteCommands()\r\n" +
                   "{\r\n" +
                     "	var enablechk = document.getElementById(\"" + chkEnable.ClientID + "\");\r\n" +
                     "	var emailtxt = document.getElementById(\"" + txtEmail.ClientID + "\");\r\n" +
                     "	var passwordchk = document.getElementById(\"" + chkIsSharedPassword.ClientID + "\");\r\n" +
                     "	var passwordtxt = document.getElementById(\"" + txtPassword.ClientID + "\");\r\n" +
                     "	var securitychk = document.getElementById(\"" + chkIsSecurityBased.ClientID + "\");\r\n" +

                   "   if (enablechk.checked) \r\n" +
                   "   { \r\n" +
                   "       emailtxt.value = emailtxt.value.trim(); \r\n" +
                   "       if(!CheckEmailAddress(emailtxt.value)) \r\n" +
                   "       { \r\n" +
                   "           return false; \r\n" +
                   "       } \r\n" +
                   "       if(passwordchk.checked) \r\n" +
                   "       { \r\n" +
                   "           if (passwordtxt.value.length == 0) \r\n" +
                   "           { \r\n" +
                   "               alert('" + StringsProvider1.GetString("passwordEmpty") + "'); \r\n" +
                   "               return false; \r\n" +
                   "           } \r\n" +
                   "       } \r\n" +
                   "   } \r\n" +
                   "   return true; \r\n" +
              "}\r\n" +
              "</script>";

            // The block is registered under a fixed type and key, so repeated calls in one request
            // add it only once.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "AntiSpamSettingsRemoteCommands", strJS);

            // Writes the mask into the password box from client script; the stored password itself
            // is never placed in the box, and SavePage treats an unchanged mask as keeping the
            // stored password.
            if (!pwempty)
            {
                string pwscript = "<script language=\"javascript\">\r" +
                     "var pwbox = document.getElementById(\"" + txtPassword.ClientID + "\"); \r";
                if (!pwempty)
                {
                    pwscript += "pwbox.value=\"****************\"";
                }
                else
                {
                    pwscript += "pwbox.value=\"\"";
                }
                pwscript += "</script>";

                Page.ClientScript.RegisterStartupScript(GetType(), "pwscript", pwscript);
            }

            // Adding a sender is left to the page's userfind function, which is given the client
            // IDs of the hidden field and the list box.
            btnAddUser.Attributes.Add("onclick", "userfind('" + hiddenInput1.ClientID + "','" + lbxUserList.ClientID + "')");
        }
        #endregion

        /// <summary>
        /// Loads the controls from the AntiSpamSettingsObj passed as obj; the cast throws
        /// InvalidCastException for any other type.
        /// </summary>
        public override void InitPage(string tabId, object obj, bool postback)
        {
            MEC.Configuration.Base.AntiSpamSettingsObj theobj = (MEC.Configuration.Base.AntiSpamSettingsObj)obj;

            chkEnable.Checked = theobj.RemoteCommands.IsEnabled;

            txtEmail.Text = theobj.RemoteCommands.SendEmail;
            chkIsSharedPassword.Checked = theobj.RemoteCommands.IsSharedPassword;
            if (theobj.RemoteCommands.SharedPassword != "")
            {
                pwempty = false;
            }
            else
            {
                pwempty = true;
            }
            chkIsSecurityBased.Checked = theobj.RemoteCommands.IsSecurityBasedOnSenderEmail;

            // Both sender stores are cleared first, so a repeated call does not append duplicates.
            lbxUserList.Items.Clear();
            hiddenInput1.Value = "";
            foreach (string item in theobj.RemoteCommands.Senders)
            {
                string trimmeduser = "";
                string trimmedusername = "";
                try
                {
                    // Senders stored as 'Name (value)' are split at the last '(': 'Team A (teamA)'
                    // shows 'Team A ' with its trailing space kept and carries 'teamA' as the
                    // value, and TrimEnd strips every trailing ')'. Without '(', LastIndexOf
                    // returns -1, Substring throws, and the catch uses the whole string for both.
                    trimmeduser = item.Substring(0, item.LastIndexOf("("));
                    trimmedusername = item.Substring(item.LastIndexOf("(") + 1).TrimEnd(')');
                }
                catch
                {
                    trimmeduser = item;
                    trimmedusername = item;
                }
                lbxUserList.Items.Add(new ListItem(trimmeduser, trimmedusername));
                // Only the value part reaches the hidden field, so after a save the stored senders
                // lose the 'Name (' form and are read back through the catch path.
                hiddenInput1.Value = hiddenInput1.Value + trimmedusername + ";";
            }

        }

        /// <summary>
        /// Writes the controls back into obj and returns that same object.
        /// </summary>
        public override System.Object SavePage(System.Object obj)
        {
            MEC.Configuration.Base.AntiSpamSettingsObj theobj = (MEC.Configuration.Base.AntiSpamSettingsObj)obj;

            theobj.RemoteCommands.IsEnabled = chkEnable.Checked;

            theobj.RemoteCommands.SendEmail = txtEmail.Text;

            theobj.RemoteCommands.IsSharedPassword = chkIsSharedPassword.Checked;
            //stop replacing password with default values
            if (txtPassword.Text != "****************")
            {
                theobj.RemoteCommands.SharedPassword = txtPassword.Text;
                if (theobj.RemoteCommands.SharedPassword != "")
                {
                    pwempty = false;
                }
                else
                {
                    pwempty = true;
                }

                // Re-emits the mask, or an empty box, under its own key 'pwscriptsave' so it does
                // not clash with the Page_Load registration.
                string pwscript = "<script language=\"javascript\">\r" +
                   "var pwbox = document.getElementById(\"" + txtPassword.ClientID + "\"); \r";
                if (!pwempty)
                {
                    pwscript += "pwbox.value=\"****************\"";
                }
                else
                {
                    pwscript += "pwbox.value=\"\"";
                }
                pwscript += "</script>";
                Page.ClientScript.RegisterStartupScript(GetType(), "pwscriptsave", pwscript);

            }
            theobj.RemoteCommands.IsSecurityBasedOnSenderEmail = chkIsSecurityBased.Checked;

            string[] theresults;
            // The hidden field ends with ';', so Split yields a trailing empty entry: "a;c;" gives
            // a, c and an empty string, which the Remove call below drops.
            theresults = hiddenInput1.Value.Split(';');
            theobj.RemoteCommands.Senders.Clear();
            foreach (string item in theresults)
            {
                theobj.RemoteCommands.Senders.Add(item);
            }
            theobj.RemoteCommands.Senders.Remove("");

            return theobj;
        }

        #region Web Form Designer generated code
        /// <summary>
        /// Brackets the strings provider with BeginInit and EndInit during page initialization,
        /// before Page_Load uses it.
        /// </summary>
        override protected void OnInit(System.EventArgs e)
        {
            ((System.ComponentModel.ISupportInitialize)(StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(StringsProvider1)).EndInit();
        }
        #endregion

    }
}

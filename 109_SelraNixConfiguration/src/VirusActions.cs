/*
 * Edits the action taken on infected mail. InitPage copies a VirusScanInfo into radio buttons,
 * checkboxes and the log file box, and SavePage copies them back into the same object and returns
 * it. Page_Load sets the container header and footer and the description text. It also registers
 * client script that enables the log file box from its checkbox and checks the log file name. In
 * both directions actiontype 0 means quarantine and 1 means delete.
 */
using System;
using System.ComponentModel;
using System.Web.UI.WebControls;
using SelraNix.Configuration;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
    public class VirusActions : TabPage
    {
        protected RadioButton RB_Delete;
        protected CheckBox CHK_NotifyUser;
        protected CheckBox CHK_NotifyAdmin;
        protected Label LBL_Desc;
        protected CheckBox CHK_Log;
        protected TextBox TXB_LogFile;
        protected MEStringsProvider StringsProvider1;
        protected Label PrefixContainer;
        protected Label SuffixContainer;
        protected CheckBox chkAutoSanitize;
        protected Label LBL_ScanInternalNote;
        protected RadioButton RB_Quarantine;

        // Ajax Load/Reload
        void Page_Load(object sender, EventArgs e)
        {
            // HTML Presentation code
            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/virusengines_ascx.Title"),
                "~/Img/actions.gif");
            // The header and footer HTML fragments wrap this control's content inside the shared
            // container layout.
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // Register Java Script function
            var strJavaScript = "<script language=\"javascript\" type=\"text/javascript\">\r\n" +
                "function setLogFileEnabled()\r\n" +
                "{\r\n" +
                    "\tvar logBox = document.getElementById(\"" + CHK_Log.ClientID + "\");\r\n" +
                    "\tvar logBoxTxb = document.getElementById(\"" + TXB_LogFile.ClientID + "\");\r\n" +
                    "\tEnableDisableControl(logBoxTxb, logBox.checked);\r\n" +
                "}\r\n" +
                "function CheckLogFile()\r\n" +
                "{\r\n" +
                    "\tvar LogFileCheckBox = document.getElementById(\"" + CHK_Log.ClientID + "\");\r\n" +
                    "\tvar LogFileTextBox = document.getElementById(\"" + TXB_LogFile.ClientID + "\");\r\n" +
                    "\tvar instfolder = document.getElementById(\"folderhidden\");\r\n" +
                    "\tLogFileTextBox.value = trm(LogFileTextBox.value);\r\n" +
                    "   var isInvalidExtension = false;                                                               \r\n" +
                    "    if (LogFileTextBox.value.length > 3)                                                          \r\n" +
                    "    {                                                                                             \r\n" +
                    "        var ext = LogFileTextBox.value.substring(LogFileTextBox.value.length - 3).toLowerCase();  \r\n" +
                    "        if ((ext != 'txt') && (ext != 'log'))                                                      \r\n" +
                    "            isInvalidExtension = true;                                                            \r\n" +
                    "    }                                                                                             \r\n" +
                    "\tif ((LogFileCheckBox.checked && LogFileTextBox.value.length < 4) || (LogFileCheckBox.checked && isInvalidExtension)) \r\n" +
                    "\t{\r\n" +
                        "\t\talert(\"" + StringsProvider1.GetString("actionsNoLogFileError") + "\");\r\n" +
                        "\t\treturn false;\r\n" +
                    "\t}\r\n" +
                    "\tif (LogFileTextBox.value.indexOf(\"\\\"\")!=-1 || LogFileTextBox.value.indexOf(\"/\")!=-1 || LogFileTextBox.value.indexOf(\"*\")!=-1 || LogFileTextBox.value.indexOf(\"?\")!=-1 || LogFileTextBox.value.indexOf(\"<\")!=-1 || LogFileTextBox.value.indexOf(\">\")!=-1 || LogFileTextBox.value.indexOf(\"|\")!=-1)\r\n" +
                    "\t{\r\n" +
                        "\t\talert(\"" + StringsProvider1.GetString("actionsCharactersLogFileError") + "\");\r\n" +
                        "\t\treturn false;\r\n" +
                    "\t}\r\n" +
                    "\telse\r\n" +
                    "\t{\r\n" +
                        "\t\tif (LogFileCheckBox.checked == true && LogFileTextBox.value.length>255)\r\n" +
                        "\t\t{\r\n" +
                            "\t\t\talert(\"" + StringsProvider1.GetString("actionsLongLogFileError") + "\");\r\n" +
                            "\t\t\treturn false;\r\n" +
                        "\t\t}\r\n" +
                        "\t\telse\r\n" +
                        "\t\t{\t\r\n" +
                            "\t\t\treturn true;\r\n" +
                        "\t\t}\r\n" +
                    "\r\n" +
                    "\t}\r\n" +
                "}\r\n" +
                "</script>";

            // The script is keyed by this control's type and "vsa", so a second registration with
            // the same pair is ignored. CheckLogFile first trims the name. When logging is on, the
            // name must have at least four characters and end in txt or log: "a.log" passes,
            // "x.tx" fails. The characters " / * ? < > | are refused whether or not logging is on.
            // Names over 255 characters are refused only when logging is on. Backslash and colon
            // are allowed, so full paths pass.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "vsa", strJavaScript);

            //custom text
            LBL_Desc.Text = StringsProvider1.GetString("/VirusActions_ascx._ctl0:LBL_Desc");

        }


        // load data from virusscaninfo to the user interface
        public override void InitPage(string tabId, object obj, bool postback)
        {
            // An actiontype other than 0 or 1 leaves both radio buttons in their current state.
            var vsInfo = (VirusScanInfo)obj;
            if (vsInfo.actiontype == 0)
            {
                RB_Quarantine.Checked = true;
                RB_Delete.Checked = false;
            }
            if (vsInfo.actiontype == 1)
            {
                RB_Quarantine.Checked = false;
                RB_Delete.Checked = true;
            }
            CHK_NotifyUser.Checked = vsInfo.notifyuser;
            CHK_NotifyAdmin.Checked = vsInfo.notifyadmin;
            CHK_Log.Checked = vsInfo.logoccurrence;
            TXB_LogFile.Text = vsInfo.logfile;
            chkAutoSanitize.Checked = vsInfo.isAutoSanitize;

            // only show this if on a Passthrough internal server (i.e. Server which talks with an Exchange server)
            if ((vsInfo.exchangepresent == 0) || ((vsInfo.exchangepresent >= 3) && !vsInfo.IsMailboxServer))
            {
                // The note is hidden when exchangepresent is 0, or 3 or more on a server that is
                // not a mailbox server. It stays visible for 1, 2, negative values, and 3 or more
                // on a mailbox server.
                LBL_ScanInternalNote.Visible = false;
            }
        }

        // save the user interface data to virusscaninfo obj
        public override object SavePage(object obj)
        {
            // With neither radio button checked, the existing actiontype is kept. Both checks run
            // in order, so Delete would win if both were set.
            var vsInfo = (VirusScanInfo)obj;
            if (RB_Quarantine.Checked)
                vsInfo.actiontype = 0;
            if (RB_Delete.Checked)
                vsInfo.actiontype = 1;
            vsInfo.logoccurrence = CHK_Log.Checked;
            vsInfo.notifyadmin = CHK_NotifyAdmin.Checked;
            vsInfo.notifyuser = CHK_NotifyUser.Checked;
            vsInfo.logfile = TXB_LogFile.Text;
            vsInfo.isAutoSanitize = chkAutoSanitize.Checked;
            // The object passed in is changed in place and returned.
            return vsInfo;

        }

        /// <summary>
        /// InitializeComponent attaches Page_Load before base.OnInit runs, so the handler is in
        /// place when Load fires.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // VirusActions
            this.InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            this.Load += new System.EventHandler(this.Page_Load);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();

        }
    }
}

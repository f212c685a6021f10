/*
 * Runs a popup that lists log file names from the server and sends the chosen one back to the
 * opener window. The opener's field IDs arrive in the query strings field1 and field2. Page_Load
 * registers client script that copies the selected name into the opener's text box and the folder
 * from a hidden field into its hidden field. The add button creates a new log file on the server
 * and puts its name in the list.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
//Business Layer
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    public class LogFileBrowse : System.Web.UI.Page
    {
        protected Button BTN_Add;
        protected ListBox LB_LogFiles;
        protected TextBox TXB_NewFile;
        protected HtmlInputHidden logfileFolder;
        private IRemotingHelper serverClass;

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Remoting is set up from web.config only when no client types are registered yet, so
            // a repeat request does not configure it twice.
            if (System.Runtime.Remoting.RemotingConfiguration.GetRegisteredWellKnownClientTypes().Length == 0) 
            {
                System.Runtime.Remoting.RemotingConfiguration.Configure(Server.MapPath("~/web.config"), false);
            }

            serverClass = MasterClass.GetRemotingHelperInstance();
            string script = "<script language=javascript type=text/javascript> \r" +
            "function selectFile() \r {\r" +
            "var logfiles = document.getElementById(\"LB_LogFiles\");\r" +
            "if (logfiles.options.selectedIndex > -1)\r" +
            "{\r" +
            "var callerDoc = window.opener.document; \r" +
            "var callerTXB = callerDoc.getElementById(\"" + HttpUtility.JavaScriptStringEncode(Request.QueryString["field1"]) + "\");\r" +
            "var callerHidden = callerDoc.getElementById(\"" + HttpUtility.JavaScriptStringEncode(Request.QueryString["field2"]) + "\");\r" +
            "var thisHidden = document.getElementById(\"" + logfileFolder.ClientID + "\");\r" +
            "callerHidden.value = thisHidden.value;\r" +
            "callerTXB.value = logfiles.options[logfiles.options.selectedIndex].text;\r" +
            "window.close();\r" +
            " }\r" +
            "}\r" +
            "</script>\r";
            if (!Page.ClientScript.IsClientScriptBlockRegistered("texthtmlScript"))
            {
                Page.ClientScript.RegisterStartupScript(GetType(), "texthtmlScript", script);
            }
            // The client handler's return value decides whether the Add postback goes ahead;
            // returning false cancels the submit.
            BTN_Add.Attributes.Add("onclick", "return(checkNewFile());");

            string[] results = serverClass.GetLogsListing();
            // The list is rebuilt from the server on every request, postbacks included.
            LB_LogFiles.Items.Clear();
            for (int i = 0; i < results.Length; i++) 
            {
                LB_LogFiles.Items.Add(System.IO.Path.GetFileName(results[i]));
                // The folder is overwritten on each pass, so it ends as the last entry's
                // directory; an empty listing leaves it as posted.
                this.logfileFolder.Value = System.IO.Path.GetDirectoryName(results[i]);
            }
        }

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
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
            this.BTN_Add.Click += new System.EventHandler(this.BTN_Add_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion

        private void BTN_Add_Click(object sender, System.EventArgs e)
        {
            serverClass.CreateNewLogFile(TXB_NewFile.Text);
            // Load ran before this handler, so the listing fetched there predates the new file;
            // ListItem equality compares text and value, which stops a duplicate entry.
            if (!LB_LogFiles.Items.Contains(new ListItem(TXB_NewFile.Text, TXB_NewFile.Text)))
            {
                LB_LogFiles.Items.Add(TXB_NewFile.Text);
            }
            TXB_NewFile.Text = "";
        }
    }
}

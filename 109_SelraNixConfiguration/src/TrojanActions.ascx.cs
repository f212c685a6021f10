/*
 * Backs the actions tab of the trojan scanner settings: a log checkbox, a log file path, and user
 * and administrator notification checkboxes. InitPage copies values from the shared TrojanInfo
 * into these controls. SavePage writes them back onto the same object, which the hosting page
 * passes from tab to tab. Page_Load draws the container header and footer and registers client
 * script that toggles and checks the log file box, while server-side validation accepts any input.
 */
using MailEssentials.StringsProvider;
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SelraNix.Configuration
{
    public class TrojanActions : TabPage
    {
        protected TextBox TXB_LogFile;
        protected CheckBox CHK_Log;
        protected CheckBox CHK_NotifyAdmin;
        protected CheckBox CHK_NotifyUser;
        protected Label PrefixContainer;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;

        private void Page_Load(object sender, EventArgs e)
        {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/TrojanActions_ascx.Title"), "~/Img/actions.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // Client IDs are spliced into the script because ASP.NET renames controls in the
            // rendered HTML. When logging is on, CheckLogFile trims the path and requires at least
            // four characters ending in txt or log, so 'app.log' passes and 'app.xml' fails. It
            // also requires at most 255 characters when logging is on. The characters " / * ? < >
            // | are refused even with logging off.
            string script = @"<script type=""text/javascript"">
function setLogFileEnabled()
{
	var logBox = document.getElementById(""" + CHK_Log.ClientID + @""");
	var logBoxTxb = document.getElementById(""" + TXB_LogFile.ClientID + @""");
	EnableDisableControl(logBoxTxb, logBox.checked);
}

function CheckLogFile()
{
	var LogFileCheckBox = document.getElementById(""" + CHK_Log.ClientID + @""");
	var LogFileTextBox = document.getElementById(""" + TXB_LogFile.ClientID + @""");
	var instfolder = document.getElementById(""folderhidden"");
	LogFileTextBox.value = trm(LogFileTextBox.value);
   var isInvalidExtension = false;                                                               
    if (LogFileTextBox.value.length > 3)                                                          
    {                                                                                             
        var ext = LogFileTextBox.value.substring(LogFileTextBox.value.length - 3).toLowerCase();  
        if ((ext != 'txt') && (ext != 'log'))                                                      
            isInvalidExtension = true;                                                            
    }     
	if ((LogFileCheckBox.checked && LogFileTextBox.value.length < 4) || (LogFileCheckBox.checked && isInvalidExtension)) 
	{
		alert('" + StringsProvider1.GetString("actionsNoLogFileError") + @"');
		return false;
	}
	if (LogFileTextBox.value.indexOf(""\"""")!=-1 || LogFileTextBox.value.indexOf(""/"")!=-1 || LogFileTextBox.value.indexOf(""*"")!=-1 || LogFileTextBox.value.indexOf(""?"")!=-1 || LogFileTextBox.value.indexOf(""<"")!=-1 || LogFileTextBox.value.indexOf("">"")!=-1 || LogFileTextBox.value.indexOf(""|"")!=-1)
	{
		alert('" + StringsProvider1.GetString("actionsCharactersLogFileError") + @"');
		return false;
	}
	else
	{
		if (LogFileCheckBox.checked == true && LogFileTextBox.value.length>255)
		{
			alert('" + StringsProvider1.GetString("actionsLongLogFileError") + @"');
			return false;
		}
		else
		{	
			return true;
		}
	}
}
</script>";

            // The type and key pair makes ASP.NET emit this block once per page, even if it is
            // registered again.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "trojanscript", script); 
        }
	    /// <summary>
	    /// Overwrites every control from the info object on each call, so anything typed on this
	    /// tab is replaced by the passed values.
	    /// </summary>
	    public override void InitPage(string tabId, object obj, bool postback )
        {
            TrojanInfo Info = (TrojanInfo) obj;

            CHK_Log.Checked = Info.log;
            CHK_NotifyUser.Checked = Info.notifyuser;
            CHK_NotifyAdmin.Checked = Info.notifyadmin;
            TXB_LogFile.Text = Info.logfile;
		}

        /// <summary>
        /// Mutates and returns the same object it received, so the page can chain it through each
        /// tab's SavePage in turn.
        /// </summary>
        public override object SavePage(object obj)
        {
            TrojanInfo Info = (TrojanInfo) obj;

            Info.log = CHK_Log.Checked;
            Info.notifyuser = CHK_NotifyUser.Checked;
            Info.notifyadmin = CHK_NotifyAdmin.Checked;
            Info.logfile = TXB_LogFile.Text;

            return Info;	
		}

        /// <summary>
        /// Always true, so the log file rules are enforced only by the client script above.
        /// </summary>
        public override bool ValidatePage()
        {
            return true;
        }

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent hooks Page_Load to the Load event; without it the header, footer and
		/// client script are never produced.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.StringsProvider1).EndInit();
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}

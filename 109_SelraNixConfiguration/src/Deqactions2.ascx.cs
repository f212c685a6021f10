/*
 * Tab page that edits the notification and logging options of a DEQInfo object. InitPage copies
 * four of its fields into the two notify checkboxes, the log checkbox and the log file box.
 * SavePage writes the control values back into the same object and returns it. Page_Load also
 * emits a client script into Label1 that checks the log file name and enables its text box only
 * while logging is ticked.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Xml.XPath;

namespace SelraNix.Configuration
{
    public class Deqactions : TabPage
    {

        protected Label PrefixContainer;

        protected Literal LtNotificationOptions;

        protected CheckBox CHK_NotifyAdmin;

        protected CheckBox CHK_NotifyUser;

        protected Literal LtLoggingOptions;

        protected CheckBox CHK_Log;

        protected TextBox TXB_LogFile;

        protected Label SuffixContainer;

        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        protected Label Label1;

        protected void Page_Load(object sender, EventArgs e)
        {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/Deqactions_ascx.Title"), "~/Img/actions.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // The client IDs of the log controls and the localized error texts are spliced into
            // the script. CheckLogFile trims the name; when logging is ticked it requires at least
            // four characters and a txt or log ending, so "a.log" passes and "abc" fails. The
            // forbidden-character test runs even with logging off, and a name over 255 characters
            // fails only with logging on.
            System.String s= @"<script type=""text/javascript"">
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
		alert(""" + StringsProvider1.GetString("actionsNoLogFileError") + @""");
		return false;
	}
	if (LogFileTextBox.value.indexOf(""\"""")!=-1 || LogFileTextBox.value.indexOf(""/"")!=-1 || LogFileTextBox.value.indexOf(""*"")!=-1 || LogFileTextBox.value.indexOf(""?"")!=-1 || LogFileTextBox.value.indexOf(""<"")!=-1 || LogFileTextBox.value.indexOf("">"")!=-1 || LogFileTextBox.value.indexOf(""|"")!=-1)
	{
		alert(""" + StringsProvider1.GetString("actionsCharactersLogFileError") + @""");
		return false;
	}
	else
	{
		//alert(LogFileCheckBox.checked + logfile.length);
		if (LogFileCheckBox.checked == true && LogFileTextBox.value.length>255)
		{
			alert(""" + StringsProvider1.GetString("actionsLongLogFileError") + @""");
			return false;
		}
		else
		{	
			return true;
		}
	}
}
function setLogFileEnabled()
{
	var logfileBox = document.getElementById(""" + CHK_Log.ClientID + @""");
	var logBoxTxb = document.getElementById(""" + TXB_LogFile.ClientID + @""");
	EnableDisableControl(logBoxTxb, logfileBox.checked);
}
setLogFileEnabled();

</script>";

            // setLogFileEnabled is called at the end of the script, so the text box state follows
            // the checkbox as soon as the script runs.
            Label1.Text = s;
        }

        public override void InitPage(string tabId, object obj, bool postback)
        {
            SelraNix.Configuration.DEQInfo deqold = (SelraNix.Configuration.DEQInfo)obj;

            CHK_NotifyUser.Checked = deqold.notifyuser;
            CHK_NotifyAdmin.Checked = deqold.notifyadmin;
            CHK_Log.Checked = deqold.logoccurrence;
            TXB_LogFile.Text = deqold.logfile;
        }

        public override object SavePage(object obj)
        {
            // Overwrites only these four fields of the given DEQInfo; its other fields are left as
            // they were.
            SelraNix.Configuration.DEQInfo deqold = (SelraNix.Configuration.DEQInfo)obj;

            deqold.notifyuser = CHK_NotifyUser.Checked;
            deqold.notifyadmin = CHK_NotifyAdmin.Checked;
            deqold.logoccurrence = CHK_Log.Checked;
            deqold.logfile = TXB_LogFile.Text;

            return deqold;
        }

        override protected void OnInit(EventArgs e)
        {
            // InitializeComponent runs before base.OnInit, so StringsProvider1 is initialized
            // before the load handlers use it for titles and script texts.
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();
        }

    }

}

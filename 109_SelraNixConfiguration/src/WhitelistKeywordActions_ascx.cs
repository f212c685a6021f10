/*
 * Edits the logging action of a whitelist: whether logging is on and which log file path it uses.
 * InitPage copies IsLog and LogPath from a WhitelistObj into the checkbox and textbox, and
 * SavePage writes them back and returns the same object. Page_Load sets the container header and
 * footer and registers client script that ties the textbox to the checkbox and validates the path.
 * The comparer at the top treats two domain entries as equal when both Email and EmailType match.
 */
using System;
using System.Configuration;
using System.Data;

using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Collections;
using System.Collections.Generic;
using System.Web.Util;

using MailEssentials.Configuration;
using MailEssentials.ControlLists;
using MailEssentials.StringsProvider;
using System.Resources;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    class WhitelistBlocklistDomainObjComparer : IEqualityComparer<WhitelistBlocklistDomainObj>
    {
        #region IEqualityComparer<WhitelistBlocklistDomainObj> Members 

        public bool Equals(WhitelistBlocklistDomainObj x, WhitelistBlocklistDomainObj y)
        {
            // Both arguments and their Email must be non-null, or this call throws.
            return (x.Email.Equals(y.Email) && x.EmailType.Equals(y.EmailType));
        }

        public int GetHashCode(WhitelistBlocklistDomainObj obj) 
        {
            // Equal pairs give equal strings and so equal hashes. Different pairs can collide,
            // e.g. ("a","12") and ("a1","2") both give "a12", but Equals still tells them apart.
            return string.Concat(obj.Email, obj.EmailType).GetHashCode();
        }
        #endregion
    }

    public class WhitelistKeywordActions : TabPage
	{	
		#region Controls
		
		protected Label PrefixContainer;
		
		protected Label lblLoggingOptionsHeader;
		protected CheckBox chkLog;
		protected TextBox txtLogFile;
		
		protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;
		#endregion


        protected void Page_Load(object sender, EventArgs e)
        {
			PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/WhitelistKeywordActions_ascx._ctl0:Header"), "~/Img/actions.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
            	
			// Client IDs are spliced in so the script finds the rendered controls under their
			// naming-container IDs. CheckLogFile trims the path, then checks the last three
			// characters: "a.txt" passes, and "x.doc" is refused while logging is checked. A
			// checked box with fewer than 4 characters, or more than 255, is refused. The quote,
			// slash, *, ?, <, > and | characters are refused even when logging is off. Localized
			// messages are placed inside single-quoted alert strings.
			string js = "<script language=\"javascript\" type=\"text/javascript\">\r\n" +
						"function setLogEnabled()\r\n{\r\n" +
						"   var logchk = document.getElementById(\"" + chkLog.ClientID +"\");\r\n" +
						"   var logtxt = document.getElementById(\"" + txtLogFile.ClientID + "\");\r\n" +
						"   EnableDisableControl(logtxt, logchk.checked);\r\n" +
				
						"}\r\n\r\n"+
						"function validateActionsInput()\r\n"+
						"{\r\n"+
						"   try \r\n" + 
						"   { \r\n"+
						"\t    if (CheckLogFile()==true)\r\n"+  
						"\t    {\r\n"+
						"\t\t    return true;\r\n"+
						"\t    }\r\n"+
						"\t    else\r\n"+
						"\t    {\r\n"+
						"\t\t    return false;\r\n"+
						"\t    }\r\n"+
						"   } \r\n"+
						"   catch(err)\r\n"+
						"   {\r\n"+
						"       alert(err);" +
						"   }\r\n"+
						"   \r\n"+
						"}\r\n"+
						"function CheckLogFile()\r\n"+
						"{\r\n"+
						"\tvar LogFileCheckBox = document.getElementById(\"" + chkLog.ClientID + "\");\r\n"+
						"\tvar LogFileTextBox = document.getElementById(\"" + txtLogFile.ClientID + "\");\r\n"+
						"\tLogFileTextBox.value = trm(LogFileTextBox.value);\r\n" +
                        "   var isInvalidExtension = false;                                                               \r\n" +
                        "    if (LogFileTextBox.value.length > 3)                                                          \r\n" +
                        "    {                                                                                             \r\n" +
                        "        var ext = LogFileTextBox.value.substring(LogFileTextBox.value.length - 3).toLowerCase();  \r\n" +
                        "        if ((ext != 'txt') && (ext != 'log'))                                                      \r\n" +
                        "            isInvalidExtension = true;                                                            \r\n" +
                        "    }     \r\n" +

                        "\tif ((LogFileCheckBox.checked && LogFileTextBox.value.length < 4) || (LogFileCheckBox.checked && isInvalidExtension)) \r\n"+
						"\t{\r\n"+
						"\t\talert('" + StringsProvider1.GetString("actionsNoLogFileError") + "');\r\n"+
						"\t\treturn false;\r\n"+
						"\t}\r\n"+
						"\tif (LogFileTextBox.value.indexOf(\"\\\"\")!=-1 || LogFileTextBox.value.indexOf(\"/\")!=-1 || LogFileTextBox.value.indexOf(\"*\")!=-1 || LogFileTextBox.value.indexOf(\"?\")!=-1 || LogFileTextBox.value.indexOf(\"<\")!=-1 || LogFileTextBox.value.indexOf(\">\")!=-1 || LogFileTextBox.value.indexOf(\"|\")!=-1)\r\n"+
						"\t{\r\n"+
						"\t\talert('" + StringsProvider1.GetString("actionsCharactersLogFileError") + "');\r\n"+
						"\t\treturn false;\r\n"+
						"\t}\r\n"+
						"\telse\r\n"+
						"\t{\r\n"+
						"\t\tif (LogFileCheckBox.checked == true && LogFileTextBox.value.length>255)\r\n"+
						"\t\t{\r\n"+
						"\t\t\talert('" + StringsProvider1.GetString("actionsLongLogFileError") + "');\r\n"+
						"\t\t\treturn false;\r\n"+
						"\t\t}\r\n"+
						"\t\telse\r\n"+
						"\t\t{\t\r\n"+
						"\t\t\treturn true;\r\n"+
						"\t\t}\r\n"+
						"\t}\r\n"+
						"}\r\n"+

						"</script>";

			// The block is keyed by this control's type and "GreyListOther". A second registration
			// with the same type and key is ignored, so the script is emitted once per page.
			Page.ClientScript.RegisterClientScriptBlock(this.GetType(),"GreyListOther",js);

		}

		public override void InitPage(string tabId, object obj, bool postback)
		{
			// The cast throws InvalidCastException if obj is not a WhitelistObj.
			WhitelistObj list = (WhitelistObj)obj;				

			//Action
			chkLog.Checked = list.Actions.IsLog;			
			txtLogFile.Text = list.Actions.LogPath;			
		}

		public override object SavePage(object obj)
		{
			WhitelistObj list = (WhitelistObj)obj;
				
			//Action
			list.Actions.IsLog = chkLog.Checked;			
			// The text is stored exactly as posted. Trimming and validation happen only in the
			// client script.
			list.Actions.LogPath = txtLogFile.Text;			

			return list;
		}

        /// <summary>
        /// The strings provider gets its BeginInit/EndInit pair here, before Page_Load calls
        /// GetString on it.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();			
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        }			
	}
}

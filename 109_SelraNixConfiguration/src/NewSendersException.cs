/*
 * Edits the new-sender exception list, a set of e-mail addresses, plus a switch that turns the
 * list on or off. The browser script keeps the listbox and a hidden field in step as entries are
 * added, edited or removed; the hidden field stores each address followed by ";||;". InitPage
 * fills both from a NewSendersObj, and SavePage rebuilds the entries from the hidden field alone,
 * not from the listbox. Validation and duplicate checks run only in the browser.
 */
using System;
using System.Configuration;
using System.Data;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using MailEssentials.StringsProvider;
using MEC.UnicornLicSvc.Base;
using MEC.Configuration.Base;
using MEC.Configuration;

namespace SelraNix.Configuration
{
	/// <summary>
	/// Tab page for the new-sender exception list; InitPage and SavePage cast their object argument
	/// to NewSendersObj.
	/// </summary>
	public class NewSendersException : TabPage
	{
        protected System.Web.UI.WebControls.Label PrefixContainer;
        protected System.Web.UI.WebControls.Label lblDesc;
        protected System.Web.UI.WebControls.CheckBox chkEnableExceptionList;
        protected System.Web.UI.WebControls.Label lblEmailAddressHeader;
        protected System.Web.UI.WebControls.Label lblEditEmailsTitle;
        protected System.Web.UI.WebControls.TextBox TXB_Emails;
        protected System.Web.UI.HtmlControls.HtmlInputButton BTN_EmailsADD;
        protected System.Web.UI.HtmlControls.HtmlInputButton BTN_EmailsUPDATE;
        protected System.Web.UI.WebControls.Label lblEmailListHeader;
        protected System.Web.UI.WebControls.Label lblCurrentEmailsTitle;
        protected System.Web.UI.WebControls.ListBox LB_Emails;
        protected System.Web.UI.HtmlControls.HtmlInputButton BTN_EmailsREMOVE;
        protected System.Web.UI.WebControls.Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;
        /// <summary>
        /// Carries the whole exception list back to the server, because SavePage reads addresses
        /// from this field and ignores LB_Emails' items. Every add, remove and update in the script
        /// rewrites or extends it.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hiddenInput1;

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();

			base.OnInit(e);
		}
		#endregion

		protected void Page_Load(object sender, System.EventArgs e)
		{
            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/NewSendersException_ascx._ctl0:Header"), "~/Img/new_senders_exceptions.gif");
            this.SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // Client script with control IDs and localized alerts spliced in. addEmail trims and
            // validates the address, then rejects a duplicate, comparing without case. It then
            // appends both a list option and "address;||;" to the hidden field.
            // updateSelectedEmail removes the selected entry and inserts the text-box value at the
            // same index. removeEmail rebuilds the hidden field from the list and reselects the
            // previous item, or the first one when the first was removed. setExceptionsEnabled
            // ties every list control to the enable checkbox.
            string script = @"<script language=""javascript"" type=""text/javascript"">
function updateHiddenInput1()
{
	var hiddenInputfield = document.getElementById(""" + this.hiddenInput1.ClientID + @""");
	var Keywords = document.getElementById(""" + this.LB_Emails.ClientID + @""");
	hiddenInputfield.value="""";
	for (i=0;i<Keywords.options.length;i++)
	{
		hiddenInputfield.value=hiddenInputfield.value+Keywords.options[i].text+"";||;"";
	}
}

function addEmail()
{
	var inputField = document.getElementById(""" + this.TXB_Emails.ClientID + @""");
   inputField.value = inputField.value.trim();
   if(CheckEmailExceptionAddress(inputField.value))
   {
       var inputFieldValue = inputField.value;
	    if (inputField.value != """")
	    {
		    if (checkIfEmailExists(inputFieldValue)==true)
		    {
			    var Keyword = document.createElement(""OPTION"");
			    Keyword.text=inputFieldValue;
			    Keyword.value=inputFieldValue;
			    var kkkk = document.getElementById(""" + this.LB_Emails.ClientID + @""");
			    kkkk.options.add(Keyword);
			    var hiddenInputfield2 = document.getElementById(""" + this.hiddenInput1.ClientID + @""");
			    hiddenInputfield2.value=hiddenInputfield2.value+inputFieldValue+"";||;"";
			    inputField.value="""";
		    }
	    }
   }
}

function insertEmail(idx)
{
	var inputField = document.getElementById(""" + this.TXB_Emails.ClientID + @""");
   var inputFieldValue = inputField.value;
	if (inputField.value != """")
	{
		if (checkIfEmailExists(inputFieldValue)==true)
		{
			var Keyword = document.createElement(""OPTION"");
			Keyword.text=inputFieldValue;
			Keyword.value=inputFieldValue;
			var kkkk = document.getElementById(""" + this.LB_Emails.ClientID + @""");
			kkkk.options.add(Keyword,idx);
			var hiddenInputfield2 = document.getElementById(""" + this.hiddenInput1.ClientID + @""");
			hiddenInputfield2.value=hiddenInputfield2.value+inputFieldValue+"";||;"";
			inputField.value="""";
		}
	}
}


function checkIfEmailExists(extension)
{
	var listboxext = document.getElementById(""" + this.LB_Emails.ClientID + @""");
	for (i=0; i<listboxext.options.length; i++)
	{
		if (listboxext.options[i].text.toLowerCase()==extension.toLowerCase())
		{
			alert('" + StringsProvider1.GetString("sameEntryError") + @"');
			return false;
		}
	}
	return true;
}

function removeEmail()
{
	var lbKeywords = document.getElementById(""" + this.LB_Emails.ClientID + @""");
	var oldIndex = lbKeywords.selectedIndex
	if (lbKeywords.selectedIndex>-1)
	{
		lbKeywords.remove(lbKeywords.selectedIndex);
		updateHiddenInput1();
		if (lbKeywords.options.length > 0)
		{
			if (oldIndex > 0)
			{
				lbKeywords.selectedIndex = oldIndex - 1;
			}
			else
			{
				lbKeywords.selectedIndex = oldIndex;
			}
		}
	}
	var inputField = document.getElementById(""" + this.TXB_Emails.ClientID + @""");

}
function removeEmails()
{
	var lbKeywords = document.getElementById(""" + this.LB_Emails.ClientID + @""");
	for(i=0; i<lbKeywords.options.length; i++)
	{
		if (lbKeywords.options[i].selected)
		{
			lbKeywords.remove(i);
			updateHiddenInput1();
			i=-1;
		}
	}
}

function editEmail()
{
	var txtArea = document.getElementById(""" + this.TXB_Emails.ClientID + @""");
	var lbKeywords = document.getElementById(""" + this.LB_Emails.ClientID + @""");
   txtArea.value = txtArea.value.trim();
	if (lbKeywords.selectedIndex > -1)
	{	
	    var si = lbKeywords.options[lbKeywords.selectedIndex];
       var valueToEdit = si.text;
		txtArea.value = valueToEdit;
	}
}

function updateSelectedEmail()
{
	var lbKeywords = document.getElementById(""" + this.LB_Emails.ClientID + @""");
	var inputField = document.getElementById(""" + this.TXB_Emails.ClientID + @""");
   if(CheckEmailExceptionAddress(inputField.value))
   {
	    var valid = true;
	    sIdx = lbKeywords.selectedIndex;
	    if (sIdx > -1 && valid==true)
	    {
		    removeEmail();
		    insertEmail(sIdx);
	    }
   }
}

function CheckEmailExceptionAddress(email)
{
   email = email.trim();
	if(CheckEmailAddressMaster(email) == false) {
	    alert('" + StringsProvider1.GetString("actionsInvalidEmail") + @"');
	    return false;
	}
	return true;
}
function setExceptionsEnabled()
{
	var enablechk = document.getElementById(""" + this.chkEnableExceptionList.ClientID + @""");
	var emailstxt = document.getElementById(""" + this.TXB_Emails.ClientID + @""");
   var addbtn = document.getElementById('" + this.BTN_EmailsADD.ClientID + @"');
   var updatebtn = document.getElementById('" + this.BTN_EmailsUPDATE.ClientID + @"');
   var emailslb = document.getElementById(""" + this.LB_Emails.ClientID + @""");
   var removebtn = document.getElementById('" + this.BTN_EmailsREMOVE.ClientID + @"');
   EnableDisableControl(emailstxt, enablechk.checked);
   EnableDisableControl(addbtn, enablechk.checked);
   EnableDisableControl(updatebtn, enablechk.checked);
   EnableDisableControl(emailslb, enablechk.checked);
   EnableDisableControl(removebtn, enablechk.checked);
}
</script>";
			// The key "GreyListEmailExclusions" with the page type makes the block register only
			// once per page.
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "GreyListEmailExclusions", script);
		}

        /// <summary>
		/// Sets tab data
		/// </summary>
		/// <param name="obj">new senders settings (NewSendersObj)</param>
		override public void InitPage(string tabId, object obj, bool postback)
		{
            NewSendersObj objObj = (NewSendersObj)obj;

            chkEnableExceptionList.Checked = objObj.isNewSendersExceptionListEnabled;

            // The listbox and hidden field are both cleared first, so calling InitPage again does
            // not repeat entries.
            LB_Emails.Items.Clear();

            hiddenInput1.Value = "";

            // A list whose only entry has an empty string form is treated as empty and cleared
            // from the object itself, not just skipped.
            if (objObj.NewSenderExceptionList.Count == 1 && objObj.NewSenderExceptionList[0].ToString() == "")
            {
                objObj.NewSenderExceptionList.Clear();
            }
            foreach (NewSenderException item in objObj.NewSenderExceptionList)
            {
                // Each item shows the address as text and keeps the Id as value. The hidden field
                // gets the same address with the ";||;" separator, matching what the script
                // appends.
                LB_Emails.Items.Add(new ListItem(item.Email, item.Id.ToString()));
                hiddenInput1.Value += item.Email + ";||;";
            }
		}

        /// <summary>
		/// Saves current tab data in the settings object.
		/// </summary>
		/// <param name="obj">new senders settings (NewSendersObj)</param>
		override public object SavePage(object obj)
		{
            NewSendersObj objObj = (NewSendersObj)obj;

            objObj.isNewSendersExceptionListEnabled = chkEnableExceptionList.Checked;

            string keywsRep = hiddenInput1.Value.Replace(";||;", (char)6 + "");
            string[] keywords = keywsRep.Split((char)6);

            for (int i = 0; i < keywords.Length - 1; i++)
            {
                // Each address becomes a new NewSenderException with Id 0 and is appended to the
                // object's existing list.
                objObj.NewSenderExceptionList.Add(new NewSenderException(0, keywords[i]));
            }

			return objObj;
		}
	}
}

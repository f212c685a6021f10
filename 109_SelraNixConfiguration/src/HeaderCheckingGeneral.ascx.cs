/*
 * Binds a HeaderCheckingObj to the general, content and subject header-checking controls of one
 * settings tab. InitPage copies flags and numbers into the checkboxes and textboxes, then refills
 * the excluded-address list using each entry's integer key as the item value. SavePage copies them
 * back, parsing the numeric textboxes with int.TryParse and re-adding every list item to the
 * exclude list. Page_Load emits two client functions: one enables each input only while its
 * checkbox is ticked, the other checks that enabled numbers lie in 1..2147483647. The add and
 * delete buttons edit the list on the server; new entries get negative keys.
 */
namespace SelraNix.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using MEC.Configuration.Base;
    using MailEssentials.Configuration;
    using MailEssentials.StringsProvider;
    using MEC.Configuration;
    using MEC.ConfigurationServices;
    using System.ComponentModel;
    using Telerik.Web.UI;

    /// <summary>
    /// Settings tab whose InitPage and SavePage overrides move values between this tab's controls
    /// and the HeaderCheckingObj handed in by the caller.
    /// </summary>
    public class HeaderCheckingGeneral : TabPage
    {

        /// <summary>
        /// Receives header markup from MasterClass in Page_Load; SuffixContainer below receives the
        /// matching closing markup.
        /// </summary>
        protected Label PrefixContainer;
        protected Label lblGeneralHeader;
        protected CheckBox chkEmptyMIMEFROM;
        protected Label lblEmptyMIMEFROM;
        protected CheckBox chkMalformedMIMEFROM;
        protected Label lblMalformedMIMEFROM;
        protected CheckBox chkMaxNumberOfRecipients;
        protected Label lblMaxNumberOfRecipients;
        protected TextBox txtMaxNumberOfRecipients;
        protected CheckBox chkMarkEmailDifToFieldsAsSpam;
        protected Label lblMarkEmailDifToFieldsAsSpam;
        protected CheckBox chkMarkEmailDifFromFieldsAsSpam;
        protected Label lblMarkEmailDifFromFieldsAsSpam;
        protected CheckBox chkVerifySenderDomainValid;
        protected Label lblVerifySenderDomainValid;
        protected CheckBox chkMaxNumInMimeFrom;
        protected Label lblMaxNumInMimeFrom;
        protected TextBox txtMaxNumInMimeFrom;
        protected CheckBox chkEmailContainsEncodedIPs;
        protected Label lblEmailContainsEncodedIPs;
        protected Label lblHeaderCheckingDesc;
        protected Label lblContentHeader;
        protected CheckBox chkRemoteImagesOnly;
        protected Label lblRemoteImagesOnly;
        protected TextBox txtMinHTMLBodySize;
        protected Label lblBytesTitle;
        protected CheckBox chkEmailContainsEmbeddedGIFs;
        protected Label lblEmailContainsEmbeddedGIFs;
        protected CheckBox chkEmailContainsAttachmentSpam;
        protected Label lblEmailContainsAttachmentSpam;
        protected Label lblSubjectHeader;
        protected CheckBox chkEmailSubjectContainsFirstPartOrRecipient;
        protected Label lblEmailSubjectContainsFirstPartOrRecipient;
        protected Label lblExcludedEmailAddress;
        protected TextBox txtExcludedEmailAddress;
        protected Button btnAddExcludedEmailAddress;
        protected Label lblEmailError;
        /// <summary>
        /// Each item's Text is an address and its Value is the integer key from EmailExcludeList.
        /// Items added through btnAddExcludedEmailAddress_Click get keys below the smallest key
        /// present, so they are negative.
        /// </summary>
        protected ListBox lstExcludedEmailAddresses;
        protected System.Web.UI.WebControls.Button btnDeleteExcludedEmailAddress;
        protected Label SuffixContainer;
        protected Telerik.Web.UI.RadAjaxManagerProxy radAjaxManagerProxyLogs;
        protected MEStringsProvider StringsProvider1;
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Builds the container header from the localized title string and the tab's image
            // path.
            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/HeaderCheckingGeneral_ascx.Header"), "~/Img/header_checking.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // registering script callbacks
            string strScript =
             @"<script language=""javascript"" type=""text/javascript"">
function setGeneralEnabled()
{
	var chkMaxNumberOfRecipients = document.getElementById(""" + chkMaxNumberOfRecipients.ClientID + @""");
	var txtMaxNumberOfRecipients = document.getElementById(""" + txtMaxNumberOfRecipients.ClientID + @""");
   var chkRemoteImagesOnly = document.getElementById(""" + chkRemoteImagesOnly.ClientID + @""");
   var txtMinHTMLBodySize = document.getElementById(""" + txtMinHTMLBodySize.ClientID + @""");
   var chkMaxNumInMimeFrom = document.getElementById(""" + chkMaxNumInMimeFrom.ClientID + @""");
   var txtMaxNumInMimeFrom = document.getElementById(""" + txtMaxNumInMimeFrom.ClientID + @""");
   var chkEmailSubjectContainsFirstPartOrRecipient = document.getElementById(""" + chkEmailSubjectContainsFirstPartOrRecipient.ClientID + @""");
   var txtExcludedEmailAddress = document.getElementById(""" + txtExcludedEmailAddress.ClientID + @""");
   var btnAddExcludedEmailAddress = document.getElementById(""" + btnAddExcludedEmailAddress.ClientID + @""");
   var lstExcludedEmailAddresses = document.getElementById(""" + lstExcludedEmailAddresses.ClientID + @""");
   var btnDeleteExcludedEmailAddress = document.getElementById(""" + btnDeleteExcludedEmailAddress.ClientID + @""");
   EnableDisableControl(txtMaxNumberOfRecipients, chkMaxNumberOfRecipients.checked);  
   EnableDisableControl(txtMinHTMLBodySize, chkRemoteImagesOnly.checked);  
   EnableDisableControl(txtMaxNumInMimeFrom, chkMaxNumInMimeFrom.checked);  
   EnableDisableControl(txtExcludedEmailAddress, chkEmailSubjectContainsFirstPartOrRecipient.checked);  
   EnableDisableControl(btnAddExcludedEmailAddress, chkEmailSubjectContainsFirstPartOrRecipient.checked);  
   EnableDisableControl(lstExcludedEmailAddresses, chkEmailSubjectContainsFirstPartOrRecipient.checked);  
   EnableDisableControl(btnDeleteExcludedEmailAddress, chkEmailSubjectContainsFirstPartOrRecipient.checked);  
}
function isGeneralValuesValid()
{
	var chkMaxNumberOfRecipients = document.getElementById(""" + chkMaxNumberOfRecipients.ClientID + @""");
	var txtMaxNumberOfRecipients = document.getElementById(""" + txtMaxNumberOfRecipients.ClientID + @""");
   var chkRemoteImagesOnly = document.getElementById(""" + chkRemoteImagesOnly.ClientID + @""");
   var txtMinHTMLBodySize = document.getElementById(""" + txtMinHTMLBodySize.ClientID + @""");
   var chkMaxNumInMimeFrom = document.getElementById(""" + chkMaxNumInMimeFrom.ClientID + @""");
   var txtMaxNumInMimeFrom = document.getElementById(""" + txtMaxNumInMimeFrom.ClientID + @""");
   if (chkMaxNumberOfRecipients.checked)  
   {  
       if (isNaI(txtMaxNumberOfRecipients.value) || (txtMaxNumberOfRecipients.value > 2147483647)|| (txtMaxNumberOfRecipients.value <= 0))  
       {  
           alert('" + StringsProvider1.GetString("invalidNumber") + @"');  
           return false; 
       }  
   }  
   if (chkRemoteImagesOnly.checked)  
   {  
       if (isNaI(txtMinHTMLBodySize.value) || (txtMinHTMLBodySize.value > 2147483647)|| (txtMinHTMLBodySize.value <= 0))  
       {  
           alert('" + StringsProvider1.GetString("invalidNumber") + @"');  
           return false; 
       }  
   }  
   if (chkMaxNumInMimeFrom.checked)  
   {  
       if (isNaI(txtMaxNumInMimeFrom.value) || (txtMaxNumInMimeFrom.value > 2147483647)|| (txtMaxNumInMimeFrom.value <= 0))   
       {  
           alert('" + StringsProvider1.GetString("invalidNumber") + @"');  
           return false; 
       }  
   }  
   return true;  
}
</script>";

            // A client script block is written once per page for a given type and key, so repeated
            // loads do not duplicate setGeneralEnabled or isGeneralValuesValid. In
            // isGeneralValuesValid, a checked box requires its textbox to pass isNaI and to coerce
            // to a number from 1 to 2147483647. For example, "0" fails the <= 0 test and
            // "3000000000" fails the upper bound. Both limits match what int.TryParse in SavePage
            // can hold.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "generalScript", strScript);
        }
        /// <summary>
        /// The method is called when every tab is initialized.It should be used to bind settings to the controls on the tab
        /// </summary>
        /// <param name="tabId">The id of the tab. It might be useful when different tabs use the same control</param>
        /// <param name="obj">The configuration object supplied by RootConfiguration</param>
        /// <param name="postback">Indicates whether it is the first time the settings are dispalyed, or it is a postback</param>
        public override void InitPage(string tabId, object obj, bool postback)
        {
            // The cast throws InvalidCastException if obj is not a HeaderCheckingObj.
            HeaderCheckingObj config = (HeaderCheckingObj)obj;
            chkEmptyMIMEFROM.Checked = config.IsCheckEmailHeaderContainsEmptyMIMEFrom;
            chkMalformedMIMEFROM.Checked = config.IsCheckEmailHeaderContainsMalformedMIMEFrom;
            chkMaxNumberOfRecipients.Checked = config.IsMaximumNumberOfRecipientsLimit;
            txtMaxNumberOfRecipients.Text = config.MaximumNumberOfRecipientsLimit.ToString();
            chkMarkEmailDifToFieldsAsSpam.Checked = config.IsMarkEmailWithDifSMTPMIMETo;
            chkRemoteImagesOnly.Checked = config.IsCheckEmailContainsRemoteImagesOnly;
            txtMinHTMLBodySize.Text = config.MinimumHTMLBodySize.ToString();
            chkVerifySenderDomainValid.Checked = config.IsVerifySenderValid;
            chkMaxNumInMimeFrom.Checked = config.IsCheckMaximumNumbersAllowedInFrom;
            txtMaxNumInMimeFrom.Text = config.MaximumNumbersAllowedInFrom.ToString();
            chkEmailContainsEncodedIPs.Checked = config.IsCheckEmailContainsIPEncodedAddressed;
            chkEmailContainsEmbeddedGIFs.Checked = config.IsCheckEmailContainsGIF;
            chkEmailContainsAttachmentSpam.Checked = config.IsCheckEmailContainsAttachSpam;
            chkEmailSubjectContainsFirstPartOrRecipient.Checked = config.IsCheckEmailSubjectContainsFirstPartOfExcludeList;
            chkMarkEmailDifFromFieldsAsSpam.Checked = config.IsMarkEmailWithDifSMTPMIMEFrom;
            // The list is cleared first so that calling InitPage again does not append a second
            // copy of every address.
            lstExcludedEmailAddresses.Items.Clear();
            foreach (KeyValuePair<int, string> kvp in config.EmailExcludeList)
            {
                // The key is stored as the item value so that SavePage and the add handler can
                // parse it back to an int.
                lstExcludedEmailAddresses.Items.Add(new ListItem(kvp.Value, kvp.Key.ToString()));
            }
        }

        /// <summary>
        /// The method is called when the user clicks Save button. This is the place to get setting values from the controls and to save them into the config object 
        /// </summary>
        /// <param name="obj">The curent config object. Values should be saved in this object</param>
        /// <returns>Data to be saved (usually obj)</returns>
        public override object SavePage(object obj)
        {
            // Same cast rule as InitPage: obj must be a HeaderCheckingObj, and the same object is
            // updated and returned.
            HeaderCheckingObj config = (HeaderCheckingObj)obj;
            config.IsCheckEmailHeaderContainsEmptyMIMEFrom = chkEmptyMIMEFROM.Checked;
            config.IsCheckEmailHeaderContainsMalformedMIMEFrom = chkMalformedMIMEFROM.Checked;
            config.IsMaximumNumberOfRecipientsLimit = chkMaxNumberOfRecipients.Checked;
            // int.TryParse leaves 0 when the text is empty, non-numeric or out of int range. For
            // example, "abc" or "3000000000" saves 0, and "25" saves 25.
            int maxRecipients = 0;
            int.TryParse(txtMaxNumberOfRecipients.Text, out maxRecipients);
            config.MaximumNumberOfRecipientsLimit = maxRecipients;
            config.IsMarkEmailWithDifSMTPMIMETo = chkMarkEmailDifToFieldsAsSpam.Checked;
            config.IsCheckEmailContainsRemoteImagesOnly = chkRemoteImagesOnly.Checked;
            // Same parsing rule as the recipient limit: unparsable text becomes 0.
            int minHtmlBodySize = 0;
            int.TryParse(txtMinHTMLBodySize.Text, out minHtmlBodySize);
            config.MinimumHTMLBodySize = minHtmlBodySize;
            config.IsVerifySenderValid = chkVerifySenderDomainValid.Checked;
            config.IsCheckMaximumNumbersAllowedInFrom = chkMaxNumInMimeFrom.Checked;
            // Same parsing rule again: unparsable text becomes 0.
            int maxNumbersInFrom = 0;
            int.TryParse(txtMaxNumInMimeFrom.Text, out maxNumbersInFrom);
            config.MaximumNumbersAllowedInFrom = maxNumbersInFrom;
            config.IsCheckEmailContainsIPEncodedAddressed = chkEmailContainsEncodedIPs.Checked;
            config.IsCheckEmailContainsGIF = chkEmailContainsEmbeddedGIFs.Checked;
            config.IsCheckEmailContainsAttachSpam = chkEmailContainsAttachmentSpam.Checked;
            config.IsCheckEmailSubjectContainsFirstPartOfExcludeList = chkEmailSubjectContainsFirstPartOrRecipient.Checked;
            config.IsMarkEmailWithDifSMTPMIMEFrom = chkMarkEmailDifFromFieldsAsSpam.Checked;
            // Every list item is passed to EmailExcludeList.Add with its parsed key and address
            // text. int.Parse throws FormatException if an item value is not an integer.
            foreach (ListItem li in lstExcludedEmailAddresses.Items)
            {
                config.EmailExcludeList.Add(int.Parse(li.Value),li.Text);
            }
            return config;        
        }

        #region Web Form Designer generated code
        /// <summary>
        /// Pairs BeginInit and EndInit on StringsProvider1 so that the provider finishes
        /// initialization before Page_Load reads strings from it.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        }
        #endregion

        protected void btnAddExcludedEmailAddress_Click(object sender, System.EventArgs e)
        {
            // Clears any message left over from an earlier add or delete before this attempt is
            // judged.
            lblEmailError.Text = "";
            string resourceText = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]+|[0-9]{1,3})(\]?)$";
            Regex regexObj = new Regex(resourceText);
            // Trimming first stops surrounding spaces from failing the pattern, and the stored and
            // compared text is the trimmed value.
            txtExcludedEmailAddress.Text = txtExcludedEmailAddress.Text.Trim();
            if (!regexObj.IsMatch(txtExcludedEmailAddress.Text))
            {
                // On a pattern mismatch, the localized error is shown and the list is left
                // unchanged.
                lblEmailError.Text = StringsProvider1.GetString("actionsInvalidEmail");
                return;
            }
            // One pass both detects a case-insensitive duplicate and finds the smallest existing
            // key. minValue starts at 0, so the new key computed below is never above -1.
            bool foundDuplicate = false;
            int minValue = 0;
            foreach (ListItem li in lstExcludedEmailAddresses.Items)
            {
                if (li.Text.ToLower() == txtExcludedEmailAddress.Text.ToLower())
                {
                    foundDuplicate = true;
                    // Once a duplicate is found, the minimum key is no longer needed, so the scan
                    // stops.
                    break;
                }
                else
                {
                    // Items earlier in the list than a duplicate still take part in the minimum.
                    if (int.Parse(li.Value) < minValue)
                        minValue = int.Parse(li.Value);
                }
            }
            if (!foundDuplicate)
            {
                // The new key is one below the smallest key present. For example, keys 5, -1 and
                // -3 give -4, and an empty list gives -1. This keeps the new key distinct from
                // every key already in the list.
                lstExcludedEmailAddresses.Items.Add(new ListItem(txtExcludedEmailAddress.Text, (minValue-1).ToString()));
                // The textbox is emptied only on success, so a rejected address stays visible for
                // editing.
                txtExcludedEmailAddress.Text = "";
            }
            else
                lblEmailError.Text = StringsProvider1.GetString("/HtmlThreatWhiteList_ascx.JsDuplicateEntr");
        }

        protected void btnDeleteExcludedEmailAddress_Click(object sender, System.EventArgs e)
        {
            // Clears any earlier add error so it does not linger after a delete.
            lblEmailError.Text = "";
            // SelectedIndex is -1 when nothing is selected, so the click then does nothing. With
            // several items selected, only the lowest-indexed one is removed.
            if (lstExcludedEmailAddresses.SelectedIndex >= 0)
                lstExcludedEmailAddresses.Items.RemoveAt(lstExcludedEmailAddresses.SelectedIndex);
        }
    }
}

/*
 * Edits the list of recipients that spam digests are sent to, or kept from, as one tab of a larger
 * settings form. InitPage copies the send-to mode and the id-to-address pairs of a SpamDigestObj
 * into two radio buttons and a list box. The add, delete and import handlers then change only the
 * list box during postbacks, and SavePage writes the list box back into the object. New entries
 * get negative ids below every id already listed, so they never clash with existing keys. Export
 * hands the list to SpamDigestRecipListExport through session state, and import reads the XML that
 * page writes.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Web;
using System.Text;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    #region SpamDigestRecipList
    public class SpamDigestRecipList : TabPage
    {
        protected System.Web.UI.WebControls.Label PrefixContainer;
        protected System.Web.UI.WebControls.Label lblDesc;
        protected System.Web.UI.WebControls.RadioButton rdbOnlyList;
        protected System.Web.UI.WebControls.RadioButton rdbExceptList;
        protected System.Web.UI.WebControls.Label ltList;
        protected System.Web.UI.WebControls.TextBox txtEmailAddress;
        protected System.Web.UI.WebControls.Button btnAddEmailAddress;
        protected System.Web.UI.WebControls.Label lblEmailError;
        protected System.Web.UI.WebControls.ListBox lstEmailAddresses;
        protected System.Web.UI.WebControls.Button btnDeleteEmailAddress;
        protected System.Web.UI.WebControls.FileUpload fuUpload;
        protected System.Web.UI.WebControls.Button btnImport;
        protected System.Web.UI.WebControls.Label lblImportMessage;
        protected System.Web.UI.WebControls.Button btnExport;
        protected System.Web.UI.WebControls.Label SuffixContainer;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Wraps the tab in the shared container header, with a localized title and icon, and
            // in the matching footer markup.
            this.PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/SpamDigestRecipList_ascx.Title"), "~/Img/spam_digest_list.gif");
            this.SuffixContainer.Text = MasterClass.getLowContainerHeader();


            // setListControls looks up each control by its server-generated ClientID, so the ids
            // follow whatever naming container this tab sits in, and switches all of them on or
            // off together. setRecipListControls passes it the checked state of a checkbox found
            // by a literal element id.
            string script = "<script language=\"javascript\" type=\"text/javascript\">\r\n" +
                "   function setListControls(enabled)\r\n" +
                "   {\r\n" +
                "   \tvar rdbOnlyList = document.getElementById(\"" + this.rdbOnlyList.ClientID + "\");\r\n" +
                "   \tvar rdbExceptList = document.getElementById(\"" + this.rdbExceptList.ClientID + "\");\r\n" +
                "   \tvar btnAddEmailAddress = document.getElementById(\"" + this.btnAddEmailAddress.ClientID + "\");\r\n" +
                "   \tvar btnDeleteEmailAddress = document.getElementById(\"" + this.btnDeleteEmailAddress.ClientID + "\");\r\n" +
                "   \tvar txtEmailAddress = document.getElementById(\"" + this.txtEmailAddress.ClientID + "\");\r\n" +
                "   \tvar lstEmailAddresses = document.getElementById(\"" + this.lstEmailAddresses.ClientID + "\");\r\n" +
                "       var btnImport = document.getElementById(\"" + this.btnImport.ClientID + "\");\r\n" +
                "       var btnExport = document.getElementById(\"" + this.btnExport.ClientID + "\");\r\n" +
                "       var fuUpload = document.getElementById(\"" + this.fuUpload.ClientID + "\");\r\n" +
                "   \tEnableDisableControl(rdbOnlyList, enabled);\r\n" +
                "   \tEnableDisableControl(rdbExceptList, enabled);\r\n" +
                "   \tEnableDisableControl(btnAddEmailAddress, enabled);\r\n" +
                "   \tEnableDisableControl(btnDeleteEmailAddress, enabled);\r\n" +
                "   \tEnableDisableControl(txtEmailAddress, enabled);\r\n" +
                "   \tEnableDisableControl(lstEmailAddresses, enabled);\r\n" +
                "   \tEnableDisableControl(btnImport, enabled);\r\n" +
                "   \tEnableDisableControl(btnExport, enabled);\r\n" +
                "   \tEnableDisableControl(fuUpload, enabled);\r\n" +
                "   }\r\n" +
                "   function setRecipListControls()\r\n" +
                "   {\r\n" +
                "   \tvar rdbOnlyList = document.getElementById('ctl00_ContentPlaceHolder1_Pv2_chkEnableRecipDigest');\r\n" +
                "       setListControls(rdbOnlyList.checked);\r\n" +
                "   }\r\n" +
                "</script>";
            // Registering under a fixed type and key means ASP.NET emits the block only once per
            // page, even if the registration runs more than once.
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "SpamDigestList", script);
        }

        /// <summary>
        /// Only the two known SendToList values check a radio button; any other value leaves both
        /// radio buttons as they were. Each id is stored as the item's value text, so SavePage and
        /// export can parse it back to an integer.
        /// </summary>
        public override void InitPage(string tabId, object obj, bool postback)
        {
            SpamDigestObj o = (SpamDigestObj)obj;
            SpamDigestSendToList list = o.SendToList;
            switch (list)
            {
                case SpamDigestSendToList.ArchivingSendTo_Only:
                    rdbOnlyList.Checked = true;
                    break;
                case SpamDigestSendToList.ArchivingSendTo_Except:
                    rdbExceptList.Checked = true;
                    break;
            }
            // Cleared first so that calling InitPage again does not duplicate the entries.
            lstEmailAddresses.Items.Clear();
            foreach (KeyValuePair<int, string> item in o.RecepientList)
            {
                lstEmailAddresses.Items.Add(new ListItem(item.Value, item.Key.ToString()));
            }
        }
        /// <summary>
        /// If neither radio button is checked, SendToList keeps its previous value. Every item
        /// value must parse as an integer, which holds because InitPage, add and import are the
        /// only places that create items, and they all store integer ids there.
        /// </summary>
        public override object SavePage(object obj)
        {
            SpamDigestObj o = (SpamDigestObj)obj;
            if (rdbOnlyList.Checked)
            {
                o.SendToList = SpamDigestSendToList.ArchivingSendTo_Only;
            }
            else if (rdbExceptList.Checked)
            {
                o.SendToList = SpamDigestSendToList.ArchivingSendTo_Except;
            }
            foreach (ListItem item in lstEmailAddresses.Items)
            {
                o.RecepientList.Add(int.Parse(item.Value), item.Text);
            }
            return obj;
        }


        #region Web Form Designer generated code
        /// <summary>
        /// Raises OnInit event.
        /// </summary>
        /// <param name="e">EventArgs</param>
        protected override void OnInit(EventArgs e)
        {

            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();

            base.OnInit(e);
        }
        #endregion

        /// <summary>
        /// Trims and validates the typed address, rejects an address already listed in any letter
        /// case, and otherwise appends it with a fresh id.
        /// </summary>
        protected void btnAddEmailAddress_Click(object sender, System.EventArgs e)
        {
            lblEmailError.Text = "";

            txtEmailAddress.Text = txtEmailAddress.Text.Trim();
            if (!MasterClass.IsEmailValid(txtEmailAddress.Text, false))
            {
                lblEmailError.Text = StringsProvider1.GetString("actionsInvalidEmail");
            }
            else
            {
                // min starts at 0, so the new id is always negative and one below the smallest id
                // seen. For example, with ids 7, -2 and -5 the new entry gets -6. The scan stops
                // early at a duplicate, but nothing is added in that case, so the partial minimum
                // goes unused.
                bool found = false;
                int min = 0;
                foreach (ListItem item in lstEmailAddresses.Items)
                {
                    // Both sides are lowercased, so two addresses that differ only in letter case
                    // count as the same entry.
                    if (item.Text.ToLower() == txtEmailAddress.Text.ToLower())
                    {
                        found = true;
                        break;
                    }
                    if (int.Parse(item.Value) < min)
                    {
                        min = int.Parse(item.Value);
                    }
                }
                if (!found)
                {
                    lstEmailAddresses.Items.Add(new ListItem(txtEmailAddress.Text, (min - 1).ToString()));
                    // The box is cleared only on success, so after an error the user can correct
                    // the rejected text in place.
                    txtEmailAddress.Text = "";
                }
                else
                {
                    lblEmailError.Text = StringsProvider1.GetString("/HtmlThreatWhiteList_ascx.JsDuplicateEntr");
                }
            }
        }

        /// <summary>
        /// SelectedIndex is -1 when nothing is selected; the click then only clears the error
        /// label.
        /// </summary>
        protected void btnDeleteEmailAddress_Click(object sender, System.EventArgs e)
        {
            lblEmailError.Text = "";
            if (lstEmailAddresses.SelectedIndex > -1)
            {
                lstEmailAddresses.Items.RemoveAt(lstEmailAddresses.SelectedIndex);
            }
        }

        /// <summary>
        /// Reads an uploaded XML file in the format written by SpamDigestRecipListExport and
        /// appends each address not already listed. Any exception while loading or walking the file
        /// becomes a red error message plus a log entry, so the page does not fail.
        /// </summary>
        protected void btnImport_Click(object sender, System.EventArgs e)
        {
            try
            {
                lblImportMessage.ForeColor = System.Drawing.Color.Black;
                lblImportMessage.Text = "";
                int itemsImported = 0;

                if (fuUpload.HasFile)
                {

                    // Setting XmlResolver to null stops the parser from fetching external DTDs or
                    // entities that the uploaded file refers to.
                    XmlDocument document = new XmlDocument { XmlResolver = null };

                    document.Load(fuUpload.FileContent);

                    // Only the first rs:data element is read. Each of its direct children needs an
                    // email attribute, and the id attribute that export writes is ignored because
                    // ids are assigned again here.
                    XmlNodeList nodes = document.GetElementsByTagName("rs:data");

                    // Uses the same id rule as the add handler: start at 0, find the smallest
                    // existing id, then count down from it once for each imported address.
                    int min = 0;
                    foreach (ListItem item in lstEmailAddresses.Items)
                    {
                        if (int.Parse(item.Value) < min)
                        {
                            min = int.Parse(item.Value);
                        }
                    }

                    if (nodes.Count > 0)
                    {
                        XmlNode nodeData = nodes.Item(0);
                        foreach (XmlNode node in nodeData.ChildNodes)
                        {
                            if (node.Attributes["email"] != null)
                            {
                                string email = node.Attributes["email"].Value.Replace("&amp;", "&").Replace("&apos;", "'").Replace("&quot;", "\"").Replace("&lt;", "<").Replace("&gt;", ">");
                                // The check runs against the list as it grows, so an address
                                // repeated inside the file itself is added only once.
                                if (!ContainsEmailIgnoreCase(email))
                                {
                                    min--;
                                    lstEmailAddresses.Items.Add(new ListItem(email, min.ToString()));
                                    itemsImported++;
                                }
                            }
                        }
                    }
                    // The count is the number of addresses actually added, not the number of rows
                    // in the file.
                    lblImportMessage.Text = string.Format(StringsProvider1.GetString("importedXItems"), itemsImported);
                }
                else
                {
                    lblImportMessage.ForeColor = System.Drawing.Color.Red;
                    lblImportMessage.Text = StringsProvider1.GetString("/AttachmentCheckingAdd1_ascx.NoFile");
                }
            }
            catch (Exception ex)
            {
                lblImportMessage.ForeColor = System.Drawing.Color.Red;
                lblImportMessage.Text = StringsProvider1.GetString("/AttachmentCheckingAdd1_ascx.FileCannotBeParsed");
                MasterClass.LogError("btnImport_Click: " + ex.ToString());
            }
        }

        /// <summary>
        /// Linear, case-insensitive search over the list box text, used by the import handler.
        /// </summary>
        private bool ContainsEmailIgnoreCase(string email)
        {
            foreach (ListItem item in lstEmailAddresses.Items)
            {
                if (item.Text.ToLower() == email.ToLower())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the list into a dictionary keyed by id and stores it under the session key that
        /// SpamDigestRecipListExport reads and then removes.
        /// </summary>
        protected void btnExport_Click(object sender, System.EventArgs e)
        {
            Dictionary<int, string> emails = new Dictionary<int, string>();
            foreach (ListItem item in lstEmailAddresses.Items)
            {
                emails.Add(int.Parse(item.Value), item.Text);
            }
            Session["DigestListEmails"] = emails;
            // Passing false skips ending the current response, so this request finishes its normal
            // lifecycle before the browser follows the redirect.
            Response.Redirect("SpamDigestRecipListExport.aspx", false);
        }
    }
    #endregion
}

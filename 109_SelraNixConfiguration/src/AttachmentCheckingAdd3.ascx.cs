/*
 * Builds the users tab of an attachment-rule editor: the rule applies either only to the listed
 * users or to all users except them. InitPage fills the list box from the rule's user entries. It
 * also fills three hidden fields: one joins the user names with semicolons, and two parallel
 * fields join the display texts and the values with pipes. Page_Load registers a remove-user
 * script that receives the ids of the list and those fields. SavePage rebuilds the rule's user
 * list from the pipe-joined value field alone, not from the list box.
 */
namespace SelraNix.Configuration
{
    using System;
    using System.Web.UI.WebControls;

    public class AttachmentCheckingAdd31 : TabPage
    {
        #region Controls

        protected RadioButton RB_Only;
        protected RadioButton RB_AllExcept;
        protected ListBox lsbUsers;
        /// <summary>
        /// The two fields are parallel: the entry at position n in the text field pairs with the
        /// entry at position n in the value field.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField hdfEmailAddressesText;
        protected System.Web.UI.WebControls.HiddenField hdfEmailAddressesValue; 
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hiddenInput1;
        protected Label PrefixContainer;
        protected Label SuffixContainer;
        protected System.Web.UI.HtmlControls.HtmlInputButton BTNAddUser;
        protected Label LBL_Desc1;
        #endregion

        private void Page_Load(object sender, System.EventArgs e)
        {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/AttachmentCheckingAdd3_ascx.Title"), "~/Img/users_folders.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // Emits a hidden input with the id hidden1 that carries the server-side ID of
            // hiddenInput1. It is registered as a startup script under the key hiddenInputScript
            // for this type, so it appears once per page.
            string scr = string.Format(@"<input id=""hidden1"" type=""hidden"" value=""{0}"">", hiddenInput1.ID);
            if ((!Page.ClientScript.IsClientScriptBlockRegistered("hiddenInputScript")))
            {
                Page.ClientScript.RegisterStartupScript(this.GetType(), "hiddenInputScript", scr);
            }        

            // The remove-user script is built from the ClientIDs of the list box and the three
            // hidden fields, then registered under the key ac3.
            string removeUserScript = ScriptHelper.GetRemoveUser(lsbUsers.ClientID, hiddenInput1.ClientID, hdfEmailAddressesText.ClientID, hdfEmailAddressesValue.ClientID);

            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "ac3", removeUserScript);
        }

        #region   TABPAGE setters
        public override void InitPage(string tabId, object obj, bool postback)
        {
            AttachmentRuleInfo ar = (AttachmentRuleInfo)obj;

            #region enVision
            // exclude false selects "only these users"; exclude true selects "all except these".
            // SavePage reverses this mapping through RB_AllExcept.
            if (ar.exclude == false)
            { RB_Only.Checked = true; }
            else
            { RB_AllExcept.Checked = true; }
            #endregion

            // Both the list box and the semicolon field are cleared first, so repeated calls do
            // not append duplicates.
            lsbUsers.Items.Clear();
            hiddenInput1.Value = ""; // SPE-6536

            // Each entry is split at its last "(". For example, "Display (user)" yields the
            // display text "Display " with its trailing space kept and the value "user". "A (b)
            // (c)" yields "A (b) " and "c".
            for (int i = 0; i < ar.userlist.Count; i++)
            {
                string displayName = "";
                string userName = "";
                try
                {
                    MasterClass.LogDebug("arInfo: " + ar.userlist[i]);
                    displayName = ar.userlist[i].ToString().Substring(0, ar.userlist[i].ToString().LastIndexOf("("));
                    userName = ar.userlist[i].ToString().Substring(ar.userlist[i].ToString().LastIndexOf("(") + 1).TrimEnd(')');
                }
                catch (Exception ex)
                {
                    MasterClass.LogDebug("Error: " + ex);
                    displayName = ar.userlist[i].ToString();
                    userName = ar.userlist[i].ToString();
                }
                ListItem li = new ListItem(displayName, userName);
                lsbUsers.Items.Add(li);
                hiddenInput1.Value = hiddenInput1.Value + userName + ";"; // SPE-6536
            }
            this.hdfEmailAddressesText.Value = string.Empty;
            this.hdfEmailAddressesValue.Value = string.Empty;
            // Joins the list items with "|" between entries. Two items give "t1|t2" and "v1|v2".
            for (int i = 0; i < this.lsbUsers.Items.Count; i++)
            {
                if (i != 0)
                {
                    this.hdfEmailAddressesText.Value += "|";
                    this.hdfEmailAddressesValue.Value += "|";
                }

                this.hdfEmailAddressesText.Value += this.lsbUsers.Items[i].Text;
                this.hdfEmailAddressesValue.Value += this.lsbUsers.Items[i].Value;
            }

        }


        public override object SavePage(object obj)
        {
            AttachmentRuleInfo ar = (AttachmentRuleInfo)obj;
            ar.userlist.Clear();

            // Empty pieces are skipped, so "a||b|" saves just a and b. An empty field clears the
            // rule's user list.
            string[] emailAddressesValues = this.hdfEmailAddressesValue.Value.Split('|');
            foreach (string value in emailAddressesValues)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    ar.userlist.Add(value);
                }
            }

            ar.exclude = RB_AllExcept.Checked;

            return ar;
        }
        #endregion

      

        #region Web Form Designer Generated Code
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
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion



    }
}

/*
 * Edits the sender-policy email exception list, made of an on/off checkbox and a grid of address
 * and description entries that can be added and deleted. InitPage copies the list from the
 * SenderPolicyFrameworkObj into ViewState under "dtEmail" and binds the grid. The add, delete and
 * select-all handlers read that list back from ViewState, change it and rebind the grid, and add
 * and delete also store it again. SavePage writes the checkbox and the ViewState list into the
 * same config object. Page_Load emits client script that checks input and enables or disables the
 * controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Web.UI.WebControls;
using System.Web.UI;
using MEC.Configuration.Base;
using System.Web;
using Telerik.Web.UI;
using System.Data;
using MEC.ConfigurationServices.Base;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
    public class SenderPolicyFrameworkEmailExceptions : TabPage
    {
        /// <summary>
        /// Assigned from MasterClass.GetRemotingHelperInstance on every Page_Load.
        /// </summary>
        public IRemotingHelper remotingHelper;

        protected Label PrefixContainer;
        protected CheckBox chkEmailException;
        protected Label lblEmailException;
        protected Label lblEmailExceptionItem;
        protected TextBox txtEmailItem;
        protected Label lblEmailExceptionDescription;
        protected TextBox txtEmailDescription;
        protected Button btnAddEmail;
        protected Label lblEmailExceptionList;
        protected Button btnDeleteEmail;
        protected RadGrid grdRulesEmail;
        protected MEStringsProvider StringsProvider1;
        protected Label SuffixContainer;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Header and footer markup wrap the control in the shared container frame, and the
            // title text comes from the strings provider that OnInit has already initialized.
            this.PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, this.StringsProvider1.GetString("/SenderPolicyFrameworkEmailExceptions_ascx.Title"), "~/Img/spf_exception_email.gif");
            this.SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // The script is built on each request because it embeds the ClientID of each server
            // control and the localized alert texts. setEmailExceptionsEnabled enables or disables
            // every input and both list tables to match the checkbox. CheckEmail rejects an
            // address that CheckEmailAddressCustom refuses. CheckEmailEmpty fails when the list is
            // switched on but the grid has no data rows.
            string strTmp = @"<script language=""javascript"" type=""text/javascript"">
function setEmailExceptionsEnabled()
{
	var emailexceptionchk = document.getElementById(""" + this.chkEmailException.ClientID + @""");
	var emailexceptionlisttbl = document.getElementById(""tblEmailExceptonList"");
	var emailexceptiontbl = document.getElementById(""tblEmailException"");
	var txtEmailItem = document.getElementById(""" + this.txtEmailItem.ClientID + @""");
	var txtEmailDescription = document.getElementById(""" + this.txtEmailDescription.ClientID + @""");
	var btnAddEmail = document.getElementById(""" + this.btnAddEmail.ClientID + @""");
	var btnDeleteEmail = document.getElementById(""" + this.btnDeleteEmail.ClientID + @""");
	var grdRulesEmail = document.getElementById(""" + this.grdRulesEmail.ClientID + @""");
   EnableDisableControl(txtEmailItem, emailexceptionchk.checked);
   EnableDisableControl(txtEmailDescription, emailexceptionchk.checked);
   EnableDisableControl(btnAddEmail, emailexceptionchk.checked);
   EnableDisableControl(btnDeleteEmail, emailexceptionchk.checked);
   EnableDisableChildren(grdRulesEmail, emailexceptionchk.checked);
   EnableDisableControl(emailexceptionlisttbl, emailexceptionchk.checked);
   EnableDisableControl(emailexceptiontbl, emailexceptionchk.checked);
}
function CheckEmail()
{
	var emailtxt = document.getElementById(""" + this.txtEmailItem.ClientID + @""");
   
   if(!CheckEmailAddressCustom(emailtxt.value)) 
   {
       alert('" + this.StringsProvider1.GetString("/SenderPolicyFrameworkIPExceptions_ascx.InvalidEmail") + @"');
       return false;
   }
   return true; 
}
function CheckEmailEmpty()                                                                    
{                                                                                          
	var chkEmailException = document.getElementById(""" + this.chkEmailException.ClientID + @""");      
   if (chkEmailException.checked)                                                             
   {                                                                                       
       var grid = $find(""" + this.grdRulesEmail.ClientID + @""");                                  
       if (grid.get_masterTableView().get_dataItems().length > 0)                          
       {                                                                                   
           return true;                                                                    
       }                                                                                   
       else                                                                                
       {                                                                                   
           alert('" + this.StringsProvider1.GetString("/SenderPolicyFrameworkIPExceptions_ascx.emailEmptyError") + @"');  
           return false;                                                                   
       }                                                                                   
   }                                                                                       
   return true;                                                                                       
}                                                                                          
</script>";
            // Registered under a fixed type and key, so the block is emitted once even if the
            // registration runs more than once for the page.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "SenderPolicyFrameworkEmailExceptions", strTmp);

            this.remotingHelper = MasterClass.GetRemotingHelperInstance();

            // Returning false from onclick cancels the postback, so the delete reaches
            // btnDeleteEmail_Click only when RemoveConfirm returns true.
            this.btnDeleteEmail.Attributes.Add("onclick", "return(RemoveConfirm());");

            // When CheckEmail returns false the button does not post back, so an address rejected
            // on the client never reaches btnAddEmail_Click.
            this.btnAddEmail.Attributes.Add("onclick", "return(CheckEmail());");
        }

        protected void grdRulesEmail_DataBound(Object sender, EventArgs e)
        {
            grdRulesEmail.MasterTableView.AutoGeneratedColumns[0].Visible = false;
            grdRulesEmail.MasterTableView.AutoGeneratedColumns[3].Visible = false;

            grdRulesEmail.MasterTableView.AutoGeneratedColumns[1].HeaderText = this.StringsProvider1.GetString("/SenderPolicyFrameworkIPExceptions_ascx.grdRulesIPItem");
            grdRulesEmail.MasterTableView.AutoGeneratedColumns[2].HeaderText = this.StringsProvider1.GetString("/SenderPolicyFrameworkIPExceptions_ascx.grdRulesIPDescription");
        }

        protected void grdRulesEmail_ItemDataBound(Object sender, GridItemEventArgs e)
        {

            // Header rows only restore the select-all checkbox, while data rows get encoded text
            // and their selection checkbox. The cell styling below applies to both.
            if (e.Item.GetType() != typeof(GridHeaderItem))
            {
                int rowIdx = e.Item.RowIndex;
                GridDataItem item = e.Item as GridDataItem;
                if (item != null)
                {
                    // Cell text is HTML-encoded before rendering, so markup characters in an
                    // address or description show as text.
                    item["Item"].Text = HttpUtility.HtmlEncode(item["Item"].Text);
                    item["Description"].Text = HttpUtility.HtmlEncode(item["Description"].Text);

                    CheckBox chkI = (CheckBox)FindControl(item, "chkIsEnabledEmail");
                    // The grid RowIndex is turned into a list position with rowIdx / 2 - 1, so
                    // RowIndex 2 gives entry 0 and RowIndex 6 gives entry 2. The row checkbox then
                    // shows that entry's IsSelected.
                    int count = rowIdx / 2 - 1;
                    var dt = this.GetDataTableEmail();
                    chkI.Checked = dt[count].IsSelected;
                }
            }
            else
            {
                // The key is set only by ToggleSelectedStateEmail, so until the header checkbox is
                // first used it keeps its markup default.
                if (this.ViewState["TopCheckBoxEmail"] != null)
                {
                    CheckBox chkHI = (CheckBox)FindControl(e.Item, "chkHeaderEmail");
                    chkHI.Checked = (bool)this.ViewState["TopCheckBoxEmail"];
                }
            }
            // Every cell, header included, gets word-break: break-all so long addresses wrap
            // instead of widening the grid.
            foreach (TableCell cell in ((TableRow)e.Item).Cells)
            {
                cell.Style.Add("WORD-BREAK", "BREAK-ALL");
            }
        }

        /// <summary>
        /// Handles the header checkbox. Its state goes to ViewState, for ItemDataBound to restore
        /// on the header, and to IsSelected on every list entry. The rebind then copies those flags
        /// into the row checkboxes.
        /// </summary>
        protected void ToggleSelectedStateEmail(Object sender, EventArgs e)
        {
            var chkH = sender as CheckBox;
            this.ViewState["TopCheckBoxEmail"] = chkH.Checked;
            var dt = this.GetDataTableEmail();
            foreach (var it in dt)
            {
                it.IsSelected = chkH.Checked;
            }
            this.RebindEmail(dt);
        }

        /// <summary>
        /// Deletes the rows whose checkbox is checked in the posted grid. rowIdx advances for every
        /// grid item, checked or not, so it equals the list position of the current row; with three
        /// rows and only the second checked, entry 1 is collected. Entries are removed only after
        /// the scan so positions cannot shift while it runs.
        /// </summary>
        protected void btnDeleteEmail_Click(Object sender, EventArgs e)
        {
            int rowIdx = 0;
            List<SenderPolicyExceptionObj> dt;
            dt = this.GetDataTableEmail();

            List<SenderPolicyExceptionObj> removedList = new List<SenderPolicyExceptionObj>();

            foreach (GridDataItem item in grdRulesEmail.Items)
            {
                CheckBox chkI = (CheckBox)FindControl(item, "chkIsEnabledEmail");
                // A row whose checkbox is not found is treated as unchecked.
                if (chkI != null && chkI.Checked)
                {
                    var i = rowIdx;
                    var glItem = dt[i];
                    removedList.Add(glItem);
                    rowIdx++;
                }
                else
                {
                    rowIdx++;
                }
            }

            foreach (var removedItem in removedList)
            {
                dt.Remove(removedItem);
            }

            // The list is stored before the rebind so ViewState and the grid show the same
            // entries, and SavePage reads the ViewState list.
            this.StoreDataTableEmail(dt);
            this.RebindEmail(dt);
        }

        /// <summary>
        /// Adds the entered address unless an entry with the same address already exists, ignoring
        /// case. Both sides are lowercased before comparing, so "ABC" and "abc" count as one entry.
        /// </summary>
        protected void btnAddEmail_Click(Object sender, EventArgs e)
        {
            // The trimmed address is written back to the text box, so a rejected duplicate stays
            // visible without its surrounding spaces.
            this.txtEmailItem.Text = this.txtEmailItem.Text.Trim();
            var text = (this.txtEmailItem.Text ?? string.Empty).Trim();
            var description = (this.txtEmailDescription.Text ?? string.Empty).Trim();

            // The description is cut to 50 characters first and angle brackets are stripped
            // afterwards. A description whose first 50 characters contain two brackets therefore
            // ends up 48 characters long.
            if (description.Length > 50)
            {
                description = description.Substring(0, 50);
            }
            description = description.Replace("<", string.Empty).Replace(">", string.Empty);

            List<SenderPolicyExceptionObj> dt;
            dt = this.GetDataTableEmail();
            var precheck = true;
            foreach (var item in dt)
            {
                if (item.Item.ToLower() == text.ToLower())
                {
                    precheck = false;
                    break;
                }
            }
            if (precheck)
            {
                // A new entry gets 0 as its first constructor argument. The input fields are
                // cleared only after a successful add, so a duplicate leaves them filled.
                var glNewItem = new SenderPolicyExceptionObj(0, text, description);
                dt.Add(glNewItem);

                this.StoreDataTableEmail(dt);

                this.txtEmailItem.Text = "";
                this.txtEmailDescription.Text = "";
            }
            // The grid is rebound even when nothing was added, so it reflects the current list
            // after the postback.
            this.RebindEmail(dt);
        }

        /// <summary>
        /// The list is kept in ViewState under "dtEmail", which carries it between postbacks. Every
        /// handler reads and writes it through this method and GetDataTableEmail.
        /// </summary>
        private void StoreDataTableEmail(List<SenderPolicyExceptionObj> emailList)
        {
            this.ViewState["dtEmail"] = emailList;
        }

        /// <summary>
        /// Returns null until InitPage has stored a list. The handlers that index or loop over the
        /// result rely on InitPage having run first.
        /// </summary>
        private List<SenderPolicyExceptionObj> GetDataTableEmail()
        {
            List<SenderPolicyExceptionObj> dtData = (List<SenderPolicyExceptionObj>)this.ViewState["dtEmail"];
            return dtData;
        }

        private void RebindEmail(List<SenderPolicyExceptionObj> emailList)
        {
            grdRulesEmail.DataSource = emailList;
            grdRulesEmail.DataBind();
        }

        /// <summary>
        /// Control.FindControl searches only the current naming container, so this method walks the
        /// child tree depth-first until it finds a match. It returns null when no descendant has
        /// that ID.
        /// </summary>
        private Control FindControl(Control control, string controlName)
        {
            Control result = control.FindControl(controlName);
            if (result == null)
            {
                foreach (Control child in control.Controls)
                {
                    result = FindControl(child, controlName);
                    if (result != null)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The cast throws InvalidCastException unless obj is a SenderPolicyFrameworkObj. The
        /// config's list object is both stored in ViewState and bound to the grid.
        /// </summary>
        public override void InitPage(string tabId, object obj, bool postback)
        {
            SenderPolicyFrameworkObj config = (SenderPolicyFrameworkObj)obj;
            this.chkEmailException.Checked = config.IsEmailExceptionList;

            this.StoreDataTableEmail(config.EmailExceptions);
            this.RebindEmail(config.EmailExceptions);
        }

        /// <summary>
        /// Writes the checkbox and the ViewState list into the passed config and returns that same
        /// object, so changes made since InitPage are kept.
        /// </summary>
        public override object SavePage(object obj)
        {
            SenderPolicyFrameworkObj config = (SenderPolicyFrameworkObj)obj;

            config.IsEmailExceptionList = this.chkEmailException.Checked;
            config.EmailExceptions = this.GetDataTableEmail();

            return config;
        }

        /// <summary>
        /// The strings provider goes through BeginInit and EndInit before the base Init work, ahead
        /// of the GetString calls in Page_Load and the grid handlers.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            ((ISupportInitialize)this.StringsProvider1).BeginInit();
            ((ISupportInitialize)this.StringsProvider1).EndInit();
            base.OnInit(e);
        }
    }
}

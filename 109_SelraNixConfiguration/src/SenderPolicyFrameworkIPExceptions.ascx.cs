/*
 * Edits the sender-policy IP exception list, made of an on/off checkbox and a grid of IP and
 * description entries. InitPage puts the config's list into ViewState under "dtIP" and binds the
 * grid. The add, delete and select-all handlers read that list from ViewState, change it and
 * rebind the grid, and add and delete also store it again. A RadAjaxManager request updates one
 * entry's selection without a rebind. SavePage copies the checkbox and the ViewState list back
 * into the SenderPolicyFrameworkObj. Page_Load emits client script for validation, enabling and
 * delete confirmation.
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
    public class SenderPolicyFrameworkIPExceptions : TabPage
    {
        /// <summary>
        /// Assigned from MasterClass.GetRemotingHelperInstance on every Page_Load.
        /// </summary>
        public IRemotingHelper remotingHelper;

        protected Label PrefixContainer;
        protected CheckBox chkIPException;
        protected Label lblIPException;
        protected Label lblIPExceptionItem;
        protected TextBox txtIPItem;
        protected Label lblIPExceptionDescription;
        protected TextBox txtIPDescription;
        protected Button btnAddIP;
        protected Label lblIPExceptionList;
        protected Button btnDeleteIP;
        protected RadAjaxManager radAjaxManager;
        protected RadGrid grdRulesIP;
        protected MEStringsProvider StringsProvider1;
        protected Label SuffixContainer;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Header and footer markup wrap the control in the shared container frame, and the
            // title text comes from the strings provider initialized in OnInit.
            this.PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, this.StringsProvider1.GetString("/SenderPolicyFrameworkIPExceptions_ascx.Title"), "~/Img/spf_exception.gif");
            this.SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // The script embeds each control's ClientID and the localized messages.
            // setIPExceptionsEnabled enables or disables every input and both list tables to match
            // the checkbox. CheckIP rejects a value that CheckIPAddress refuses. CheckIPEmpty
            // fails when the list is on but the grid has no data rows. RemoveConfirm returns the
            // user's answer to a localized confirm box.
            string strTmp = @"<script language=""javascript"" type=""text/javascript"">
function setIPExceptionsEnabled()
{
	var ipexceptionchk = document.getElementById(""" + this.chkIPException.ClientID + @""");
	var ipexceptionlisttbl = document.getElementById(""tblIPExceptonList"");
	var ipexceptiontbl = document.getElementById(""tblIPException"");
	var txtIPItem = document.getElementById(""" + this.txtIPItem.ClientID + @""");
	var txtIPDescription = document.getElementById(""" + this.txtIPDescription.ClientID + @""");
	var btnAddIP = document.getElementById(""" + this.btnAddIP.ClientID + @""");
	var btnDeleteIP = document.getElementById(""" + this.btnDeleteIP.ClientID + @""");
	var grdRulesIP = document.getElementById(""" + this.grdRulesIP.ClientID + @""");
   EnableDisableControl(txtIPItem, ipexceptionchk.checked); 
   EnableDisableControl(txtIPDescription, ipexceptionchk.checked); 
   EnableDisableControl(btnAddIP, ipexceptionchk.checked); 
   EnableDisableControl(btnDeleteIP, ipexceptionchk.checked); 
   EnableDisableChildren(grdRulesIP, ipexceptionchk.checked); 
   EnableDisableControl(ipexceptionlisttbl, ipexceptionchk.checked); 
   EnableDisableControl(ipexceptiontbl, ipexceptionchk.checked); 
}
function CheckIP()
{
	var iptxt = document.getElementById(""" + this.txtIPItem.ClientID + @""");
   
   if(!CheckIPAddress(iptxt.value)) 
   {
       alert('" + this.StringsProvider1.GetString("/SenderPolicyFrameworkIPExceptions_ascx.InvalidIP") + @"');
       return false;
   }
   return true; 
}
function CheckIPEmpty()                                                                    
{                                                                                          
	var chkIPException = document.getElementById(""" + this.chkIPException.ClientID + @""");      
   if (chkIPException.checked)                                                             
   {                                                                                       
       var grid = $find(""" + this.grdRulesIP.ClientID + @""");                                  
       if (grid.get_masterTableView().get_dataItems().length > 0)                          
       {                                                                                   
           return true;                                                                    
       }                                                                                   
       else                                                                                
       {                                                                                   
           alert('" + this.StringsProvider1.GetString("/SenderPolicyFrameworkIPExceptions_ascx.ipEmptyError") + @"');  
           return false;                                                                   
       }                                                                                   
   }                                                                                       
   return true;                                                                            
}                                                                                          
function RemoveConfirm() 
{ 
   if (confirm('" + this.StringsProvider1.GetString("/SenderPolicyFrameworkIPExceptions_ascx.ConfirmRemove") + @"')) 
       return true; 
   else 
       return false; 
} 
</script>";
            // Registered under a fixed type and key, so the block is emitted once per page.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "SenderPolicyFrameworkIPExceptions", strTmp);

            this.remotingHelper = MasterClass.GetRemotingHelperInstance();

            // Returning false from onclick cancels the postback, so btnDeleteIP_Click runs only
            // after the user confirms.
            this.btnDeleteIP.Attributes.Add("onclick", "return(RemoveConfirm());");

            // When CheckIP returns false the button does not post back, so a value rejected on the
            // client never reaches btnAddIP_Click.
            this.btnAddIP.Attributes.Add("onclick", "return(CheckIP());");
        }

        protected void radAjaxManager_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            // The argument needs at least 9 characters for this test. Any other prefix is ignored.
            if (e.Argument.Substring(0, 9) == "CheckItem")
            {
                bool isSelected = false;
                // Characters 10 to 13 read "true" for "CheckItem_true_…", while
                // "CheckItem_false_…" yields "fals", which leaves isSelected false.
                if (e.Argument.Substring(10, 4) == "true")
                {
                    isSelected = true;
                }

                var item = 0;
                if (isSelected)
                {
                    // Removing the prefix leaves the grid RowIndex, so "CheckItem_true_6" gives 6.
                    // A remainder that is not a number makes int.Parse throw FormatException.
                    item = int.Parse(e.Argument.Replace("CheckItem_true_", ""));
                }
                else
                {
                    item = int.Parse(e.Argument.Replace("CheckItem_false_", ""));
                }

                // Uses the same mapping as ItemDataBound: 6 / 2 - 1 = 2, so the third entry is
                // updated. The list is stored again without a rebind, so the grid markup is left
                // unchanged.
                var rowIndex = item / 2 - 1;
                var dt = this.GetDataTableIP();
                var glItem = dt[rowIndex];
                glItem.IsSelected = isSelected;
                this.StoreDataTableIP(dt);
            }
        }

        protected void grdRulesIP_DataBound(Object sender, EventArgs e)
        {
            grdRulesIP.MasterTableView.AutoGeneratedColumns[0].Visible = false;
            grdRulesIP.MasterTableView.AutoGeneratedColumns[3].Visible = false;

            grdRulesIP.MasterTableView.AutoGeneratedColumns[1].HeaderText = this.StringsProvider1.GetString("/SenderPolicyFrameworkIPExceptions_ascx.grdRulesIPItem");
            grdRulesIP.MasterTableView.AutoGeneratedColumns[2].HeaderText = this.StringsProvider1.GetString("/SenderPolicyFrameworkIPExceptions_ascx.grdRulesIPDescription");
        }

        protected void grdRulesIP_ItemDataBound(Object sender, GridItemEventArgs e)
        {

            // Header rows only restore the select-all checkbox, while data rows get encoded text
            // and their selection checkbox.
            if (e.Item.GetType() != typeof(GridHeaderItem))
            {
                int rowIdx = e.Item.RowIndex;
                GridDataItem item = e.Item as GridDataItem;
                if (item != null)
                {
                    // Cell text is HTML-encoded before rendering, so markup characters in the IP
                    // or description show as text.
                    item["Item"].Text = HttpUtility.HtmlEncode(item["Item"].Text);
                    item["Description"].Text = HttpUtility.HtmlEncode(item["Description"].Text);

                    CheckBox chkI = (CheckBox)FindControl(item, "chkIsEnabledIP");
                    // rowIdx / 2 - 1 turns the grid RowIndex into a list position: RowIndex 4
                    // gives entry 1. The row checkbox then shows that entry's IsSelected.
                    int count = rowIdx / 2 - 1;
                    var dt = this.GetDataTableIP();
                    chkI.Checked = dt[count].IsSelected;
                }
            }
            else
            {
                // The key is set only by ToggleSelectedStateIP, so the header checkbox keeps its
                // markup default until it is first used.
                if (this.ViewState["TopCheckBoxIP"] != null)
                {
                    CheckBox chkHI = (CheckBox)FindControl(e.Item, "chkHeaderIP");
                    chkHI.Checked = (bool)this.ViewState["TopCheckBoxIP"];
                }
            }
            // Every cell, header included, gets word-break: break-all so long values wrap inside
            // the grid.
            foreach (TableCell cell in ((TableRow)e.Item).Cells)
            {
                cell.Style.Add("WORD-BREAK", "BREAK-ALL");
            }
        }

        /// <summary>
        /// Handles the header checkbox. It records the state in ViewState for the header row, sets
        /// IsSelected on every entry, and rebinds so ItemDataBound copies the flags into the row
        /// checkboxes.
        /// </summary>
        protected void ToggleSelectedStateIP(Object sender, EventArgs e)
        {
            var chkH = sender as CheckBox;
            this.ViewState["TopCheckBoxIP"] = chkH.Checked;
            var dt = this.GetDataTableIP();
            foreach (var it in dt)
            {
                it.IsSelected = chkH.Checked;
            }
            this.RebindIP(dt);
        }

        /// <summary>
        /// Deletes the rows whose checkbox is checked in the posted grid. rowIdx advances for every
        /// grid item, so it equals the list position of the current row; with rows 0 to 3 and rows
        /// 1 and 3 checked, entries 1 and 3 are collected. Removal waits until the scan ends so
        /// positions stay aligned, then the list is stored and rebound.
        /// </summary>
        protected void btnDeleteIP_Click(Object sender, EventArgs e)
        {
            int rowIdx = 0;
            List<SenderPolicyExceptionObj> dt;
            dt = this.GetDataTableIP();

            List<SenderPolicyExceptionObj> removedList = new List<SenderPolicyExceptionObj>();

            foreach (GridDataItem item in grdRulesIP.Items)
            {
                CheckBox chkI = (CheckBox)FindControl(item, "chkIsEnabledIP");
                // A row whose checkbox is not found counts as unchecked.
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

            this.StoreDataTableIP(dt);
            this.RebindIP(dt);
        }

        /// <summary>
        /// Adds the entered IP with its description unless an entry with the same text, compared in
        /// lowercase, already exists. A duplicate leaves the list and the input fields unchanged.
        /// </summary>
        protected void btnAddIP_Click(Object sender, EventArgs e)
        {
            List<SenderPolicyExceptionObj> dt;
            dt = this.GetDataTableIP();
            var precheck = true;
            var text = (this.txtIPItem.Text ?? string.Empty).Trim();
            var description = (this.txtIPDescription.Text ?? string.Empty).Trim();

            // The description is truncated to 50 characters before angle brackets are stripped, so
            // the stored description can be shorter than 50.
            if (description.Length > 50)
            {
                description = description.Substring(0, 50);
            }
            description = description.Replace("<", string.Empty).Replace(">", string.Empty);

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
                // A new entry gets 0 as its first constructor argument, and the inputs are cleared
                // only after a successful add.
                var glNewItem = new SenderPolicyExceptionObj(0, text, description);
                dt.Add(glNewItem);

                this.StoreDataTableIP(dt);

                this.txtIPItem.Text = "";
                this.txtIPDescription.Text = "";
            }
            // The grid is rebound whether or not an entry was added.
            this.RebindIP(dt);
        }

        /// <summary>
        /// Keeps the list in ViewState under "dtIP" so it survives postbacks. All handlers go
        /// through this method and GetDataTableIP.
        /// </summary>
        private void StoreDataTableIP(List<SenderPolicyExceptionObj> ipList)
        {
            this.ViewState["dtIP"] = ipList;
        }

        /// <summary>
        /// Returns null until InitPage has stored a list. The handlers that index or loop over the
        /// result rely on that.
        /// </summary>
        private List<SenderPolicyExceptionObj> GetDataTableIP()
        {
            List<SenderPolicyExceptionObj> dtData = (List<SenderPolicyExceptionObj>)this.ViewState["dtIP"];
            return dtData;
        }

        private void RebindIP(List<SenderPolicyExceptionObj> ipList)
        {
            grdRulesIP.DataSource = ipList;
            grdRulesIP.DataBind();
        }

        /// <summary>
        /// Control.FindControl stays within one naming container, so this walks child controls
        /// depth-first. It returns null when nothing matches.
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
        /// config's list object is both stored in ViewState and bound.
        /// </summary>
        public override void InitPage(string tabId, object obj, bool postback)
        {
            SenderPolicyFrameworkObj config = (SenderPolicyFrameworkObj)obj;
            chkIPException.Checked = config.IsIPExceptionListActive;

            this.StoreDataTableIP(config.IPExceptions);
            this.RebindIP(config.IPExceptions);
        }

        /// <summary>
        /// Copies the checkbox and the ViewState list into the passed config, including selection
        /// changes made through the AJAX handler, and returns that same object.
        /// </summary>
        public override object SavePage(object obj)
        {
            SenderPolicyFrameworkObj config = (SenderPolicyFrameworkObj)obj;

            config.IsIPExceptionListActive = this.chkIPException.Checked;
            config.IPExceptions = this.GetDataTableIP();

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

/*
 * Edits an ordered list of URI DNS block list entries that is held in view state and shown in a
 * RadGrid. InitPage stores the list from the incoming URIDNSBlocklistObj and binds it to the grid.
 * Each button handler or Ajax request reads the list with GetDataTable, changes it, renumbers and
 * stores it with StoreDataTable, then rebinds the grid. SavePage hands the stored list back.
 * Selection handlers assume grid item i matches list entry i, and Rebind binds the list in its own
 * order. Client script keeps the grid and buttons in step with the enable checkbox and checks new
 * entries for a dot before posting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using MailEssentials.StringsProvider;
using MEC.Configuration.Base;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{

    public class uridnsblocklistgeneral : DnsBlockListGeneralBase
    {
        protected Label PrefixContainer;
        protected CheckBox chkURIDNSBlocklist;
        protected Label lblURIDNSHeader;
        protected Label lblDomainTitle;
        protected TextBox TXB_URIs;
        protected Button btnAddURI;
        protected Label lblURIDNSListHeader;
        protected RadAjaxManager radAjaxManager;
        protected RadGrid grdRules;
        protected Button BTN_Enable;
        protected Button BTN_Disable;
        protected Button BTN_Delete;
        protected Button BTN_Clear;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;
        protected HtmlInputHidden hiddenInput1;

        /// <summary>
        /// These overrides give DnsBlockListGeneralBase access to this control's strings provider
        /// and grid.
        /// </summary>
        protected override MEStringsProvider StringsProvider => StringsProvider1;

        protected override RadGrid GrdRules => grdRules;

        // Ajax Load/Reload
        protected void Page_Load(object sender, EventArgs e)
        {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/uridnsblocklistgeneral_ascx._ctl0:Header"), "~/Img/uri_dns.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            //Register Java Script function
            var strJavaScript = "<script language=\"javascript\" type=\"text/javascript\">\r\n" +
                                "function MoveUp(rowId) \r\n" +
                                "{ \r\n" +
                                "   var uridnschk = document.getElementById(\"" + chkURIDNSBlocklist.ClientID + "\");\r\n" +
                                "   if (uridnschk.checked) \r\n" +
                                "   { \r\n" +
                                "       var ajaxManager = $find('" + radAjaxManager.ClientID + "');  \r\n" +
                                "       ajaxManager.ajaxRequest('MoveUp' + rowId); \r\n" +
                                "   } \r\n" +
                                "} \r\n" +
                                " \r\n" +
                                "function MoveDown(rowId) \r\n" +
                                "{ \r\n" +
                                "   var uridnschk = document.getElementById(\"" + chkURIDNSBlocklist.ClientID + "\");\r\n" +
                                "   if (uridnschk.checked) \r\n" +
                                "   { \r\n" +
                                "       var ajaxManager = $find('" + radAjaxManager.ClientID + "');  \r\n" +
                                "       ajaxManager.ajaxRequest('MoveDown' + rowId); \r\n" +
                                "   } \r\n" +
                                "} \r\n" +
                                CheckItemAndRemoveConfirmFunctions(radAjaxManager.ClientID) +
                                "function SetGeneralEnabled() \r\n" +
                                "{\r\n" +
                                "\tvar rulesgrd = document.getElementById(\"" + grdRules.ClientID + "\");\r\n" +
                                "\tvar deletebtn = document.getElementById(\"" + BTN_Delete.ClientID + "\");\r\n" +
                                "   var clearbtn = document.getElementById(\"" + BTN_Clear.ClientID + "\");\r\n" +
                                "   var enablebtn = document.getElementById(\"" + BTN_Enable.ClientID + "\");\r\n" +
                                "   var disablebtn = document.getElementById(\"" + BTN_Disable.ClientID + "\");\r\n" +
                                "   var addbtn = document.getElementById(\"" + btnAddURI.ClientID + "\");\r\n" +
                                "   var uristxt = document.getElementById(\"" + TXB_URIs.ClientID + "\");\r\n" +
                                "   var uridnschk = document.getElementById(\"" + chkURIDNSBlocklist.ClientID + "\");\r\n" +
                                "   if (!uridnschk.disabled){ \r\n" +
                                "       EnableDisableChildren(rulesgrd, uridnschk.checked); \r\n" +
                                "       EnableDisableControl(deletebtn, uridnschk.checked); \r\n" +
                                "       EnableDisableControl(clearbtn, uridnschk.checked); \r\n" +
                                "       EnableDisableControl(enablebtn, uridnschk.checked); \r\n" +
                                "       EnableDisableControl(disablebtn, uridnschk.checked); \r\n" +
                                "       EnableDisableControl(addbtn, uridnschk.checked); \r\n" +
                                "       EnableDisableControl(uristxt, uridnschk.checked); \r\n" +
                                "   } \r\n" +
                                "   else{\r\n" +
                                "       EnableDisableChildren(rulesgrd, false); \r\n" +
                                "       EnableDisableControl(deletebtn, false); \r\n" +
                                "       EnableDisableControl(clearbtn, false); \r\n" +
                                "       EnableDisableControl(enablebtn, false); \r\n" +
                                "       EnableDisableControl(disablebtn, false); \r\n" +
                                "       EnableDisableControl(addbtn, false); \r\n" +
                                "       EnableDisableControl(uristxt, false); \r\n" +
                                "   }\r\n" +
                                "}\r\n" +
                                " \r\n" +
                                "function CheckDNSAddress()\r\n" +
                                "{\r\n" +
                                "   var email = document.getElementById('" + TXB_URIs.ClientID + "').value; \r\n" +
                                "   var index = email.indexOf('.') \r\n" +
                                "\tif((index == '-1')||(index == '0')||(index == (email.length -1))) {\r\n" +
                                "\t    alert('" + StringsProvider1.GetString("dnsInvalid") + "');\r\n" +
                                "\t    return false;\r\n" +
                                "\t}\r\n" +
                                "\treturn true;\r\n" +
                                "}\r\n" +
                                "</script>";

            // MoveUp and MoveDown send "MoveUp" or "MoveDown" plus the row id through the Ajax
            // manager, but only while the block list checkbox is checked. SetGeneralEnabled
            // disables the grid, buttons and text box when that checkbox is disabled, and
            // otherwise follows its checked state. CheckDNSAddress needs a dot that is neither
            // first nor last: "a.b" passes, while ".com", "com." and "com" fail with the localized
            // alert.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "uridnsblocklistgeneral", strJavaScript);
            // Returning the client function's result from onclick cancels the postback when it is
            // false, so nothing is deleted or added on the server.
            BTN_Delete.Attributes.Add("onclick", "return(RemoveConfirm());");
            btnAddURI.Attributes.Add("onclick", "return(CheckDNSAddress());");
        }

        /// <summary>
        /// The argument's prefix picks the action. The number after the prefix becomes a list index
        /// as (row / 2) - 1, so row 4 gives index 1 and row 2 gives index 0.
        /// </summary>
        protected void radAjaxManager_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            if (e.Argument.Substring(0, 6) == "MoveUp")
            {
                try
                {
                    //Get the row clicked
                    var row = int.Parse(e.Argument.Replace("MoveUp", ""));
                    var actualRow = (row / 2) - 1;
                    var uriDnsList = GetDataTable();

                    // Index 0 is already first and is left alone. The swap removes both entries
                    // and reinserts them: with [A,B,C] and index 1, removing B and A leaves [C], B
                    // goes back at 0 and A at 1, giving [B,A,C].
                    if (actualRow > 0)
                    {
                        URIDNS dr1 = uriDnsList[actualRow];
                        URIDNS dr2 = uriDnsList[actualRow - 1];
                        uriDnsList.Remove(dr1);
                        uriDnsList.Remove(dr2);
                        uriDnsList.Insert(actualRow - 1, dr1);
                        uriDnsList.Insert(actualRow, dr2);
                    }
                    //Save the current datatable
                    StoreDataTable(uriDnsList);
                    // Storing renumbers Priority from 1 in the new order before the grid is
                    // rebound.
                    Rebind(GetDataTable());
                }
                catch (Exception exp)
                {
                    // A non-numeric row or an index outside the list is logged to trace, and the
                    // grid is redrawn from the stored list as it was.
                    System.Diagnostics.Trace.WriteLine("Error: radAjaxManager_AjaxRequest - Move up - " + exp, "ConfigurationUI");
                    Rebind(GetDataTable());
                }
            }
            else if (e.Argument.Substring(0, 8) == "MoveDown")
            {
                try
                {
                    //Get the row clicked
                    var row = int.Parse(e.Argument.Replace("MoveDown", ""));
                    var actualRow = (row / 2) - 1;
                    var uriDnsList = GetDataTable();

                    // The last entry cannot move down. With [A,B,C] and index 1, removing C and B
                    // leaves [A], C is inserted at 1 and B at 2, giving [A,C,B].
                    if (actualRow < uriDnsList.Count - 1)
                    {
                        URIDNS dr1 = uriDnsList[actualRow];
                        URIDNS dr2 = uriDnsList[actualRow + 1];
                        uriDnsList.Remove(dr2);
                        uriDnsList.Remove(dr1);
                        uriDnsList.Insert(actualRow, dr2);
                        uriDnsList.Insert(actualRow + 1, dr1);
                    }
                    //Save the current datatable
                    StoreDataTable(uriDnsList);
                    Rebind(GetDataTable());
                }
                catch (Exception exp)
                {
                    System.Diagnostics.Trace.WriteLine("Error: radAjaxManager_AjaxRequest - Move down - " + exp, "ConfigurationUI");
                    Rebind(GetDataTable());
                }
            }
            else if (e.Argument.Substring(0, 9) == "CheckItem")
            {
                //Get the row clicked
                var checkState = false;
                // The argument has the form CheckItem_true_N or CheckItem_false_N, and the four
                // characters after "CheckItem_" decide the state. For example, "CheckItem_false_6"
                // yields false and row 6, which is index 2.
                if (e.Argument.Substring(10, 4) == "true")
                {
                    checkState = true;
                }
                int row;
                if (checkState)
                {
                    row = int.Parse(e.Argument.Replace("CheckItem_true_", ""));
                }
                else
                {
                    row = int.Parse(e.Argument.Replace("CheckItem_false_", ""));
                }
                var actualRow = (row / 2) - 1;
                var uriDnsList = GetDataTable();
                //Change the check state
                URIDNS dr = uriDnsList[actualRow];
                // Only the selection flag is changed and stored; the grid is not rebound for this
                // request.
                uriDnsList[actualRow].IsSelected = checkState;
                //Save the current datatable
                StoreDataTable(uriDnsList);
            }
        }

        /// <summary>
        /// visibleIndex is used directly as the list index, so it must fall within the stored list.
        /// </summary>
        protected override void SetIsCheckEnabled(CheckBox chkIsEnabled, int visibleIndex)
        {
            if (chkIsEnabled == null)
            {
                throw new ArgumentNullException("chkIsEnabled");
            }

            var uriDnsList = GetDataTable();
            chkIsEnabled.Checked = uriDnsList[visibleIndex].IsSelected;
        }

        protected void ToggleSelectedState(object sender, EventArgs e)
        {
            var headerCheckBox = (sender as CheckBox);
            // The header state is kept in view state under "TopCheckBox", and every entry gets the
            // same IsSelected value. The entries are changed in place on the list read from view
            // state, without a StoreDataTable call, and the grid is then rebound.
            ViewState["TopCheckBox"] = headerCheckBox.Checked;
            var dt = GetDataTable();
            foreach (URIDNS uriDns in dt)
            {
                uriDns.IsSelected = headerCheckBox.Checked;
            }
            Rebind(dt);
        }

        protected void BTN_Enable_Click1(object sender, EventArgs e)
        {
            var rowId = 0;
            var uriDnsList = GetDataTable();
            // rowId counts every grid item, checked or not, so it stays equal to the item's
            // position and serves as the list index. Entries whose checkbox is checked get
            // Status.Enabled, and a row with no checkbox counts as unchecked.
            foreach (GridDataItem rulesItem in grdRules.Items)
            {
                //Find the checkbox in the row
                var CHK_IsEnabled = (CheckBox)FindControl(rulesItem, "chkIsEnabled");
                if (CHK_IsEnabled == null || !CHK_IsEnabled.Checked)
                {
                    rowId++;
                    continue;
                }
                int myRowId = rowId;
                URIDNS dr =  uriDnsList[myRowId];
                uriDnsList[myRowId].Status = Status.Enabled; 
                rowId++;
            }

            StoreDataTable(uriDnsList);
            Rebind(uriDnsList);
        }

        protected void BTN_Disable_Click1(object sender, EventArgs e)
        {
            var rowId = 0;
            var uriDnsList = GetDataTable();
            // The same position counting as in the enable handler is used here, but checked
            // entries get Status.Disabled.
            foreach (GridDataItem rulesItem in grdRules.Items)
            {
                //Find the checkbox in the row
                var CHK_IsEnabled = (CheckBox)FindControl(rulesItem, "chkIsEnabled");
                if (CHK_IsEnabled == null || !CHK_IsEnabled.Checked)
                {
                    rowId++;
                    continue;
                }
                int myRowId = rowId;
                URIDNS dr = uriDnsList[myRowId];
                uriDnsList[myRowId].Status = Status.Disabled; 
                rowId++;
            }

            StoreDataTable(uriDnsList);
            Rebind(uriDnsList);
        }

        protected void BTN_Delete_Click1(object sender, EventArgs e)
        {
            var rowId = 0;
            var uriDnsList = GetDataTable();
            List<URIDNS> ListOfUriDnsToDelete = new List<URIDNS>();
            foreach (GridDataItem rulesItem in grdRules.Items)
            {
                //Find the checkbox in the row
                var CHK_IsEnabled = (CheckBox)FindControl(rulesItem, "chkIsEnabled");
                if (CHK_IsEnabled == null || !CHK_IsEnabled.Checked)
                {
                    rowId++;
                    continue;
                }

                int myRowId = rowId;
                URIDNS dr = uriDnsList[myRowId];

                ListOfUriDnsToDelete.Add(dr);

                rowId++;
            }

            // Entries are collected first and removed only after the scan, because removing inside
            // the loop would shift list positions away from the grid item positions.
            foreach (URIDNS dr in ListOfUriDnsToDelete)
            {
                uriDnsList.Remove(dr);
            }

            StoreDataTable(uriDnsList);
            Rebind(GetDataTable());
        }

        protected void BTN_Clear_Click1(object sender, EventArgs e)
        {
            var uriDnsList = GetDataTable();
            // ToList makes a separate copy to iterate over, because removing from the list being
            // enumerated would throw. What remains in view state is an empty list.
            var listCopy = GetDataTable().ToList();
            foreach (URIDNS dr in listCopy)
            {
                uriDnsList.Remove(dr);
            }

            StoreDataTable(uriDnsList);
            Rebind(GetDataTable());
        }

        protected void btnAddURI_Click(object sender, EventArgs e)
        {
            var uriDnsList = GetDataTable();
            var validDomain = true; // if not clear the text box

            TXB_URIs.Text = TXB_URIs.Text.Trim();

            // Empty, whitespace-only or angle-bracket text is rejected silently, with no store and
            // no rebind.
            if (!IsValidUriDnsDomain(TXB_URIs.Text))
            {
                return;
            }

            foreach (URIDNS dr in uriDnsList)
            {
                // Duplicates are matched ignoring case. A duplicate adds nothing and leaves the
                // text in the box.
                if (dr.Name.ToLower() == TXB_URIs.Text.ToLower())
                {
                    validDomain = false;
                    break;
                }
            }
            if (validDomain)
            {
                //Add a new source in the source table
                var newRow = new URIDNS();
                newRow.Name = TXB_URIs.Text;
                newRow.Status = Status.Enabled;
                // Count + 1 places the new entry last, and StoreDataTable renumbers every priority
                // anyway.
                newRow.Priority = uriDnsList.Count + 1;
                uriDnsList.Add(newRow);
                TXB_URIs.Text = "";
            }

            //Save the current datatable
            StoreDataTable(uriDnsList);
            Rebind(GetDataTable());
        }

        private static bool IsValidUriDnsDomain(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            // Only angle brackets are refused, so other characters, such as inner spaces, pass.
            return value.IndexOf('<') < 0 && value.IndexOf('>') < 0;
        }

        private void StoreDataTable(List<URIDNS> uriDnsList)
        {
            // Priority is rewritten from 1 upward in list order, so the order of the list alone
            // decides priority: [X,Y,Z] become 1, 2, 3.
            var rowId = 1;
            foreach (URIDNS dr in uriDnsList)
            {
                dr.Priority = rowId;
                rowId++;
            }
            // The list object itself is put in view state and returned by GetDataTable, so changes
            // to its entries during the request affect the stored list.
            ViewState["dt"] = uriDnsList;
        }

        private List<URIDNS> GetDataTable()
        {
            // Returns null when nothing has been stored under "dt".
            var dt = ((List<URIDNS>)ViewState["dt"]);
            return dt;
        }

        private void Rebind(List<URIDNS> uriDnsList)
        {
            grdRules.DataSource = uriDnsList;
            grdRules.DataBind();
        }

        protected override System.Web.UI.Control FindControl(System.Web.UI.Control control, string controlName)
        {
            // Searches depth first. It tries the control's own lookup, then each child in turn
            // recursively, and returns the first match, or null when none is found.
            var rtnControl = control.FindControl(controlName);
            if (rtnControl == null)
            {
                foreach (System.Web.UI.Control subControl in control.Controls)
                {
                    rtnControl = FindControl(subControl, controlName);
                    if (rtnControl != null)
                    {
                        break;
                    }
                }
            }
            return rtnControl;
        }

        public override void InitPage(string tabId, object obj, bool postback)
        {
            var myObj = (URIDNSBlocklistObj)obj;
            chkURIDNSBlocklist.Checked = myObj.IsEnabled;
            // The incoming list is renumbered and stored before binding, so the grid shows it in
            // list order.
            StoreDataTable(myObj.URIDNSs);
            Rebind(GetDataTable());
        }

        public override object SavePage(object obj)
        {
            var myObj = (URIDNSBlocklistObj)obj;
            myObj.IsEnabled = chkURIDNSBlocklist.Checked;
            // The object's list is replaced by the stored list, with its renumbered priorities.
            myObj.URIDNSs = GetDataTable();
            return myObj;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        }
    }
}

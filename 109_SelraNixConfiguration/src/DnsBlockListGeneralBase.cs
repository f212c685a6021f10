/*
 * Base class for the DNS blocklist rule tabs, which show rules in a RadGrid. Subclasses supply the
 * strings provider, the grid, the enable-checkbox handling and control lookup; the two handlers
 * here match the grid's DataBound and ItemDataBound event signatures. The base localizes headers,
 * encodes and colours data rows, and adds up and down arrow images per row.
 * CheckItemAndRemoveConfirmFunctions only returns script text, for the caller to place on the
 * page.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Data;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using MEC.Configuration.Base;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
    public abstract class DnsBlockListGeneralBase : TabPage
    {
        protected abstract MEStringsProvider StringsProvider { get; }
        protected abstract RadGrid GrdRules { get; }

        /// <summary>
        /// Resource keys shared by the DataBound handler and the header branch of ItemDataBound, so
        /// both show the same header texts.
        /// </summary>
        private const string GridNameHeader = "/ipdnsblocklistgeneral_ascx._ctl0:IPDNSGridNameHeader";
        private const string GridStatusHeader = "/ipdnsblocklistgeneral_ascx._ctl0:IPDNSGridStatusHeader";
        private const string GridPriorityHeader = "/ipdnsblocklistgeneral_ascx._ctl0:IPDNSGridPriorityHeader";

        /// <summary>
        /// CheckItem sends 'CheckItem_&lt;checked&gt;_&lt;rowId&gt;' through the ajax manager found
        /// by clientId, so CheckItem(5, true) sends 'CheckItem_true_5'. RemoveConfirm probes
        /// checkbox IDs under a fixed naming-container prefix, starting with 'ctl04' and stepping
        /// by two ('ctl06', 'ctl08', 'ctl10'), zero-padding numbers below ten. It stops at the
        /// first missing ID or the first checked box, and asks for confirmation only when one is
        /// checked. Renaming the grid or its containers changes the rendered IDs, so no box is
        /// found and RemoveConfirm returns false.
        /// </summary>
        protected string CheckItemAndRemoveConfirmFunctions(string clientId)
        {
            return " \r\n" +
"function CheckItem(rowId, isChecked) \r\n" +
"{ \r\n" +
"   var ajaxManager = $find('" + clientId + "');  \r\n" +
"   ajaxManager.ajaxRequest('CheckItem_' + isChecked + '_' + rowId); \r\n" +
"} \r\n" +
" \r\n" +
"function RemoveConfirm() \t\t\t\t\t\t\t\t\t\t\t\t\t\t\t                                               \r\n" +
"{ \t\t\t\t\t                                                                                                               \r\n" +
"    var endLoop = false;                                                                                                          \r\n" +
"    var count = 4;                                                                                                                \r\n" +
"    var isSelected = false;                                                                                                       \r\n" +
"                                                                                                                                  \r\n" +
"    while (endLoop!=true)                                                                                                         \r\n" +
"    {                                                                                                                             \r\n" +
"        var checkBox;                                                                                                             \r\n" +
"                                                                                                                                  \r\n" +
"        if (count < 10)                                                                                                           \r\n" +
"            checkBox = document.getElementById('ctl00_ContentPlaceHolder1_pv1_grdRules_ctl00_ctl0'+ count +'_chkIsEnabled');      \r\n" +
"        else                                                                                                                      \r\n" +
"            checkBox = document.getElementById('ctl00_ContentPlaceHolder1_pv1_grdRules_ctl00_ctl'+ count +'_chkIsEnabled');       \r\n" +
"                                                                                                                                  \r\n" +
"        if (checkBox == null)                                                                                                     \r\n" +
"            endLoop = true;                                                                                                       \r\n" +
"        else                                                                                                                      \r\n" +
"        {                                                                                                                         \r\n" +
"            if (checkBox.checked)                                                                                                 \r\n" +
"            {                                                                                                                     \r\n" +
"                isSelected = true;                                                                                                \r\n" +
"                endLoop = true;                                                                                                   \r\n" +
"            }                                                                                                                     \r\n" +
"        }                                                                                                                         \r\n" +
"                                                                                                                                  \r\n" +
"        count += 2;                                                                                                               \r\n" +
"    }                                                                                                                             \r\n" +
"\t\t\t\t\t                                                                                                               \r\n" +
"   if (isSelected && confirm('" + StringsProvider.GetString("removeSelectedItems") + "')) \t\t\t                           \r\n" +
"       return true; \t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t                                               \r\n" +
"   else                                                                                                                           \r\n" +
"       return false; \t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t                                               \r\n" +
"}                                                                                                                                 \r\n" +
" \r\n";
        }

        /// <summary>
        /// Sets header texts by column position, so columns 2, 3 and 4 must stay Name, Status and
        /// Priority.
        /// </summary>
        protected void grdRules_DataBound(object sender, EventArgs e)
        {
            GrdRules.MasterTableView.Columns[2].HeaderText = StringsProvider.GetString(DnsBlockListGeneralBase.GridNameHeader);
            GrdRules.MasterTableView.Columns[3].HeaderText = StringsProvider.GetString(DnsBlockListGeneralBase.GridStatusHeader);
            GrdRules.MasterTableView.Columns[4].HeaderText = StringsProvider.GetString(DnsBlockListGeneralBase.GridPriorityHeader);
        }

        protected void grdRules_ItemDataBound(object sender, GridItemEventArgs e)
        {
            // A null argument or a null item throws ArgumentNullException.
            if (e?.Item == null)
            {
                throw new ArgumentNullException("Item");
            }

            // Exact type test: only header items take the else branch; other items that are not
            // GridDataItem fail the cast below and are skipped.
            if (e.Item.GetType() != typeof(GridHeaderItem))
            {
                int rowIndex = e.Item.RowIndex;
                GridDataItem gridItem = e.Item as GridDataItem;
                if (gridItem != null)
                {
                    // Name is HTML-encoded because cell text is rendered as markup.
                    gridItem["Name"].Text = HttpUtility.HtmlEncode(gridItem["Name"].Text);

                    // Either the raw 'Disabled' value or its localized form marks the row disabled
                    // and greys it; any other status, including empty, is shown as Enabled.
                    if (gridItem["Status"].Text == StringsProvider.GetString("Disabled") || gridItem["Status"].Text == "Disabled")
                    {
                        gridItem.Style.Add("background", "lightgray");
                        gridItem["Status"].Text = StringsProvider.GetString("Disabled");
                    }
                    else
                    {
                        gridItem["Status"].Text = StringsProvider.GetString("Enabled");
                    }

                    CheckBox chkIsEnabled = (CheckBox)FindControl(gridItem, "chkIsEnabled");
                    // Maps the grid row index to a zero-based visible position passed to the
                    // subclass, so row index 2 gives 0 and 4 gives 1.
                    int visibleIndex = (rowIndex / 2) - 1;

                    SetIsCheckEnabled(chkIsEnabled, visibleIndex);

                    // Both arrows carry the raw row index, not the visible position, in their IDs
                    // and click calls.
                    AddImage(rowIndex, gridItem, "Up", "~/img/arrow_up.gif");
                    AddImage(rowIndex, gridItem, "Down", "~/img/arrow_down.gif");

                    // Lets long names break anywhere instead of widening the column.
                    gridItem["Name"].Style.Add("WORD-BREAK", "BREAK-ALL");
                }
            }
            else
            {
                GridHeaderItem header = (GridHeaderItem)e.Item;
                SetImgTextAndWidth(header, "UpImg");
                SetImgTextAndWidth(header, "DownImg");

                header["Name"].Text = StringsProvider.GetString(DnsBlockListGeneralBase.GridNameHeader);
                header["Status"].Text = StringsProvider.GetString(DnsBlockListGeneralBase.GridStatusHeader);
                header["Priority"].Text = StringsProvider.GetString(DnsBlockListGeneralBase.GridPriorityHeader);

                // Restores the header select-all checkbox when a TopCheckBox value is present in
                // view state.
                if (ViewState["TopCheckBox"] != null)
                {
                    CheckBox chkHeaderSelectAll = (CheckBox)FindControl(e.Item, "chkHeader");
                    chkHeaderSelectAll.Checked = (bool)ViewState["TopCheckBox"];
                }
            }
        }

        /// <summary>
        /// Blanks an arrow column header and shrinks it to one unit wide.
        /// </summary>
        private static void SetImgTextAndWidth(GridHeaderItem header, string imgName)
        {
            header[imgName].Text = "&nbsp;";
            header[imgName].Width = new Unit(1);
        }

        /// <summary>
        /// Adds a clickable arrow to the '{name}Img' cell: name 'Up' and index 6 give ID 'imgUp6'
        /// in cell 'UpImg', calling MoveUp('6'). The MoveUp and MoveDown functions must come from
        /// the page's own script.
        /// </summary>
        private void AddImage(int index, GridDataItem item, string name, string url)
        {
            Image img = new Image
            {
                ID = string.Format("img{0}{1}", name, index),
                ImageUrl = url
            };
            img.Attributes.Add("onClick", string.Format("Move{0}('{1}')", name, index));
            img.Style.Add("cursor", "pointer");
            item[string.Format("{0}Img", name)].Controls.Add(img);
        }

        /// <summary>
        /// Called for each data row with the row's enable checkbox, which is null if FindControl
        /// finds nothing, and its visible position.
        /// </summary>
        protected abstract void SetIsCheckEnabled(CheckBox chkIsEnabled, int visibleIndex);
        /// <summary>
        /// Looks up a named child control; used for the row checkbox and the header select-all box,
        /// and its result is cast to CheckBox.
        /// </summary>
        protected abstract Control FindControl(Control control, string controlName);
    }
}

/*
 * Replaces a RadGrid template column's text filter with a drop-down holding an empty entry, Sent
 * and Received. Choosing an entry posts back and fires the grid's filter command. The drop-down is
 * kept at index 0 of the filter cell, and the set and get overrides read it from there, so they
 * depend on that order.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using LANDETRO.Common.Localization;

namespace MEC.Reporting.UI
{
    public class MyCustomFilteringColumns : GridTemplateColumn
    {
        //Clear the default TextBox from the filtering cell 
        protected override void SetupFilterControls(TableCell cell)
        {
            base.SetupFilterControls(cell);
           cell.Controls.RemoveAt(0);
            DropDownList list = new DropDownList();
           list.ID = "list" + DataField;
            list.AutoPostBack = true;
            list.SelectedIndexChanged += new EventHandler(list_SelectedIndexChanged);
            cell.Controls.AddAt(0, list);
            // After the drop-down is inserted at index 0, index 1 holds the control that
            // originally followed the removed default TextBox, so this removes that second
            // original control.
            cell.Controls.RemoveAt(1);
            SimpleStrings s1 = new SimpleStrings();
            s1.BeginInit();

            // The empty item has the value "", which SetCurrentFilterValueToControl treats as no
            // filter; the other two carry the values Sent and Received whatever the localized text
            // is.
            list.Items.Add(new ListItem(""));           
                list.Items.Add(new ListItem(s1.GetString("/UserCommunicationReport_aspx.SentFilter"), "Sent"));
                list.Items.Add(new ListItem(s1.GetString("/UserCommunicationReport_aspx.ReceivedFilter"), "Received"));
           }

        private void list_SelectedIndexChanged(object sender, EventArgs e)
        {
            GridFilteringItem item = (sender as DropDownList).NamingContainer as GridFilteringItem;

            // Integer column types filter with EqualTo and all others with Contains; the Pair
            // carries the filter function and this column's UniqueName as the command argument.
            if ((DataType == Type.GetType("System.Int32")) ||
                       (DataType == Type.GetType("System.Int16")) ||
                       (DataType == Type.GetType("System.Int64")))
    {
        //Use EqualTo filter function by passing an extra value to the CommandArgument of the event
        item.FireCommandEvent(RadGrid.FilterCommandName, new Pair("EqualTo", UniqueName));
    }
    else
    {
        //Use Contains filter function by passing an extra value to the CommandArgument of the event
        item.FireCommandEvent(RadGrid.FilterCommandName, new Pair("Contains", UniqueName));
    }        }

        protected override void SetCurrentFilterValueToControl(TableCell cell)
        {
            base.SetCurrentFilterValueToControl(cell);

            DropDownList dropList = (DropDownList)(cell.Controls[0]);
                // An empty current filter leaves the list on its first, empty item; any other
                // value must match one of the item values.
                if (this.CurrentFilterValue != string.Empty)
            {
                dropList.SelectedValue = this.CurrentFilterValue;
            }
        }

        protected override string GetCurrentFilterValueFromControl(TableCell cell)
        {
            DropDownList dropList = (DropDownList)(cell.Controls[0]);
            return dropList.SelectedValue;
        }

        protected override string GetFilterDataField()
        {
            return this.DataField;
        }

        public override GridColumn Clone()
        {
            MyCustomFilteringColumns res = new MyCustomFilteringColumns();
            res.CopyBaseProperties(this);
            return res;
           
        }
    }

}

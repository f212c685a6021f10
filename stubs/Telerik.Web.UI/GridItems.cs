// Stand-in for the third-party ASP.NET AJAX control library's grid items, item collections,
// data keys and grid event arguments.
// What it really does: a grid item is a table row (<tr>) and a naming container; its cells are
// reached by column UniqueName; a data item keeps its data key values and its selected state in
// ViewState; a command raised inside an item (a button's CommandName, or FireCommandEvent) bubbles
// up to the grid as a GridCommandEventArgs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public enum GridItemType { Header, FilteringItem, Item, AlternatingItem, EditItem, SelectedItem, Pager, Footer, NoRecordsItem }

    public abstract class GridItem : TableRow, INamingContainer, IDataItemContainer
    {
        protected GridItem(GridTableView ownerTableView, int itemIndex, GridItemType itemType)
        {
            OwnerTableView = ownerTableView;
            ItemIndex = itemIndex;
            ItemType = itemType;
        }

        public GridTableView OwnerTableView { get; private set; }
        public int ItemIndex { get; private set; }
        public virtual GridItemType ItemType { get; private set; }
        public object DataItem { get; set; }
        public int DataSetIndex { get; internal set; }

        /// <summary>Row number as the page's code reads it: 2 per data item (item row and its hidden nested row), the first data item being 2.</summary>
        public virtual int RowIndex { get { return 0; } }

        public bool IsDataBound { get { return DataItem != null; } }

        public virtual bool Selected
        {
            get { object o = ViewState["_sel"]; return o != null && (bool)o; }
            set { ViewState["_sel"] = value; }
        }

        /// <summary>The cell of the column with this UniqueName.</summary>
        public TableCell this[string columnUniqueName]
        {
            get
            {
                List<GridColumn> cols = OwnerTableView.RenderColumnList;
                for (int i = 0; i < cols.Count && i < Cells.Count; i++)
                    if (cols[i].UniqueName == columnUniqueName) return Cells[i];
                throw new GridException("Cannot find a cell bound to column name '" + columnUniqueName + "'");
            }
        }

        public TableCell this[GridColumn column]
        {
            get
            {
                int i = OwnerTableView.RenderColumnList.IndexOf(column);
                if (i < 0 || i >= Cells.Count) throw new GridException("Cannot find a cell for the column");
                return Cells[i];
            }
        }

        /// <summary>Raises a command as if a button in this item had been clicked.</summary>
        public void FireCommandEvent(string commandName, object commandArgument)
        {
            RaiseBubbleEvent(this, new GridCommandEventArgs(this, this, new CommandEventArgs(commandName, commandArgument)));
        }

        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            if (args is GridCommandEventArgs) return false;
            CommandEventArgs ce = args as CommandEventArgs;
            if (ce == null) return false;
            RaiseBubbleEvent(this, new GridCommandEventArgs(this, source, ce));
            return true;
        }

        object IDataItemContainer.DataItem { get { return DataItem; } }
        int IDataItemContainer.DataItemIndex { get { return DataSetIndex; } }
        int IDataItemContainer.DisplayIndex { get { return ItemIndex; } }

        internal new StateBag ViewState { get { return base.ViewState; } }
    }

    public class GridEditableItem : GridItem
    {
        public GridEditableItem(GridTableView ownerTableView, int itemIndex, GridItemType itemType)
            : base(ownerTableView, itemIndex, itemType) { }

        public bool IsInEditMode { get; internal set; }

        public bool Edit
        {
            get { return IsInEditMode; }
            set { OwnerTableView.OwnerGrid.SetEditIndex(ItemIndex, value); }
        }

        public override int RowIndex { get { return 2 * (ItemIndex + 1); } }

        /// <summary>The values of the TextBoxes of bound columns in edit mode, by DataField.</summary>
        public void ExtractValues(IDictionary newValues)
        {
            foreach (GridColumn c in OwnerTableView.RenderColumnList)
            {
                if (!(c is GridBoundColumn) || c.ReadOnly) continue;
                TextBox tb = this[c].Controls.Count > 0 ? this[c].Controls[0] as TextBox : null;
                if (tb != null) newValues[c.DataField] = tb.Text;
            }
        }
    }

    public class GridDataItem : GridEditableItem
    {
        public GridDataItem(GridTableView ownerTableView, int itemIndex)
            : base(ownerTableView, itemIndex, itemIndex % 2 == 0 ? GridItemType.Item : GridItemType.AlternatingItem) { }

        internal Hashtable Keys
        {
            get { return ViewState["_k"] as Hashtable; }
            set { ViewState["_k"] = value; }
        }

        public object GetDataKeyValue(string keyName)
        {
            Hashtable k = Keys;
            return k == null ? null : k[keyName];
        }
    }

    public class GridHeaderItem : GridItem
    {
        public GridHeaderItem(GridTableView ownerTableView) : base(ownerTableView, -1, GridItemType.Header) { }
    }

    public class GridFilteringItem : GridItem
    {
        public GridFilteringItem(GridTableView ownerTableView) : base(ownerTableView, -1, GridItemType.FilteringItem) { }
        public override int RowIndex { get { return 1; } }
    }

    public class GridItemCollection : IEnumerable
    {
        protected readonly List<GridItem> List = new List<GridItem>();

        public GridItemCollection() { }
        internal GridItemCollection(IEnumerable<GridItem> items) { List.AddRange(items); }

        public int Count { get { return List.Count; } }
        public GridItem this[int index] { get { return List[index]; } }
        public IEnumerator GetEnumerator() { return List.GetEnumerator(); }
        internal void Add(GridItem item) { List.Add(item); }
    }

    public class GridDataItemCollection : GridItemCollection
    {
        internal GridDataItemCollection(IEnumerable<GridDataItem> items) { foreach (GridDataItem i in items) List.Add(i); }
        public new GridDataItem this[int index] { get { return (GridDataItem)List[index]; } }
    }

    /// <summary>The data key values of one item, by key name.</summary>
    [Serializable]
    public class DataKey : Hashtable
    {
        public DataKey() { }
        public DataKey(IDictionary values) : base(values) { }
        protected DataKey(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    public class GridDataKeyArray : IEnumerable
    {
        private readonly List<DataKey> _keys;
        internal GridDataKeyArray(List<DataKey> keys) { _keys = keys; }
        public DataKey this[int index] { get { return _keys[index]; } }
        public int Count { get { return _keys.Count; } }
        public IEnumerator GetEnumerator() { return _keys.GetEnumerator(); }
    }

    public enum GridSortOrder { None, Ascending, Descending }

    public class GridSortExpression
    {
        public string FieldName { get; set; }
        public GridSortOrder SortOrder { get; set; }
        public string SortOrderAsString() { return SortOrder == GridSortOrder.Descending ? "DESC" : "ASC"; }
        public override string ToString() { return FieldName + " " + SortOrderAsString(); }
    }

    public class GridSortExpressionCollection : IEnumerable
    {
        private readonly List<GridSortExpression> _list = new List<GridSortExpression>();
        public int Count { get { return _list.Count; } }
        public GridSortExpression this[int index] { get { return _list[index]; } }
        public void AddSortExpression(GridSortExpression e) { _list.Add(e); }
        public void Clear() { _list.Clear(); }
        public IEnumerator GetEnumerator() { return _list.GetEnumerator(); }
        public override string ToString()
        {
            List<string> s = new List<string>();
            foreach (GridSortExpression e in _list) s.Add(e.ToString());
            return string.Join(", ", s.ToArray());
        }
    }

    public class GridItemEventArgs : EventArgs
    {
        public GridItemEventArgs(GridItem item) { Item = item; }
        public GridItem Item { get; private set; }
        public bool Canceled { get; set; }
    }

    public delegate void GridItemEventHandler(object sender, GridItemEventArgs e);

    public enum GridRebindReason { InitialLoad, ExplicitRebind, PostBackEvent, PostbackViewStateNotPersisted }

    public class GridNeedDataSourceEventArgs : EventArgs
    {
        public GridNeedDataSourceEventArgs(GridRebindReason reason) { RebindReason = reason; }
        public GridRebindReason RebindReason { get; private set; }
        public bool IsFromDetailTable { get { return false; } }
    }

    public delegate void GridNeedDataSourceEventHandler(object sender, GridNeedDataSourceEventArgs e);

    public class GridCommandEventArgs : CommandEventArgs
    {
        public GridCommandEventArgs(GridItem item, object commandSource, CommandEventArgs originalArgs)
            : base(originalArgs)
        {
            Item = item;
            CommandSource = commandSource;
        }

        public GridItem Item { get; private set; }
        public object CommandSource { get; private set; }
        public bool Canceled { get; set; }
    }

    public delegate void GridCommandEventHandler(object sender, GridCommandEventArgs e);

    public class GridPageChangedEventArgs : GridCommandEventArgs
    {
        public GridPageChangedEventArgs(GridItem item, object commandSource, int newPageIndex)
            : base(item, commandSource, new CommandEventArgs(RadGrid.PageCommandName, newPageIndex.ToString()))
        {
            NewPageIndex = newPageIndex;
        }

        public int NewPageIndex { get; private set; }
    }

    public delegate void GridPageChangedEventHandler(object sender, GridPageChangedEventArgs e);

    public class GridSortCommandEventArgs : GridCommandEventArgs
    {
        public GridSortCommandEventArgs(GridItem item, object commandSource, string sortExpression, GridSortOrder newOrder)
            : base(item, commandSource, new CommandEventArgs(RadGrid.SortCommandName, sortExpression))
        {
            SortExpression = sortExpression;
            NewSortOrder = newOrder;
        }

        public string SortExpression { get; private set; }
        public GridSortOrder NewSortOrder { get; private set; }
    }

    public delegate void GridSortCommandEventHandler(object sender, GridSortCommandEventArgs e);
}

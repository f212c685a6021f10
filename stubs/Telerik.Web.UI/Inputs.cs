// Stand-in for the third-party ASP.NET AJAX control library's input controls: combo box, list box,
// date/date-time pickers and numeric text box.
// What they really do: RadComboBox renders a <select> (its items kept in ViewState, the chosen one
// read back on postback); RadListBox renders a multi-line <select> and posts back the options a
// page's script added or removed; RadDatePicker and
// RadDateTimePicker render an <input type="date"> / <input type="datetime-local"> and parse the
// posted value into SelectedDate; RadNumericTextBox renders an <input type="number"> and parses
// the posted value into Value, brought within MinValue..MaxValue (the browser is given no range, so
// a value out of it never stops the form). Popup-button tooltips and similar settings are plain properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class ListItemBase : ControlItem
    {
        public bool Selected { get; set; }
        public object DataItem { get; internal set; }
    }

    /// <summary>
    /// The item collections of the controls: a list the page parser fills through IList.Add.
    /// Add, Insert and RemoveAt are where a collection ties an item to its control.
    /// </summary>
    public class ControlItemList<T> : IList where T : class
    {
        protected readonly List<T> List = new List<T>();

        public T this[int index] { get { return List[index]; } }
        public int Count { get { return List.Count; } }
        public virtual void Add(T item) { List.Add(item); }
        public virtual void Insert(int index, T item) { List.Insert(index, item); }
        public virtual void RemoveAt(int index) { List.RemoveAt(index); }
        public void Clear() { List.Clear(); }
        public bool Contains(T item) { return List.Contains(item); }
        public int IndexOf(T item) { return List.IndexOf(item); }

        public void Remove(T item)
        {
            int i = List.IndexOf(item);
            if (i >= 0) RemoveAt(i);
        }

        public IEnumerator GetEnumerator() { return List.GetEnumerator(); }

        int IList.Add(object value) { Add((T)value); return List.Count - 1; }
        bool IList.Contains(object value) { return value is T && Contains((T)value); }
        int IList.IndexOf(object value) { return value is T ? IndexOf((T)value) : -1; }
        void IList.Insert(int index, object value) { Insert(index, (T)value); }
        void IList.Remove(object value) { if (value is T) Remove((T)value); }
        object IList.this[int index] { get { return List[index]; } set { List[index] = (T)value; } }
        bool IList.IsFixedSize { get { return false; } }
        bool IList.IsReadOnly { get { return false; } }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)List).CopyTo(array, index); }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return this; } }
    }

    public class ListItemCollectionBase<T> : ControlItemList<T> where T : ListItemBase
    {
        public T FindItemByValue(string value)
        {
            foreach (T i in List) if (i.Value == value) return i;
            return null;
        }

        public T FindItemByText(string text)
        {
            foreach (T i in List) if (i.Text == text) return i;
            return null;
        }

        internal object Save()
        {
            ArrayList a = new ArrayList();
            foreach (T i in List) a.Add(new object[] { i.Text, i.Value, i.Selected, i.Enabled, i.Visible });
            return a;
        }

        internal void Load(object state, Func<T> create)
        {
            ArrayList a = state as ArrayList;
            if (a == null) return;
            List.Clear();
            foreach (object[] o in a)
            {
                T i = create();
                i.Text = (string)o[0]; i.Value = (string)o[1]; i.Selected = (bool)o[2]; i.Enabled = (bool)o[3]; i.Visible = (bool)o[4];
                List.Add(i);
            }
        }
    }

    /// <summary>Base of the list controls: items kept in ViewState, data binding to text/value fields.</summary>
    [ParseChildren(true, "Items")]
    [PersistChildren(false)]
    public abstract class RadListControlBase<T> : WebControl, IPostBackDataHandler where T : ListItemBase, new()
    {
        private readonly ListItemCollectionBase<T> _items = new ListItemCollectionBase<T>();

        protected RadListControlBase() : base(HtmlTextWriterTag.Select) { }

        [PersistenceMode(PersistenceMode.InnerDefaultProperty)]
        public ListItemCollectionBase<T> Items { get { return _items; } }

        public object DataSource { get; set; }
        public string DataTextField { get; set; }
        public string DataValueField { get; set; }
        public bool AutoPostBack { get; set; }
        public string Skin { get; set; }
        public event EventHandler SelectedIndexChanged;

        public T FindItemByValue(string value) { return _items.FindItemByValue(value); }
        public T FindItemByText(string text) { return _items.FindItemByText(text); }

        public int SelectedIndex
        {
            get { for (int i = 0; i < _items.Count; i++) if (_items[i].Selected) return i; return -1; }
            set { for (int i = 0; i < _items.Count; i++) _items[i].Selected = i == value; }
        }

        public T SelectedItem { get { int i = SelectedIndex; return i < 0 ? null : _items[i]; } }

        public virtual string SelectedValue
        {
            get { T i = SelectedItem; return i == null ? "" : i.Value; }
            set { for (int i = 0; i < _items.Count; i++) _items[i].Selected = _items[i].Value == value; }
        }

        public override void DataBind()
        {
            OnDataBinding(EventArgs.Empty);
            IEnumerable src = DataSource is IListSource ? ((IListSource)DataSource).GetList() : DataSource as IEnumerable;
            if (src == null) return;
            _items.Clear();
            foreach (object o in src)
            {
                T item = new T();
                item.Text = string.IsNullOrEmpty(DataTextField) ? Convert.ToString(o) : Convert.ToString(DataBinder.Eval(o, DataTextField));
                item.Value = string.IsNullOrEmpty(DataValueField) ? item.Text : Convert.ToString(DataBinder.Eval(o, DataValueField));
                item.DataItem = o;
                _items.Add(item);
            }
            OnItemsBound();
        }

        protected virtual void OnItemsBound() { }

        protected override object SaveViewState() { return new Pair(base.SaveViewState(), _items.Save()); }

        protected override void LoadViewState(object savedState)
        {
            Pair p = savedState as Pair;
            if (p == null) { base.LoadViewState(savedState); return; }
            base.LoadViewState(p.First);
            _items.Load(p.Second, () => new T());
        }

        protected virtual bool Multiple { get { return false; } }

        public virtual bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            // A single-choice <select> always posts its value; nothing posted means it was not in the form.
            if (postCollection[postDataKey] == null && !Multiple) return false;
            string[] values = postCollection.GetValues(postDataKey) ?? new string[0];
            bool changed = false;
            foreach (T i in _items)
            {
                bool sel = Array.IndexOf(values, i.Value) >= 0 && (Multiple || !changedSingle(values, i));
                if (i.Selected != sel) { i.Selected = sel; changed = true; }
            }
            return changed;
        }

        private bool changedSingle(string[] values, T item)
        {
            // single selection: only the first item with the posted value
            foreach (T i in _items) if (Array.IndexOf(values, i.Value) >= 0) return i != item;
            return false;
        }

        public void RaisePostDataChangedEvent() { if (SelectedIndexChanged != null) SelectedIndexChanged(this, EventArgs.Empty); }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null && IsEnabled) Page.RegisterRequiresPostBack(this);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            if (Multiple) writer.AddAttribute("multiple", "multiple");
            if (AutoPostBack && Page != null) writer.AddAttribute(HtmlTextWriterAttribute.Onchange, Page.ClientScript.GetPostBackEventReference(this, ""));
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (T i in _items)
            {
                if (!i.Visible) continue;
                writer.AddAttribute(HtmlTextWriterAttribute.Value, i.Value);
                if (i.Selected) writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
                if (!i.Enabled) writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
                writer.RenderBeginTag(HtmlTextWriterTag.Option);
                writer.WriteEncodedText(i.Text);
                writer.RenderEndTag();
            }
        }
    }

    public class RadComboBoxItem : ListItemBase
    {
        public RadComboBoxItem() { }
        public RadComboBoxItem(string text) { Text = text; Value = text; }
        public RadComboBoxItem(string text, string value) { Text = text; Value = value; }
    }

    public class RadComboBox : RadListControlBase<RadComboBoxItem>
    {
        public bool AllowCustomText { get; set; }
        public bool MarkFirstMatch { get; set; }
        public string EmptyMessage { get; set; }
        public bool EnableLoadOnDemand { get; set; }

        /// <summary>The text of the chosen item (setting it chooses the item with that text).</summary>
        public string Text
        {
            get { RadComboBoxItem i = SelectedItem; return i == null ? "" : i.Text; }
            set { RadComboBoxItem f = FindItemByText(value); SelectedIndex = f == null ? -1 : Items.IndexOf(f); }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Client object: enable()/disable(), get_value(), get_text().
            ClientObjects.Register(this, "{_e:function(){return document.getElementById('" + ClientID + "');}," +
                "enable:function(){this._e().disabled=false;},disable:function(){this._e().disabled=true;}," +
                "get_value:function(){return this._e().value;},get_text:function(){var s=this._e();return s.selectedIndex<0?'':s.options[s.selectedIndex].text;}}");
        }

        // A combo box always shows one item: the first when nothing was chosen.
        protected override void OnItemsBound() { if (SelectedIndex < 0 && Items.Count > 0) Items[0].Selected = true; }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (SelectedIndex < 0 && Items.Count > 0) Items[0].Selected = true;
            base.RenderContents(writer);
        }
    }

    public class RadListBoxItem : ListItemBase
    {
        public RadListBoxItem() { }
        public RadListBoxItem(string text) { Text = text; Value = text; }
        public RadListBoxItem(string text, string value) { Text = text; Value = value; }
        public bool Checked { get; set; }
    }

    public class RadListBox : RadListControlBase<RadListBoxItem>
    {
        public string SelectionMode { get; set; }
        public bool AllowDelete { get; set; }
        public bool AllowReorder { get; set; }
        public bool CheckBoxes { get; set; }
        protected override bool Multiple { get { return SelectionMode == "Multiple"; } }

        public IList<RadListBoxItem> SelectedItems
        {
            get { List<RadListBoxItem> l = new List<RadListBoxItem>(); foreach (RadListBoxItem i in Items) if (i.Selected) l.Add(i); return l; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Size, Math.Max(4, Math.Min(Items.Count, 12)).ToString());
            base.AddAttributesToRender(writer);
        }

        // Items a page's script adds to or removes from the <select> are posted back: the form's submit writes the
        // options (value TAB text, one a line) into a hidden field, which LoadPostData turns into the items.
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null) Page.ClientScript.RegisterOnSubmitStatement(GetType(), ClientID, "var s = document.getElementById('" + ClientID
                + "'), h = document.getElementById('" + ClientID + "_items'); if (s && h) { h.value = ''; for (var i = 0; i < s.options.length; i++) h.value += s.options[i].value + '\\t' + s.options[i].text + '\\n'; }");
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            string items = "";
            foreach (RadListBoxItem i in Items) items += i.Value + "\t" + i.Text + "\n";
            writer.Write("<input type=\"hidden\" id=\"" + ClientID + "_items\" name=\"" + UniqueID + "_items\" value=\"" + System.Web.HttpUtility.HtmlAttributeEncode(items) + "\" />");
        }

        public override bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey + "_items"];
            if (posted != null)
            {
                List<RadListBoxItem> old = new List<RadListBoxItem>();
                foreach (RadListBoxItem i in Items) old.Add(i);
                Items.Clear();
                foreach (string line in posted.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] vt = line.Split('\t');
                    RadListBoxItem item = old.Find(i => i.Value == vt[0] && i.Text == vt[1]) ?? new RadListBoxItem(vt[1], vt[0]);
                    old.Remove(item);
                    Items.Add(item);
                }
            }
            return base.LoadPostData(postDataKey, postCollection);
        }
    }

    /// <summary>A popup button's settings (appearance only).</summary>
    public class DatePickingPopupButton
    {
        public string ToolTip { get; set; }
        public bool Visible { get; set; } = true;
        public string ImageUrl { get; set; }
    }

    public class RadTimeView
    {
        public string HeaderText { get; set; }
        public string Interval { get; set; }
        public int Columns { get; set; }
    }

    /// <summary>Date picker: an &lt;input type="date"&gt; whose posted value becomes SelectedDate.</summary>
    public class RadDatePicker : WebControl, IPostBackDataHandler
    {
        private readonly DatePickingPopupButton _datePopup = new DatePickingPopupButton();

        public RadDatePicker() : base(HtmlTextWriterTag.Input) { }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public DatePickingPopupButton DatePopupButton { get { return _datePopup; } }

        public DateTime? SelectedDate
        {
            get { return (DateTime?)ViewState["SelectedDate"]; }
            set
            {
                if (value.HasValue && (value.Value < MinDate || value.Value > MaxDate)) throw new ArgumentOutOfRangeException("SelectedDate");
                ViewState["SelectedDate"] = value;
            }
        }

        public DateTime? DbSelectedDate { get { return SelectedDate; } set { SelectedDate = value; } }

        public DateTime MinDate
        {
            get { object o = ViewState["MinDate"]; return o == null ? new DateTime(1980, 1, 1) : (DateTime)o; }
            set { ViewState["MinDate"] = value; }
        }

        public DateTime MaxDate
        {
            get { object o = ViewState["MaxDate"]; return o == null ? new DateTime(2099, 12, 31) : (DateTime)o; }
            set { ViewState["MaxDate"] = value; }
        }

        public bool AutoPostBack { get; set; }
        public string Skin { get; set; }
        public string Culture { get; set; }
        public event EventHandler SelectedDateChanged;

        protected virtual string InputType { get { return "date"; } }
        protected virtual string Format { get { return "yyyy-MM-dd"; } }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string v = postCollection[postDataKey];
            if (v == null) return false;
            DateTime? old = SelectedDate;
            DateTime d;
            DateTime? nd = null;
            if (v.Length > 0 && DateTime.TryParse(v, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) && d >= MinDate && d <= MaxDate) nd = d;
            else if (v.Length > 0) return false;
            SelectedDate = nd;
            return old != nd;
        }

        public void RaisePostDataChangedEvent() { if (SelectedDateChanged != null) SelectedDateChanged(this, EventArgs.Empty); }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, InputType);
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, SelectedDate.HasValue ? SelectedDate.Value.ToString(Format, CultureInfo.InvariantCulture) : "");
            writer.AddAttribute("min", MinDate.ToString(Format, CultureInfo.InvariantCulture));
            writer.AddAttribute("max", MaxDate.ToString(Format, CultureInfo.InvariantCulture));
            if (!string.IsNullOrEmpty(DatePopupButton.ToolTip)) writer.AddAttribute(HtmlTextWriterAttribute.Title, DatePopupButton.ToolTip);
            if (AutoPostBack && Page != null) writer.AddAttribute(HtmlTextWriterAttribute.Onchange, Page.ClientScript.GetPostBackEventReference(this, ""));
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer) { }
    }

    /// <summary>Date and time picker: an &lt;input type="datetime-local"&gt;.</summary>
    public class RadDateTimePicker : RadDatePicker
    {
        private readonly DatePickingPopupButton _timePopup = new DatePickingPopupButton();
        private readonly RadTimeView _timeView = new RadTimeView();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public DatePickingPopupButton TimePopupButton { get { return _timePopup; } }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RadTimeView TimeView { get { return _timeView; } }

        protected override string InputType { get { return "datetime-local"; } }
        protected override string Format { get { return "yyyy-MM-ddTHH:mm"; } }
    }

    /// <summary>Numeric text box: an &lt;input type="number"&gt; whose posted value becomes Value.</summary>
    public class RadNumericTextBox : WebControl, IPostBackDataHandler
    {
        public RadNumericTextBox() : base(HtmlTextWriterTag.Input) { }

        public double? Value
        {
            get { return (double?)ViewState["Value"]; }
            set { ViewState["Value"] = value; }
        }

        public string Text
        {
            get { return Value.HasValue ? Value.Value.ToString(CultureInfo.InvariantCulture) : ""; }
            set { double d; Value = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : (double?)null; }
        }

        public double MinValue { get { object o = ViewState["Min"]; return o == null ? double.MinValue : (double)o; } set { ViewState["Min"] = value; } }
        public double MaxValue { get { object o = ViewState["Max"]; return o == null ? double.MaxValue : (double)o; } set { ViewState["Max"] = value; } }
        public bool AutoPostBack { get; set; }
        public string Skin { get; set; }
        public object NumberFormat { get; } = new NumericFormat();
        public event EventHandler TextChanged;

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string v = postCollection[postDataKey];
            if (v == null) return false;
            double? old = Value;
            double d;
            if (v.Trim().Length == 0) Value = null;
            else if (double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) Value = Math.Min(MaxValue, Math.Max(MinValue, d));
            return old != Value;
        }

        public void RaisePostDataChangedEvent() { if (TextChanged != null) TextChanged(this, EventArgs.Empty); }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "number");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
            writer.AddAttribute("step", "any");
            if (AutoPostBack && Page != null) writer.AddAttribute(HtmlTextWriterAttribute.Onchange, Page.ClientScript.GetPostBackEventReference(this, ""));
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer) { }
    }

    public class NumericFormat
    {
        public int DecimalDigits { get; set; }
        public string GroupSeparator { get; set; }
    }
}

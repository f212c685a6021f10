// Stand-in for the third-party ASP.NET AJAX control library's tab strip and multi-page controls.
// What it really does: RadTabStrip renders its tabs as a row of links. With a MultiPage (that renders
// every view) and no AutoPostBack, clicking one switches in the browser: the tab is marked, the
// RadPageView of the same index (or the tab's PageViewID) is shown and the others hidden, and the
// tab's index goes into a hidden field, from which the next postback selects that tab and view.
// Otherwise clicking one posts back (__doPostBack with the tab index) and selects them on the server.
// RadMultiPage renders every RadPageView (the unselected ones hidden with display:none, so their form
// fields still post back). Tabs, selection and the page views that code removed are kept in ViewState.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>Base of the items of item controls (tabs): text, value and visibility.</summary>
    public abstract class ControlItem
    {
        private string _text = "";
        private string _value = "";
        private bool _visible = true;
        private bool _enabled = true;

        public string Text { get { return _text; } set { _text = value ?? ""; } }
        public string Value { get { return _value; } set { _value = value ?? ""; } }
        public bool Visible { get { return _visible; } set { _visible = value; } }
        public bool Enabled { get { return _enabled; } set { _enabled = value; } }
        public string ToolTip { get; set; }
        public string CssClass { get; set; }
        public string ImageUrl { get; set; }
        public string NavigateUrl { get; set; }
        public string Target { get; set; }
    }

    public class RadTab : ControlItem
    {
        internal RadTabStrip Owner;

        public RadTab() { }
        public RadTab(string text) { Text = text; }
        public RadTab(string text, string value) { Text = text; Value = value; }

        public string PageViewID { get; set; }
        public string SelectedCssClass { get; set; }

        public int Index { get { return Owner == null ? -1 : Owner.Tabs.IndexOf(this); } }

        public bool Selected
        {
            get { return Owner != null && Owner.SelectedIndex == Index; }
            set
            {
                if (Owner == null) return;
                if (value) Owner.SelectedIndex = Index;
                else if (Selected) Owner.SelectedIndex = -1;
            }
        }

        public void SelectParents() { Selected = true; }
    }

    public class RadTabCollection : ControlItemList<RadTab>
    {
        private readonly RadTabStrip _owner;

        public RadTabCollection(RadTabStrip owner) { _owner = owner; }

        public override void Add(RadTab tab) { tab.Owner = _owner; base.Add(tab); }
        public override void Insert(int index, RadTab tab) { tab.Owner = _owner; base.Insert(index, tab); }

        public override void RemoveAt(int index)
        {
            int sel = _owner.SelectedIndex;
            List[index].Owner = null;
            base.RemoveAt(index);
            if (sel == index) _owner.SelectedIndex = List.Count > 0 ? 0 : -1;
            else if (sel > index) _owner.SelectedIndex = sel - 1;
        }

        public RadTab FindTabByValue(string value) { return FindTabByValue(value, false); }

        // No tab holds sub-tabs here, so the deep search is the same as the flat one.
        public RadTab FindTabByValue(string value, bool allLevels)
        {
            foreach (RadTab t in List) if (t.Value == value) return t;
            return null;
        }

        public RadTab FindTabByText(string text)
        {
            foreach (RadTab t in List) if (t.Text == text) return t;
            return null;
        }
    }

    public enum TabStripAlign { Left, Center, Right, Justify }

    public class RadTabStripEventArgs : EventArgs
    {
        public RadTabStripEventArgs(RadTab tab) { Tab = tab; }
        public RadTab Tab { get; private set; }
    }

    public delegate void RadTabStripEventHandler(object sender, RadTabStripEventArgs e);

    [ParseChildren(true)]
    [PersistChildren(false)]
    public class RadTabStrip : WebControl, IPostBackEventHandler, IPostBackDataHandler
    {
        private RadTabCollection _tabs;

        public RadTabStrip() : base(HtmlTextWriterTag.Div) { }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RadTabCollection Tabs { get { return _tabs ?? (_tabs = new RadTabCollection(this)); } }

        public string MultiPageID
        {
            get { return (string)ViewState["MultiPageID"] ?? ""; }
            set { ViewState["MultiPageID"] = value; }
        }

        /// <summary>The RadMultiPage named by MultiPageID, looked up from this strip's naming containers.</summary>
        public RadMultiPage MultiPage
        {
            get
            {
                if (string.IsNullOrEmpty(MultiPageID)) return null;
                for (Control c = NamingContainer; c != null; c = c.NamingContainer)
                {
                    RadMultiPage mp = c.FindControl(MultiPageID) as RadMultiPage;
                    if (mp != null) return mp;
                }
                return Page == null ? null : Page.FindControl(MultiPageID) as RadMultiPage;
            }
        }

        public int SelectedIndex
        {
            get { object o = ViewState["SelectedIndex"]; return o == null ? -1 : (int)o; }
            set { ViewState["SelectedIndex"] = value; }
        }

        public RadTab SelectedTab
        {
            get { int i = SelectedIndex; return i >= 0 && i < Tabs.Count ? Tabs[i] : null; }
        }

        public RadTab FindTabByValue(string value) { return Tabs.FindTabByValue(value); }
        public RadTab FindTabByValue(string value, bool allLevels) { return Tabs.FindTabByValue(value, allLevels); }
        public RadTab FindTabByText(string text) { return Tabs.FindTabByText(text); }

        // Appearance only.
        public TabStripAlign Align { get; set; }
        public string Skin { get; set; }
        public bool EnableEmbeddedSkins { get; set; }
        public string Orientation { get; set; }
        public bool CausesValidation { get; set; }
        public bool AutoPostBack { get; set; }
        public string OnClientTabSelected { get; set; }
        public string OnClientTabSelecting { get; set; }

        public event RadTabStripEventHandler TabClick;

        /// <summary>Selects the tab and the page view of the same index (or the one named by the tab's PageViewID).</summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            int i;
            if (!int.TryParse(eventArgument, out i) || !Select(i)) return;
            if (TabClick != null) TabClick(this, new RadTabStripEventArgs(Tabs[i]));
        }

        /// <summary>The tab chosen in the browser (the hidden field named after the strip) is selected as a click's postback selects it.</summary>
        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            int i;
            if (int.TryParse(postCollection[postDataKey], out i) && i != SelectedIndex) Select(i);
            return false;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent() { }

        private bool Select(int i)
        {
            if (i < 0 || i >= Tabs.Count || !Tabs[i].Enabled || !Enabled) return false;
            SelectedIndex = i;
            RadMultiPage mp = MultiPage;
            RadPageView pv = ViewOf(mp, i);
            if (pv != null) mp.SelectedIndex = mp.PageViews.IndexOf(pv);
            return true;
        }

        private RadPageView ViewOf(RadMultiPage mp, int i)
        {
            if (mp == null) return null;
            RadPageView pv = string.IsNullOrEmpty(Tabs[i].PageViewID) ? null : mp.FindPageViewByID(Tabs[i].PageViewID);
            return pv ?? (i < mp.PageViews.Count ? mp.PageViews[i] : null);
        }

        /// <summary>The multi-page whose views this strip switches in the browser, or null when a tab click posts back.</summary>
        private RadMultiPage ClientMultiPage
        {
            get { RadMultiPage mp = AutoPostBack ? null : MultiPage; return mp == null || mp.RenderSelectedPageOnly ? null : mp; }
        }

        protected override object SaveViewState()
        {
            ArrayList tabs = new ArrayList();
            foreach (RadTab t in Tabs)
                tabs.Add(new object[] { t.Text, t.Value, t.Visible, t.Enabled, t.NavigateUrl, t.PageViewID, t.ImageUrl });
            return new Pair(base.SaveViewState(), tabs);
        }

        protected override void LoadViewState(object savedState)
        {
            Pair p = savedState as Pair;
            if (p == null) { base.LoadViewState(savedState); return; }
            base.LoadViewState(p.First);
            ArrayList tabs = p.Second as ArrayList;
            if (tabs == null) return;
            Tabs.Clear();
            foreach (object[] a in tabs)
                Tabs.Add(new RadTab((string)a[0], (string)a[1]) { Visible = (bool)a[2], Enabled = (bool)a[3], NavigateUrl = (string)a[4], PageViewID = (string)a[5], ImageUrl = (string)a[6] });
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page == null) return;
            Page.ClientScript.GetPostBackEventReference(this, "");
            if (ClientMultiPage != null) Page.ClientScript.RegisterClientScriptBlock(typeof(RadTabStrip), "tabselect",
                "function __tabStripSelect(link,index,viewId){var strip=link.parentNode.parentNode.parentNode,links=strip.getElementsByTagName('a');" +
                "for(var i=0;i<links.length;i++){var on=links[i]==link;links[i].className=on?'rtsLink rtsSelected':'rtsLink';" +
                "links[i].parentNode.className=on?'rtsLI rtsSelected':'rtsLI';links[i].style.fontWeight=on?'bold':'';}" +
                "strip.getElementsByTagName('input')[0].value=index;var view=viewId&&document.getElementById(viewId);" +
                "if(view)for(var v=view.parentNode.firstElementChild;v;v=v.nextElementSibling)v.style.display=v==view?'':'none';return false;}", true);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            if (Align == TabStripAlign.Right) writer.AddStyleAttribute("text-align", "right");
            else if (Align == TabStripAlign.Center) writer.AddStyleAttribute("text-align", "center");
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            RadMultiPage mp = ClientMultiPage;
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "rtsUL");
            writer.AddStyleAttribute("list-style", "none");
            writer.AddStyleAttribute("margin", "0");
            writer.AddStyleAttribute("padding", "0");
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            for (int i = 0; i < Tabs.Count; i++)
            {
                RadTab t = Tabs[i];
                if (!t.Visible) continue;
                bool selected = i == SelectedIndex;
                writer.AddAttribute(HtmlTextWriterAttribute.Class, selected ? "rtsLI rtsSelected" : "rtsLI");
                writer.AddStyleAttribute("display", "inline-block");
                writer.AddStyleAttribute("margin-right", "2px");
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                bool clickable = string.IsNullOrEmpty(t.NavigateUrl) && Enabled && t.Enabled && Page != null;
                string href = !string.IsNullOrEmpty(t.NavigateUrl) ? ResolveUrl(t.NavigateUrl)
                    : (clickable ? (mp != null ? "#" : Page.ClientScript.GetPostBackClientHyperlink(this, i.ToString())) : null);
                if (clickable && mp != null)
                {
                    RadPageView view = ViewOf(mp, i);
                    writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "return __tabStripSelect(this," + i + ",'" + (view == null ? "" : view.ClientID) + "');");
                }
                if (href != null) writer.AddAttribute(HtmlTextWriterAttribute.Href, href);
                if (!string.IsNullOrEmpty(t.Target)) writer.AddAttribute(HtmlTextWriterAttribute.Target, t.Target);
                if (!string.IsNullOrEmpty(t.ToolTip)) writer.AddAttribute(HtmlTextWriterAttribute.Title, t.ToolTip);
                writer.AddAttribute(HtmlTextWriterAttribute.Class, selected ? "rtsLink rtsSelected" : "rtsLink");
                if (selected) writer.AddStyleAttribute("font-weight", "bold");
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.Write(t.Text);
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
            if (mp == null) return;
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_ClientState");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, SelectedIndex.ToString());
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
        }
    }

    public class RadPageViewCollection : IEnumerable
    {
        private readonly RadMultiPage _owner;
        internal RadPageViewCollection(RadMultiPage owner) { _owner = owner; }

        private List<RadPageView> Views
        {
            get
            {
                List<RadPageView> l = new List<RadPageView>();
                foreach (Control c in _owner.Controls) { RadPageView pv = c as RadPageView; if (pv != null) l.Add(pv); }
                return l;
            }
        }

        public int Count { get { return Views.Count; } }
        public RadPageView this[int index] { get { return Views[index]; } }
        public int IndexOf(RadPageView view) { return Views.IndexOf(view); }
        public void Add(RadPageView view) { _owner.Controls.Add(view); }
        public void Remove(RadPageView view)
        {
            int i = IndexOf(view);
            if (i < 0) return;
            _owner.Controls.Remove(view);
            _owner.Removed = (_owner.Removed == null ? "" : _owner.Removed + ",") + view.ID;
            if (_owner.SelectedIndex > i) _owner.SelectedIndex--;
        }
        public IEnumerator GetEnumerator() { return Views.GetEnumerator(); }
    }

    [ParseChildren(false)]
    [PersistChildren(true)]
    public class RadMultiPage : WebControl
    {
        private RadPageViewCollection _views;

        public RadMultiPage() : base(HtmlTextWriterTag.Div) { }

        public RadPageViewCollection PageViews { get { return _views ?? (_views = new RadPageViewCollection(this)); } }

        public int SelectedIndex
        {
            get { object o = ViewState["SelectedIndex"]; return o == null ? -1 : (int)o; }
            set { ViewState["SelectedIndex"] = value; }
        }

        public RadPageView SelectedPageView
        {
            get { int i = SelectedIndex; return i >= 0 && i < PageViews.Count ? PageViews[i] : null; }
        }

        public RadPageView FindPageViewByID(string id)
        {
            foreach (RadPageView pv in PageViews) if (pv.ID == id) return pv;
            return null;
        }

        public bool RenderSelectedPageOnly { get; set; }
        public string Skin { get; set; }

        /// <summary>The ids of the page views that code removed, kept in ViewState as the strip keeps its tabs.</summary>
        internal string Removed
        {
            get { return (string)ViewState["Removed"]; }
            set { ViewState["Removed"] = value; }
        }

        // A page removes page views on its first request only: on a postback they are removed again before the
        // children's view state is loaded, so the view state meets the tree it was saved from.
        protected override void LoadViewState(object savedState)
        {
            base.LoadViewState(savedState);
            if (Removed == null) return;
            foreach (string id in Removed.Split(','))
            {
                RadPageView pv = FindPageViewByID(id);
                if (pv != null) Controls.Remove(pv);
            }
        }

        protected override void AddParsedSubObject(object obj)
        {
            if (obj is LiteralControl) return;
            base.AddParsedSubObject(obj);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            int sel = SelectedIndex;
            int i = 0;
            foreach (Control c in Controls)
            {
                RadPageView pv = c as RadPageView;
                if (pv != null)
                {
                    pv.IsSelected = i == sel;
                    i++;
                    if (!pv.IsSelected && RenderSelectedPageOnly) continue;
                }
                c.RenderControl(writer);
            }
        }
    }

    [ParseChildren(false)]
    [PersistChildren(true)]
    public class RadPageView : WebControl
    {
        internal bool IsSelected;

        public RadPageView() : base(HtmlTextWriterTag.Div) { }

        public bool Selected
        {
            get { RadMultiPage mp = Parent as RadMultiPage; return mp != null && mp.SelectedPageView == this; }
            set { RadMultiPage mp = Parent as RadMultiPage; if (mp != null && value) mp.SelectedIndex = mp.PageViews.IndexOf(this); }
        }

        public int Index { get { RadMultiPage mp = Parent as RadMultiPage; return mp == null ? -1 : mp.PageViews.IndexOf(this); } }

        public RadMultiPage MultiPage { get { return Parent as RadMultiPage; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            if (!IsSelected) writer.AddStyleAttribute("display", "none");
        }
    }
}

// Stand-in for the third-party ASP.NET AJAX control library's window manager/window, splitter,
// tree view and panel bar.
// What they really do: RadWindowManager.RadAlert shows the text in the browser's alert box (a
// startup script) and defines radalert(); RadWindow renders its content in a <div> shown when
// VisibleOnPageLoad is set (or a NavigateUrl in an <iframe>); RadSplitter/RadPane render their
// panes side by side as <div>s (RadSplitBar is a thin divider); RadTreeView.LoadXml builds nodes
// from <Tree><Node Text Value NavigateUrl ImageUrl Target ...> and renders them as nested lists
// of links (the XML is kept in ViewState), a node without NavigateUrl calling OnClientNodeClicked
// with an args object whose get_node() answers its Value and Text; RadPanelBar renders each item's header and its
// ContentTemplate, the header toggling the content.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace Telerik.Web.UI
{
    [ParseChildren(true)]
    [PersistChildren(false)]
    public class RadWindowManager : WebControl
    {
        private readonly List<RadWindow> _windows = new List<RadWindow>();
        private readonly List<string> _alerts = new List<string>();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<RadWindow> Windows { get { return _windows; } }

        public string Skin { get; set; }
        public bool VisibleStatusbar { get; set; }
        public bool Modal { get; set; }

        /// <summary>Shows text (title above it) in an alert box when the page is loaded; the callback function, if any, is called after.</summary>
        public void RadAlert(string text, int? width, int? height, string title, string callBackFn)
        {
            string msg = string.IsNullOrEmpty(title) ? text : title + "\n\n" + text;
            _alerts.Add("alert(" + HttpUtility.JavaScriptStringEncode(StripTags(msg), true) + ");" +
                (string.IsNullOrEmpty(callBackFn) ? "" : "if(typeof(" + callBackFn + ")=='function')" + callBackFn + "(true);"));
        }

        public void RadConfirm(string text, string callBackFn, int? width, int? height, object callerObj, string title)
        {
            _alerts.Add("var __r=confirm(" + HttpUtility.JavaScriptStringEncode(StripTags(text), true) + ");" +
                (string.IsNullOrEmpty(callBackFn) ? "" : callBackFn + "(__r);"));
        }

        private static string StripTags(string s)
        {
            return System.Text.RegularExpressions.Regex.Replace((s ?? "").Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n"), "<[^>]*>", "");
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page == null) return;
            Page.ClientScript.RegisterClientScriptBlock(typeof(RadWindowManager), "radalert",
                "function radalert(t,w,h,title,cb){alert(((title?title+'\\n\\n':'')+t).replace(/<br\\s*\\/?>/gi,'\\n').replace(/<[^>]*>/g,''));if(typeof(cb)=='function')cb(true);}" +
                "function radconfirm(t,cb){var r=confirm(t.replace(/<[^>]*>/g,''));if(typeof(cb)=='function')cb(r);}", true);
            if (_alerts.Count > 0)
                Page.ClientScript.RegisterStartupScript(typeof(RadWindowManager), "alerts" + ClientID,
                    "window.setTimeout(function(){" + string.Join("", _alerts.ToArray()) + "},0);", true);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            foreach (RadWindow w in _windows) w.RenderControl(writer);
        }
    }

    [ParseChildren(true)]
    [PersistChildren(false)]
    public class RadWindow : WebControl, INamingContainer
    {
        private readonly PlaceHolder _content = new PlaceHolder();

        public RadWindow() : base(HtmlTextWriterTag.Div) { }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateInstance(TemplateInstance.Single), Browsable(false)]
        public ITemplate ContentTemplate { get; set; }

        public Control ContentContainer { get { EnsureChildControls(); return _content; } }

        public bool VisibleOnPageLoad { get { object o = ViewState["VOPL"]; return o != null && (bool)o; } set { ViewState["VOPL"] = value; } }
        public string NavigateUrl { get; set; }
        public string Title { get; set; }
        public bool ShowContentDuringLoad { get; set; }
        public bool Modal { get; set; }
        public bool VisibleStatusbar { get; set; }
        public string Behaviors { get; set; }
        public string Skin { get; set; }
        public bool DestroyOnClose { get; set; }
        public bool ReloadOnShow { get; set; }
        public string OnClientClose { get; set; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            _content.ID = "C";
            if (ContentTemplate != null) ContentTemplate.InstantiateIn(_content);
            Controls.Add(_content);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "RadWindow");
            if (!VisibleOnPageLoad) writer.AddStyleAttribute("display", "none");
            writer.AddStyleAttribute("border", "1px solid #888");
            writer.AddStyleAttribute("background", "#fff");
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(Title))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "rwTitle");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.WriteEncodedText(Title);
                writer.RenderEndTag();
            }
            if (!string.IsNullOrEmpty(NavigateUrl))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Src, ResolveUrl(NavigateUrl));
                writer.AddStyleAttribute("width", "100%");
                writer.AddStyleAttribute("height", "100%");
                writer.RenderBeginTag(HtmlTextWriterTag.Iframe);
                writer.RenderEndTag();
            }
            _content.RenderControl(writer);
        }
    }

    [ParseChildren(false)]
    [PersistChildren(true)]
    public class RadSplitter : WebControl
    {
        public RadSplitter() : base(HtmlTextWriterTag.Div) { }
        public string Orientation { get; set; }
        public string Skin { get; set; }
        public bool LiveResize { get; set; }
        public bool ResizeWithParentPane { get; set; }
        public bool ResizeWithBrowserWindow { get; set; }
        public bool FullScreenMode { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddStyleAttribute("display", "flex");
            writer.AddStyleAttribute("flex-direction", Orientation == "Horizontal" ? "column" : "row");
        }
    }

    [ParseChildren(false)]
    [PersistChildren(true)]
    public class RadPane : WebControl
    {
        public RadPane() : base(HtmlTextWriterTag.Div) { }
        public string Scrolling { get; set; }
        public string ContentUrl { get; set; }
        public bool Collapsed { get; set; }
        public Unit MinWidth { get; set; }
        public Unit MaxWidth { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddStyleAttribute("overflow", Scrolling == "None" ? "hidden" : "auto");
            if (Width.IsEmpty) writer.AddStyleAttribute("flex", "1");
            if (Collapsed) writer.AddStyleAttribute("display", "none");
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(ContentUrl))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Src, ResolveUrl(ContentUrl));
                writer.AddAttribute(HtmlTextWriterAttribute.Name, ClientID);
                writer.AddStyleAttribute("border", "0");
                writer.AddStyleAttribute("width", "100%");
                writer.AddStyleAttribute("height", "100%");
                writer.RenderBeginTag(HtmlTextWriterTag.Iframe);
                writer.RenderEndTag();
            }
            base.RenderContents(writer);
        }
    }

    public class RadSplitBar : WebControl
    {
        public RadSplitBar() : base(HtmlTextWriterTag.Div) { }
        public string CollapseMode { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddStyleAttribute("width", "4px");
            writer.AddStyleAttribute("background", "#ccc");
        }
    }

    public class RadTreeNode
    {
        private readonly List<RadTreeNode> _nodes = new List<RadTreeNode>();
        private readonly Dictionary<string, string> _attributes = new Dictionary<string, string>();

        public RadTreeNode() { }
        public RadTreeNode(string text) { Text = text; }
        public RadTreeNode(string text, string value) { Text = text; Value = value; }

        public string Text { get; set; }
        public string Value { get; set; }
        public string NavigateUrl { get; set; }
        public string ImageUrl { get; set; }
        public string Target { get; set; }
        public string ToolTip { get; set; }
        public bool Expanded { get; set; }
        public bool Selected { get; set; }
        public bool Visible { get; set; } = true;
        public RadTreeNode ParentNode { get; internal set; }
        public List<RadTreeNode> Nodes { get { return _nodes; } }
        public IDictionary<string, string> Attributes { get { return _attributes; } }
    }

    public class RadTreeView : WebControl
    {
        private readonly List<RadTreeNode> _nodes = new List<RadTreeNode>();

        public RadTreeView() : base(HtmlTextWriterTag.Div) { }

        public List<RadTreeNode> Nodes { get { return _nodes; } }
        public string Skin { get; set; }
        public string OnClientNodeClicking { get; set; }
        public string OnClientNodeClicked { get; set; }

        /// <summary>Replaces the nodes with those of a &lt;Tree&gt;&lt;Node .../&gt;&lt;/Tree&gt; document.</summary>
        public void LoadXml(string xml)
        {
            ViewState["xml"] = xml;
            Parse(xml);
        }

        public RadTreeNode FindNodeByValue(string value) { return Find(_nodes, n => n.Value == value); }
        public RadTreeNode FindNodeByText(string text) { return Find(_nodes, n => n.Text == text); }

        public IList<RadTreeNode> GetAllNodes()
        {
            List<RadTreeNode> l = new List<RadTreeNode>();
            Find(_nodes, n => { l.Add(n); return false; });
            return l;
        }

        private static RadTreeNode Find(List<RadTreeNode> nodes, Func<RadTreeNode, bool> match)
        {
            foreach (RadTreeNode n in nodes)
            {
                if (match(n)) return n;
                RadTreeNode c = Find(n.Nodes, match);
                if (c != null) return c;
            }
            return null;
        }

        private void Parse(string xml)
        {
            _nodes.Clear();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            foreach (XmlNode x in doc.DocumentElement.ChildNodes)
                if (x is XmlElement && x.Name == "Node") _nodes.Add(Build((XmlElement)x, null));
        }

        private static RadTreeNode Build(XmlElement e, RadTreeNode parent)
        {
            RadTreeNode n = new RadTreeNode { ParentNode = parent };
            foreach (XmlAttribute a in e.Attributes)
            {
                switch (a.Name)
                {
                    case "Text": n.Text = a.Value; break;
                    case "Value": n.Value = a.Value; break;
                    case "NavigateUrl": n.NavigateUrl = a.Value; break;
                    case "ImageUrl": n.ImageUrl = a.Value; break;
                    case "Target": n.Target = a.Value; break;
                    case "ToolTip": n.ToolTip = a.Value; break;
                    case "Expanded": n.Expanded = string.Equals(a.Value, "true", StringComparison.OrdinalIgnoreCase); break;
                    case "Selected": n.Selected = string.Equals(a.Value, "true", StringComparison.OrdinalIgnoreCase); break;
                    case "Visible": n.Visible = !string.Equals(a.Value, "false", StringComparison.OrdinalIgnoreCase); break;
                    default: n.Attributes[a.Name] = a.Value; break;
                }
            }
            foreach (XmlNode c in e.ChildNodes)
                if (c is XmlElement && c.Name == "Node") n.Nodes.Add(Build((XmlElement)c, n));
            return n;
        }

        protected override void LoadViewState(object savedState)
        {
            base.LoadViewState(savedState);
            string xml = ViewState["xml"] as string;
            if (!string.IsNullOrEmpty(xml)) Parse(xml);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            RenderNodes(writer, _nodes, true);
        }

        private void RenderNodes(HtmlTextWriter writer, List<RadTreeNode> nodes, bool expanded)
        {
            if (nodes.Count == 0) return;
            if (!expanded) writer.AddStyleAttribute("display", "none");
            writer.AddStyleAttribute("list-style", "none");
            writer.AddStyleAttribute("padding-left", "16px");
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (RadTreeNode n in nodes)
            {
                if (!n.Visible) continue;
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                if (n.Nodes.Count > 0)
                    writer.Write("<span style=\"cursor:pointer\" onclick=\"var u=this.parentNode.getElementsByTagName('ul')[0];if(u)u.style.display=u.style.display=='none'?'':'none';\">&#9656;</span> ");
                if (!string.IsNullOrEmpty(n.NavigateUrl)) writer.AddAttribute(HtmlTextWriterAttribute.Href, ResolveUrl(n.NavigateUrl));
                else if (!string.IsNullOrEmpty(OnClientNodeClicked))
                {
                    // the client click handler gets (the link, args) whose get_node() answers the node's value and text
                    writer.AddAttribute(HtmlTextWriterAttribute.Href, "#");
                    writer.AddAttribute(HtmlTextWriterAttribute.Onclick, OnClientNodeClicked + "(this, { get_node: function () { return { get_value: function () { return '"
                        + HttpUtility.JavaScriptStringEncode(n.Value ?? "") + "'; }, get_text: function () { return '" + HttpUtility.JavaScriptStringEncode(n.Text ?? "") + "'; } }; } }); return false;");
                }
                if (!string.IsNullOrEmpty(n.Target)) writer.AddAttribute(HtmlTextWriterAttribute.Target, n.Target);
                if (!string.IsNullOrEmpty(n.ToolTip)) writer.AddAttribute(HtmlTextWriterAttribute.Title, n.ToolTip);
                if (n.Selected) writer.AddStyleAttribute("font-weight", "bold");
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                if (!string.IsNullOrEmpty(n.ImageUrl)) writer.Write("<img src=\"" + HttpUtility.HtmlAttributeEncode(ResolveUrl(n.ImageUrl)) + "\" alt=\"\" /> ");
                writer.WriteEncodedText(n.Text ?? "");
                writer.RenderEndTag();
                RenderNodes(writer, n.Nodes, n.Expanded);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }
    }

    /// <summary>The content of a panel item: its ContentTemplate is instantiated here.</summary>
    public class RadPanelItemContent : Control, INamingContainer { }

    [ParseChildren(true)]
    [PersistChildren(false)]
    public class RadPanelItem : Control, INamingContainer
    {
        private readonly RadPanelItemContent _content = new RadPanelItemContent();
        private bool _built;

        public RadPanelItem() { }
        public RadPanelItem(string text) { Text = text; }

        public string Text { get { return (string)ViewState["Text"] ?? ""; } set { ViewState["Text"] = value; } }
        public string Value { get; set; }
        public bool Expanded { get { object o = ViewState["Expanded"]; return o != null && (bool)o; } set { ViewState["Expanded"] = value; } }
        public bool Enabled { get; set; } = true;
        public string NavigateUrl { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateInstance(TemplateInstance.Single), Browsable(false)]
        public ITemplate ContentTemplate { get; set; }

        internal void Build()
        {
            if (_built) return;
            _built = true;
            _content.ID = "i0";
            Controls.Add(_content);
            if (ContentTemplate != null) ContentTemplate.InstantiateIn(_content);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            string contentId = ClientID + "_content";
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "rpItem");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "rpLink");
            writer.AddStyleAttribute("cursor", "pointer");
            writer.AddStyleAttribute("font-weight", "bold");
            if (!string.IsNullOrEmpty(NavigateUrl)) writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "location.href='" + ResolveUrl(NavigateUrl) + "'");
            else writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "var c=document.getElementById('" + contentId + "');c.style.display=c.style.display=='none'?'':'none';");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.Write(Text);
            writer.RenderEndTag();
            writer.AddAttribute(HtmlTextWriterAttribute.Id, contentId);
            if (!Expanded) writer.AddStyleAttribute("display", "none");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            _content.RenderControl(writer);
            writer.RenderEndTag();
            writer.RenderEndTag();
        }
    }

    public class RadPanelItemCollection : List<RadPanelItem>, IList
    {
        int IList.Add(object value) { Add((RadPanelItem)value); return Count - 1; }
    }

    [ParseChildren(true)]
    [PersistChildren(false)]
    public class RadPanelBar : WebControl, INamingContainer
    {
        private readonly RadPanelItemCollection _items = new RadPanelItemCollection();

        public RadPanelBar() : base(HtmlTextWriterTag.Div) { }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RadPanelItemCollection Items { get { return _items; } }

        public string Skin { get; set; }
        public string ExpandMode { get; set; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            for (int i = 0; i < _items.Count; i++)
            {
                if (string.IsNullOrEmpty(_items[i].ID)) _items[i].ID = "i" + i;
                Controls.Add(_items[i]);
                _items[i].Build();
            }
        }

        public override ControlCollection Controls { get { EnsureChildControls(); return base.Controls; } }

        public RadPanelItem FindItemByValue(string value) { return _items.Find(i => i.Value == value); }
        public RadPanelItem FindItemByText(string text) { return _items.Find(i => i.Text == text); }
    }
}

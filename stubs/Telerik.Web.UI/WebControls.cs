// Stand-in for the old (pre-AJAX) namespace of the third-party control library: its tree view
// with context menus, as the old navigation page uses it.
// What it really does: LoadXmlString builds nodes from <Tree><Node Text Href/NavigateUrl ...>,
// raising NodeBound for each node (the page rewrites node texts there); the tree renders nested
// lists of links; each node with context menu items gets small links that post back and raise
// NodeContextClick with the clicked node and the menu item's ID. Context menus come from the
// ContextMenus collection (ContextMenu with Items of ContextMenuItem) and a node names its menu
// with the ContextMenuName attribute. The XML is kept in ViewState for postbacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace Telerik.WebControls
{
    public class RadTreeNode
    {
        private readonly List<RadTreeNode> _nodes = new List<RadTreeNode>();

        public string Text { get; set; }
        public string Value { get; set; }
        public string Href { get; set; }
        public string Target { get; set; }
        public string ImageUrl { get; set; }
        public string ContextMenuName { get; set; }
        public bool Expanded { get; set; }
        public RadTreeNode Parent { get; internal set; }
        public List<RadTreeNode> Nodes { get { return _nodes; } }
        internal string Path;
    }

    public class RadTreeNodeEventArgs : EventArgs
    {
        public RadTreeNodeEventArgs(RadTreeNode node) { NodeBound = node; NodeClicked = node; }
        public RadTreeNode NodeBound { get; private set; }
        public RadTreeNode NodeClicked { get; private set; }
        public string ContextMenuItemID { get; internal set; }
        public string ContextMenuItemText { get; internal set; }
    }

    public class RadTreeViewContextMenu
    {
        public class ContextMenuItem
        {
            public ContextMenuItem() { }
            public ContextMenuItem(string id, string text) { ID = id; Text = text; }
            public string ID { get; set; }
            public string Text { get; set; }
            public string Image { get; set; }
        }

        public class ContextMenu
        {
            private readonly List<ContextMenuItem> _items = new List<ContextMenuItem>();
            public string Name { get; set; }
            public List<ContextMenuItem> Items { get { return _items; } }
        }
    }

    public class RadTreeView : WebControl, IPostBackEventHandler
    {
        public delegate void RadTreeViewEventHandler(object o, RadTreeNodeEventArgs e);

        private readonly List<RadTreeNode> _nodes = new List<RadTreeNode>();
        private readonly List<RadTreeViewContextMenu.ContextMenu> _menus = new List<RadTreeViewContextMenu.ContextMenu>();

        public RadTreeView() : base(HtmlTextWriterTag.Div) { }

        public event RadTreeViewEventHandler NodeBound;
        public event RadTreeViewEventHandler NodeContextClick;

        public List<RadTreeNode> Nodes { get { return _nodes; } }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<RadTreeViewContextMenu.ContextMenu> ContextMenus { get { return _menus; } }

        public string ImagesBaseDir { get; set; }
        public string Skin { get; set; }

        public void LoadXmlString(string xml)
        {
            ViewState["xml"] = xml;
            Parse(xml, true);
        }

        private void Parse(string xml, bool raise)
        {
            _nodes.Clear();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            int i = 0;
            foreach (XmlNode x in doc.DocumentElement.ChildNodes)
                if (x is XmlElement && x.Name == "Node") _nodes.Add(Build((XmlElement)x, null, (i++).ToString(), raise));
        }

        private RadTreeNode Build(XmlElement e, RadTreeNode parent, string path, bool raise)
        {
            RadTreeNode n = new RadTreeNode { Parent = parent, Path = path };
            n.Text = e.GetAttribute("Text");
            n.Value = e.GetAttribute("Value");
            n.Href = e.HasAttribute("Href") ? e.GetAttribute("Href") : e.GetAttribute("NavigateUrl");
            n.Target = e.GetAttribute("Target");
            n.ImageUrl = e.GetAttribute("ImageUrl");
            n.ContextMenuName = e.GetAttribute("ContextMenuName");
            n.Expanded = string.Equals(e.GetAttribute("Expanded"), "true", StringComparison.OrdinalIgnoreCase);
            int i = 0;
            foreach (XmlNode c in e.ChildNodes)
                if (c is XmlElement && c.Name == "Node") n.Nodes.Add(Build((XmlElement)c, n, path + "_" + (i++), raise));
            if (raise && NodeBound != null) NodeBound(this, new RadTreeNodeEventArgs(n));
            return n;
        }

        private RadTreeNode FindByPath(string path)
        {
            string[] parts = path.Split('_');
            List<RadTreeNode> level = _nodes;
            RadTreeNode n = null;
            foreach (string p in parts)
            {
                int i;
                if (!int.TryParse(p, out i) || i < 0 || i >= level.Count) return null;
                n = level[i];
                level = n.Nodes;
            }
            return n;
        }

        protected override void LoadViewState(object savedState)
        {
            base.LoadViewState(savedState);
            string xml = ViewState["xml"] as string;
            if (!string.IsNullOrEmpty(xml)) Parse(xml, true);
        }

        /// <summary>Argument "node path|menu item ID": raises NodeContextClick.</summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            int bar = eventArgument == null ? -1 : eventArgument.IndexOf('|');
            if (bar < 0) return;
            RadTreeNode n = FindByPath(eventArgument.Substring(0, bar));
            if (n == null) return;
            string itemId = eventArgument.Substring(bar + 1);
            RadTreeNodeEventArgs e = new RadTreeNodeEventArgs(n) { ContextMenuItemID = itemId };
            foreach (RadTreeViewContextMenu.ContextMenu m in _menus)
                foreach (RadTreeViewContextMenu.ContextMenuItem it in m.Items)
                    if (it.ID == itemId) e.ContextMenuItemText = it.Text;
            if (NodeContextClick != null) NodeContextClick(this, e);
        }

        protected override void RenderContents(HtmlTextWriter writer) { RenderNodes(writer, _nodes, true); }

        private void RenderNodes(HtmlTextWriter writer, List<RadTreeNode> nodes, bool expanded)
        {
            if (nodes.Count == 0) return;
            if (!expanded) writer.AddStyleAttribute("display", "none");
            writer.AddStyleAttribute("list-style", "none");
            writer.AddStyleAttribute("padding-left", "16px");
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (RadTreeNode n in nodes)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                if (n.Nodes.Count > 0)
                    writer.Write("<span style=\"cursor:pointer\" onclick=\"var u=this.parentNode.getElementsByTagName('ul')[0];if(u)u.style.display=u.style.display=='none'?'':'none';\">&#9656;</span> ");
                if (!string.IsNullOrEmpty(n.Href)) writer.AddAttribute(HtmlTextWriterAttribute.Href, n.Href);
                if (!string.IsNullOrEmpty(n.Target)) writer.AddAttribute(HtmlTextWriterAttribute.Target, n.Target);
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                if (!string.IsNullOrEmpty(n.ImageUrl)) writer.Write("<img src=\"" + HttpUtility.HtmlAttributeEncode((ImagesBaseDir ?? "") + n.ImageUrl) + "\" alt=\"\" /> ");
                writer.WriteEncodedText(n.Text ?? "");
                writer.RenderEndTag();
                RadTreeViewContextMenu.ContextMenu menu = _menus.Find(m => m.Name == n.ContextMenuName);
                if (menu != null && Page != null)
                    foreach (RadTreeViewContextMenu.ContextMenuItem it in menu.Items)
                        writer.Write(" <a style=\"font-size:smaller\" href=\"" + HttpUtility.HtmlAttributeEncode(Page.ClientScript.GetPostBackClientHyperlink(this, n.Path + "|" + it.ID)) + "\">[" + HttpUtility.HtmlEncode(it.Text) + "]</a>");
                RenderNodes(writer, n.Nodes, n.Expanded);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }
    }
}

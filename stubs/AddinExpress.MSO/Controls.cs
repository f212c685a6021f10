// Stand-in for the module's command bar, ribbon and built-in control components: plain components holding the
// properties the module's designer sets; a ribbon button's OnClick is raised by ADXAddinModule.OnAction.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    public delegate void ADXClick_EventHandler(object sender);
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
    public delegate void ADXRibbonCommand_EventHandler(object sender, IRibbonControl control, bool pressed, ADXCancelEventArgs e);
    public delegate void ADXActionEx_EventHandler(object sender, ADXCancelEventArgs e);

    public enum ADXMsoButtonStyle { msoButtonIconAndCaption = 3 }
    public enum ADXRibbonXControlSize { RibbonControlSizeRegular, RibbonControlSizeLarge }

    [Flags]
    public enum ADXRibbons { msrOutlookMailRead = 0x10, msrOutlookExplorer = 0x4000 }

    public class ADXCancelEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    /// <summary>A command bar (explorer or inspector toolbar, context menu).</summary>
    public class ADXCommandBar : Component
    {
        public ADXCommandBar(IContainer container) { container.Add(this); }
        public string CommandBarTag { get; set; }
        public List<object> Controls { get; } = new List<object>();
        public bool Temporary { get; set; }
        public int UpdateCounter { get; set; }
        public bool UseForRibbon { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class ADXOlExplorerCommandBar : ADXCommandBar { public ADXOlExplorerCommandBar(IContainer c) : base(c) { } }
    public class ADXOlInspectorCommandBar : ADXCommandBar { public ADXOlInspectorCommandBar(IContainer c) : base(c) { } }

    public class ADXContextMenu : ADXCommandBar
    {
        public ADXContextMenu(IContainer c) : base(c) { }
        public ADXOfficeHostApp SupportedApp { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
    }

    /// <summary>A command bar control (button or popup).</summary>
    public class ADXCommandBarControl : Component
    {
        public ADXCommandBarControl(IContainer container) { container.Add(this); }
        public string Caption { get; set; }
        public string ControlTag { get; set; }
        public bool BeginGroup { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public bool Temporary { get; set; }
        public int UpdateCounter { get; set; }
    }

    public class ADXCommandBarPopup : ADXCommandBarControl
    {
        public ADXCommandBarPopup(IContainer c) : base(c) { }
        public List<object> Controls { get; } = new List<object>();
    }

    public class ADXCommandBarButton : ADXCommandBarControl
    {
        public ADXCommandBarButton(IContainer c) : base(c) { }
        public string Tag { get; set; }
        public int Image { get; set; }
        public ImageList ImageList { get; set; }
        public Color ImageTransparentColor { get; set; }
        public ADXMsoButtonStyle Style { get; set; }
        public event ADXClick_EventHandler Click;
    }

    /// <summary>A ribbon item (tab, group, menu, button).</summary>
    public class ADXRibbonItem : Component
    {
        public ADXRibbonItem(IContainer container) { container.Add(this); }
        public string Id { get; set; }
        public string IdMso { get; set; }
        public string Caption { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public Color ImageTransparentColor { get; set; }
        public List<object> Controls { get; } = new List<object>();
    }

    public class ADXRibbonTab : ADXRibbonItem { public ADXRibbonTab(IContainer c) : base(c) { } }
    public class ADXRibbonMenu : ADXRibbonItem { public ADXRibbonMenu(IContainer c) : base(c) { } }
    public class ADXRibbonMenuSeparator : ADXRibbonItem { public ADXRibbonMenuSeparator(IContainer c) : base(c) { } }

    public class ADXRibbonGroup : ADXRibbonItem
    {
        public ADXRibbonGroup(IContainer c) : base(c) { }
        public bool AutoScale { get; set; }
        public bool CenterVertically { get; set; }
    }

    public class ADXRibbonContextMenu : ADXRibbonItem
    {
        public ADXRibbonContextMenu(IContainer c) : base(c) { }
        public StringCollection ContextMenuNames { get; } = new StringCollection();
    }

    public class ADXRibbonButton : ADXRibbonItem
    {
        public ADXRibbonButton(IContainer c) : base(c) { }
        public int Tag { get; set; }
        public int Image { get; set; }
        public ImageList ImageList { get; set; }
        public ADXRibbonXControlSize Size { get; set; }
        public event ADXRibbonOnAction_EventHandler OnClick;

        internal void RaiseClick(IRibbonControl control)
        {
            if (OnClick != null) OnClick(this, control, false);
        }
    }

    public class ADXRibbonSplitButton : ADXRibbonButton { public ADXRibbonSplitButton(IContainer c) : base(c) { } }

    public class ADXRibbonCommand : ADXRibbonItem
    {
        public ADXRibbonCommand(IContainer c) : base(c) { }
        public event ADXRibbonCommand_EventHandler OnAction;
    }

    public class ADXBuiltInControl : Component
    {
        public ADXBuiltInControl(IContainer container) { container.Add(this); }
        public object CommandBar { get; set; }
        public string ControlTag { get; set; }
        public int Id { get; set; }
        public event ADXActionEx_EventHandler ActionEx;
    }
}

// Stand-in for the third-party ASP.NET AJAX control library's AJAX manager, loading panel, code
// block, script manager and style sheet manager.
// What it really does: RadAjaxManager registers a client object for $find(clientId) whose
// ajaxRequest(arg) does a normal __doPostBack to the manager; on that postback the manager raises
// AjaxRequest with the argument (the whole page is then rendered again, so the "updated controls"
// of AjaxSettings are only recorded). RadScriptManager is the framework ScriptManager.
// RadCodeBlock renders its content; the loading panel and style sheet manager render nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class AjaxRequestEventArgs : EventArgs
    {
        public AjaxRequestEventArgs(string argument) { Argument = argument; }
        public string Argument { get; private set; }
    }

    public class AjaxUpdatedControl
    {
        public AjaxUpdatedControl() { }
        public AjaxUpdatedControl(string controlID, string loadingPanelID) { ControlID = controlID; LoadingPanelID = loadingPanelID; }
        public string ControlID { get; set; }
        public string LoadingPanelID { get; set; }
    }

    public class AjaxUpdatedControlsCollection : List<AjaxUpdatedControl>, IList
    {
        int IList.Add(object value) { Add((AjaxUpdatedControl)value); return Count - 1; }
    }

    public class AjaxSetting
    {
        private readonly AjaxUpdatedControlsCollection _updated = new AjaxUpdatedControlsCollection();
        public AjaxSetting() { }
        public AjaxSetting(string ajaxControlID) { AjaxControlID = ajaxControlID; }
        public string AjaxControlID { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public AjaxUpdatedControlsCollection UpdatedControls { get { return _updated; } }
    }

    public class AjaxSettingsCollection : List<AjaxSetting>, IList
    {
        int IList.Add(object value) { Add((AjaxSetting)value); return Count - 1; }
        public void AddAjaxSetting(Control ajaxifiedControl, Control updatedControl)
        {
            AjaxSetting s = new AjaxSetting(ajaxifiedControl.ID);
            s.UpdatedControls.Add(new AjaxUpdatedControl(updatedControl.ID, ""));
            Add(s);
        }
    }

    [ParseChildren(true)]
    [PersistChildren(false)]
    public abstract class RadAjaxControl : WebControl
    {
        public delegate void AjaxRequestDelegate(object sender, AjaxRequestEventArgs e);

        private readonly AjaxSettingsCollection _settings = new AjaxSettingsCollection();

        protected RadAjaxControl() : base(HtmlTextWriterTag.Span) { }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public AjaxSettingsCollection AjaxSettings { get { return _settings; } }

        // Appearance/client behaviour only.
        public string DefaultLoadingPanelID { get; set; }
        public bool EnableAJAX { get; set; } = true;
        public bool EnableHistory { get; set; }
        public string ClientEvents { get; set; }
        public string Skin { get; set; }
    }

    public class RadAjaxManager : RadAjaxControl, IPostBackEventHandler
    {
        public event AjaxRequestDelegate AjaxRequest;

        private readonly List<string> _responseScripts = new List<string>();

        /// <summary>Scripts run in the browser after the page comes back.</summary>
        public List<string> ResponseScripts { get { return _responseScripts; } }

        public static RadAjaxManager GetCurrent(Page page)
        {
            return page == null ? null : Find(page);
        }

        private static RadAjaxManager Find(Control c)
        {
            foreach (Control child in c.Controls)
            {
                RadAjaxManager m = child as RadAjaxManager ?? Find(child);
                if (m != null) return m;
            }
            return null;
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            if (AjaxRequest != null) AjaxRequest(this, new AjaxRequestEventArgs(eventArgument));
        }

        public void RaisePostBackEvent(Control target, string argument) { ((IPostBackEventHandler)target).RaisePostBackEvent(argument); }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page == null) return;
            Page.ClientScript.GetPostBackEventReference(this, "");
            ClientObjects.Register(this,
                "{ajaxRequest:function(a){__doPostBack('" + UniqueID + "',a==null?'':''+a);}," +
                "ajaxRequestWithTarget:function(t,a){__doPostBack(t,a==null?'':''+a);},get_id:function(){return '" + ClientID + "';}}");
            if (_responseScripts.Count > 0)
                Page.ClientScript.RegisterStartupScript(typeof(RadAjaxManager), "resp" + ClientID, string.Join(";\n", _responseScripts.ToArray()), true);
        }

        protected override void Render(HtmlTextWriter writer) { }
    }

    /// <summary>Holds AjaxSettings of a content page or user control for the page's RadAjaxManager.</summary>
    public class RadAjaxManagerProxy : RadAjaxControl
    {
        protected override void Render(HtmlTextWriter writer) { }
    }

    /// <summary>Shown by the real library while an AJAX request runs; a full postback here, so it renders nothing.</summary>
    [ParseChildren(false)]
    [PersistChildren(true)]
    public class RadAjaxLoadingPanel : WebControl
    {
        public string Skin { get; set; }
        public bool Transparency { get; set; }
        public int InitialDelayTime { get; set; }
        public int MinDisplayTime { get; set; }
        public bool IsSticky { get; set; }
        protected override void Render(HtmlTextWriter writer) { }
    }

    /// <summary>A container whose content (with its &lt;%= %&gt; blocks) is rendered as is.</summary>
    [ParseChildren(false)]
    [PersistChildren(true)]
    public class RadCodeBlock : Control { }

    [ParseChildren(false)]
    [PersistChildren(true)]
    public class RadScriptBlock : Control { }

    /// <summary>The framework's ScriptManager (page methods, script references).</summary>
    public class RadScriptManager : ScriptManager { }

    /// <summary>Combines the library's own style sheets; there are none here.</summary>
    public class RadStyleSheetManager : Control
    {
        protected override void Render(HtmlTextWriter writer) { }
    }
}

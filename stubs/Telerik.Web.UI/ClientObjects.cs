// Stand-in for the client-side object registry of the third-party ASP.NET AJAX control library.
// What it really does: each control that page scripts reach with $find('<ClientID>') registers a
// small JavaScript object under its ClientID in a startup script; $find is wrapped once so that it
// returns these objects (and falls back to the framework's $find for other ids).
using System.Web.UI;

namespace Telerik.Web.UI
{
    internal static class ClientObjects
    {
        /// <summary>Registers "objectJs" (a JavaScript object expression) as what $find(control.ClientID) returns.</summary>
        public static void Register(Control control, string objectJs)
        {
            Page page = control.Page;
            if (page == null) return;
            // At the end of the form, after the framework scripts that define $find.
            page.ClientScript.RegisterStartupScript(typeof(ClientObjects), "find",
                "if(!window.__findWrapped){window.__radObjs=window.__radObjs||{};var __f=window.$find;" +
                "window.$find=function(id,p){return window.__radObjs[id]||(__f?__f(id,p):null);};window.__findWrapped=true;}", true);
            page.ClientScript.RegisterStartupScript(typeof(ClientObjects), "obj" + control.ClientID,
                "window.__radObjs['" + control.ClientID + "']=" + objectJs + ";", true);
        }
    }
}

/*
 * Base class for the configuration tabs. It records at Init whether the request is a postback, and
 * declares virtual hooks for loading a settings object into the controls, saving it back and
 * validating. These default to doing nothing, returning the object unchanged, or reporting
 * success.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    public class TabPage : System.Web.UI.UserControl
    {
        protected bool postBack;

        /// <summary>
        /// Raises <see cref="E:System.Web.UI.Control.Init" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            // Captured before `base.OnInit`, so the flag is set for anything that runs during the
            // Init event.
            this.postBack = this.Page.IsPostBack;
            base.OnInit(e);
        }

        public virtual void InitPage(string tabId, object obj, bool postback) { }
        /// <summary>
        /// By default it returns the object unchanged; derived tabs write their controls into it
        /// first.
        /// </summary>
        public virtual object SavePage(object obj) { return obj; }
        public virtual bool ValidatePage() { return true; }

        /// <summary>
        /// Parameterless overloads do nothing here, separately from the settings-object versions
        /// above.
        /// </summary>
        public virtual void InitPage() { }
        public virtual void SavePage() { }
    }

}

/*
 * Backs a page shown during an update. Page_Load puts the localized message in its label, and the
 * static web method IsUpdatingReady reports whether patching has reached a restart point.
 * Readiness comes from the last entry of a PatchStatus.xml list, deserialized from a patches
 * folder derived from the application path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using MailEssentials.StringsProvider;
using MEC.Configuration.Base;
using System.IO;
using System.Xml.Serialization;
using System.Security.Principal;
using System.Resources;
using System.Diagnostics;
using System.Security.Permissions;
using MEC.Sid;

namespace LANDETRO.Common.Web.FEViews.Pages
{
    public class Updating : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Label lblUpdating;

        #region handlers
        protected void Page_Load(object sender, EventArgs e)
        {
			MEStringsProvider sp = new MEStringsProvider();
			sp.BeginInit();
			sp.EndInit();
			lblUpdating.Text = sp.GetString("/Updating_aspx.lblUpdating");
        }
        #endregion

		/// <summary>
		/// As a static WebMethod on a page, it can be invoked as a page method without a postback.
		/// </summary>
		[System.Web.Services.WebMethod]
        public static bool IsUpdatingReady()
        {
            try
            {
                string appPath = System.Web.Hosting.HostingEnvironment.ApplicationPhysicalPath;
                // The whole path is lowercased and every "wwwconf" is replaced, e.g.
                // "C:\App\wwwconf\" becomes "c:\app\patches\". A path without that text stays
                // pointing at the application folder itself.
                appPath = appPath.ToLowerInvariant().Replace("wwwconf", "patches");
                appPath = System.IO.Path.Combine(appPath, "PatchStatus.xml");
                if (!System.IO.File.Exists(appPath))
                {
                    return false;
                }
                List<PatchState> states = new List<PatchState>();
                // FileShare.ReadWrite lets the file be opened while another process holds it open
                // for writing.
                using (FileStream patchStatus = new FileStream(appPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(List<PatchState>));
                    states = (List<PatchState>)xs.Deserialize(patchStatus);
                }
                // Only the last recorded state matters: SkippedRestart or ReadyToRestart gives
                // true. An empty list, any other status, a missing file or any exception gives
                // false.
                if (states.Count > 0)
                {
                    if (states.Last().Status == PatchStatus.SkippedRestart)
                    {
                        return true;
                    }
                    if (states.Last().Status == PatchStatus.ReadyToRestart)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: IsUpdatingReady - " + ex, "ConfigurationUI");
            }
            return false;

        }
    }
}

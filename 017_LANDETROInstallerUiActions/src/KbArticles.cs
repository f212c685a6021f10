/*
 * Each custom action here opens one fixed help web page through Process.Start and returns Success;
 * the session argument is never read, so none of them change installer properties.
 */
using Microsoft.Deployment.WindowsInstaller;

namespace LANDETRO.Installer.UiActions
{
    using System.Diagnostics;

    /// <summary>
    /// Installer 'UI thread' KB Article utilities.
    /// </summary>
    public class KbArticles
    {
        /// <summary>
        /// The string given to CustomAction is the entry-point name that the installer's
        /// CustomAction table refers to, so it must stay as it is even if the method is renamed;
        /// the same holds for the other actions below.
        /// </summary>
        [CustomAction("KbaseWin2K8ReqHelp")]
        public static ActionResult Win2K8ReqHelp(Session session)
        {
            // Process.Start hands the web address to the shell, which opens it in the default
            // browser without this action waiting for it.
            Process.Start("http://www.vendor.example/link/entry.aspx?page=skynet&id=ME-W2008-PreRequisites");

            return ActionResult.Success;
        }

        [CustomAction("KbaseWin2K12ReqHelp")]
        public static ActionResult Win2K12ReqHelp(Session session)
        {
            Process.Start("http://kb.vendor.example/articles/SkyNet_Article/ME-W2012-PreRequisites");

            return ActionResult.Success;
        }

        [CustomAction("KbaseVPXtoME")]
        public static ActionResult KbaseVpXtoMe(Session session)
        {
            Process.Start("http://www.vendor.example/link/entry.aspx?page=skynet&id=Upgrade-VPX-to-ME");

            return ActionResult.Success;
        }

        [CustomAction("Kbase2k3ClusterInstallation")]
        public static ActionResult Kbase2K3ClusterInstallation(Session session)
        {
            Process.Start("http://www.vendor.example/link/entry.aspx?page=skynet&id=Install-ME-W2003-Cluster");

            return ActionResult.Success;
        }

        [CustomAction("KbaseExpiredLicenseKey")]
        public static ActionResult KbaseExpiredLicenseKey(Session session)
        {
            Process.Start("http://go.vendor.example/?pageid=ME_EXPIREDLICENCE");

            return ActionResult.Success;
        }

        [CustomAction("KbaseGetTrialKey")]
        public static ActionResult KbaseGetTrialKey(Session session)
        {
            Process.Start("http://go.vendor.example/?pageid=ME_TRIALKEY");

            return ActionResult.Success;
        }
    }
}

/*
 * Hosts the patch-checking page with a patch list tab and a patch settings tab. It also exposes
 * static web methods that client script can call to load and save the patch schedule, list patches
 * and start an install. Page_Load checks the license, localizes the tab titles and raises a
 * pending-patch warning based on the last patch returned. Installing first stores an Installing
 * state in the server-scope deployed-patch list, then runs the remote install on a separate thread
 * so the web call returns at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Services;
using System.Web.UI.WebControls;
using MEC;
using MEC.Configuration.Base;
using MailEssentials.StringsProvider;
using Telerik.Web.UI;

namespace SelraNix.Configuration {
    public class PatchChecking : System.Web.UI.Page {
        protected Label expiry_label;
        protected Label lblError;
        protected Panel PN_Space;
        protected RadTabStrip RadTabStrip1;
        protected RadMultiPage RadMultiPage1;
        protected RadPageView PageView1;
        protected PatchCheckingPatches pv1;
        protected RadPageView PageView2;
        protected PatchCheckingSettings pv2;
        protected MEStringsProvider StringsProvider1;

        protected override void OnInit(EventArgs e) {
            base.OnInit(e);
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
        }

        protected void Page_Load(object sender, EventArgs e) {
            // GetPageLicenseInfo fills this string through ref. A non-empty result is a license
            // message to show, and a false return disables the tab contents.
            string expiryLabelString = "";
            if (!MasterClass.GetPageLicenseInfo(ref expiryLabelString, FeatureType.Any, StringsProvider1))
                RadMultiPage1.Enabled = false;

            if (expiryLabelString.Length > 0) {
                expiry_label.Text = expiryLabelString;
                expiry_label.Visible = true;
            }
            // The values "Patches" and "Patch Settings" must match the tab values in the markup,
            // because FindTabByValue returns null for an unknown value.
            RadTabStrip1.Tabs.FindTabByValue("Patches").Text = StringsProvider1.GetString("/PatchChecking_aspx.PatchesTab");
            RadTabStrip1.Tabs.FindTabByValue("Patch Settings").Text = StringsProvider1.GetString("/PatchChecking_aspx.PatchSettingsTab");

            // GetPatches returns an empty list when remoting fails, so a failure simply shows no
            // warning.
            List<PatchRelease> patches = GetPatches();
            if (patches.Count > 0) {
                // Only the last patch in the list is checked. A pending warning replaces any
                // license text already placed in expiry_label.
                PatchStatus status = patches[patches.Count - 1].PatchStatus;
                if (status == PatchStatus.NotExecuted || status == PatchStatus.RequiresDownload) {
                    expiry_label.Visible = true;
                    expiry_label.Text = MasterClass.GetWarningBubbleStart() + StringsProvider1.GetString("/PatchChecking_aspx.PendingPatches") + MasterClass.GetBubbleEnd();
                }
            }
        }



        /// <summary>
        /// Returns null when the remoting call throws, after logging the error, so callers must
        /// handle a null result.
        /// </summary>
        [WebMethod]
        public static PatchSettings Load() {
            PatchSettings patchSettings = null;
            try {
                patchSettings = MasterClass.GetRemotingHelperInstance().GetPatchSettings();
            }
            catch (Exception err) {

                MasterClass.LogError("Load() - " + err);
            }

            return patchSettings;
        }

        /// <summary>
        /// The integers are converted to the schedule enums with Enum.ToObject. Any failure is
        /// logged and rethrown so the calling script sees the error, which differs from Load.
        /// </summary>
        [WebMethod]
        public static void Save(int patchMode, int frequency, int hour, int dayOfWeek) {
            try {
                PatchSettings patchSettings = new PatchSettings();
                patchSettings.PatchMode = (PatchMode)Enum.ToObject(typeof(PatchMode), patchMode);
                patchSettings.PatchFrequency = (PatchFrequency)Enum.ToObject(typeof(PatchFrequency), frequency);
                patchSettings.UpdateHour = hour;
                patchSettings.DayOfWeek = (DayOfWeek)Enum.ToObject(typeof(DayOfWeek), dayOfWeek);
                MasterClass.GetRemotingHelperInstance().SetPatchSettings(patchSettings);
            }
            catch (Exception err) {

                MasterClass.LogError("Save() - " + err);
                throw;
            }
        }

        /// <summary>
        /// Errors are logged and turned into an empty list, so callers always receive a list.
        /// </summary>
        [WebMethod]
        public static List<PatchRelease> GetPatches() {
            try {
                IPatchChecker patchChecker = new RemotingActivator().GetObject<IPatchChecker>();

                List<PatchRelease> rels = patchChecker.GetPatches();
                return rels;
            }
            catch (Exception err) {

                MasterClass.LogError("GetPatches - " + err);
                return new List<PatchRelease>();
            }
        }

        /// <summary>
        /// Patch ids are matched case-insensitively. A Failed entry is reset to Installing and an
        /// unknown id is added as Installing, and both are saved before the install starts. An
        /// entry already in any other state is neither changed nor saved, but the install thread is
        /// still started, and the method returns true in every case that does not throw.
        /// </summary>
        [WebMethod]
        public static bool InstallPatch(string id) {
            List<PatchState> states = new RemotingActivator().GetObject<IPatchChecker>().LoadDeployedPatchStatusList(Scope.Server);
            PatchState state = states.Where(deployed => deployed.PatchId.ToLowerInvariant() == id.ToLowerInvariant()).FirstOrDefault();
            if (state != null && state.Status == PatchStatus.Failed) {
                state.Status = PatchStatus.Installing;
                new RemotingActivator().GetObject<IPatchChecker>().SaveDeployedPatchStatusList(states, Scope.Server);
            }
            else if (state == null) {
                state = new PatchState();
                state.PatchId = id;
                state.Status = PatchStatus.Installing;
                states.Add(state);
                new RemotingActivator().GetObject<IPatchChecker>().SaveDeployedPatchStatusList(states, Scope.Server);
            }
            // The thread is started and never joined, so the outcome is visible only through the
            // stored patch states and the log.
            var thread = new Thread(InstallPatchThread);
            thread.Start(id);
            return true;
        }

        /// <summary>
        /// Remoting, timeout and thread-abort exceptions are logged as warnings because the install
        /// can restart the service being called. Any other exception is logged as an error, and
        /// none is rethrown.
        /// </summary>
        static void InstallPatchThread(object id) {
            try {
                IPatchChecker patchChecker = new RemotingActivator().GetObject<IPatchChecker>();
                patchChecker.InstallPatch(id.ToString());
            }
            catch (System.Runtime.Remoting.RemotingException err) {
                MasterClass.LogWarning("InstallPatchThread threw a remote exception. This is probably because the patch is restarting the service that is requested. - " + err);
            }
            catch (TimeoutException err) {
                MasterClass.LogWarning("InstallPatchThread threw a remote exception. This is probably because the patch is restarting the service that is requested. - " + err);
            }
            catch (ThreadAbortException err) {
                MasterClass.LogWarning("InstallPatchThread threw a remote exception. This is probably because the patch is restarting the service that is requested. - " + err);
            }
            catch (Exception err) {
                MasterClass.LogError("InstallPatchThread - " + err);
            }
        }
    }
}

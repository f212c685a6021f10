/*
 * Before an upgrade, copies e2k25hlp.dll from the package's Binary table into the folder named by
 * MEC_INSTALLPATH when it is not already there, and records the placed path in PRESTAGED_E2K25HLP.
 * CleanupPreStagedE2k25Hlp later deletes only the file named in that property, so it removes
 * nothing this session did not place. Both custom actions log their errors and always return
 * Success.
 */
namespace LANDETRO.Installer.Actions
{
    using Microsoft.Deployment.WindowsInstaller;
    using LANDETRO.Installer.Actions.Core;
    using System;
    using System.IO;

    public static class E2k25HelperStaging
    {
        private const string BinaryName = "e2k25hlp.Binary";
        private const string HelperFileName = "e2k25hlp.dll";
        private const string InstallPathProperty = "MEC_INSTALLPATH";
        /// <summary>
        /// Set only after the file is moved into place; the cleanup action in the same session
        /// reads it.
        /// </summary>
        private const string StagedFileProperty = "PRESTAGED_E2K25HLP";

        [CustomAction("PreStageE2k25Hlp")]
        public static ActionResult PreStageE2k25Hlp(Session session)
        {
            SetupLogger log = session.GetLogger("PreStageE2k25Hlp");
            log.Info("PreStageE2k25Hlp >>>");
            try
            {
                // Nothing is staged when the property is empty or the folder is missing; the
                // install folder is never created here.
                string installPath = session[InstallPathProperty];
                if (string.IsNullOrEmpty(installPath))
                {
                    log.Info("[{0}] is empty, there is no existing installation to stage into", InstallPathProperty);
                }
                else if (!Directory.Exists(installPath))
                {
                    log.Info("Existing installation directory [{0}] not found, skipping", installPath);
                }
                else
                {
                    string targetFile = Path.Combine(installPath, HelperFileName);
                    StageHelper(session, log, targetFile);
                }
            }
            catch (Exception ex)
            {
                // Best effort: a failure here must never abort or roll back the upgrade
                log.Error("Failed to stage [{0}]: {1}", HelperFileName, ex);
            }
            log.Info("PreStageE2k25Hlp <<<");
            return ActionResult.Success;
        }

        [CustomAction("CleanupPreStagedE2k25Hlp")]
        public static ActionResult CleanupPreStagedE2k25Hlp(Session session)
        {
            SetupLogger log = session.GetLogger("CleanupPreStagedE2k25Hlp");
            log.Info("CleanupPreStagedE2k25Hlp >>>");
            try
            {
                string stagedFile = session[StagedFileProperty];
                // Empty means staging was skipped or failed in this session, or the pre-stage
                // action did not run.
                if (string.IsNullOrEmpty(stagedFile))
                {
                    log.Info("Nothing was staged by this session, nothing to remove");
                }
                else if (!File.Exists(stagedFile))
                {
                    log.Info("[{0}] is already gone", stagedFile);
                }
                else
                {
                    File.Delete(stagedFile);
                    log.Info("Removed staged [{0}]", stagedFile);
                }
            }
            catch (Exception ex)
            {
                log.Warn("Could not remove the staged [{0}]: {1}", HelperFileName, ex);
            }
            log.Info("CleanupPreStagedE2k25Hlp <<<");
            return ActionResult.Success;
        }

        private static void StageHelper(Session session, SetupLogger log, string targetFile)
        {
            // An existing file is left as it is and the property stays unset, so cleanup will not
            // delete it.
            if (File.Exists(targetFile))
            {
                log.Info("[{0}] is already present, nothing to do", targetFile);
                return;
            }

            // Extract to a sibling file first; only a complete extraction gets moved into place
            string tempFile = targetFile + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                // OpenView formats the name into the query; Data is the first and only field of
                // the fetched record.
                using (View view = session.Database.OpenView("SELECT `Data` FROM `Binary` WHERE `Name` = '{0}'", BinaryName))
                {
                    view.Execute();
                    using (Record record = view.Fetch())
                    {
                        if (record == null)
                        {
                            log.Error("Binary [{0}] is missing from the package", BinaryName);
                            return;
                        }
                        // Writes the stream in field 1 directly into the temporary file.
                        record.GetStream(1, tempFile);
                    }
                }

                FileInfo extracted = new FileInfo(tempFile);
                // A missing or zero-length result counts as a failed extraction and is never
                // moved.
                if (!extracted.Exists || extracted.Length == 0)
                {
                    log.Error("Binary [{0}] extracted to an empty file, not staging it", BinaryName);
                    return;
                }

                // File.Move throws if the target appeared after the check; PreStageE2k25Hlp
                // catches and logs that exception.
                File.Move(tempFile, targetFile);
                session[StagedFileProperty] = targetFile;
                log.Info("Staged [{0}] ({1} bytes)", targetFile, extracted.Length);
            }
            finally
            {
                // After a successful move the temporary file is gone, so this only removes
                // leftovers from an early return or an exception; a failed delete is logged, not
                // thrown.
                try
                {
                    if (File.Exists(tempFile))
                    {
                        File.Delete(tempFile);
                    }
                }
                catch (Exception ex)
                {
                    log.Warn("Could not remove the temporary file [{0}]: {1}", tempFile, ex.Message);
                }
            }
        }
    }
}

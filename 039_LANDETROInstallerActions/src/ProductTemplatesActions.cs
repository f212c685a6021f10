/*
 * Custom actions that manage the folder the installer resolves for the "Templates" directory
 * entry. MarkObsoleteTemplates moves each name in the comma-separated ObsoleteTemplates property
 * out of that folder into a sibling folder with ".Obsolete" appended. BackUpTemplates copies the
 * whole tree to a sibling ".tmp" folder. RestoreTemplates copies the backup back, then deletes it,
 * and does nothing unless BackUpTemplates has already run. The copy never overwrites an existing
 * file, so a restore only fills in files that are missing from the target.
 */
using System;
using Microsoft.Deployment.WindowsInstaller;
using System.IO;

namespace LANDETRO.Installer.Actions
{
    public static class ProductTemplatesActions
    {
        private static readonly string TemplatesKey = "Templates";
        private static readonly string ObsoleteFolderIdentifier = ".Obsolete";
        private static readonly string Obsoletetemplates = "ObsoleteTemplates";
        private static readonly char Separator = ',';
        private static readonly string TmpFolder = ".tmp";

        [CustomAction("MarkObsoleteTemplates")]
        public static ActionResult MarkObsoleteTemplates(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            var templateUninstallPath = session.GetTargetPath(TemplatesKey);
            // GetTargetPath returns a path ending in a backslash; trimming it makes the suffix
            // extend the folder name instead of adding a child. Example: "C:\App\Templates\"
            // becomes "C:\App\Templates.Obsolete".
            var obsoleteFolderPath = templateUninstallPath.TrimEnd('\\') + ObsoleteFolderIdentifier;
            var obsoleteTemplates = session[Obsoletetemplates];

            // An unset or blank property leaves the templates untouched.
            if (string.IsNullOrWhiteSpace(obsoleteTemplates))
            {
                return ActionResult.Success;
            }

            // Entries are not trimmed, so "a, b" looks for a folder named " b" with a leading
            // space. A name with no matching folder is skipped silently.
            var templates = obsoleteTemplates.Split(Separator);
            foreach (var t in templates)
            {
                var templatePath = Path.Combine(templateUninstallPath, t);
                if (Directory.Exists(templatePath))
                {
                    var buPath = Path.Combine(obsoleteFolderPath, t);

                    if (!Directory.Exists(obsoleteFolderPath))
                    {
                        Directory.CreateDirectory(obsoleteFolderPath);
                    }
                    
                    // Directory.Move fails if the destination exists, so an earlier copy of the
                    // same template in the obsolete folder is deleted first.
                    if (Directory.Exists(buPath))
                    {
                        Directory.Delete(buPath, true);
                    }
                    
                    Directory.Move(templatePath, buPath);
                }
            }

            return ActionResult.Success;
        }

        [CustomAction("BackUpTemplates")]
        public static ActionResult BackUpTemplates(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            var templateUninstallPath = session.GetTargetPath(TemplatesKey);
            // Same sibling naming as the obsolete folder, for example "C:\App\Templates.tmp".
            var tmpFolderPath = templateUninstallPath.TrimEnd('\\') + TmpFolder;

            // With no templates folder there is nothing to back up, and no ".tmp" folder is
            // created.
            if (Directory.Exists(templateUninstallPath))
            {
                CopyDirectory(templateUninstallPath, tmpFolderPath);
            }

            return ActionResult.Success;
        }
        
        [CustomAction("RestoreTemplates")]
        public static ActionResult RestoreTemplates(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            var templateUninstallPath = session.GetTargetPath(TemplatesKey);
            var tmpFolderPath = templateUninstallPath.TrimEnd('\\') + TmpFolder;

            if (Directory.Exists(tmpFolderPath))
            {
                CopyDirectory(tmpFolderPath, templateUninstallPath);
                // Deleting the backup after copying means a second RestoreTemplates call finds no
                // ".tmp" folder and does nothing.
                Directory.Delete(tmpFolderPath, true);
            }

            return ActionResult.Success;
        }

        private static void CopyDirectory(string sourceDirectory, string targetDirectory)
        {
            var diSource = new DirectoryInfo(sourceDirectory);
            var diTarget = new DirectoryInfo(targetDirectory);

            CopyAll(diSource, diTarget);
        }

        private static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            // CreateDirectory does nothing when the folder already exists, which lets the copy
            // merge into an existing tree.
            Directory.CreateDirectory(target.FullName);

            // Copy each file into the new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                // A file already present in the target wins; the source copy only fills the gap.
                // For example, a template replaced by the new install keeps its new version on
                // restore.
                if (!File.Exists(Path.Combine(target.FullName, fi.Name)))
                {
                    fi.CopyTo(Path.Combine(target.FullName, fi.Name), false);
                }
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                // CreateSubdirectory also succeeds for an existing folder, so recursion merges
                // nested folders the same way as the top level.
                DirectoryInfo nextTargetSubDir =
                    target.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }
    }
}

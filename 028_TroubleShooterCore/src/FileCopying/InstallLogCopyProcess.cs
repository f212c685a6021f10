/*
 * Copies install log files into a folder under the model's target folder, searching the nearest
 * enclosing folder named temp. Execute builds and creates the target folder, expands the
 * configured source folder, and lets GetTempLocation walk up its parents to find that temp folder,
 * falling back to the expanded folder itself. Matches for each include pattern are copied flat
 * into the target, and failures on single files are listed in the task Message through AddMessage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace TroubleShooter.Core.FileCopying
{
    public class InstallLogCopyProcess : IFileCopy
    {
        private const string TEMP = "temp";

        /// <summary>
        /// Copy Install Log files to the target folder.
        /// </summary>
        public void Execute(ProductModel model, FileCopy installLogCopy, CancellationToken ct)
        {
            Log.Info("Install Log copy process starting <<<");
            List<string> files = new List<string>();
            try
            {
                ct.ThrowIfCancellationRequested();
                // Uses the same layout as the general copy: TargetFolder, then Folder, then the
                // raw SourceFolder when the structure is recreated.
                string targetFolder = model.TargetFolder;

                if (!string.IsNullOrWhiteSpace(installLogCopy.Folder))
                {
                    targetFolder = Path.Combine(model.TargetFolder, installLogCopy.Folder);
                }
                if (installLogCopy.CreateSourceFolderStructure)
                {
                    targetFolder = Path.Combine(targetFolder, installLogCopy.SourceFolder);
                }
                if (!Directory.Exists(targetFolder))
                {
                    Directory.CreateDirectory(targetFolder);
                }

                string tempLocation = Environment.ExpandEnvironmentVariables(installLogCopy.SourceFolder);
                DirectoryInfo tempDirectory = new DirectoryInfo(tempLocation);
                // E.g. %TEMP%\Setup expanding to ...\Local\Temp\Setup yields ...\Local\Temp, so
                // the search starts from the temp folder rather than the configured subfolder.
                tempLocation = GetTempLocation(tempDirectory);
                if (string.IsNullOrEmpty(tempLocation))
                {
                    tempLocation = tempDirectory.FullName;
                }

                SearchOption searchOption = SearchOption.TopDirectoryOnly;
                if (installLogCopy.Recursive)
                {
                    searchOption = SearchOption.AllDirectories;
                }

                for (int i = 0; i < installLogCopy.IncludeFiles.Count; i++)
                {
                    ct.ThrowIfCancellationRequested();
                    // A failing pattern is not caught here per pattern, so it fails the whole
                    // task.
                    files.AddRange(Directory.EnumerateFiles(tempLocation, installLogCopy.IncludeFiles[i], searchOption));
                }

                foreach (string file in files)
                {
                    try
                    {
                        ct.ThrowIfCancellationRequested();
                        // Only the file name is kept, so files with the same name from different
                        // subfolders overwrite each other and the last one copied wins.
                        File.Copy(file, Path.Combine(targetFolder, Path.GetFileName(file)), true);
                    }
                    catch
                    {
                        AddMessage(installLogCopy, file);
                    }
                }
                Log.Info("Install Log copy marked as Done >>>");
                installLogCopy.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                installLogCopy.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception ex)
            {
                installLogCopy.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("Install Log copy process failed with error: {0}", ex));
            }
        }

        /// <summary>
        /// Locate temp Folder of the current user
        /// </summary>
        private string GetTempLocation(DirectoryInfo di)
        {
            // Names are compared to "temp" case-insensitively. The recursion ends at the root,
            // whose Parent is null, and returns an empty string when no ancestor matches.
            if (di == null || string.IsNullOrWhiteSpace(di.Name))
            {
                return string.Empty;
            }
            if (string.Equals(di.Name, TEMP, StringComparison.InvariantCultureIgnoreCase))
            {
                return di.FullName;
            }
            else
            {
                return GetTempLocation(di.Parent);
            }
        }

        /// <summary>
        /// Prepares the install log copy error message
        /// </summary>
        /// <param name="installLogCopy">FileCopy object</param>
        /// <param name="file">File path to list as error</param>
        private void AddMessage(FileCopy installLogCopy, string file)
        {
            // Accumulates failures the same way as the general copy: the first one sets Message,
            // and later ones are appended on new lines.
            if (installLogCopy != null && !string.IsNullOrEmpty(file))
            {
                if (string.IsNullOrEmpty(installLogCopy.Message))
                {
                    installLogCopy.Message
                       = string.Format(Properties.Resources.Msg_FileCopying, Properties.Resources.Name_FileCopying, file);
                }
                else
                {
                    installLogCopy.Message = string.Format("{0}{1}{2}"
                        , installLogCopy.Message, Environment.NewLine
                        , string.Format(Properties.Resources.Msg_FileCopying, Properties.Resources.Name_FileCopying, file));

                }
            }
        }
    }
}

/*
 * Copies files that match include patterns from a source folder into a folder under the model's
 * target folder, filtered by a size limit and by case-insensitive exclude wildcards. Execute
 * builds and creates the target folder, resolves the source folder against the install path or the
 * environment, optionally recreates the source subfolder tree, collects matches for each include
 * pattern, and copies each file that IsFileValid accepts. Files that fail to copy are listed in
 * the task Message through AddMessage without failing the task. The exclude list is kept on the
 * instance between building it and checking each file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace TroubleShooter.Core.FileCopying
{
    public class FileCopyProcess : IFileCopy
    {
        /// <summary>
        /// Exclusion patterns for the current run. When it is null, no file is excluded by name.
        /// </summary>
        private List<Wildcard> Wildcards { get; set; }

        /// <summary>
        /// Copy default file manifest as defined by installaton vendor.
        /// </summary>
        public void Execute(ProductModel model, FileCopy fileCopy, CancellationToken ct)
        {
            // These checks sit outside the try, so the exceptions reach the caller instead of
            // setting a status.
            if (model == null)
            {
                throw new ArgumentNullException("Cannot use a null model object");
            }
            if (fileCopy == null)
            {
                throw new ArgumentNullException("Cannot use a null fileCopy object");
            }
            List<string> files = new List<string>();
            string targetFolder = model.TargetFolder;
            try
            {
                ct.ThrowIfCancellationRequested();
                if (!string.IsNullOrWhiteSpace(fileCopy.Folder))
                {
                    // The target is TargetFolder, then Folder if set, then the raw SourceFolder
                    // when the structure is recreated, e.g. C:\Out, Logs and Data give
                    // C:\Out\Logs\Data. This uses SourceFolder before it is resolved below, so the
                    // order of these steps matters.
                    targetFolder = Path.Combine(model.TargetFolder, fileCopy.Folder);
                }
                if (fileCopy.CreateSourceFolderStructure)
                {
                    targetFolder = Path.Combine(targetFolder, fileCopy.SourceFolder);
                }
                if (!Directory.Exists(targetFolder))
                {
                    Directory.CreateDirectory(targetFolder);
                }
                // The trailing separator is part of the string that replaces the source prefix in
                // the paths below.
                targetFolder = targetFolder + Path.DirectorySeparatorChar;
                Log.Info(string.Format("Copy process for {0} starting >>", targetFolder));
                ct.ThrowIfCancellationRequested();

                // SourceFolder is overwritten in place with the resolved path: relative to
                // InstallPath for product files, environment-expanded otherwise. Execute therefore
                // expects an unresolved value on the FileCopy it receives.
                if (fileCopy.IsProductFilesCopy)
                {
                    if (string.IsNullOrWhiteSpace(fileCopy.SourceFolder))
                    {
                        fileCopy.SourceFolder = model.InstallPath;
                    }
                    else
                    {
                        fileCopy.SourceFolder = Path.Combine(model.InstallPath, fileCopy.SourceFolder);
                    }
                }
                else
                {
                    fileCopy.SourceFolder = Environment.ExpandEnvironmentVariables(fileCopy.SourceFolder);
                }
                // A missing source folder only logs a warning, and the task still ends as Done.
                if (!Directory.Exists(fileCopy.SourceFolder))
                {
                    Log.Warn(string.Format("{0} doesn't exist, skipping copy.", fileCopy.SourceFolder));
                }
                else
                {
                    SearchOption searchOption = SearchOption.TopDirectoryOnly;
                    if (fileCopy.Recursive)
                    {
                        searchOption = SearchOption.AllDirectories;
                    }
                    // Recreates every source subfolder under the target by swapping the source
                    // prefix, so empty folders are copied too.
                    if (fileCopy.CreateSourceFolderStructure)
                    {
                        string[] directories = Directory.GetDirectories(fileCopy.SourceFolder, "*", searchOption);
                        foreach (string directory in directories)
                        {
                            Directory.CreateDirectory(directory.Replace(fileCopy.SourceFolder, targetFolder));
                        }
                    }
                    // Each include pattern is enumerated on its own, and a failing pattern is
                    // logged and skipped. A file that two patterns match is listed twice and
                    // copied twice, which is harmless because overwrite is on.
                    for (int i = 0; i < fileCopy.IncludeFiles.Count; i++)
                    {
                        ct.ThrowIfCancellationRequested();
                        try
                        {
                            files.AddRange(Directory.EnumerateFiles(fileCopy.SourceFolder,
                                fileCopy.IncludeFiles[i],
                                searchOption));
                        }
                        catch (Exception ex)
                        {
                            Log.Warn(string.Format("Warning: Could not enumarate files for {0}: {1}",
                                fileCopy.SourceFolder, ex));
                        }
                    }
                    // Each exclude pattern becomes a case-insensitive anchored regex, e.g. "*.tmp"
                    // matches "A.TMP" but not "a.tmp.bak".
                    if (fileCopy.ExcludeFiles != null)
                    {
                        Wildcards = new List<Wildcard>();
                        foreach (string exclude in fileCopy.ExcludeFiles)
                        {
                            Wildcards.Add(new Wildcard(exclude, RegexOptions.IgnoreCase));
                        }
                    }
                    foreach (string file in files)
                    {
                        ct.ThrowIfCancellationRequested();
                        try
                        {
                            FileInfo fileInfo = new FileInfo(file);
                            if (IsFileValid(fileInfo, fileCopy))
                            {
                                // The destination mirrors the file's path below the source folder.
                                // The directory is created first because File.Copy does not create
                                // it.
                                string destination = file.Replace(fileCopy.SourceFolder, targetFolder);
                                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                                File.Copy(
                                    file, destination, true);
                            }
                        }
                        catch
                        {
                            // A failure on one file is recorded, and the loop moves on to the next
                            // file.
                            AddMessage(fileCopy, file);
                        }
                    }
                }
                Log.Info(string.Format("Copy process for {0} finished successfully <<", targetFolder));
                fileCopy.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                fileCopy.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception ex)
            {
                fileCopy.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("Exception while processing {0}: {1}", targetFolder, ex));
                Log.Error(string.Format("Copy process for {0} failed! <<", targetFolder));
            }
        }

        /// <summary>
        /// Validates whether the file should be included in the copy (size limits & wildcard exclusions)
        /// </summary>
        /// <param name="fileInfo">FileInfo of the target file.</param>
        /// <param name="fileCopy">Current FileCopy object with the size & wildcard details.</param>
        /// <returns></returns>
        private bool IsFileValid(FileInfo fileInfo, FileCopy fileCopy)
        {
            bool isValid = true;
            //check for existence since the file can be removed between listing the files and this check.
            if (fileInfo.Exists)
            {
                //Limit size
                if (fileCopy.FileSizeLimit > 0)
                {
                    // FileSizeLimit is in megabytes, e.g. 5 gives 5 × 1024 × 1024 = 5,242,880
                    // bytes, and any larger file is rejected. Zero or less means no limit.
                    if (fileInfo.Length > fileCopy.FileSizeLimit * 1024 * 1024)
                    {
                        isValid = false;
                    }
                }

                //Wildcards exlusions
                if (this.Wildcards != null)
                {
                    foreach (Wildcard wildcard in this.Wildcards)
                    {
                        // Only the file name is matched, not its folder. Any single match rejects
                        // the file.
                        if (wildcard.IsMatch(fileInfo.Name))
                        {
                            isValid = false;
                        }
                    }
                }
            }
            else
            {
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// Prepares the file copying output message
        /// </summary>
        /// <param name="fileCopy">FileCopy object</param>
        /// <param name="file">File path to list as error</param>
        private void AddMessage(FileCopy fileCopy, string file)
        {
            // Ignores a null task or an empty path. The first failure sets Message from the
            // resource format, and later ones are appended on new lines, one per file.
            if (fileCopy != null && !string.IsNullOrEmpty(file))
            {
                if (string.IsNullOrEmpty(fileCopy.Message))
                {
                    fileCopy.Message =
                        string.Format(Properties.Resources.Msg_FileCopying, Properties.Resources.Name_FileCopying,
                            file);
                }
                else
                {
                    fileCopy.Message = string.Format("{0}{1}{2}", fileCopy.Message, Environment.NewLine,
                        string.Format(Properties.Resources.Msg_FileCopying, Properties.Resources.Name_FileCopying,
                            file));
                }
            }
        }
    }
}

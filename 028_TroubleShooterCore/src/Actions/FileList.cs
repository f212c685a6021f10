/*
 * Writes a text report of every file beneath the product's install folder, with creation time,
 * size, file version, attributes and access rules. Execute gathers the data through
 * ProcessDirectories. That method reads one directory's files in parallel, then recurses into each
 * subdirectory in parallel, so several threads add to the one shared directory list at once. After
 * the whole tree is gathered, Execute sorts the directories by full path and formats them into one
 * string, written to the action's file in a single call. The outcome is reported only through
 * action.Status: Done, Cancelled or Failed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TroubleShooter.Core.Models;
using Action = TroubleShooter.Core.Models.Action;

namespace TroubleShooter.Core.Actions
{
    /// <summary>
    /// Gets a list of files and directories for a given root directory
    /// </summary>
    public class FileList : IAction
    {
        /// <summary>
        /// Special string to match any file
        /// *.* is defined by the Ms environment so used here as well
        /// </summary>
        private const string AnyFilesSymbol = "*.*";

        /// <summary>
        /// Initializes a new instance of the <see cref="FileList"/> class.
        /// </summary>
        public FileList()
        {
        }

        /// <summary>
        /// Executes the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="action">The action.</param>
        /// <param name="ct">The ct.</param>
        public void Execute(ProductModel model, Action action, CancellationToken ct)
        {
            Log.Info("FileList Action starting <<<");
            try
            {
                // Cancellation is checked only here, before the walk starts; once
                // ProcessDirectories runs, the token is not consulted again, so the whole tree is
                // listed.
                ct.ThrowIfCancellationRequested();

                List<DirectoryInfoExtended> directories = new List<DirectoryInfoExtended>();
                // The install path is the root of the walk. An UnauthorizedAccessException on the
                // root itself is not caught in ProcessDirectories, so it reaches the general catch
                // below and marks the action Failed. The same error on a subdirectory is only
                // logged.
                ProcessDirectories(model.InstallPath, directories);

                StringBuilder fileList = new StringBuilder();

                // Sorting by full path puts a parent before its descendants, e.g. C:\A before
                // C:\A\B, whatever order the parallel walk added them in. Files inside a directory
                // keep the ConcurrentBag's enumeration order, which is not sorted.
                foreach (DirectoryInfoExtended directory in directories.OrderBy(x => x.Name))
                {
                    fileList.AppendLine(string.Format("Directory of {0}", directory.Name));

                    foreach (FileInfoExtended file in directory.Files)
                    {
                        fileList.AppendLine(string.Format("\tFILE:\t\t{0}\t{1}\t{2}", file.Name, file.CreationTime.ToString(), file.Length));
                        fileList.AppendLine(string.Format("\tVersion:\t{0}", file.Version.FileVersion));
                        fileList.AppendLine(string.Format("\tAttributes:\t{0}", file.Attributes.ToString()));
                        // AccessInfo is empty when the file had no rules, and holds the fallback
                        // text when reading them was denied; each rule adds three tab-indented
                        // lines.
                        if (!string.IsNullOrWhiteSpace(file.AccessInfo))
                        {
                            fileList.AppendLine(file.AccessInfo);
                        }
                    }

                    // A directory with no files prints only its header line, with no count and no
                    // spacing lines after it.
                    if (directory.Files.Count > 0)
                    {
                        fileList.AppendLine(string.Format("\t\t{0} Files in directory.", directory.Files.Count));
                        fileList.AppendLine();
                        fileList.AppendLine();
                    }
                }

                // File.WriteAllText replaces any existing file of the same name in the target
                // folder.
                File.WriteAllText(Path.Combine(model.TargetFolder, action.File), fileList.ToString());

                Log.Info("FileList Action marked as Done >>>");
                action.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException cancelled)
            {
                // Only a cancel at the start check lands here; no message is set and nothing is
                // logged.
                action.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception e)
            {
                action.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("Error: FileList Action failed with error: {0}", e));
            }
        }

        /// <summary>
        /// Gets the list of directories in the given directory. Once complete the function is called
        /// recursevely for any more subfolders.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <param name="directories">The directories.</param>
        private void ProcessDirectories(string directory, List<DirectoryInfoExtended> directories)
        {
            #region Get the directory's info

            // TopDirectoryOnly keeps this call to one level; deeper levels are reached by the
            // recursion further down.
            List<string> filenames = new List<string>(Directory.GetFiles(directory, AnyFilesSymbol, SearchOption.TopDirectoryOnly));

            DirectoryInfoExtended directoryInfo = new DirectoryInfoExtended()
            {
                Name = directory,
                Files = new ConcurrentBag<FileInfoExtended>()
            };

            // Process each file in the directory in parallel.
            // We use a ConcurrentBag because we are processing in parallel.
            Parallel.ForEach(filenames,
                             file =>
                             {
                                 // Each file is read on a pool thread. FileVersionInfo reads the
                                 // version resource from the full path, so a file without one
                                 // gives an empty Version line.
                                 FileInfo fileInfo = new FileInfo(file);
                                 FileInfoExtended fileInfoEx = new FileInfoExtended()
                                 {
                                     Name = fileInfo.Name,
                                     CreationTime = fileInfo.CreationTime.ToString(),
                                     Length = fileInfo.Length,
                                     Version = FileVersionInfo.GetVersionInfo(fileInfo.ToString()),
                                     Attributes = fileInfo.Attributes,
                                     AccessInfo = string.Empty
                                 };

                                 try
                                 {
                                     // Both flags request explicit and inherited rules, and
                                     // typeof(NTAccount) gives each rule's identity as an account
                                     // name rather than a SID.
                                     AuthorizationRuleCollection acl = fileInfo.GetAccessControl().GetAccessRules(true, true, typeof(NTAccount));
                                     foreach (FileSystemAccessRule ace in acl)
                                     {
                                         fileInfoEx.AccessInfo += GetAceInformation(ace);
                                     }
                                 }
                                 catch (UnauthorizedAccessException uae)
                                 {
                                     // Only access denial is caught here. Any other error while
                                     // reading a file escapes Parallel.ForEach as an
                                     // AggregateException and fails the whole action.
                                     fileInfoEx.AccessInfo = "Unkown (file innaccessible)";
                                     Log.Warn(string.Format("Could not get access to {0}. Will not give info on access rules. Reason: {1}", file, uae.Message));
                                 }
                                 directoryInfo.Files.Add(fileInfoEx);
                             });

            // The shared list is a plain List, so adds from concurrent recursive calls are
            // serialised by locking the list itself. A directory is added before its children are
            // walked.
            lock (directories)
            {
                directories.Add(directoryInfo);
            }

            #endregion Get the directory's info

            #region Get child directories info

            // Get all subdirectories in parallel
            Parallel.ForEach(Directory.GetDirectories(directory),
                                           dir =>
                                           {
                                               // Each subdirectory is walked on its own parallel
                                               // task, and that call fans out over its own
                                               // children, so the parallelism nests through the
                                               // tree.
                                               try
                                               {
                                                   ProcessDirectories(dir, directories);
                                               }
                                               catch (UnauthorizedAccessException uae)
                                               {
                                                   // A denied subdirectory is skipped together with its
                                                   // whole subtree; the rest of the walk goes on.
                                                   Log.Warn(string.Format("Could not get access to {0}. Will not list its content. Reason: {1}", dir, uae.Message));
                                               }
                                           });

            #endregion Get child directories info
        }

        /// <summary>
        /// Gets the ace information.
        /// </summary>
        /// <param name="ace">The ace.</param>
        /// <returns></returns>
        private string GetAceInformation(FileSystemAccessRule ace)
        {
            // Builds one rule's block: the account, whether the rule allows or denies, and the
            // rights flags, each on its own tab-indented line.
            StringBuilder aceInfo = new StringBuilder();
            string tabSpace = string.Format("\tAccount:\t{0}", ace.IdentityReference.Value);
            aceInfo.AppendLine(tabSpace);
            tabSpace = string.Format("\tType:\t\t{0}", ace.AccessControlType);
            aceInfo.AppendLine(tabSpace);
            tabSpace = string.Format("\tRights:\t\t{0}", ace.FileSystemRights);
            aceInfo.AppendLine(tabSpace);
            return aceInfo.ToString();
        }
    }
}

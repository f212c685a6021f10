/*
 * Writes a report of the processes running at call time. For each one it writes the name, id,
 * priority, thread and handle counts and memory figures from System.Diagnostics.Process, plus page
 * faults and command line read from WMI's Win32_Process class. GetWMIInfo runs first and fills
 * wmiInfoList, which Execute then searches by process id; a process missing from that list gets
 * empty values. The RunningProcess property holds the name of the process being written, so
 * AddMessage can name it when reading that process throws.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Threading;
using TroubleShooter.Core.Properties;

namespace TroubleShooter.Core.Actions
{
    /// <summary>
    /// Process information read through WMI
    /// </summary>
    public class WMIInfo
    {
        /// <summary>
        /// Gets or sets the process ID.
        /// </summary>
        /// <value>
        /// The process ID.
        /// </value>
        public int ProcessID { get; set; }

        /// <summary>
        /// Gets or sets the command line.
        /// </summary>
        /// <value>
        /// The command line.
        /// </value>
        public string CommandLine { get; set; }

        /// <summary>
        /// Gets or sets the page faults.
        /// </summary>
        /// <value>
        /// The page faults.
        /// </value>
        public string PageFaults { get; set; }
    }

    /// <summary>
    /// Gets a list of running processes and some info on them
    /// </summary>
    public class RunningProcesses : IAction
    {
        /// <summary>
        /// The WMI info list
        /// </summary>
        private System.Collections.Generic.List<WMIInfo> wmiInfoList = new System.Collections.Generic.List<WMIInfo>();

        /// <summary>
        /// Initializes a new instance of the <see cref="RunningProcesses"/> class.
        /// </summary>
        public RunningProcesses()
        { }

        /// <summary>
        /// Executes the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="action">The action.</param>
        /// <param name="ct">The ct.</param>
        public void Execute(ProductModel model, Models.Action action, CancellationToken ct)
        {
            Log.Info("RunningProcesses Action starting <<<");
            StreamWriter outFile = null;
            // The process snapshot and the WMI query are taken at slightly different moments, so a
            // process may appear in one and not in the other.
            Process[] collection = Process.GetProcesses();

            // GetWMIInfo clears and refills wmiInfoList on every call, so an instance used for a
            // second run does not carry old entries.
            GetWMIInfo();
            try
            {
                ct.ThrowIfCancellationRequested();

                using (outFile = new StreamWriter(Path.Combine(model.TargetFolder, action.File)))
                {
                    outFile.WriteLine();
                    outFile.WriteLine("==============================================================================");
                    outFile.WriteLine(Resources.Title_RunningProcesses);
                    outFile.WriteLine("==============================================================================");
                    outFile.WriteLine();

                    foreach (Process p in collection)
                    {
                        // Cancellation is checked per process; the file then keeps the processes
                        // written so far.
                        ct.ThrowIfCancellationRequested();

                        // Reading properties of an exited or protected process can throw. The
                        // catch records a message naming that process and the loop moves on, and
                        // the status still ends as Done. Lines written before the throw stay in
                        // the file.
                        try
                        {
                            RunningProcess = p.ProcessName;
                            outFile.WriteLine(StringExt.InfoLine("NAME", p.ProcessName));
                            outFile.WriteLine(StringExt.InfoLine("Process Id", p.Id));
                            outFile.WriteLine(StringExt.InfoLine("Priority", p.BasePriority));
                            outFile.WriteLine(StringExt.InfoLine("Thread Count", p.Threads.Count));
                            outFile.WriteLine(StringExt.InfoLine("Handle Count", p.HandleCount));
                            outFile.WriteLine(StringExt.InfoLine("Working Set Size", p.WorkingSet64));
                            outFile.WriteLine(StringExt.InfoLine("Peak Working Set Size", p.PeakWorkingSet64));
                            outFile.WriteLine(StringExt.InfoLine("Paged Memory:", p.PagedMemorySize64));
                            outFile.WriteLine(StringExt.InfoLine("Peak Paged Memory", p.PeakPagedMemorySize64));

                            // List.Find scans the whole WMI list once per process. A missing id
                            // yields null, and both WMI fields are then written as empty text.
                            WMIInfo info = wmiInfoList.Find(x => x.ProcessID == p.Id);
                            outFile.WriteLine(StringExt.InfoLine("Page Faults", info != null ? info.PageFaults : string.Empty));
                            outFile.WriteLine(StringExt.InfoLine("Command Line", info != null ? info.CommandLine : string.Empty));

                            // WriteLine of Environment.NewLine writes two line breaks, leaving a
                            // blank line between process blocks.
                            outFile.WriteLine(Environment.NewLine);
                        }
                        catch
                        {
                            AddMessage(action);
                        }

                        outFile.Flush();
                    }

                    outFile.Flush();
                }

                Log.Info("RunningProcesses Action marked as Done >>>");
                action.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException cancelled)
            {
                action.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception e)
            {
                // This uses the process name set last. Before the first process is reached
                // RunningProcess is null, so no message is added.
                AddMessage(action);

                action.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("Error: RunningProcesses Action failed with error: {0}", e));
            }
            finally
            {
                if (outFile != null)
                {
                    outFile.Dispose();
                }
            }
        }

        /// <summary>
        /// Gets the WMI info.
        /// </summary>
        private void GetWMIInfo()
        {
            // Only three columns are selected. Convert.ToString turns a null WMI value, such as a
            // missing CommandLine, into an empty string.
            ManagementObjectSearcher searcher = null;
            ManagementObjectCollection collection = null;
            wmiInfoList.Clear();

            try
            {
                using (searcher = new ManagementObjectSearcher("SELECT ProcessId, CommandLine, PageFaults FROM Win32_Process"))
                {
                    using (collection = searcher.Get())
                    {
                        foreach (ManagementObject wmiObject in collection)
                        {
                            WMIInfo info = new WMIInfo();
                            info.ProcessID = Convert.ToInt32(wmiObject["ProcessId"]);
                            info.CommandLine = Convert.ToString(wmiObject["CommandLine"]);
                            info.PageFaults = Convert.ToString(wmiObject["PageFaults"]);
                            wmiInfoList.Add(info);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A WMI failure is logged and swallowed. Entries added before the failure stay in
                // the list, and the report shows empty WMI fields for the remaining processes.
                Log.Error(string.Format("Error: RunningProcesses WMI query failed with error: {0}", e));
                return;
            }
            finally
            {
                if (collection != null)
                {
                    collection.Dispose();
                }
                if (searcher != null)
                {
                    searcher.Dispose();
                }

            }
        }

        /// <summary>
        /// Adds the message.
        /// </summary>
        /// <param name="action">The action.</param>
        private void AddMessage(Models.Action action)
        {
            // A message is added only when a process name is known. Later failures are appended on
            // new lines, so two failing processes give two lines of Msg_RunningProcesses text.
            if ((action != null) && (!string.IsNullOrEmpty(RunningProcess)))
            {
                if (string.IsNullOrEmpty(action.Message))
                {
                    action.Message = string.Format(Resources.Msg_RunningProcesses, Resources.Name_RunningProcesses, RunningProcess);
                }
                else
                {
                    action.Message = string.Format("{0}{1}{2}", action.Message, Environment.NewLine, string.Format(Resources.Msg_RunningProcesses, Resources.Name_RunningProcesses, RunningProcess));
                }
            }
        }

        /// <summary>
        /// Gets or sets the running processes.
        /// </summary>
        /// <value>
        /// The running processes.
        /// </value>
        private string RunningProcess { get; set; }
    }
}

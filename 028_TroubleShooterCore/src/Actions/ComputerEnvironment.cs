/*
 * Writes a snapshot of the machine into the action's file in three sections under titled headers.
 * The first holds the process's environment variables, the second basic operating system facts
 * from the runtime, and the third one block of fields per Win32_OperatingSystem instance read
 * through WMI. Cancellation is checked before the file is created and again before the WMI query,
 * but not inside the loops. Success, cancellation or failure is reported only through
 * action.Status, with a resource message and a log entry added when an exception occurs.
 */
namespace TroubleShooter.Core.Actions
{
    using System;
    using Action = TroubleShooter.Core.Models.Action;
    using System.Collections;
    using System.IO;
    using System.Management;
    using System.Threading;
    using TroubleShooter.Core.Properties;

    /// <summary>
    /// Action for collecting computer and user environment variable 
    /// </summary>
    internal class ComputerEnvironment : IAction
    {
        public ComputerEnvironment()
        {
        }

        /// <summary>
        /// ComputerEnvironment action implementation
        /// </summary>
        /// <param name="model">Product model</param>
        /// <param name="action">Action model</param>
        /// <param name="ct">Cancellation token</param>
        public void Execute(ProductModel model, Action action, CancellationToken ct)
        {
            Log.Info("ComputerEnvironment Action starting <<<");

            StreamWriter output = null;
            ManagementClass mObject = null;

            try
            {
                ct.ThrowIfCancellationRequested();

                using (output = new StreamWriter(Path.Combine(model.TargetFolder, action.File)))
                {
                    // Collect user environmenet
                    output.WriteLine();
                    output.WriteLine("==============================================================================");
                    output.WriteLine(Resources.Title_Environment);
                    output.WriteLine("==============================================================================");
                    output.WriteLine();

                    // GetEnvironmentVariables returns a non-generic dictionary, so each entry
                    // arrives as a DictionaryEntry, and the entries come in no particular order,
                    // so line order can differ between runs.
                    foreach (DictionaryEntry de in Environment.GetEnvironmentVariables())
                    {
                        output.WriteLine(StringExt.InfoLine(de.Key, de.Value));
                    }

                    output.WriteLine();
                    // Flushing after the first section moves it from the writer's buffer into the
                    // file before the slower WMI work starts.
                    output.Flush();

                    // Collect OS info
                    output.WriteLine();
                    output.WriteLine("==============================================================================");
                    output.WriteLine(Resources.Title_OS);
                    output.WriteLine("==============================================================================");
                    output.WriteLine();
                    output.WriteLine(StringExt.InfoLine("Machine Name", Environment.MachineName));
                    output.WriteLine(StringExt.InfoLine("Platform", Environment.OSVersion.Platform));
                    output.WriteLine(StringExt.InfoLine("OS Service Pack", Environment.OSVersion.ServicePack));
                    // ToString(4) asks for exactly four components, major.minor.build.revision,
                    // and Version throws ArgumentException if the value does not define that many.
                    output.WriteLine(StringExt.InfoLine("OS Version", Environment.OSVersion.Version.ToString(4)));
                    output.WriteLine(StringExt.InfoLine("OS Version String", Environment.OSVersion.VersionString));
                    output.WriteLine(StringExt.InfoLine(".NET CLR version", Environment.Version.ToString(4)));
                    output.WriteLine(StringExt.InfoLine("64Bit OS", Environment.Is64BitOperatingSystem));
                    output.WriteLine(StringExt.InfoLine("Number of Processors", Environment.ProcessorCount));

                    // This is the last cancellation point, because once the WMI query starts the
                    // action runs to completion.
                    ct.ThrowIfCancellationRequested();
                    // Collect OS info from Win32_OperatingSystem
                    using (mObject = new ManagementClass("Win32_OperatingSystem"))
                    {
                        // GetInstances returns every Win32_OperatingSystem object, and each one
                        // produces a full block of the twelve fields below, with no separator
                        // between blocks.
                        foreach (ManagementObject item in mObject.GetInstances())
                        {
                            output.WriteLine(StringExt.InfoLine("OS Name", item["Name"]));
                            output.WriteLine(StringExt.InfoLine("Organization", item["Organization"]));
                            output.WriteLine(StringExt.InfoLine("Serial Number", item["SerialNumber"]));
                            output.WriteLine(StringExt.InfoLine("Number of Users", item["NumberOfUsers"]));
                            output.WriteLine(StringExt.InfoLine("Boot Device", item["BootDevice"]));
                            output.WriteLine(StringExt.InfoLine("System Device", item["SystemDevice"]));
                            output.WriteLine(StringExt.InfoLine("System Drive", item["SystemDrive"]));
                            output.WriteLine(StringExt.InfoLine("WindowsDirectory", item["WindowsDirectory"]));
                            output.WriteLine(StringExt.InfoLine("System Directory", item["SystemDirectory"]));
                            // The three memory figures are written as WMI returns them, with no
                            // unit conversion.
                            output.WriteLine(StringExt.InfoLine("Free Physical Memory", item["FreePhysicalMemory"]));
                            output.WriteLine(StringExt.InfoLine("Free Space in Paging Files", item["FreeSpaceInPagingFiles"]));
                            output.WriteLine(StringExt.InfoLine("Free Virtual Memory", item["FreeVirtualMemory"]));
                        }
                    }

                    output.Flush();
                }

                Log.Info("ComputerEnvironment Action marked as Done >>>");
                action.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                // Cancellation sets only the status, and lines already written stay in the file
                // because the using block still closes the writer.
                action.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception ex)
            {
                // A generic resource message is stored on the action for display, while the full
                // exception text goes to the log.
                action.Message = string.Format(Resources.Msg_Environment, Resources.Name_Environment);
                action.Status = TASK_STATUS.Failed;

                Log.Error(string.Format("Error: ComputerEnvironment Action failed with error: {0}", ex));
            }
            finally
            {
                if (output != null)
                {
                    output.Dispose();
                }

                if (mObject != null)
                {
                    mObject.Dispose();
                }
            }
        }
    }
}

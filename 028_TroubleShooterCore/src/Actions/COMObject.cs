/*
 * Writes a text report of registered in-process COM classes whose server DLL sits under the
 * product's install folder or its common folder. Execute builds two WQL queries from the product
 * model and runs each through WMI in turn. For every class returned it writes six properties,
 * under a titled header, into the action's file in the target folder. Cancellation is checked
 * before the file is opened and before each query. The outcome is reported only through
 * action.Status, with action.Message and a log entry added on failure.
 */
namespace TroubleShooter.Core.Actions
{
    using System;
    using Action = TroubleShooter.Core.Models.Action;
    using System.IO;
    using System.Management;
    using System.Threading;
    using TroubleShooter.Core.Properties;

    /// <summary>
    /// Class for collecting COM object info
    /// </summary>
    internal class COMObject : IAction
    {       
        public COMObject()
        {
        }

        /// <summary>
        /// COMObject action implementation
        /// </summary>
        /// <param name="model">Product model</param>
        /// <param name="action">Action model</param>
        /// <param name="ct">Cancellation token</param>
        public void Execute(ProductModel model, Action action, CancellationToken ct)
        {
            Log.Info("COMObject Action starting <<<");

            // WQL string literals treat a backslash as an escape, so each one is doubled: C:\App\
            // becomes C:\\App\\ inside the query.
            String productPath = model.InstallPath.Replace("\\", "\\\\");
            // The common path may hold %VAR% references, which are expanded before escaping so the
            // query compares against a real path.
            String productCommonPath = Environment.ExpandEnvironmentVariables(model.LANDETROCommonPath);
            productCommonPath = productCommonPath.Replace("\\" , "\\\\");

            // The common-path query matches the folder anywhere in InprocServer32 because of its
            // leading %, while the install-path query matches only values that start with it. A
            // class matching both is written once per query, since the results are not merged.
            String[] searchCriteria = { String.Format("SELECT * FROM Win32_ClassicCOMClassSetting WHERE (InprocServer32 Like \"%{0}%\")", productCommonPath), String.Format("SELECT * FROM Win32_ClassicCOMClassSetting WHERE (InprocServer32 Like \"{0}%\")", productPath) };           
            ManagementObjectSearcher moSearcher = null;
            ManagementObjectCollection moCollection = null;
            StreamWriter outFile = null;

            try
            {
                // Checked before the writer is created, so a run cancelled at this point creates
                // no output file.
                ct.ThrowIfCancellationRequested();

                using (outFile = new StreamWriter(Path.Combine(model.TargetFolder, action.File)))
                {
                    outFile.WriteLine();
                    outFile.WriteLine("==============================================================================");
                    outFile.WriteLine(Resources.Title_COM);
                    outFile.WriteLine("==============================================================================");
                    outFile.WriteLine();

                    foreach (String querySt in searchCriteria)
                    {
                        ct.ThrowIfCancellationRequested();

                        using (moSearcher = new ManagementObjectSearcher(querySt))
                        {
                            using (moCollection = moSearcher.Get())
                            {
                                foreach (ManagementObject mo in moCollection)
                                {
                                    // Each class is read and written inside its own try, so one
                                    // unreadable entry is skipped and the remaining classes are
                                    // still written.
                                    try
                                    {
                                        outFile.WriteLine(StringExt.InfoLine("Caption", mo["Caption"]));
                                        outFile.WriteLine(StringExt.InfoLine("ProgId", mo["ProgId"]));
                                        outFile.WriteLine(StringExt.InfoLine("Threading Model", mo["ThreadingModel"]));
                                        outFile.WriteLine(StringExt.InfoLine("Component Id", mo["ComponentId"]));
                                        outFile.WriteLine(StringExt.InfoLine("Type Library Id", mo["TypeLibraryId"]));
                                        outFile.WriteLine(StringExt.InfoLine("InprocServer32", mo["InprocServer32"]));
                                        outFile.WriteLine();
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }
                    }

                    outFile.Flush();
                }

                Log.Info("COMObject Action marked as Done >>>");
                // Done is set only after the whole file has been written and closed without an
                // exception.
                action.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is reported as its own status and leaves Message unchanged, unlike
                // the failure branch below.
                action.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception ex)
            {
                // The message shown to the user comes from resources, while the exception details
                // go only to the log.
                action.Message = string.Format(Resources.Msg_COM, Resources.Name_COM);
                action.Status = TASK_STATUS.Failed;

                Log.Error(string.Format("COMObject Action failed with error: {0}", ex));
            }
            finally
            {
                if (outFile != null)
                {
                    outFile.Dispose();
                }

                if (moSearcher != null)
                {
                    moSearcher.Dispose();
                }

                if (moCollection != null)
                {
                    moCollection.Dispose();
                }
            }
        }
    }
}

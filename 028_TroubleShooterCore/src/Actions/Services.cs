/*
 * Writes the display name, service name, status and type of each Windows service to the action's
 * file. The controllers come from one ServiceController.GetServices snapshot taken before the try,
 * and the finally block disposes all of them whatever the outcome. A failure on one service is
 * recorded through AddMessage, using the display name held in RunningService, and the loop
 * continues.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using TroubleShooter.Core.Properties;

namespace TroubleShooter.Core.Actions
{
    /// <summary>
    /// Retrieves information about services
    /// </summary>
    public class Services : IAction
    {
        /// <summary>
        /// Gets or sets the running services.
        /// </summary>
        /// <value>
        /// The running services.
        /// </value>
        private string RunningService { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Services"/> class.
        /// </summary>
        public Services()
        { }

        /// <summary>
        /// Executes the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="action">The action.</param>
        /// <param name="ct">The ct.</param>
        public void Execute(ProductModel model, Models.Action action, CancellationToken ct)
        {
            Log.Info("Services Action starting <<<");
            StreamWriter outFile = null;
            // Because the array is filled before the try, the finally block always has every
            // element to dispose.
            ServiceController[] collection = ServiceController.GetServices();

            try
            {
                ct.ThrowIfCancellationRequested();

                using (outFile = new StreamWriter(Path.Combine(model.TargetFolder, action.File)))
                {
                    outFile.WriteLine();
                    outFile.WriteLine("==============================================================================");
                    outFile.WriteLine(Resources.Title_Services);
                    outFile.WriteLine("==============================================================================");
                    outFile.WriteLine();

                    foreach (ServiceController p in collection)
                    {
                        ct.ThrowIfCancellationRequested();

                        try
                        {
                            RunningService = p.DisplayName;
                            outFile.WriteLine(StringExt.InfoLine("NAME", p.DisplayName));
                            outFile.WriteLine(StringExt.InfoLine("Service Name", p.ServiceName));
                            // Status is queried from the service when read. A service removed
                            // after the snapshot can throw here, and the catch records it under
                            // that service's name.
                            outFile.WriteLine(StringExt.InfoLine("Status", p.Status));
                            outFile.WriteLine(StringExt.InfoLine("Type", p.ServiceType));
                            outFile.WriteLine();
                        }
                        catch
                        {
                            AddMessage(action);
                        }

                        outFile.Flush();
                    }
                    outFile.Flush();
                }

                Log.Info("Services Action marked as Done >>>");
                action.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException cancelled)
            {
                action.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception e)
            {
                // The message names the last service reached, if any.
                AddMessage(action);
                action.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("Error: Services Action failed with error: {0}", e));
            }
            finally
            {
                if (outFile != null)
                {
                    outFile.Dispose();
                }

                // ServiceController is IDisposable, and every element is disposed here, including
                // after a cancel or a failure.
                foreach (ServiceController p in collection)
                {
                    p.Dispose();
                }
            }
        }

        /// <summary>
        /// Adds the message.
        /// </summary>
        /// <param name="action">The action.</param>
        private void AddMessage(Models.Action action)
        {
            // Messages accumulate one per line, so two failing services give two lines of
            // Msg_Services text.
            if ((action != null) && (!string.IsNullOrEmpty(RunningService)))
            {
                if (string.IsNullOrEmpty(action.Message))
                {
                    action.Message = string.Format(Resources.Msg_Services, Resources.Name_Services, RunningService);
                }
                else
                {
                    action.Message = string.Format("{0}{1}{2}", action.Message, Environment.NewLine, string.Format(Resources.Msg_Services, Resources.Name_Services, RunningService));
                }
            }
        }
    }
}

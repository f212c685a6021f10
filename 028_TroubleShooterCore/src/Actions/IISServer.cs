namespace TroubleShooter.Core.Actions
{
    using System;
    using Action = TroubleShooter.Core.Models.Action;
    using System.DirectoryServices;
    using System.IO;
    using System.Threading;
    using TroubleShooter.Core.Properties;

    /// <summary>
    /// Action for collecting IIS server info
    /// </summary>
    public class IISServer : IAction
    {
        public IISServer()
        {
        }

        /// <summary>
        /// IIServer action implementation
        /// </summary>
        /// <param name="model">Product model</param>
        /// <param name="action">Action model</param>
        /// <param name="ct">Cancellation token</param>
        public void Execute(ProductModel model, Action action, CancellationToken ct)
        {
            Log.Info("IIServer Action starting <<<");

            StreamWriter outFile = null;

            try
            {
                ct.ThrowIfCancellationRequested();

                using (outFile = new StreamWriter(Path.Combine(model.TargetFolder, action.File)))
                {
                    outFile.WriteLine();
                    outFile.WriteLine("==============================================================================");
                    outFile.WriteLine(Resources.Title_IISServers);
                    outFile.WriteLine("==============================================================================");
                    outFile.WriteLine();

                    // The using disposes the root entry here, while each child is disposed by its
                    // parent's loop once the child's subtree is done.
                    using (DirectoryEntry de = new DirectoryEntry("IIS://LocalHost/w3svc"))
                    {
                        ct.ThrowIfCancellationRequested();
                        GetIISServerInfo(de, outFile);
                    }

                    outFile.Flush();
                }

                Log.Info("IIServer Action marked as Done >>>");
                action.Status = TASK_STATUS.Done;

            }
            catch (OperationCanceledException)
            {
                action.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception ex)
            {
                action.Message = string.Format(Resources.Msg_IISServers, Resources.Name_IISServers);
                action.Status = TASK_STATUS.Failed;

                Log.Error(string.Format("Error: IIServer Action failed with error: {0}", ex));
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
        /// Get IIS Server info
        /// </summary>
        /// <param name="de">IIS directory entry</param>
        /// <param name="outFile">Out file stream writer</param>
        private void GetIISServerInfo(DirectoryEntry de, StreamWriter outFile)
        {
            try
            {
                // Schema class names are compared case-insensitively, and a node of any other
                // class is not printed, though its children are still visited.
                if (de.SchemaClassName.Equals("IIsWebVirtualDir", StringComparison.InvariantCultureIgnoreCase))
                {
                    outFile.WriteLine(StringExt.InfoLine("Path", de.Path));
                    outFile.WriteLine(StringExt.InfoLine("Authentication Type", de.AuthenticationType));
                    outFile.WriteLine(StringExt.InfoLine("Name", de.Name));
                    outFile.WriteLine(StringExt.InfoLine("Site", de.Site));

                    outFile.WriteLine();

                    // Every property is written with one line per value, so a multi-valued
                    // property yields several lines with the same key.
                    foreach (String key in de.Properties.PropertyNames)
                    {
                        // A property whose values cannot be read is skipped without a line, and
                        // the remaining properties are still written.
                        try
                        {
                            foreach (object o in de.Properties[key])
                            {
                                outFile.WriteLine(StringExt.InfoLine(key, o));
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    outFile.WriteLine();
                    outFile.WriteLine("==============================================================================");
                    outFile.WriteLine();
                }
            }
            catch (Exception)
            {
            }

            // Children are visited outside the try above, so an error while listing them is not
            // swallowed here and propagates up to Execute.
            if (de.Children != null)
            {
                foreach (DirectoryEntry child in de.Children)
                {
                    // Each child is disposed as soon as its subtree has been written, so only
                    // entries on the current branch stay open.
                    using (child)
                    {
                        GetIISServerInfo(child, outFile);
                    }
                }
            }
        }
    }
}

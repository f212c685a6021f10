/*
 * Dumps the product's registry subtree as text. The root key's values come first, then every
 * subkey below it, depth first, each key as a bracketed full name followed by one InfoLine per
 * value. Utilities.GetRegistryData resolves the model's RegistryRoot into a hive and a path. The
 * key is looked up in the 32-bit view first and then in the 64-bit view. IterateSubKeys writes
 * into the same open writer, so the key order in the file follows the recursion.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Threading;
using TroubleShooter.Core.Properties;

namespace TroubleShooter.Core.Actions
{
    /// <summary>
    /// Gathers the product's data from the registry
    /// </summary>
    public class ProductRegistry : IAction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProductRegistry" /> class.
        /// </summary>
        public ProductRegistry()
        {
        }

        /// <summary>
        /// Executes the specified model.
        /// </summary>
        /// <param name="model">The Product Model.</param>
        /// <param name="action">The action.</param>
        /// <param name="ct">The ct.</param>
        public void Execute(ProductModel model, Models.Action action, CancellationToken ct)
        {
            Log.Info("ProductRegistry Action starting <<<");
            StreamWriter outFile = null;
            RegistryKey root = null;
            try
            {
                // The cancel check runs after the file is opened, so a cancel at that point leaves
                // an empty report file behind.
                using (outFile = new StreamWriter(Path.Combine(model.TargetFolder, action.File)))
                {
                    ct.ThrowIfCancellationRequested();

                    outFile.WriteLine();
                    outFile.WriteLine("==============================================================================");
                    outFile.WriteLine(Resources.Title_Registry);
                    outFile.WriteLine("==============================================================================");
                    outFile.WriteLine();

                    RegistryData reg = Utilities.GetRegistryData(model.RegistryRoot);

                    // Check 32 bit version
                    root = RegistryKey.OpenBaseKey(reg.Hive,
                                                    RegistryView.Registry32).OpenSubKey(reg.Path);

                    // if not 32 bit try 64
                    if (root == null)
                        root = RegistryKey.OpenBaseKey(reg.Hive,
                                                    RegistryView.Registry64).OpenSubKey(reg.Path);

                    // When neither view holds the path, root is null and the calls below throw.
                    // The general catch turns that into a Failed status with the registry message.
                    ct.ThrowIfCancellationRequested();
                    outFile.Write("[");
                    // Writing a RegistryKey writes its ToString, which is the key's full name
                    // including the hive.
                    outFile.Write(root);
                    outFile.WriteLine("]");

                    // The unnamed default value, when set, is listed with an empty name.
                    foreach (var key in root.GetValueNames())
                    {
                        outFile.WriteLine(StringExt.InfoLine(key, root.GetValue(key)));
                    }

                    outFile.WriteLine();

                    // Explore all sub keys while in 'root' folder
                    IterateSubKeys(root, outFile);

                    outFile.Flush();
                }

                Log.Info("ProductRegistry Action marked as Done >>>");
                action.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException cancelled)
            {
                action.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception e)
            {
                action.Message = string.Format(Resources.Msg_Registry, Resources.Name_Registry);
                action.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("Error: ProductRegistry Action failed with error: {0}", e));
            }
            finally
            {
                if (outFile != null)
                {
                    outFile.Dispose();
                }

                // root is disposed here rather than by a using block because it is assigned inside
                // the try; the subkeys opened in IterateSubKeys are disposed there.
                if (root != null)
                {
                    root.Dispose();
                }
            }
        }

        /// <summary>
        /// Iterates the sub keys.
        /// </summary>
        /// <param name="root">The root.</param>
        /// <param name="outFile">The out file.</param>
        private void IterateSubKeys(RegistryKey root, StreamWriter outFile)
        {
            // Each subkey is written and flushed, then its own subkeys are written before the next
            // sibling. Any exception for a subkey, such as a denied read, is swallowed. That
            // subkey's remaining values and its whole subtree are then skipped with nothing
            // logged, while its siblings are still processed.
            foreach (var sub in root.GetSubKeyNames())
            {
                try
                {
                    using (RegistryKey key = root.OpenSubKey(sub))
                    {
                        outFile.Write("[");
                        outFile.Write(key);
                        outFile.WriteLine("]");
                        foreach (var element in key.GetValueNames())
                        {
                            outFile.WriteLine(StringExt.InfoLine(element, key.GetValue(element)));
                        }
                        outFile.WriteLine();
                        outFile.Flush();

                        //Recursive call
                        IterateSubKeys(key, outFile);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}

/*
 * Lists the SQL Server instances registered on this machine and writes details for each one it can
 * connect to. Execute reads instance names from the registry, turns them into data source names,
 * writes a header line for each and calls GetSQLServerInfo. GetSQLServerInfo opens a
 * Windows-authenticated connection and writes the server version, the rows of xp_msver and
 * xp_loginconfig, and selected columns of sys.dm_os_sys_info. A server that cannot be reached or
 * queried is skipped after flushing what was written, so one failing instance does not fail the
 * action.
 */
namespace TroubleShooter.Core.Actions
{
    using System;
    using Action = TroubleShooter.Core.Models.Action;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using System.Threading;
    using Microsoft.Win32;
    using TroubleShooter.Core.Properties;

    /// <summary>
    /// Action for collecting Local SQL Server details 
    /// </summary>
    public class LocalSQLServer : IAction
    {
        public LocalSQLServer()
        {
        }

        /// <summary>
        /// LocalSQL action implementation
        /// </summary>
        /// <param name="model">Product model</param>
        /// <param name="action">Action model</param>
        /// <param name="ct">Cancellation token</param>
        public void Execute(ProductModel model, Action action, CancellationToken ct)
        {
            Log.Info("LocalSQL Action starting <<<");
            StreamWriter outFile = null;
            List<String> servers = new List<String>();

            try
            {
                ct.ThrowIfCancellationRequested();

                using (outFile = new StreamWriter(Path.Combine(model.TargetFolder, action.File)))
                {
                    outFile.WriteLine();
                    outFile.WriteLine("==============================================================================");
                    outFile.WriteLine(Resources.Title_SQLServers);
                    outFile.WriteLine("==============================================================================");
                    outFile.WriteLine();

                    // Opening the view that matches the OS bitness lets a 32-bit process still see
                    // instances registered in the 64-bit registry.
                    RegistryView registryView = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;

                    using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                    {
                        // The brace-less using covers the if below, so the key is closed after the
                        // names are read. A missing key leaves the server list empty, and the file
                        // then holds only the title.
                        using (RegistryKey instances = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL", false))
                        if (instances != null)
                        {
                            // Each value name under this key is an instance name, and the value
                            // data is not used.
                            foreach (String sqlInstance in instances.GetValueNames())
                            {
                                // The default instance is addressed by machine name alone and a
                                // named one as MACHINE\NAME, so instance SQLEXPRESS on host PC1
                                // gives PC1\SQLEXPRESS.
                                if (string.Equals(sqlInstance, "MSSQLSERVER", StringComparison.OrdinalIgnoreCase))
                                {
                                    servers.Add(Environment.MachineName);
                                }
                                else
                                {
                                    servers.Add(string.Format(@"{0}\{1}", Environment.MachineName, sqlInstance));
                                }
                            }
                        }
                    }

                    foreach (String server in servers)
                    {
                        outFile.WriteLine(StringExt.InfoLine("MS SQL Server instance", server));
                        outFile.WriteLine();

                        // Cancellation is checked between servers, so a connection or query
                        // already in progress is not interrupted.
                        ct.ThrowIfCancellationRequested();
                        GetSQLServerInfo(outFile, server, ct);
                    }
                }

                Log.Info("LocalSQL Action marked as Done >>>");
                action.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                action.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception ex)
            {
                action.Message = string.Format(Resources.Msg_LocalSQLServer, Resources.Name_LocalSQLServer);
                action.Status = TASK_STATUS.Failed;

                Log.Error(string.Format("Error: LocalSQL Action failed with error: {0}", ex));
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
        /// Get SQL server info
        /// </summary>
        /// <param name="outFile">Out file stream writer</param>
        /// <param name="server">SQL server to be connected</param>
        /// <param name="ct">Cancellation token</param>
        private void GetSQLServerInfo(StreamWriter outFile, String server, CancellationToken ct)
        {
            try
            {
                // Integrated Security uses the Windows identity of the running process, so no user
                // name or password is sent.
                string connectionString = string.Format("Data Source={0}; Integrated Security=true", server);
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    
                    // ServerVersion is only available once the connection is open.
                    outFile.WriteLine(StringExt.InfoLine("Version", conn.ServerVersion));
                    outFile.WriteLine();

                    // Both stored procedures return name/value rows, which are written as they are
                    // read, but their column names differ between xp_msver and xp_loginconfig.
                    SqlCommand admin = new SqlCommand("xp_msver", conn);
                    admin.CommandType = CommandType.StoredProcedure;

                    using (SqlDataReader reader = admin.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            outFile.WriteLine(StringExt.InfoLine(reader["Name"], reader["Character_Value"]));
                        }
                    }

                    outFile.WriteLine();

                    admin = new SqlCommand("xp_loginconfig", conn);
                    admin.CommandType = CommandType.StoredProcedure;

                    using (SqlDataReader reader = admin.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            outFile.WriteLine(StringExt.InfoLine(reader["name"], reader["config_value"]));
                        }
                    }

                    outFile.WriteLine();

                    // Only six columns of sys.dm_os_sys_info are written, and a server lacking one
                    // of them throws from the indexer, so the catch below skips the rest of that
                    // server's block.
                    admin = new SqlCommand("SELECT * FROM sys.dm_os_sys_info", conn);
                    admin.CommandType = CommandType.Text;

                    using (SqlDataReader reader = admin.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            outFile.WriteLine(StringExt.InfoLine("CPU Count", reader["cpu_count"]));
                            outFile.WriteLine(StringExt.InfoLine("Hyperthread Ratio", reader["hyperthread_ratio"]));
                            outFile.WriteLine(StringExt.InfoLine("Physical memory kb", reader["physical_memory_kb"]));
                            outFile.WriteLine(StringExt.InfoLine("Virtual memory kb", reader["virtual_memory_kb"]));
                            outFile.WriteLine(StringExt.InfoLine("Virtual machine type 0 - NONE, 1 - HYPERVISOR, 2 - OTHER", reader["virtual_machine_type"]));
                            outFile.WriteLine(StringExt.InfoLine("Virtual machine description", reader["virtual_machine_type_desc"]));
                        }
                    } 
                }

                // The separator is written only when every query succeeded, so a failed server's
                // block ends without it.
                outFile.WriteLine();
                outFile.WriteLine("==============================================================================");
                outFile.WriteLine();
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so Execute can mark the action Cancelled, while any
                // other error is absorbed here.
                throw;
            }
            catch (Exception)
            {
                // Flushing keeps this server's partial lines in the file before Execute moves on
                // to the next server.
                outFile.Flush();
            }
        }
    }
}

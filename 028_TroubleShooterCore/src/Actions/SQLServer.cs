/*
 * Reports on the SQL Server instances visible on the network. SqlDataSourceEnumerator lists them
 * and each becomes a connectable name. GetSQLServerInfo then connects with Windows authentication
 * and writes the server version, the xp_msver output, the xp_loginconfig settings and the
 * sys.dm_os_sys_info row. Each instance runs in its own try, so an unreachable server adds a
 * message to the action through AddMessage while the rest are still listed. RunningSQLServer
 * carries the name of the server in progress to AddMessage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using TroubleShooter.Core.Properties;

namespace TroubleShooter.Core.Actions
{
    /// <summary>
    /// Retrieves information about SQLServer
    /// </summary>
    public class SQLServer : IAction
    {
        /// <summary>
        /// Gets or sets the SQL server currently being processed.
        /// </summary>
        /// <value>
        /// The running SQLServer.
        /// </value>
        private string RunningSQLServer { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLServer"/> class.
        /// </summary>
        public SQLServer()
        {
        }

        /// <summary>
        /// Executes the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="action">The action.</param>
        /// <param name="ct">The ct.</param>
        public void Execute(ProductModel model, Models.Action action, CancellationToken ct)
        {
            Log.Info("SQLServer Action starting <<<");
            StreamWriter outFile = null;
            List<string> SQLServers = new List<string>();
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

                    // GetDataSources finds instances by querying the network, so the result
                    // depends on which servers answer and may be empty; an empty table writes only
                    // the title.
                    DataTable dt = SqlDataSourceEnumerator.Instance.GetDataSources();

                    foreach (DataRow row in dt.Rows)
                    {
                        ct.ThrowIfCancellationRequested();

                        string ServerName = Convert.ToString(row[dt.Columns["ServerName"]]);
                        string InstanceName = Convert.ToString(row[dt.Columns["InstanceName"]]);
                        // A default instance has a blank InstanceName and is addressed by server
                        // name alone. A named one becomes server\instance, so ServerName A with
                        // InstanceName B gives A\B.
                        if (string.IsNullOrWhiteSpace(InstanceName))
                        {
                            SQLServers.Add(ServerName);
                        }
                        else
                        {
                            SQLServers.Add(string.Format("{0}\\{1}", ServerName, InstanceName));
                        }
                    }

                    // Cancellation is not checked in this loop, so once enumeration ends every
                    // listed server is queried.
                    foreach (var server in SQLServers)
                    {
                        try
                        {
                            RunningSQLServer = server;
                            outFile.WriteLine(StringExt.InfoLine("MS SQL Server instance", server));
                            outFile.WriteLine();
                            // If GetSQLServerInfo throws partway, the lines it already wrote stay
                            // and that server's closing separator is missing.
                            GetSQLServerInfo(outFile, server);
                        }
                        catch
                        {
                            AddMessage(action);
                        }
                    }
                    outFile.Flush();
                }

                Log.Info("SQLServer Action marked as Done >>>");
                action.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException cancelled)
            {
                action.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception e)
            {
                // On an outer failure the message names the server in progress, or no message is
                // added if no server was reached yet.
                AddMessage(action);

                action.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("Error: SQLServer Action failed with error: {0}", e));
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
        /// Gets the SQL server info.
        /// </summary>
        /// <param name="outFile">The out file.</param>
        /// <param name="server">The server.</param>
        private void GetSQLServerInfo(StreamWriter outFile, string server)
        {
            // Integrated Security connects as the Windows account running this code; no user name
            // or password is passed.
            string ConnectionString = string.Format("Data Source={0}; Integrated Security=true", server);

            using (SqlConnection myConnection = new SqlConnection(ConnectionString))
            {
                myConnection.Open();

                outFile.WriteLine(StringExt.InfoLine("Version", myConnection.ServerVersion));
                outFile.WriteLine();

                // xp_msver returns one row per property, written here as Name and Character_Value
                // pairs.
                SqlCommand myCommand = new SqlCommand("xp_msver", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;

                using (SqlDataReader myReader = myCommand.ExecuteReader())
                {
                    while (myReader.Read())
                    {
                        // Display the name-value pair.
                        outFile.WriteLine(StringExt.InfoLine(myReader["Name"], myReader["Character_Value"]));
                    }
                }

                outFile.WriteLine();

                // The same connection serves each command in turn. Each reader's using block
                // closes it before the next command runs, which a connection without multiple
                // active result sets requires.
                myCommand = new SqlCommand("xp_loginconfig", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;

                using (SqlDataReader myReader = myCommand.ExecuteReader())
                {
                    while (myReader.Read())
                    {
                        outFile.WriteLine(StringExt.InfoLine(myReader["name"], myReader["config_value"]));
                    }
                }

                outFile.WriteLine();

                // sys.dm_os_sys_info returns a single row. If a column read below is absent on the
                // server, the reader throws and the server is reported through AddMessage.
                myCommand = new SqlCommand("SELECT * FROM sys.dm_os_sys_info", myConnection);
                myCommand.CommandType = CommandType.Text;

                using (SqlDataReader myReader = myCommand.ExecuteReader())
                {
                    while (myReader.Read())
                    {
                        outFile.WriteLine(StringExt.InfoLine("CPU Count", myReader["cpu_count"]));
                        outFile.WriteLine(StringExt.InfoLine("Hyperthread Ratio", myReader["hyperthread_ratio"]));
                        outFile.WriteLine(StringExt.InfoLine("Physical memory kb", myReader["physical_memory_kb"]));
                        outFile.WriteLine(StringExt.InfoLine("Virtual memory kb", myReader["virtual_memory_kb"]));
                        outFile.WriteLine(StringExt.InfoLine("Virtual machine type 0 - NONE, 1 - HYPERVISOR, 2 - OTHER", myReader["virtual_machine_type"]));
                        outFile.WriteLine(StringExt.InfoLine("Virtual machine description", myReader["virtual_machine_type_desc"]));
                    }
                }
            }

            // The separator is written after the connection is closed, so it appears only when
            // every query succeeded.
            outFile.WriteLine();
            outFile.WriteLine("==============================================================================");
            outFile.WriteLine();
            outFile.Flush();
        }

        /// <summary>
        /// Adds the message.
        /// </summary>
        /// <param name="action">The action.</param>
        private void AddMessage(Models.Action action)
        {
            // A message is added only when a server name is set; further failures are appended on
            // new lines.
            if ((action != null) && (!string.IsNullOrEmpty(RunningSQLServer)))
            {
                if (string.IsNullOrEmpty(action.Message))
                {
                    action.Message = string.Format(Resources.Msg_SQLServers, Resources.Name_SQLServers, RunningSQLServer);
                }
                else
                {
                    action.Message = string.Format("{0}{1}{2}", action.Message, Environment.NewLine, string.Format(Resources.Msg_SQLServers, Resources.Name_SQLServers, RunningSQLServer));
                }
            }
        }
    }
}

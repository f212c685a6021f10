/*
 * Turns stored report definitions and filter values into typed DataSets of email traffic, spam and
 * malware counts, and builds a per-contact mail insights summary; each result or failure is passed
 * to rh.UpdateStatus under the request's Guid. Trigger resolves the report definition, then
 * GenerateReport picks the SQL Server or Firebird query pair and dispatches on report type to a
 * Get...DS builder. Each builder gets adapters from GetDataAdapter, which adds filter clauses and
 * parameters to the query text. The builders fold the rows into counters, add summary and
 * filter-settings rows, and return null when nothing was counted. The connection manager set up in
 * the culture constructor is shared by every method except GetReportingServers.
 */
using System;
using System.Collections.Generic;       // for list;
using System.Data;                      // for ADO.NET current data architecture
using System.Data.SqlClient;            // for MS SQL server
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;  
using System.Threading;
using DevExpress.XtraReports.UI;
using DevExpress.XtraPrinting;
using MEC.Reporting.Utilities;
using MEC.Reporting.Base;

namespace MEC.Reporting.Generator
{
    /// <summary>
    /// One instance holds the connection manager, the query helper, the table names and the culture
    /// chosen at construction. Its methods read these fields, and the only one reassigned later is
    /// reportUtils, which Trigger recreates when it is null. Because every report path uses the
    /// same connectionManager, calls on one instance share a single connection object.
    /// </summary>
    public class ReportGenerator
    {
        #region "Members Variables"
        //Connection Manager
        private ConnectionManager connectionManager;

        //Manage Database Reports Queries
        private ReportUtils reportUtils;
        /// <summary>
        /// The table names begin with a space because GetDataAdapter substitutes them into query
        /// text through string.Format, so the name stays separated from whatever comes just before
        /// the placeholder. The culture constructor swaps in double-quoted forms when the reporting
        /// database is Firebird.
        /// </summary>
        private string spamTableName = " meces_spam";
        private string malwareTableName = " meces_malware";
        /// <summary>
        /// The standard GenerateReport overload skips the thread culture change when this value is
        /// "en" in any letter case. The custom-filter overload applies it in every case.
        /// </summary>
        private string culture = "en";

        //reporting helper 
        private IReporting rh;

        /// <summary>
        /// These clause fragments carry their own surrounding spaces, so GetDataAdapter can
        /// concatenate them between query pieces without adding separators. SQL_GROUP and SQL_ORDER
        /// are appended once per query. SQL_WHERE or SQL_AND is appended before each filter clause.
        /// </summary>
        private const string SQL_AND = " AND ";
        private const string SQL_GROUP = " GROUP BY ";
        private const string SQL_ORDER = " ORDER BY ";
        private const string SQL_WHERE = " WHERE ";
        private const string SQL_SEPARATOR = ", ";

        #endregion

        #region "Constructor"
        /// <summary>
        /// Leaves connectionManager and rh unset and reportUtils null. Trigger recreates
        /// reportUtils when needed, but the report and mail insights paths dereference
        /// connectionManager and rh, and only the culture constructor assigns those two.
        /// </summary>
        public ReportGenerator()
        { }

        public ReportGenerator(string culture)
        {
            // Any failure here is logged and swallowed, so the constructor can return an instance
            // with some fields still null. The culture is stored before anything that can throw,
            // so it is kept even when a later step fails.
            try
            {
                this.culture = culture;
                
                // The connection manager has to exist before the table names are chosen, because
                // its ReportDB value decides between plain and double-quoted names.
                this.connectionManager = new ConnectionManager();

                //Quoted table names for Firebird
                if (connectionManager.ReportDB == REPORTDB.FIREBIRD)
                {
                    // Firebird folds unquoted identifiers to upper case, so the lower-case table
                    // names are wrapped in double quotes to be matched as written. The leading
                    // space is kept for the same string.Format reason as the plain names.
                    this.spamTableName = " \"meces_spam\"";
                    this.malwareTableName = " \"meces_malware\"";
                }

                //Initilizing the Report Utils
                this.reportUtils = new ReportUtils();

                // Every status change in this class, whether IN_PROGRESS, COMPLETED with a result
                // object or FAILED, goes through this rh instance.
                this.rh = SupportUtils.GetReportingHelperInstance();
            }
            catch (Exception e)
            {
                Log.SaveToLog(string.Format("Error: Problem when initiating Report Generator at ReportGenerator(): {0}", e));
            }
        }
        #endregion

        #region "Report Generation Methods"
        /*
         * Main method for reports generation. It checks the type of
         * report that the MEC.Sid needs to request and check whether its
         * a custom report or not and call the rest of the report
         * generation calling the GenerateReport() method which
         * will be call the methods with all logic for reports type.
         */
        public void Trigger(ReportGeneratorParams rgParams)
        {
            // Entry point for one report request. A custom report is resolved to its underlying
            // report definition plus its saved filter values. A standard report is generated with
            // the definition's own FilterDefaults. Either way the Guid identifies the request in
            // every status update. An exception thrown here, for example by the definition
            // lookups, marks the request FAILED. GenerateReport catches its own failures, so those
            // do not reach this catch.
            try
            {
                Report report = null;
                FilterValues customFilterValues = null;
                // An instance built with the parameterless constructor has no ReportUtils, so one
                // is created here before any lookup.
                if (this.reportUtils == null)
                {
                    this.reportUtils = new ReportUtils();
                }

                if (rgParams.CustomReport)
                {
                    // GetCustomReport is called twice with the same id: once for the id of the
                    // underlying report definition, and once below for the saved filter values.
                    // Those values take the place of the definition's FilterDefaults inside
                    // GenerateReport.
                    report = reportUtils.GetReport(reportUtils.GetCustomReport(rgParams.ReportId).ReportId);
                    customFilterValues = reportUtils.GetCustomReport(rgParams.ReportId).FilterValues;
                    GenerateReport(report, customFilterValues, rgParams.ReportGuid);
                }
                else
                {
                    // For a standard report, rgParams.ReportId is itself the report definition id.
                    report = reportUtils.GetReport(rgParams.ReportId);
                    GenerateReport(report, rgParams.ReportGuid);
                }
            }
            catch (Exception e)
            {
                // The status update has its own try, so a failure while reporting FAILED is logged
                // and the original exception is still logged on the line after it.
                try
                {
                    rh.UpdateStatus(rgParams.ReportGuid, PROGRESS.FAILED, null);
                }
                catch (Exception ex)
                {
                    Log.SaveToLog(string.Format("Error: Failure when Updating Status at Trigger(): {0}", ex));
                }
                Log.SaveToLog(string.Format("Error: Failure when triggering report generation at Trigger(): {0}", e));
            }
        }

        public void GenerateMailInsightsReport(MailInsightsParams miParams)
        {
            // Picks the query dialect. SQL Server goes to the bracket-quoted variant and any other
            // ReportDB value goes to the Firebird variant. Exceptions that escape either variant,
            // such as a failing status update outside their inner try blocks, are only logged
            // here, so no FAILED status is sent for them.
            try
            {
                if (connectionManager.ReportDB == REPORTDB.SQLSERVER)
                {
                    GenerateMailInsightsReportSQL(miParams);
                }
                else
                {
                    GenerateMailInsightsReportFB(miParams);
                }
            }
            catch (Exception e)
            {
                Log.SaveToLog(string.Format("Error: Failure calling MailInsights report for specific database at GenerateMailInsightsReport(): {0}", e));
            }
        }

        /*
         * This method is going to select the user ID, email address,last date 
         * when the user sent or received an email 
         */
        public void GenerateMailInsightsReportSQL(MailInsightsParams miParams)
        {
            // Builds the mail insights summary in two database phases on the shared connection.
            // First, each requested address is resolved to a user id. Then the contacts that
            // exchanged mail with those users in the last 30 days are collected and their traffic
            // with each requested user is counted. Status goes to IN_PROGRESS at the start, to
            // FAILED if either phase throws, and to COMPLETED with the MailInsightReport
            // otherwise.
            Log.SaveToLog(">> GenerateMailInsightsReport for MS SQL reporting database");
            Log.SaveToLog(">> GenerateMailInsightsReport(Guid: " + miParams.ReportGuid.ToString() + ", EmailsCount: " + miParams.Emails.Count);
            rh.UpdateStatus(miParams.ReportGuid, PROGRESS.IN_PROGRESS, null);

            MailInsightReport report = new MailInsightReport();
            // All four counters start at zero because the top-contact tests below use a strict
            // greater-than against them, so a contact with zero traffic never becomes the top
            // contact.
            report.TopExternalCount = report.TopInternalCount = report.ExternalCount = report.InternalCount = 0;

            Log.SaveToLog("Connection Manager - Using Database: " + connectionManager.ReportDB.ToString());

            /*
             * Selecting the users ids for emails
             */
            StringBuilder sqlText = new StringBuilder();
            // Matches the address exactly as given; the Firebird variant compares lower-cased
            // values instead.
            sqlText.Append("SELECT [aldafen_users].[id] FROM [aldafen_users] WHERE [aldafen_users].[emailaddress] = @useremail");

            List<int> localUserIDs = new List<int>();

            // cmd is declared outside the try so the catch can log the text and parameters of the
            // last command that was created.
            DbCommand cmd = null;
            try
            {
                // The connection is opened once for the whole lookup loop and closed in the
                // finally, so the second phase can open it again.
                connectionManager.Connection.Open();

                foreach (string email in miParams.Emails)
                {
                    // A new command for each address keeps the parameter collection to the single
                    // useremail value; reusing one command would pile up parameters.
                    using (cmd = connectionManager.Connection.CreateCommand())
                    {
                        // In ADO.NET a CommandTimeout of 0 means no time limit, so a slow lookup
                        // waits instead of failing.
                        cmd.CommandTimeout = 0;
                        cmd.CommandText = sqlText.ToString();

                        DbParameter parameter = cmd.CreateParameter();
                        parameter.Value = email;
                        parameter.ParameterName = "useremail";
                        parameter.Direction = ParameterDirection.Input;
                        parameter.DbType = DbType.String;
                        cmd.Parameters.Add(parameter);

                        Object result = cmd.ExecuteScalar();

                        // ExecuteScalar gives null when no row matches and DBNull when the first
                        // column is null. Both are skipped, so an address with no user adds no id
                        // and produces no error.
                        if (result != null && result != DBNull.Value)
                        {
                            localUserIDs.Add(Convert.ToInt32(result));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On failure the command is logged with its parameters, the request is marked
                // FAILED and the method returns. The finally still closes the connection before
                // the return takes effect.
                Log.SaveToLog("Error Occured: " + e.Message);
                if (cmd != null)
                {
                    Log.SaveToLog("Sql Used: " + cmd.CommandText);
                    for (int i = 0; i < cmd.Parameters.Count; i++)
                    {
                        Log.SaveToLog(string.Format("Parameter - Name [{0}] - Value [{1}]", cmd.Parameters[i].ParameterName, cmd.Parameters[i].Value));
                    }
                }
                Log.SaveToLog("Full Details: " + e);
                rh.UpdateStatus(miParams.ReportGuid, PROGRESS.FAILED, null);
                return;
            }
            finally
            {
                // Close only when the connection is open, since Open itself may be what threw.
                if (connectionManager.Connection != null && connectionManager.Connection.State == ConnectionState.Open)
                {
                    connectionManager.Connection.Close();
                }
            }

            // No requested address matched a user, so there is nothing to compare against. The
            // empty report, with its four counters at zero, is completed at once without running
            // the three heavier queries.
            if (localUserIDs.Count == 0)
            {
                rh.UpdateStatus(miParams.ReportGuid, PROGRESS.COMPLETED, report);
                return;
            }

            // Three query texts are built next. One lists non-requested users in messages that
            // involve a requested user, seen from one role. The second does the same with the
            // roles swapped. The third counts, per ordered user pair and role, the messages
            // processed in the last 30 days.
            StringBuilder sqlUsersReceived = new StringBuilder();
            StringBuilder sqlUsersSent = new StringBuilder();
            StringBuilder sqlUserDirection = new StringBuilder();
            // Outer part: users whose id is not among the requested ids, joined through emailusers
            // to processed messages where their emailusers type is not 2. Each such user yields
            // its address, its latest processed datetime, its id and islocal, grouped per user.
            sqlUsersReceived.Append("SELECT ");
            sqlUsersReceived.Append("[aldafen_users].[emailaddress], ");
            sqlUsersReceived.Append("MAX([aldafen_processed].[datetime]), ");
            sqlUsersReceived.Append("[aldafen_users].[id], ");
            sqlUsersReceived.Append("[aldafen_users].[islocal] ");
            sqlUsersReceived.Append("FROM ");
            sqlUsersReceived.Append("[aldafen_users], [aldafen_emailusers], [aldafen_processed] ");
            sqlUsersReceived.Append(SQL_WHERE);
            sqlUsersReceived.Append("[aldafen_users].[id] = [aldafen_emailusers].[userid] AND ");
            sqlUsersReceived.Append("[aldafen_emailusers].[emailid] = [aldafen_processed].[uniqueguid] AND ");
            // The requested ids are written straight into the SQL as a comma list. They came from
            // Convert.ToInt32, so the text holds only numbers. For ids 5 and 9 the loop writes
            // "5,9," and the Remove below drops the trailing comma, giving "5,9". The list cannot
            // be empty here because the zero case returned earlier.
            sqlUsersReceived.Append("[aldafen_users].[id] NOT IN ( ");
            for (int i = 0; i < localUserIDs.Count; i++)
            {
                sqlUsersReceived.Append(localUserIDs[i] + ",");
            }
            sqlUsersReceived.Remove(sqlUsersReceived.Length - 1, 1);
            sqlUsersReceived.Append(") AND [aldafen_emailusers].[type] <> 2 ");
            // The subquery limits the outer rows to messages in which a requested user appears
            // with a type other than 1 and which were processed within the last 30 days, counted
            // by DATEADD from GETDATE().
            sqlUsersReceived.Append("AND [aldafen_processed].[uniqueguid] IN ( ");
            sqlUsersReceived.Append("SELECT ");
            sqlUsersReceived.Append("DISTINCT [aldafen_processed].[uniqueguid] ");
            sqlUsersReceived.Append("FROM ");
            sqlUsersReceived.Append("[aldafen_users], [aldafen_emailusers], [aldafen_processed]");
            sqlUsersReceived.Append(SQL_WHERE);
            sqlUsersReceived.Append("[aldafen_users].[id] = [aldafen_emailusers].[userid] AND ");
            sqlUsersReceived.Append("[aldafen_emailusers].[emailid] = [aldafen_processed].[uniqueguid] AND ");
            sqlUsersReceived.Append("[aldafen_users].[id] IN ( ");
            for (int i = 0; i < localUserIDs.Count; i++)
            {
                sqlUsersReceived.Append(localUserIDs[i] + ",");
            }
            sqlUsersReceived.Remove(sqlUsersReceived.Length - 1, 1);
            sqlUsersReceived.Append(") AND [aldafen_emailusers].[type] <> 1 ");
            sqlUsersReceived.Append("AND [aldafen_processed].[datetime] > DATEADD(DAY,-30,GETDATE()))");
            sqlUsersReceived.Append("GROUP BY [aldafen_users].[emailaddress], [aldafen_users].[id],[aldafen_users].[islocal] ");
            // Same shape as the previous query with the type tests swapped: the outer users
            // exclude type 1 and the requested users in the subquery exclude type 2. The union of
            // the two results therefore covers both roles.
            sqlUsersSent.Append("SELECT ");
            sqlUsersSent.Append("[aldafen_users].[emailaddress], ");
            sqlUsersSent.Append("MAX([aldafen_processed].[datetime]), ");
            sqlUsersSent.Append("[aldafen_users].[id], ");
            sqlUsersSent.Append("[aldafen_users].[islocal] ");
            sqlUsersSent.Append("FROM ");
            sqlUsersSent.Append("[aldafen_users], [aldafen_emailusers], [aldafen_processed] ");
            sqlUsersSent.Append("WHERE ");
            sqlUsersSent.Append("[aldafen_users].[id] = [aldafen_emailusers].[userid] AND ");
            sqlUsersSent.Append("[aldafen_emailusers].[emailid] = [aldafen_processed].[uniqueguid] AND ");
            sqlUsersSent.Append("[aldafen_users].[id] NOT IN ( ");
            for (int i = 0; i < localUserIDs.Count; i++)
            {
                sqlUsersSent.Append(localUserIDs[i] + ",");
            }
            sqlUsersSent.Remove(sqlUsersSent.Length - 1, 1);
            sqlUsersSent.Append(") AND [aldafen_emailusers].[type] <> 1 ");
            sqlUsersSent.Append("AND [aldafen_processed].[uniqueguid] IN ( ");
            sqlUsersSent.Append("SELECT ");
            sqlUsersSent.Append("DISTINCT [aldafen_processed].[uniqueguid] ");
            sqlUsersSent.Append("FROM ");
            sqlUsersSent.Append("[aldafen_users], [aldafen_emailusers], [aldafen_processed] ");
            sqlUsersSent.Append("WHERE ");
            sqlUsersSent.Append("[aldafen_users].[id] = [aldafen_emailusers].[userid] AND ");
            sqlUsersSent.Append("[aldafen_emailusers].[emailid] = [aldafen_processed].[uniqueguid] AND ");
            sqlUsersSent.Append("[aldafen_users].[id] IN ( ");
            for (int i = 0; i < localUserIDs.Count; i++)
            {
                sqlUsersSent.Append(localUserIDs[i] + ",");
            }
            sqlUsersSent.Remove(sqlUsersSent.Length - 1, 1);
            sqlUsersSent.Append(") AND [aldafen_emailusers].[type] <> 2 ");
            sqlUsersSent.Append("AND [aldafen_processed].[datetime] > DATEADD(DAY,-30,GETDATE()))");
            sqlUsersSent.Append("GROUP BY [aldafen_users].[emailaddress], [aldafen_users].[id], [aldafen_users].[islocal] ");
            // A self-join of emailusers on the same message pairs every participant with every
            // other participant of each message processed in the last 30 days. Rows where the
            // first side has type 3, and pairs of a user with itself, are dropped. Grouping by
            // (UI1, UI2, type) leaves one count per ordered pair and role, which is why the
            // DataView lookups below see at most one row.
            sqlUserDirection.Append("SELECT meu.[userid] UI1, meu2.[userid] UI2, meu.[type], count(*) TOTAL ");
            sqlUserDirection.Append("FROM [aldafen_processed] mp, [aldafen_emailusers] meu ");
            sqlUserDirection.Append("INNER JOIN ");
            sqlUserDirection.Append("[aldafen_emailusers] meu2 ON meu.[emailid] = meu2.[emailid] ");
            sqlUserDirection.Append("WHERE ");
            sqlUserDirection.Append("mp.[uniqueguid] = meu.[emailid] AND mp.[datetime] > DATEADD(DAY,-30,GETDATE()) ");
            sqlUserDirection.Append("AND meu.[type] <> 3 AND meu.[userid] <> meu2.[userid] ");
            sqlUserDirection.Append("GROUP BY meu.[userid], meu2.[userid], meu.[type] ");

            try
            {
                // Phase two reopens the connection that the lookup phase closed.
                connectionManager.Connection.Open();

                /* Select contacts that receive emails but dont sent */
                using (cmd = connectionManager.Connection.CreateCommand())
                {
                    cmd.CommandTimeout = 0;
                    cmd.CommandText = sqlUsersReceived.ToString();

                    using (DbDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // A contact is added only if no entry with the same Email string
                            // exists yet. This query runs first, so when both queries return the
                            // same address, this query's row is the one kept.
                            if (report.Contacts.FirstOrDefault(x => x.Email == dr[0].ToString()) == null)
                            {
                                // Columns are read by position and follow the SELECT order:
                                // address, MAX(datetime), id, islocal.
                                report.Contacts.Add(new MailInsightReportContact()
                                    {
                                        Email = dr[0].ToString(), 
                                        LastCommunicated = Convert.ToDateTime(dr[1]), 
                                        ContactID = Convert.ToInt32(dr[2]), 
                                        IsLocal = Convert.ToInt32(dr[3])
                                    });
                            }
                        }

                        dr.Close();
                    }
                }
                Log.SaveToLog("Non outbound contacts: " + report.Contacts.Count);

                // Records how many contacts the first query added, so the log line after the
                // second query can report only the newly added ones.
                int totalContactSent = report.Contacts.Count;

                /* Select contacts that received emails but did not collect emails */
                using (cmd = connectionManager.Connection.CreateCommand())
                {
                    cmd.CommandTimeout = 0;
                    cmd.CommandText = sqlUsersSent.ToString();

                    using (DbDataReader dr = cmd.ExecuteReader())
                    {
                        while ( dr.Read() )
                        {
                            // The duplicate check now also covers entries from the first query, so
                            // a contact already present keeps its first LastCommunicated value and
                            // is not added again.
                            if (report.Contacts.FirstOrDefault(x => x.Email == dr[0].ToString()) == null)
                            {
                                report.Contacts.Add(new MailInsightReportContact()
                                    {
                                        Email = dr[0].ToString(), 
                                        LastCommunicated = Convert.ToDateTime(dr[1]), 
                                        ContactID = Convert.ToInt32(dr[2]),
                                        IsLocal = Convert.ToInt32(dr[3])
                                    });
                            }
                        }

                        dr.Close();
                    }
                }
                Log.SaveToLog("Non inbound contacts: " + (report.Contacts.Count - totalContactSent));
                Log.SaveToLog("Total Contacts: " + report.Contacts.Count);

                // The pair counts are loaded into memory once, so the lookup for each contact
                // below is a DataView filter and not another database round trip.
                DataTable dt = new DataTable();
                using (cmd = connectionManager.Connection.CreateCommand())
                {
                    cmd.CommandTimeout = 0;
                    cmd.CommandText = sqlUserDirection.ToString();
                    // The adapter comes from the provider factory so it matches the connection
                    // type. It is disposed in the finally, while the command it uses belongs to
                    // the enclosing using.
                    DbDataAdapter adapter = connectionManager.ConnectionFactory.CreateDataAdapter();
                    try
                    {
                        adapter.SelectCommand = cmd;
                        adapter.Fill(dt);
                    }
                    finally
                    {
                        if (adapter != null)
                        {
                            adapter.Dispose();
                        }
                    }
                }

                // A single DataView is reused for every lookup; setting RowFilter replaces the
                // previous filter each time.
                var dv = new DataView(dt);
                foreach (MailInsightReportContact contact in report.Contacts)
                {
                    Log.SaveToLog("Getting details for contact: " + contact.Email);
                    var contactId = contact.ContactID;
                    // IsLocal holds the integer islocal column, and Convert.ToBoolean maps 0 to
                    // false and any other value to true.
                    var contactLocal = Convert.ToBoolean(contact.IsLocal);
                    Log.SaveToLog("Is contact local: " + (contactLocal ? "YES" : "NO"));

                    // Get Received Emails Count
                    contact.ReceivedEmailsCount = 0;
                    foreach (int id in localUserIDs)
                    {
                        // Sums over requested users the row in which that user is UI1 with type
                        // USERTYPE.SENDER and the contact is UI2. With requested ids 5 and 9 and
                        // contact 42, rows (5,42,SENDER,3) and (9,42,SENDER,4) give a
                        // ReceivedEmailsCount of 7. A requested user with no such row adds
                        // nothing.
                        dv.RowFilter = "UI1 = " + id + " AND UI2 = " + contactId + " AND TYPE = " + (int)USERTYPE.SENDER;
                        if (dv.Count == 1)
                        {
                            contact.ReceivedEmailsCount += Convert.ToInt32(dv[0]["Total"]);
                        }
                    }
                    Log.SaveToLog("Emails Received: " + contact.ReceivedEmailsCount);

                    // Get Sent Email Count
                    contact.SentEmailsCount = 0;
                    foreach (int id in localUserIDs)
                    {
                        // Same lookup as above with type USERTYPE.RECEIPIENT, adding into
                        // SentEmailsCount; the two counts are kept apart and only added together
                        // for the top-contact tests.
                        dv.RowFilter = "UI1 = " + id + " AND UI2 = " + contactId + " AND TYPE = " + (int)USERTYPE.RECEIPIENT;
                        if (dv.Count == 1)
                        {
                            contact.SentEmailsCount += Convert.ToInt32(dv[0]["Total"]);
                        }
                    }
                    Log.SaveToLog("Emails Sent: " + contact.SentEmailsCount);

                    if (contactLocal)
                    {
                        report.InternalCount++;
                        // The strict greater-than keeps the first contact reached when totals tie.
                        // If two internal contacts each reach 7, the earlier one in the list stays
                        // TopInternalContact.
                        if (contact.ReceivedEmailsCount + contact.SentEmailsCount > report.TopInternalCount)
                        {
                            report.TopInternalCount = (contact.ReceivedEmailsCount + contact.SentEmailsCount);
                            report.TopInternalContact = contact.Email;
                        }
                    }
                    else
                    {
                        // Every contact whose islocal is 0 counts as external, whatever its
                        // traffic.
                        report.ExternalCount++;
                        if (contact.ReceivedEmailsCount + contact.SentEmailsCount > report.TopExternalCount)
                        {
                            report.TopExternalCount = (contact.ReceivedEmailsCount + contact.SentEmailsCount);
                            report.TopExternalContact = contact.Email;
                        }
                    }
                }
                // InternalCount, ExternalCount and both top contacts were computed over every
                // contact before the list is cut here to the 20 contacts with the highest
                // TotalEmailsCount. With 35 contacts, InternalCount plus ExternalCount is still 35
                // while Contacts holds 20. Take returns all of them when there are fewer than 20.
                report.Contacts = report.Contacts.Select(c => c).OrderByDescending(x => x.TotalEmailsCount).Take(20).ToList();
            }
            catch (Exception e)
            {
                // Any failure in phase two, including a bad conversion while reading rows, logs
                // the last command, marks the request FAILED and returns without sending the
                // partly built report.
                Log.SaveToLog("Error Occured: " + e.Message);
                if (cmd != null)
                {
                    Log.SaveToLog("Sql Used: " + cmd.CommandText);
                    for (int i = 0; i < cmd.Parameters.Count; i++)
                    {
                        Log.SaveToLog(string.Format("Parameter - Name [{0}] - Value [{1}]", cmd.Parameters[i].ParameterName, cmd.Parameters[i].Value));
                    }
                }
                Log.SaveToLog("Full Details: " + e);
                rh.UpdateStatus(miParams.ReportGuid, PROGRESS.FAILED, null);
                return;
            }
            finally
            {
                if (connectionManager.Connection != null && connectionManager.Connection.State == ConnectionState.Open)
                {
                    connectionManager.Connection.Close();
                }
            }

            Log.SaveToLog("Internal Count: " + report.InternalCount);
            Log.SaveToLog("Top Internal Contact: " + report.TopInternalContact);
            Log.SaveToLog("Top Internal Count: " + report.TopInternalCount);
            Log.SaveToLog("External Count: " + report.ExternalCount);
            Log.SaveToLog("Top External Contact: " + report.TopExternalContact);
            Log.SaveToLog("Top External Count: " + report.TopExternalCount);

            // COMPLETED is sent only after the connection has been closed in the finally, and it
            // carries the trimmed contact list.
            rh.UpdateStatus(miParams.ReportGuid, PROGRESS.COMPLETED, report);
            Log.SaveToLog("<< GenerateMailInsightsReport()");
        }
        
        /*
        * This method is going to select the user ID, email address,last date 
        * when the user sent or received an email 
        */
        private void GenerateMailInsightsReportFB(MailInsightsParams miParams)
        {
            // Same two-phase flow as the SQL Server variant, with double-quoted identifiers, a
            // case-insensitive address lookup and Firebird date arithmetic. A change to one query
            // set usually needs the matching change in the other, since the two are written out
            // separately.
            Log.SaveToLog(">> GenerateMailInsightsReport for Firebird reporting database");
            Log.SaveToLog(">> GenerateMailInsightsReport(Guid: " + miParams.ReportGuid.ToString() + ", EmailsCount: " + miParams.Emails.Count);
            rh.UpdateStatus(miParams.ReportGuid, PROGRESS.IN_PROGRESS, null);
            MailInsightReport report = new MailInsightReport();
            report.TopExternalCount = report.TopInternalCount = report.ExternalCount = report.InternalCount = 0;

            Log.SaveToLog("Connection Manager - Using Database: " + connectionManager.ReportDB.ToString());

            /*
             * Selecting the users ids for emails
             */
            StringBuilder sqlText = new StringBuilder();
            // Both sides are lower-cased, the column here with lower() and the parameter with
            // ToLower below, so a stored address that differs only in letter case still matches.
            sqlText.Append("SELECT \"aldafen_users\".\"id\" FROM \"aldafen_users\" WHERE lower(\"aldafen_users\".\"emailaddress\") = @useremail");

            List<int> localUserIDs = new List<int>();

            DbCommand cmd = null;
            try
            {
                connectionManager.Connection.Open();

                foreach (string email in miParams.Emails)
                {
                    using (cmd = connectionManager.Connection.CreateCommand())
                    {
                        cmd.CommandTimeout = 0;
                        cmd.CommandText = sqlText.ToString();

                        DbParameter parameter = cmd.CreateParameter();
                        // Lower-cased to match lower() applied to the column in the query text.
                        parameter.Value = email.ToLower();
                        parameter.ParameterName = "useremail";
                        parameter.Direction = ParameterDirection.Input;
                        parameter.DbType = DbType.String;
                        cmd.Parameters.Add(parameter);

                        Object result = cmd.ExecuteScalar();

                        if (result != null && result != DBNull.Value)
                        {
                            localUserIDs.Add(Convert.ToInt32(result));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.SaveToLog("Error Occured: " + e.Message);
                if (cmd != null)
                {
                    Log.SaveToLog("Sql Used: " + cmd.CommandText);
                    for (int i = 0; i < cmd.Parameters.Count; i++)
                    {
                        Log.SaveToLog(string.Format("Parameter - Name [{0}] - Value [{1}]", cmd.Parameters[i].ParameterName, cmd.Parameters[i].Value));
                    }
                }
                Log.SaveToLog("Full Details: " + e);
                rh.UpdateStatus(miParams.ReportGuid, PROGRESS.FAILED, null);
                return;
            }
            finally
            {
                if (connectionManager.Connection != null && connectionManager.Connection.State == ConnectionState.Open)
                {
                    connectionManager.Connection.Close();
                }
            }

            // As in the SQL Server variant, no matched user means an empty report marked
            // COMPLETED, with none of the heavier queries run.
            if (localUserIDs.Count == 0)
            {
                rh.UpdateStatus(miParams.ReportGuid, PROGRESS.COMPLETED, report);
                return;
            }

            StringBuilder sqlUsersReceived = new StringBuilder();
            StringBuilder sqlUsersSent = new StringBuilder();
            StringBuilder sqlUserDirection = new StringBuilder();
            sqlUsersReceived.Append("SELECT ");
            sqlUsersReceived.Append("\"aldafen_users\".\"emailaddress\", ");
            sqlUsersReceived.Append("MAX(\"aldafen_processed\".\"datetime\"), ");
            sqlUsersReceived.Append("\"aldafen_users\".\"id\", ");
            sqlUsersReceived.Append("\"aldafen_users\".\"islocal\" ");
            sqlUsersReceived.Append("FROM ");
            sqlUsersReceived.Append("\"aldafen_users\", \"aldafen_emailusers\", \"aldafen_processed\" ");
            sqlUsersReceived.Append(SQL_WHERE);
            sqlUsersReceived.Append("\"aldafen_users\".\"id\" = \"aldafen_emailusers\".\"userid\" AND ");
            sqlUsersReceived.Append("\"aldafen_emailusers\".\"emailid\" = \"aldafen_processed\".\"uniqueguid\" AND ");
            // The id list is written into the SQL the same way, with the trailing comma removed
            // after each loop. For ids 5 and 9 the IN list reads "5,9".
            sqlUsersReceived.Append("\"aldafen_users\".\"id\" NOT IN ( ");
            for (int i = 0; i < localUserIDs.Count; i++)
            {
                sqlUsersReceived.Append(localUserIDs[i] + ",");
            }
            sqlUsersReceived.Remove(sqlUsersReceived.Length - 1, 1);
            sqlUsersReceived.Append(") AND \"aldafen_emailusers\".\"type\" <> 2 ");
            sqlUsersReceived.Append("AND \"aldafen_processed\".\"uniqueguid\" IN ( ");
            sqlUsersReceived.Append("SELECT ");
            sqlUsersReceived.Append("DISTINCT \"aldafen_processed\".\"uniqueguid\" ");
            sqlUsersReceived.Append("FROM ");
            sqlUsersReceived.Append("\"aldafen_users\", \"aldafen_emailusers\", \"aldafen_processed\"");
            sqlUsersReceived.Append(SQL_WHERE);
            sqlUsersReceived.Append("\"aldafen_users\".\"id\" = \"aldafen_emailusers\".\"userid\" AND ");
            sqlUsersReceived.Append("\"aldafen_emailusers\".\"emailid\" = \"aldafen_processed\".\"uniqueguid\" AND ");
            sqlUsersReceived.Append("\"aldafen_users\".\"id\" IN ( ");
            for (int i = 0; i < localUserIDs.Count; i++)
            {
                sqlUsersReceived.Append(localUserIDs[i] + ",");
            }
            sqlUsersReceived.Remove(sqlUsersReceived.Length - 1, 1);
            sqlUsersReceived.Append(") AND \"aldafen_emailusers\".\"type\" <> 1 ");
            // In Firebird, subtracting a number from a timestamp subtracts that many days, so
            // current_timestamp - 30 gives the same 30-day window as DATEADD(DAY,-30,GETDATE()) in
            // the SQL Server text.
            sqlUsersReceived.Append("AND \"aldafen_processed\".\"datetime\" > (current_timestamp - 30))");
            sqlUsersReceived.Append("GROUP BY \"aldafen_users\".\"emailaddress\", \"aldafen_users\".\"id\",\"aldafen_users\".\"islocal\" ");
            sqlUsersSent.Append("SELECT ");
            sqlUsersSent.Append("\"aldafen_users\".\"emailaddress\", ");
            sqlUsersSent.Append("MAX(\"aldafen_processed\".\"datetime\"), ");
            sqlUsersSent.Append("\"aldafen_users\".\"id\", ");
            sqlUsersSent.Append("\"aldafen_users\".\"islocal\" ");
            sqlUsersSent.Append("FROM ");
            sqlUsersSent.Append("\"aldafen_users\", \"aldafen_emailusers\", \"aldafen_processed\" ");
            sqlUsersSent.Append("WHERE ");
            sqlUsersSent.Append("\"aldafen_users\".\"id\" = \"aldafen_emailusers\".\"userid\" AND ");
            sqlUsersSent.Append("\"aldafen_emailusers\".\"emailid\" = \"aldafen_processed\".\"uniqueguid\" AND ");
            sqlUsersSent.Append("\"aldafen_users\".\"id\" NOT IN ( ");
            for (int i = 0; i < localUserIDs.Count; i++)
            {
                sqlUsersSent.Append(localUserIDs[i] + ",");
            }
            sqlUsersSent.Remove(sqlUsersSent.Length - 1, 1);
            sqlUsersSent.Append(") AND \"aldafen_emailusers\".\"type\" <> 1 ");
            sqlUsersSent.Append("AND \"aldafen_processed\".\"uniqueguid\" IN ( ");
            sqlUsersSent.Append("SELECT ");
            sqlUsersSent.Append("DISTINCT \"aldafen_processed\".\"uniqueguid\" ");
            sqlUsersSent.Append("FROM ");
            sqlUsersSent.Append("\"aldafen_users\", \"aldafen_emailusers\", \"aldafen_processed\" ");
            sqlUsersSent.Append("WHERE ");
            sqlUsersSent.Append("\"aldafen_users\".\"id\" = \"aldafen_emailusers\".\"userid\" AND ");
            sqlUsersSent.Append("\"aldafen_emailusers\".\"emailid\" = \"aldafen_processed\".\"uniqueguid\" AND ");
            sqlUsersSent.Append("\"aldafen_users\".\"id\" IN ( ");
            for (int i = 0; i < localUserIDs.Count; i++)
            {
                sqlUsersSent.Append(localUserIDs[i] + ",");
            }
            sqlUsersSent.Remove(sqlUsersSent.Length - 1, 1);
            sqlUsersSent.Append(") AND \"aldafen_emailusers\".\"type\" <> 2 ");
            sqlUsersSent.Append("AND \"aldafen_processed\".\"datetime\" > (current_timestamp - 30))");
            sqlUsersSent.Append("GROUP BY \"aldafen_users\".\"emailaddress\", \"aldafen_users\".\"id\", \"aldafen_users\".\"islocal\" ");
            // The aliases UI1, UI2 and TOTAL are the names the DataView filters below refer to, so
            // renaming them here would break those lookups.
            sqlUserDirection.Append("SELECT meu.\"userid\" UI1, meu2.\"userid\" UI2, meu.\"type\", count(*) TOTAL ");
            sqlUserDirection.Append("FROM \"aldafen_processed\" mp, \"aldafen_emailusers\" meu ");
            sqlUserDirection.Append("INNER JOIN ");
            sqlUserDirection.Append("\"aldafen_emailusers\" meu2 ON meu.\"emailid\" = meu2.\"emailid\" ");
            sqlUserDirection.Append("WHERE ");
            sqlUserDirection.Append("mp.\"uniqueguid\" = meu.\"emailid\" AND mp.\"datetime\" > (current_timestamp - 30) ");
            sqlUserDirection.Append("AND meu.\"type\" <> 3 AND meu.\"userid\" <> meu2.\"userid\" ");
            sqlUserDirection.Append("GROUP BY meu.\"userid\", meu2.\"userid\", meu.\"type\" ");

            try
            {
                // The connection closed after the lookup phase is reopened for the three contact
                // queries.
                connectionManager.Connection.Open();

                /* Select contacts that receive emails but dont sent */
                using (cmd = connectionManager.Connection.CreateCommand())
                {
                    cmd.CommandTimeout = 0;
                    cmd.CommandText = sqlUsersReceived.ToString();

                    using (DbDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            if (report.Contacts.FirstOrDefault(x => x.Email == dr[0].ToString()) == null)
                            {
                                report.Contacts.Add(new MailInsightReportContact()
                                {
                                    Email = dr[0].ToString(),
                                    LastCommunicated = Convert.ToDateTime(dr[1]),
                                    ContactID = Convert.ToInt32(dr[2]),
                                    IsLocal = Convert.ToInt32(dr[3])
                                });
                            }
                        }

                        dr.Close();
                    }
                }
                Log.SaveToLog("Non outbound contacts: " + report.Contacts.Count);

                int totalContactSent = report.Contacts.Count;

                /* Select contacts that received emails but did not collect emails */
                using (cmd = connectionManager.Connection.CreateCommand())
                {
                    cmd.CommandTimeout = 0;
                    cmd.CommandText = sqlUsersSent.ToString();

                    using (DbDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            if (report.Contacts.FirstOrDefault(x => x.Email == dr[0].ToString()) == null)
                            {
                                report.Contacts.Add(new MailInsightReportContact()
                                {
                                    Email = dr[0].ToString(),
                                    LastCommunicated = Convert.ToDateTime(dr[1]),
                                    ContactID = Convert.ToInt32(dr[2]),
                                    IsLocal = Convert.ToInt32(dr[3])
                                });
                            }
                        }

                        dr.Close();
                    }
                }
                Log.SaveToLog("Non inbound contacts: " + (report.Contacts.Count - totalContactSent));
                Log.SaveToLog("Total Contacts: " + report.Contacts.Count);

                DataTable dt = new DataTable();
                using (cmd = connectionManager.Connection.CreateCommand())
                {
                    cmd.CommandTimeout = 0;
                    cmd.CommandText = sqlUserDirection.ToString();
                    DbDataAdapter adapter = connectionManager.ConnectionFactory.CreateDataAdapter();
                    try
                    {
                        adapter.SelectCommand = cmd;
                        adapter.Fill(dt);
                    }
                    finally
                    {
                        if (adapter != null)
                        {
                            adapter.Dispose();
                        }
                    }
                }

                var dv = new DataView(dt);
                // Counting, internal/external classification and top-contact selection repeat the
                // SQL Server variant exactly, including the strict greater-than that keeps the
                // first of any tied contacts.
                foreach (MailInsightReportContact contact in report.Contacts)
                {
                    Log.SaveToLog("Getting details for contact: " + contact.Email);
                    var contactId = contact.ContactID;
                    var contactLocal = Convert.ToBoolean(contact.IsLocal);
                    Log.SaveToLog("Is contact local: " + (contactLocal ? "YES" : "NO"));

                    // Get Received Emails Count
                    contact.ReceivedEmailsCount = 0;
                    foreach (int id in localUserIDs)
                    {
                        dv.RowFilter = "UI1 = " + id + " AND UI2 = " + contactId + " AND TYPE = " + (int)USERTYPE.SENDER;
                        if (dv.Count == 1)
                        {
                            contact.ReceivedEmailsCount += Convert.ToInt32(dv[0]["Total"]);
                        }
                    }
                    Log.SaveToLog("Emails Received: " + contact.ReceivedEmailsCount);

                    // Get Sent Email Count
                    contact.SentEmailsCount = 0;
                    foreach (int id in localUserIDs)
                    {
                        dv.RowFilter = "UI1 = " + id + " AND UI2 = " + contactId + " AND TYPE = " + (int)USERTYPE.RECEIPIENT;
                        if (dv.Count == 1)
                        {
                            contact.SentEmailsCount += Convert.ToInt32(dv[0]["Total"]);
                        }
                    }
                    Log.SaveToLog("Emails Sent: " + contact.SentEmailsCount);

                    if (contactLocal)
                    {
                        report.InternalCount++;
                        if (contact.ReceivedEmailsCount + contact.SentEmailsCount > report.TopInternalCount)
                        {
                            report.TopInternalCount = (contact.ReceivedEmailsCount + contact.SentEmailsCount);
                            report.TopInternalContact = contact.Email;
                        }
                    }
                    else
                    {
                        report.ExternalCount++;
                        if (contact.ReceivedEmailsCount + contact.SentEmailsCount > report.TopExternalCount)
                        {
                            report.TopExternalCount = (contact.ReceivedEmailsCount + contact.SentEmailsCount);
                            report.TopExternalContact = contact.Email;
                        }
                    }
                }
                // As in the SQL Server variant, the counters cover every contact while the list
                // returned is cut to the 20 with the highest TotalEmailsCount.
                report.Contacts = report.Contacts.Select(c => c).OrderByDescending(x => x.TotalEmailsCount).Take(20).ToList();
            }
            catch (Exception e)
            {
                Log.SaveToLog("Error Occured: " + e.Message);
                if (cmd != null)
                {
                    Log.SaveToLog("Sql Used: " + cmd.CommandText);
                    for (int i = 0; i < cmd.Parameters.Count; i++)
                    {
                        Log.SaveToLog(string.Format("Parameter - Name [{0}] - Value [{1}]", cmd.Parameters[i].ParameterName, cmd.Parameters[i].Value));
                    }
                }
                Log.SaveToLog("Full Details: " + e);
                rh.UpdateStatus(miParams.ReportGuid, PROGRESS.FAILED, null);
                return;
            }
            finally
            {
                if (connectionManager.Connection != null && connectionManager.Connection.State == ConnectionState.Open)
                {
                    connectionManager.Connection.Close();
                }
            }

            Log.SaveToLog("Internal Count: " + report.InternalCount);
            Log.SaveToLog("Top Internal Contact: " + report.TopInternalContact);
            Log.SaveToLog("Top Internal Count: " + report.TopInternalCount);
            Log.SaveToLog("External Count: " + report.ExternalCount);
            Log.SaveToLog("Top External Contact: " + report.TopExternalContact);
            Log.SaveToLog("Top External Count: " + report.TopExternalCount);

            // The report is sent as COMPLETED after the connection has been closed in the finally.
            rh.UpdateStatus(miParams.ReportGuid, PROGRESS.COMPLETED, report);
            Log.SaveToLog("<< GenerateMailInsightsReport()");
        }

        /*
         * This method is going to check the type of report that
         * needs to be generated, call the method to generate
         * the report DataSet and pass it on with the report status
         */
        private void GenerateReport(Report report, Guid guid)
        {
            // Runs one standard report. It switches the thread culture unless the configured
            // culture is "en", picks the query pair that matches the reporting database, builds
            // the DataSet for the report type with the definition's FilterDefaults, and reports
            // COMPLETED with the result. If any step throws, it reports FAILED. The culture change
            // is left on the calling thread after the method returns.
            object dataSource = null;

            try
            {
                // The thread culture decides how ToLongDateString and ToShortDateString render the
                // filter dates in the builders, and the UI culture is what resource lookups
                // normally follow. CreateSpecificCulture turns a neutral name such as "de" into
                // the specific culture "de-DE".
                if (culture.ToLower() != "en")
                {
                    var ci = CultureInfo.CreateSpecificCulture(this.culture);
                    Thread.CurrentThread.CurrentCulture = ci;
                    Thread.CurrentThread.CurrentUICulture = ci;
                }
                Log.SaveToLog(string.Format("Thread culture for generating reports: [{0}]", culture));

                // Both placeholders are replaced in either branch below; they only give the
                // variables a value.
                Query query = new Query();
                Query supportQuery = new Query();

                //Verify DB in use by ALDAFEN and set the correct Queries
                if (connectionManager.ReportDB == REPORTDB.FIREBIRD)
                {
                    // A Firebird report definition carries its own query pair under FirebirdDB.
                    // The top-level Query and SupportQuery are used for SQL Server.
                    query = report.FirebirdDB.Query;
                    supportQuery = report.FirebirdDB.SupportQuery;
                }
                else
                {
                    query = report.Query;
                    supportQuery = report.SupportQuery;
                }

                // Each report type maps to one builder. The two user report types share
                // GetUserReportDS, where the domain check depends on report.Filter.UserExists. Any
                // other report type leaves dataSource null and is still reported COMPLETED.
                switch (report.ReportType)
                {
                    case REPORTTYPE.EMAILDIRECTION_GRAPHICAL:
                        dataSource = GetEmailDirectionDS(query, supportQuery, report.Filter, report.FilterDefaults);
                        break;
                    case REPORTTYPE.EMAILSBLOCKED_TABULAR:
                        dataSource = GetEmailsBlockedTabularDS(query, supportQuery, report.Filter, report.FilterDefaults);
                        break;
                    case REPORTTYPE.EMAILSBLOCKED_GRAPHICAL:
                        dataSource = GetEmailsBlockedDS(query, supportQuery, report.Filter, report.FilterDefaults);
                        break;
                    case REPORTTYPE.EMAILDIRECTION_TABULAR:
                        dataSource = GetEmailDirectionTabularDS(query, supportQuery, report.Filter, report.FilterDefaults);
                        break;
                    case REPORTTYPE.USERREPORT_EXISTING:
                        if (report.Filter.UserExists && report.FilterDefaults.UserExists)
                        {
                            report.Filter.UserExists = true;
                        }
                        // Whether each user is checked against the domain is decided inside
                        // GetUserReportDS from report.Filter.UserExists.
                        dataSource = GetUserReportDS(query, supportQuery, report.Filter, report.FilterDefaults);
                        break;

                    case REPORTTYPE.USERREPORT_ALL:
                        dataSource = GetUserReportDS(query, supportQuery, report.Filter, report.FilterDefaults);
                        break;
                    case REPORTTYPE.SPAMFILTER_TABULAR:
                        dataSource = GetSpamFilterTabularDS(query, supportQuery, report.Filter, report.FilterDefaults);
                        break;
                    case REPORTTYPE.SPAMFILTER_GRAPHICAL:
                        dataSource = GetSpamFilterDS(query, supportQuery, report.Filter, report.FilterDefaults);
                        break;

                    default:
                        dataSource = null;
                        break;
                }

                Log.SaveToLog("Report Generation COMPLETED!");
                // A builder that counted nothing returns null, so COMPLETED can carry either a
                // DataSet or null.
                rh.UpdateStatus(guid, PROGRESS.COMPLETED, dataSource);
                Log.SaveToLog(string.Format("Update Status for report [{0}] as completed.", guid));
            }
            catch (Exception e)
            {
                try
                {
                    // The FAILED update has its own try so that a failure while reporting it does
                    // not hide the original exception, which is logged after it.
                    rh.UpdateStatus(guid, PROGRESS.FAILED, null);
                }
                catch (Exception ex)
                {
                    Log.SaveToLog(string.Format("Error: Failure when Updating Status at GenerateReport(): {0}", ex));
                }
                Log.SaveToLog(string.Format("Error: Report generation failed at GenerateReport(). Report with Guid {0} will be set to failed. Stack Message{1}: ", guid.ToString(), e.ToString()));
            }
            finally
            {
                // CleanUp runs whether generation succeeded or failed, before the next request
                // uses the same connection manager.
                connectionManager.CleanUp();
            }

        }

        /*
        * This method is going to check the type of report that
        * needs to be generated, call the method to generate
        * the report DataSet with the custom filter values and
        * pass it on with the report status
        */
        private void GenerateReport(Report report, FilterValues customFilterValues, Guid guid)
        {
            // Same flow as the standard overload, with three differences. The thread culture is
            // set even for "en", which CreateSpecificCulture turns into "en-US". The saved
            // customFilterValues replace the definition's FilterDefaults, while report.Filter
            // still decides which filters apply. No completion log lines are written.
            object dataSource = null;

            try
            {
                var ci = CultureInfo.CreateSpecificCulture(this.culture);
                Thread.CurrentThread.CurrentCulture = ci;
                Thread.CurrentThread.CurrentUICulture = ci;
                Log.SaveToLog(string.Format("Thread culture for generating reports: [{0}]", culture));

                Query query = new Query();
                Query supportQuery = new Query();

                //Verify DB in use by ALDAFEN and set the correct Queries
                if (connectionManager.ReportDB == REPORTDB.FIREBIRD)
                {
                    query = report.FirebirdDB.Query;
                    supportQuery = report.FirebirdDB.SupportQuery;
                }
                else
                {
                    query = report.Query;
                    supportQuery = report.SupportQuery;
                }
                
                switch (report.ReportType)
                {
                    case REPORTTYPE.EMAILDIRECTION_GRAPHICAL:
                        dataSource = GetEmailDirectionDS(query, supportQuery, report.Filter, customFilterValues);
                        break;
                    case REPORTTYPE.EMAILSBLOCKED_TABULAR:
                        dataSource = GetEmailsBlockedTabularDS(query, supportQuery, report.Filter, customFilterValues);
                        break;                  
                    case REPORTTYPE.EMAILSBLOCKED_GRAPHICAL:
                        dataSource = GetEmailsBlockedDS(query,supportQuery, report.Filter, customFilterValues);
                        break;
                    case REPORTTYPE.EMAILDIRECTION_TABULAR:
                        dataSource = GetEmailDirectionTabularDS(query,supportQuery, report.Filter, customFilterValues);
                        break;
                    case REPORTTYPE.USERREPORT_EXISTING:
                        dataSource =  GetUserReportDS(query,supportQuery, report.Filter, customFilterValues);
                        break;
                    case REPORTTYPE.USERREPORT_ALL:
                        dataSource = GetUserReportDS(query, supportQuery, report.Filter, customFilterValues);
                        break;
                    case REPORTTYPE.SPAMFILTER_TABULAR:
                        dataSource = GetSpamFilterTabularDS(query, supportQuery, report.Filter, customFilterValues);
                        break;
                    case REPORTTYPE.SPAMFILTER_GRAPHICAL:
                        dataSource = GetSpamFilterDS(query,supportQuery,report.Filter, customFilterValues);
                        break;                 

                    default:
                        dataSource = null;
                        break;
                }

                // As in the standard overload, a null dataSource from an empty builder is still
                // reported as COMPLETED.
                rh.UpdateStatus(guid, PROGRESS.COMPLETED, dataSource);

            }
            catch (Exception e)
            {
                try
                {
                    rh.UpdateStatus(guid, PROGRESS.FAILED, null);
                }
                catch (Exception ex)
                {
                    Log.SaveToLog(string.Format("Error: Failure when Updating Status at GenerateReport(): {0}", ex));
                }
                Log.SaveToLog(string.Format("Error: Report generation failed at GenerateReport(). Report with Guid {0} will be set to failed. Stack Message{1}: ", guid.ToString(), e.ToString()));
            }
            finally
            {
                // The shared connection manager is cleaned up on both the success and the failure
                // path.
                connectionManager.CleanUp();
            }
        }
        #endregion
        
        #region "Report DataSet Generation Methods"
        /*
         * This method is going to retrieve the report data from database and build
         * the dataset with all information that will be required.
         * For Email Blocked Graphical about blocked and processed emails
         */
        private dsEmailBlocked GetEmailsBlockedDS(Query qry, Query supportQry, Filter filter, FilterValues values)
        {
            //Creating the DataSet for MEC.Sid
            dsEmailBlocked ds = null;

            // Graphical blocked-mail summary. Three queries run in turn: spam and malware through
            // qry with their table names substituted, and processed mail through supportQry. Each
            // returns rows of Direction and Total. Their totals are folded into per-direction
            // counters and written as one row each for inbound, outbound and internal. The method
            // returns null when all processed counts are zero, even if spam or malware rows were
            // found.
            int emailsReceived = 0;            

            using (ds = new dsEmailBlocked())
            {
                int inboundSpamEmailsReceived = 0;
                int inboundMalwareEmailsReceived = 0;            
                int internalSpamEmailsReceived = 0;
                int internalMalwareEmailsReceived = 0;
                int outboundSpamEmailsReceived = 0;
                int outboundMalwareEmailsReceived = 0;
                int internalOutboundEmailsProcessed = 0;
                int inboundEmailsProcessed = 0;
                int internalEmailsProcessed = 0;
                int outboundEmailsProcessed = 0;
                //Getting the spam count
                using (DbDataAdapter adapter = GetDataAdapter(qry, filter, values, spamTableName, false, true))
                {
                    using (DataSet spamDs = new DataSet())
                    {
                        adapter.Fill(spamDs);                        
                        if (spamDs.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow spamDr in spamDs.Tables[0].Rows)
                            {
                                // The Direction column is unboxed straight into the enum, so the
                                // column has to hold a boxed value of the enum's underlying type.
                                // A column typed long or decimal would throw InvalidCastException
                                // here.
                                FILTER_DIRECTION direction = (FILTER_DIRECTION)spamDr["Direction"];
                                switch (direction)
                                {
                                    // OUTBOUND_INTERNAL counts in both the internal and the
                                    // outbound totals, while INBOUND_INTERNAL counts only as
                                    // internal. Spam rows of 4 OUTBOUND_INTERNAL and 2
                                    // INBOUND_INTERNAL give an internal total of 6 and an outbound
                                    // total of 4.
                                    case FILTER_DIRECTION.OUTBOUND_INTERNAL:
                                        internalSpamEmailsReceived += Convert.ToInt32(spamDr["Total"]);
                                        outboundSpamEmailsReceived += Convert.ToInt32(spamDr["Total"]);
                                        break;
                                    case FILTER_DIRECTION.INBOUND_INTERNAL:
                                        internalSpamEmailsReceived += Convert.ToInt32(spamDr["Total"]);
                                        break;
                                    case FILTER_DIRECTION.INBOUND:
                                        inboundSpamEmailsReceived += Convert.ToInt32(spamDr["Total"]);
                                        break;
                                    case FILTER_DIRECTION.OUTOBOUND:
                                        outboundSpamEmailsReceived += Convert.ToInt32(spamDr["Total"]);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }

                //Getting the Malware Count
                using (DbDataAdapter adapter = GetDataAdapter(qry, filter, values, malwareTableName, false, true))
                {
                    using (DataSet malwareDs = new DataSet())
                    {
                        adapter.Fill(malwareDs);
                        if (malwareDs.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow malwareDr in malwareDs.Tables[0].Rows)
                            {
                                FILTER_DIRECTION direction = (FILTER_DIRECTION)malwareDr["Direction"];
                                switch (direction)
                                {
                                    case FILTER_DIRECTION.OUTBOUND_INTERNAL:
                                        internalMalwareEmailsReceived += Convert.ToInt32(malwareDr["Total"]);
                                        outboundMalwareEmailsReceived += Convert.ToInt32(malwareDr["Total"]);
                                        break;
                                    case FILTER_DIRECTION.INBOUND_INTERNAL:
                                        internalMalwareEmailsReceived += Convert.ToInt32(malwareDr["Total"]);
                                        break;
                                    case FILTER_DIRECTION.INBOUND:
                                        inboundMalwareEmailsReceived += Convert.ToInt32(malwareDr["Total"]);
                                        break;
                                    case FILTER_DIRECTION.OUTOBOUND:
                                        outboundMalwareEmailsReceived += Convert.ToInt32(malwareDr["Total"]);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
            
                //Getting the email received
                using (DbDataAdapter adapter = GetDataAdapter(supportQry, filter, values, string.Empty, false, true))
                {
                    using (DataSet emailDs = new DataSet())
                    {
                        adapter.Fill(emailDs);
                        if (emailDs.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow emailDr in emailDs.Tables[0].Rows)
                            {
                                FILTER_DIRECTION direction = (FILTER_DIRECTION)emailDr["Direction"];
                                switch (direction)
                                {
                                    case FILTER_DIRECTION.OUTBOUND_INTERNAL:
                                        // Processed OUTBOUND_INTERNAL rows also go into
                                        // internalOutboundEmailsProcessed, a counter used only in
                                        // the zero test for the return value below.
                                        internalOutboundEmailsProcessed += Convert.ToInt32(emailDr["Total"]);
                                        internalEmailsProcessed += Convert.ToInt32(emailDr["Total"]);
                                        outboundEmailsProcessed += Convert.ToInt32(emailDr["Total"]);
                                        break;
                                    case FILTER_DIRECTION.INBOUND_INTERNAL:
                                        internalEmailsProcessed += Convert.ToInt32(emailDr["Total"]);
                                        break;
                                    case FILTER_DIRECTION.INBOUND:
                                        inboundEmailsProcessed += Convert.ToInt32(emailDr["Total"]);
                                        break;
                                    case FILTER_DIRECTION.OUTOBOUND:
                                        outboundEmailsProcessed += Convert.ToInt32(emailDr["Total"]);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
                
                //Adding the Direction rows for each type of email direction
                foreach (FILTER_DIRECTION direction in Enum.GetValues(typeof(FILTER_DIRECTION)).Cast<FILTER_DIRECTION>().Distinct())
                {
                    // A row is created for every enum value, but only the three branches below add
                    // it to the table; rows made for any other value are never attached.
                    dsEmailBlocked.ViewEmailsBlockedRow row = ds.ViewEmailsBlocked.NewViewEmailsBlockedRow();
                    if (direction == FILTER_DIRECTION.INBOUND)
                    {
                        // Total is blocked mail only (malware plus spam) and EmailsReceived holds
                        // processed mail. With 7 spam, 2 malware and 300 processed, the row shows
                        // Total 9 against EmailsReceived 300.
                        row.Total = (inboundMalwareEmailsReceived + inboundSpamEmailsReceived);
                        row.TotalSpam = inboundSpamEmailsReceived;
                        row.TotalMalware = inboundMalwareEmailsReceived;
                        row.Direction = ReportFormating.GetDirection(FILTER_DIRECTION.INBOUND);
                        row.EmailsReceived = inboundEmailsProcessed;

                        Log.SaveToLog(string.Format("Inbound Total [Spam + Malware]: {0}", row.Total));
                        Log.SaveToLog(string.Format("Inbound Spam: {0}", row.TotalSpam));
                        Log.SaveToLog(string.Format("Inbound Malware: {0}", row.TotalMalware));
                        Log.SaveToLog(string.Format("Inbound Direction: {0}", row.Direction));
                        Log.SaveToLog(string.Format("Inbound Processed: {0}", row.EmailsReceived));
                        ds.ViewEmailsBlocked.AddViewEmailsBlockedRow(row);
                    }
                    else if (direction == FILTER_DIRECTION.OUTOBOUND)
                    {
                        row.Total = (outboundMalwareEmailsReceived + outboundSpamEmailsReceived);
                        row.TotalSpam = outboundSpamEmailsReceived;
                        row.TotalMalware = outboundMalwareEmailsReceived;
                        row.Direction = ReportFormating.GetDirection(FILTER_DIRECTION.OUTOBOUND);
                        row.EmailsReceived = outboundEmailsProcessed;

                        Log.SaveToLog(string.Format("Outbound Total [Spam + Malware]: {0}", row.Total));
                        Log.SaveToLog(string.Format("Outbound Spam: {0}", row.TotalSpam));
                        Log.SaveToLog(string.Format("Outbound Malware: {0}", row.TotalMalware));
                        Log.SaveToLog(string.Format("Outbound Direction: {0}", row.Direction));
                        Log.SaveToLog(string.Format("Outbound Processed: {0}", row.EmailsReceived));
                        ds.ViewEmailsBlocked.AddViewEmailsBlockedRow(row);
                    }
                    else if (direction == FILTER_DIRECTION.INBOUND_INTERNAL)
                    {
                        row.Total = (internalMalwareEmailsReceived + internalSpamEmailsReceived);
                        row.TotalSpam = internalSpamEmailsReceived;
                        row.TotalMalware = internalMalwareEmailsReceived;
                        row.Direction = ReportFormating.GetDirection(FILTER_DIRECTION.INBOUND_INTERNAL);
                        row.EmailsReceived = internalEmailsProcessed;

                        Log.SaveToLog(string.Format("Internal Total [Spam + Malware]: {0}", row.Total));
                        Log.SaveToLog(string.Format("Internal Spam: {0}", row.TotalSpam));
                        Log.SaveToLog(string.Format("Internal Malware: {0}", row.TotalMalware));
                        Log.SaveToLog(string.Format("Internal Direction: {0}", row.Direction));
                        Log.SaveToLog(string.Format("Internal Processed: {0}", row.EmailsReceived));
                        ds.ViewEmailsBlocked.AddViewEmailsBlockedRow(row);
                    }
                }

                //calculating the total
                emailsReceived += (internalOutboundEmailsProcessed + internalEmailsProcessed + inboundEmailsProcessed + outboundEmailsProcessed);
            }

            //Adding filter info
            string @all = Resources.ReportFormating_cs_All;
            // A Direction cast to -1 stands for no direction selected and is shown with the
            // localized "All" text; any other value is rendered through
            // ReportFormating.GetDirection.
            string directionFilter = (int)values.Direction == -1 ? @all : ReportFormating.GetDirection(values.Direction);
            string user = string.IsNullOrEmpty(values.Email) ? @all : values.Email;

            DateTime dateFrom = DateTime.Now;
            DateTime dateTo = DateTime.Now;
            // The DateTime.Now values are overwritten right away by the filter's From and To
            // strings converted by SupportUtils.ConvertToDate.
            dateFrom = SupportUtils.ConvertToDate(values.Date.FromDate);
            dateTo = SupportUtils.ConvertToDate(values.Date.ToDate);

            // An empty server name is shown with the localized all-servers text, and the name is
            // upper-cased with invariant rules so the label does not depend on the thread culture.
            string serverName = string.IsNullOrEmpty(values.Server.ServerName) ? Resources.ReportFormating_Filter_Server_All : values.Server.ServerName;
            string serverFilter = string.Format("{0} {1}", Resources.ReportFormating_Filter_Server, serverName.ToUpperInvariant());

            // The filter description row is added before the zero test, so it is built even when
            // the method goes on to return null.
            ds.FilterSettings.AddFilterSettingsRow(dateFrom.ToLongDateString(), dateTo.ToLongDateString(), dateFrom.ToShortDateString(), dateTo.ToShortDateString(), directionFilter, user, serverFilter);
           
            if (emailsReceived == 0)
            {
                Log.SaveToLog("Warning: Returning Emails Blocked DataSet as null");
                return null;
            }

            Log.SaveToLog("Returning Emails Blocked DataSet");
            return ds;
        }

        /*
        * This method is going to retrieve the report data from database and build
        * the dataset with all information that will be required.
        * For Email Blocked Tabular about blocked and processed emails
        */
        private dsEmailBlocked GetEmailsBlockedTabularDS(Query qry, Query supportQry, Filter filter, FilterValues values)
        {
            //Creating the DataSet for MEC.Sid
            dsEmailBlocked ds = null;
            //Creating a List of QueryValues 
            List<QueryValues> spamQueryValues = new List<QueryValues>();
            

            // Per-period blocked-mail table. Spam, malware and processed rows are each folded by a
            // control-break loop into per-period entries, three directions per period, built by
            // GetQueryValues. Each processed entry then becomes one row that picks up the matching
            // spam and malware totals. Rows follow the processed list, so a period and direction
            // with blocked mail but no processed entry gets no row.
            using (ds = new dsEmailBlocked())
            {
                //Getting the spam count
                using (DbDataAdapter adapter = GetDataAdapter(qry, filter, values, spamTableName, false, true))
                {
                    using (DataSet spamDs = new DataSet())
                    {
                        adapter.Fill(spamDs);

                        // Control-break over rows that must arrive with each period's rows
                        // adjacent. i runs one past the last index so the final group is flushed.
                        // For Periods D1, D1, D2: i=0 sets currentDate to D1; at i=2 the date
                        // changes, so D1 is flushed and row 2 starts the new counters; i=3 keeps
                        // row 2's values and flushes D2.
                        DateTime currentDate = DateTime.MinValue;
                        DateTime startDate = DateTime.MinValue;
                        FILTER_DIRECTION direction = FILTER_DIRECTION.INBOUND;
                        DataRow row = null;
                        int internalEmails = 0;
                        int inboundEmails = 0;
                        int outboundEmails = 0;
                        if (spamDs.Tables[0].Rows.Count > 0)
                        {
                            for (int i = 0; i <= spamDs.Tables[0].Rows.Count; i++)
                            {
                                if (i < spamDs.Tables[0].Rows.Count)
                                {
                                    row = spamDs.Tables[0].Rows[i];
                                    direction = (FILTER_DIRECTION)row["Direction"];
                                    startDate = Convert.ToDateTime(row["Period"]);
                                }
                                if (i == 0)
                                {
                                    currentDate = startDate;
                                }
                                //add rows when date changes and when loop approachs its end
                                if (currentDate != startDate || i == spamDs.Tables[0].Rows.Count)
                                {
                                    // Each flush adds three entries (internal, inbound, outbound)
                                    // stamped with the finished period, and the counters start
                                    // again from zero for the new period.
                                    spamQueryValues.AddRange(GetQueryValues(currentDate, internalEmails, inboundEmails, outboundEmails));
                                    currentDate = startDate;
                                    internalEmails = 0;
                                    inboundEmails = 0;
                                    outboundEmails = 0;
                                }
                                // The switch runs after the flush test, so the row that changed
                                // the date is counted in the new period and not in the one just
                                // flushed.
                                switch (direction)
                                {
                                    case FILTER_DIRECTION.OUTBOUND_INTERNAL:
                                        internalEmails += Convert.ToInt32(row["Total"]);
                                        outboundEmails += Convert.ToInt32(row["Total"]);
                                        break;
                                    case FILTER_DIRECTION.INBOUND_INTERNAL:
                                        internalEmails += Convert.ToInt32(row["Total"]);
                                        break;
                                    case FILTER_DIRECTION.INBOUND:
                                        inboundEmails += Convert.ToInt32(row["Total"]);
                                        break;
                                    case FILTER_DIRECTION.OUTOBOUND:
                                        outboundEmails += Convert.ToInt32(row["Total"]);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
                
                //Getting the Malware Count
                List<QueryValues> malwareQueryValues = new List<QueryValues>();
                // Malware is folded exactly like spam, into its own list.
                using (DbDataAdapter adapter = GetDataAdapter(qry, filter, values, malwareTableName, false, true))
                {
                    using (DataSet malwareDs = new DataSet())
                    {
                        adapter.Fill(malwareDs);

                        DateTime currentDate = DateTime.MinValue;
                        DateTime startDate = DateTime.MinValue;
                        FILTER_DIRECTION direction = FILTER_DIRECTION.INBOUND;
                        DataRow row = null;
                        int internalEmails = 0;
                        int inboundEmails = 0;
                        int outboundEmails = 0;
                        if (malwareDs.Tables[0].Rows.Count > 0)
                        {
                            for (int i = 0; i <= malwareDs.Tables[0].Rows.Count; i++)
                            {
                                if (i < malwareDs.Tables[0].Rows.Count)
                                {
                                    row = malwareDs.Tables[0].Rows[i];
                                    direction = (FILTER_DIRECTION)row["Direction"];
                                    startDate = Convert.ToDateTime(row["Period"]);
                                }
                                if (i == 0)
                                {
                                    currentDate = startDate;
                                }
                                //add rows when date changes and when loop approachs its end
                                if (currentDate != startDate || i == malwareDs.Tables[0].Rows.Count)
                                {
                                    malwareQueryValues.AddRange(GetQueryValues(currentDate, internalEmails, inboundEmails, outboundEmails));
                                    currentDate = startDate;
                                    internalEmails = 0;
                                    inboundEmails = 0;
                                    outboundEmails = 0;
                                }
                                switch (direction)
                                {
                                    case FILTER_DIRECTION.OUTBOUND_INTERNAL:
                                        internalEmails += Convert.ToInt32(row["Total"]);
                                        outboundEmails += Convert.ToInt32(row["Total"]);
                                        break;
                                    case FILTER_DIRECTION.INBOUND_INTERNAL:
                                        internalEmails += Convert.ToInt32(row["Total"]);
                                        break;
                                    case FILTER_DIRECTION.INBOUND:
                                        inboundEmails += Convert.ToInt32(row["Total"]);
                                        break;
                                    case FILTER_DIRECTION.OUTOBOUND:
                                        outboundEmails += Convert.ToInt32(row["Total"]);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }

                //Getting the processed emails
                List<QueryValues> emailsProcessedQueryValues = new List<QueryValues>();
                // Processed mail comes from supportQry with no table name, and its per-period
                // entries drive which rows the table gets.
                using (DbDataAdapter adapter = GetDataAdapter(supportQry, filter, values, string.Empty, false, true))
                {
                    using (DataSet emailProcessedDs = new DataSet())
                    {
                        adapter.Fill(emailProcessedDs);

                        DateTime currentDate = DateTime.MinValue;
                        DateTime startDate = DateTime.MinValue;
                        FILTER_DIRECTION direction = FILTER_DIRECTION.INBOUND;
                        DataRow row = null;
                        int internalEmailsProcessed = 0;
                        int inboundEmailsProcessed = 0;
                        int outboundEmailsProcessed = 0;
                        if (emailProcessedDs.Tables[0].Rows.Count > 0)
                        {
                            for (int i = 0; i <= emailProcessedDs.Tables[0].Rows.Count; i++)
                            {
                                if (i < emailProcessedDs.Tables[0].Rows.Count)
                                {
                                    row = emailProcessedDs.Tables[0].Rows[i];
                                    direction = (FILTER_DIRECTION)row["Direction"];
                                    startDate = Convert.ToDateTime(row["Period"]);
                                }
                                if (i == 0)
                                {
                                    currentDate = startDate;
                                }
                                //add rows when date changes and when loop approachs its end
                                if (currentDate != startDate || i == emailProcessedDs.Tables[0].Rows.Count)
                                {
                                    emailsProcessedQueryValues.AddRange(GetQueryValues(currentDate, internalEmailsProcessed, inboundEmailsProcessed, outboundEmailsProcessed));
                                    currentDate = startDate;
                                    internalEmailsProcessed = 0;
                                    inboundEmailsProcessed = 0;
                                    outboundEmailsProcessed = 0;
                                }
                                switch (direction)
                                {
                                    case FILTER_DIRECTION.OUTBOUND_INTERNAL:
                                        internalEmailsProcessed += Convert.ToInt32(row["Total"]);
                                        outboundEmailsProcessed += Convert.ToInt32(row["Total"]);
                                        break;
                                    case FILTER_DIRECTION.INBOUND_INTERNAL:
                                        internalEmailsProcessed += Convert.ToInt32(row["Total"]);
                                        break;
                                    case FILTER_DIRECTION.INBOUND:
                                        inboundEmailsProcessed += Convert.ToInt32(row["Total"]);
                                        break;
                                    case FILTER_DIRECTION.OUTOBOUND:
                                        outboundEmailsProcessed += Convert.ToInt32(row["Total"]);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
            
                //Adding rows
                int sort = 0;
                string grpby = string.Empty;
                if (emailsProcessedQueryValues.Count > 0)
                {
                    for (int i = 0; i < emailsProcessedQueryValues.Count; i++)
                    {
                        dsEmailBlocked.ViewEmailsBlockedRow myRow = ds.ViewEmailsBlocked.NewViewEmailsBlockedRow();
                        myRow.EmailsReceived = emailsProcessedQueryValues[i].Total;
                        // The argument order is the period start, then the filter's To date, then
                        // its From date, matching GetPeriodByFormat's (startDate, endDate,
                        // startDateFilter).
                        myRow.GrpBy = GetPeriodByFormat(values.GroupBy, emailsProcessedQueryValues[i].PeriodStart, SupportUtils.ConvertToDate(values.Date.ToDate),SupportUtils.ConvertToDate( values.Date.FromDate));
                        myRow.Direction = ReportFormating.GetDirection(emailsProcessedQueryValues[i].Direction);
                        myRow.TotalSpam = 0;
                        myRow.TotalMalware = 0;
                        if (myRow.GrpBy != grpby)
                        {
                            sort++;
                            grpby = myRow.GrpBy;
                        }
                        myRow.Sort = sort;

                        //Check spam emails for each periods
                        for (int j = 0; j < spamQueryValues.Count; j++)
                        {
                            if (spamQueryValues[j].PeriodStart == emailsProcessedQueryValues[i].PeriodStart &&
                                spamQueryValues[j].Direction == emailsProcessedQueryValues[i].Direction)
                            {
                                myRow.TotalSpam = spamQueryValues[j].Total;
                                spamQueryValues.RemoveAt(j);
                                break;
                            }
                        }

                        //Check malware emails for each periods
                        for (int j = 0; j < malwareQueryValues.Count; j++)
                        {
                            if (malwareQueryValues[j].PeriodStart == emailsProcessedQueryValues[i].PeriodStart &&
                                malwareQueryValues[j].Direction == emailsProcessedQueryValues[i].Direction)
                            {
                                myRow.TotalMalware = malwareQueryValues[j].Total;
                                malwareQueryValues.RemoveAt(j);
                                break;
                            }
                        }

                        // Total is spam plus malware, not processed mail. With 3 spam and 1
                        // malware the row shows Total 4 while EmailsReceived holds the processed
                        // count.
                        myRow.Total = myRow.TotalSpam + myRow.TotalMalware;

                        ds.ViewEmailsBlocked.AddViewEmailsBlockedRow(myRow);

                        Log.SaveToLog("Row added to EmailsBlocked with following data:");
                        Log.SaveToLog(string.Format("Total [Spam + Malware]: {0}", myRow.Total));
                        Log.SaveToLog(string.Format("Spam: {0}", myRow.TotalSpam));
                        Log.SaveToLog(string.Format("Malware: {0}", myRow.TotalMalware));
                        Log.SaveToLog(string.Format("Direction: {0}", myRow.Direction));
                        Log.SaveToLog(string.Format("Processed: {0}", myRow.EmailsReceived));
                        Log.SaveToLog(string.Format("Group By: {0}", myRow.GrpBy));
                    }
                }
            }

            //Adding filter info
            string @all = Resources.ReportFormating_cs_All;
            string directionFilter = (int)values.Direction == -1 ? @all : ReportFormating.GetDirection(values.Direction);
            string user = string.IsNullOrEmpty(values.Email) ? @all : values.Email;

            DateTime dateFrom = DateTime.Now;
            DateTime dateTo = DateTime.Now;
            dateFrom = SupportUtils.ConvertToDate(values.Date.FromDate);
            dateTo = SupportUtils.ConvertToDate(values.Date.ToDate);

            string serverName = string.IsNullOrEmpty(values.Server.ServerName) ? Resources.ReportFormating_Filter_Server_All : values.Server.ServerName;
            string serverFilter = string.Format("{0} {1}", Resources.ReportFormating_Filter_Server, serverName.ToUpperInvariant());

            ds.FilterSettings.AddFilterSettingsRow(dateFrom.ToLongDateString(), dateTo.ToLongDateString(), dateFrom.ToShortDateString(), dateTo.ToShortDateString(), directionFilter, user, serverFilter);

            // No processed entries means no rows, and then the filter row built above is discarded
            // along with the null return.
            if (ds.ViewEmailsBlocked.Count == 0)
            {
                Log.SaveToLog("Warning: Returning Emails Blocked Tabular DataSet as null");
                return null;
            }

            Log.SaveToLog("Returning Emails Blocked Tabular DataSet");
            return ds;
        }

        /*
         * This method is going to retrieve the report data from database and build
         * the dataset with all information that will be required.
         * For Email Direction Graphical
         */
        private dsEmailDirectionGraph GetEmailDirectionDS(Query qry, Query supportQry, Filter filter, FilterValues values)
        {
            //Creating the DataSet for MEC.Sid
            dsEmailDirectionGraph ds = null;

            // Graphical direction summary built from one query, qry with no table name, whose rows
            // carry Direction and Total. The three direction totals become chart rows and a
            // Summary row holds their percentages. The method returns null when all three totals
            // are zero, although the Summary row has already been filled.
            string internalEmailsPerc = string.Empty;
            string inboundEmailsPerc = string.Empty;
            string outboundEmailsPerc = string.Empty;
            int sum = 0;

            using (ds = new dsEmailDirectionGraph())
            {
                int internalEmails = 0;
                int inboundEmails = 0;
                int outboundEmails = 0;

                using (DbDataAdapter adapter = GetDataAdapter(qry, filter, values, string.Empty, false, true))
                {
                    using (DataSet dsEmail = new DataSet())
                    {
                        adapter.Fill(dsEmail);

                        // Counting emails;
                        if (dsEmail.Tables[0].Rows.Count > 0)
                        {
                            foreach (DataRow dr in dsEmail.Tables[0].Rows)
                            {
                                // Same unboxing rule as the other builders: the Direction column
                                // must hold the enum's underlying type.
                                FILTER_DIRECTION direction = (FILTER_DIRECTION)dr["Direction"];
                                switch (direction)
                                {
                                    case FILTER_DIRECTION.OUTBOUND_INTERNAL:
                                        internalEmails += Convert.ToInt32(dr["Total"]);
                                        outboundEmails += Convert.ToInt32(dr["Total"]);
                                        break;
                                    case FILTER_DIRECTION.INBOUND_INTERNAL:
                                        internalEmails += Convert.ToInt32(dr["Total"]);
                                        break;
                                    case FILTER_DIRECTION.INBOUND:
                                        inboundEmails += Convert.ToInt32(dr["Total"]);
                                        break;
                                    case FILTER_DIRECTION.OUTOBOUND:
                                        outboundEmails += Convert.ToInt32(dr["Total"]);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
            
                //Adding the summary to the ds
                foreach (FILTER_DIRECTION direction in Enum.GetValues(typeof(FILTER_DIRECTION)).Cast<FILTER_DIRECTION>().Distinct())
                {
                    // Only INBOUND, OUTOBOUND and INBOUND_INTERNAL produce chart rows, one each
                    // because of Distinct. The internal row carries internalEmails, which already
                    // includes OUTBOUND_INTERNAL traffic.
                    if (direction == FILTER_DIRECTION.INBOUND)
                    {
                        //Adding the Inbound row
                        dsEmailDirectionGraph.DirectionGraphRow rowInbound = ds.DirectionGraph.NewDirectionGraphRow();
                        rowInbound.Total = inboundEmails;
                        rowInbound.Direction = ReportFormating.GetDirection(FILTER_DIRECTION.INBOUND);
                        ds.DirectionGraph.AddDirectionGraphRow(rowInbound);
                        Log.SaveToLog(string.Format("Inbound Emails: {0}",rowInbound.Total));
                    }
                    else if (direction == FILTER_DIRECTION.OUTOBOUND)
                    {
                        //Adding the Outbound row
                        dsEmailDirectionGraph.DirectionGraphRow rowOutbound = ds.DirectionGraph.NewDirectionGraphRow();
                        rowOutbound.Total = outboundEmails;
                        rowOutbound.Direction = ReportFormating.GetDirection(FILTER_DIRECTION.OUTOBOUND);
                        ds.DirectionGraph.AddDirectionGraphRow(rowOutbound);
                        Log.SaveToLog(string.Format("Outbound Emails: {0}", rowOutbound.Total));
                    }
                    else if (direction == FILTER_DIRECTION.INBOUND_INTERNAL)
                    {
                        //Adding the Internal row
                        dsEmailDirectionGraph.DirectionGraphRow rowInternal = ds.DirectionGraph.NewDirectionGraphRow();
                        rowInternal.Total = internalEmails;
                        rowInternal.Direction = ReportFormating.GetDirection(FILTER_DIRECTION.INBOUND_INTERNAL);
                        ds.DirectionGraph.AddDirectionGraphRow(rowInternal);
                        Log.SaveToLog(string.Format("Internal Emails: {0}", rowInternal.Total));
                    }
                    
                }

                // Calculating the total
                sum = inboundEmails + internalEmails + outboundEmails;
                
                //Calculating percentage                
                internalEmailsPerc = ReportFormating.GetPercent(internalEmails, sum);
                inboundEmailsPerc = ReportFormating.GetPercent(inboundEmails, sum);
                outboundEmailsPerc = ReportFormating.GetPercent(outboundEmails, sum);

                Log.SaveToLog(string.Format("internalEmailsPerc: {0}", internalEmailsPerc));
                Log.SaveToLog(string.Format("inboundEmailsPerc: {0}", inboundEmailsPerc));
                Log.SaveToLog(string.Format("outboundEmailsPerc: {0}", outboundEmailsPerc));
                    
            }

            //Adding filter info
            string @all = Resources.ReportFormating_cs_All;

            DateTime dateFrom = DateTime.Now;
            DateTime dateTo = DateTime.Now;
            dateFrom = SupportUtils.ConvertToDate(values.Date.FromDate);
            dateTo = SupportUtils.ConvertToDate(values.Date.ToDate);

            string serverName = string.IsNullOrEmpty(values.Server.ServerName) ? Resources.ReportFormating_Filter_Server_All : values.Server.ServerName;
            string serverFilter = string.Format("{0} {1}", Resources.ReportFormating_Filter_Server, serverName.ToUpperInvariant());

            // The Summary row carries both long and short date forms, rendered in the thread
            // culture set by GenerateReport.
            dsEmailDirectionGraph.SummaryRow summaryRow = ds.Summary.NewSummaryRow();
            summaryRow.StartDate = dateFrom.ToLongDateString();
            summaryRow.EndDate = dateTo.ToLongDateString();
            summaryRow.ShortStartDate = dateFrom.ToShortDateString();
            summaryRow.ShortEndDate = dateTo.ToShortDateString();
            summaryRow.Inbound = inboundEmailsPerc;
            summaryRow.Outbound = outboundEmailsPerc;
            summaryRow.Internal = internalEmailsPerc;
            // Total is the same sum used for the percentages, so OUTBOUND_INTERNAL traffic counts
            // twice in it as well.
            summaryRow.Total = sum;

            string user = string.IsNullOrEmpty(values.Email) ? @all : values.Email;
            summaryRow.FilterUser = user;
            summaryRow.Server = serverFilter;

            Log.SaveToLog(string.Format("Inbound: {0}", summaryRow.Inbound));
            Log.SaveToLog(string.Format("Outbound: {0}", summaryRow.Outbound));
            Log.SaveToLog(string.Format("Inbound: {0}", summaryRow.Internal));
            Log.SaveToLog(string.Format("Total [Spam + Malware]: {0}", summaryRow.Total));
            ds.Summary.AddSummaryRow(summaryRow);

            // The Summary row was added above, but returning null discards it, so nothing is
            // reported for a range with no traffic.
            if (sum == 0)
            {
                Log.SaveToLog("Warning: Returning Email Direction DataSet as null");
                return null;
            }

            Log.SaveToLog("Returning Email Direction DataSet");
            return ds;
        }

        /*
         * This method is going to retrieve the report data from database and build
         * the dataset with all information that will be required.
         * For Email Direction Tabular
         */
        private dsEmailDirectionTabular GetEmailDirectionTabularDS(Query qry, Query supportQry, Filter filter, FilterValues values)
        {
            //Creating the DataSet for MEC.Sid
            dsEmailDirectionTabular ds = null;

            // Per-period direction table. A control-break loop over qry rows carrying Period,
            // Direction and Total writes one ProcessedData row per period, holding the inbound,
            // outbound and internal counts, their total and each share as a percentage. Rows of
            // one period must be adjacent. The method returns null when no period row was
            // produced.
            using (ds = new dsEmailDirectionTabular())
            {
                using (DbDataAdapter adapter = GetDataAdapter(qry, filter, values, string.Empty, false, true))
                {
                    using (DataSet dsEmail = new DataSet())
                    {
                        adapter.Fill(dsEmail);

                        // Unlike the blocked-mail tabular loop, startDate here holds the period
                        // being accumulated and currentDate the period of the row just read. The
                        // DateTime.Now start value is replaced at i=0 because the loop only runs
                        // when there are rows.
                        DateTime currentDate = DateTime.Now;
                        DateTime startDate = DateTime.MinValue;
                        FILTER_DIRECTION direction = FILTER_DIRECTION.INBOUND;
                        // One row object is filled while a period is accumulated, added at the
                        // flush, then replaced with a new one.
                        dsEmailDirectionTabular.ProcessedDataRow row = ds.ProcessedData.NewProcessedDataRow();
                        DataRow dr = null;

                        int total = 0;
                        int internalEmails = 0;
                        int inboundEmails = 0;
                        int outboundEmails = 0;

                        // Counting emails;
                        if (dsEmail.Tables[0].Rows.Count > 0)
                        {
                            for (int i = 0; i <= dsEmail.Tables[0].Rows.Count; i++)
                            {
                                if (i < dsEmail.Tables[0].Rows.Count)
                                {
                                    dr = dsEmail.Tables[0].Rows[i];
                                    currentDate = Convert.ToDateTime(dr["Period"]);
                                    direction = (FILTER_DIRECTION)dr["Direction"];
                                }
                                if (i == 0)
                                {
                                    startDate = currentDate;
                                }
                                //add rows when date changes and when loop approachs its end
                                if (startDate != currentDate || i == dsEmail.Tables[0].Rows.Count)
                                {
                                    // The period total is recomputed here from the three counters.
                                    // With 10 inbound, 4 outbound and 6 internal, total is 20 and
                                    // the shares are taken against 20.
                                    total = inboundEmails + outboundEmails + internalEmails;
                                    // Fill in the rest of the values
                                    row.TotalProcessed = total;
                                    row.Inbound = inboundEmails;
                                    row.Outbound = outboundEmails;
                                    row.Internal = internalEmails;
                                    row.InternalPerc = ReportFormating.GetPercent(internalEmails, total);
                                    row.InboundPerc = ReportFormating.GetPercent(inboundEmails, total);
                                    row.OutbundPerc = ReportFormating.GetPercent(outboundEmails, total);
                                    // The DatePeriod label is built from the period being flushed
                                    // (startDate), not from the row that triggered the flush.
                                    row.DatePeriod = GetPeriodByFormat(values.GroupBy, startDate, SupportUtils.ConvertToDate(values.Date.ToDate), SupportUtils.ConvertToDate( values.Date.FromDate));

                                    Log.SaveToLog(string.Format("Total Processed: {0}", row.TotalProcessed));
                                    Log.SaveToLog(string.Format("Inbound Emails: {0}", row.Inbound));
                                    Log.SaveToLog(string.Format("Outbound Emails: {0}", row.Outbound));
                                    Log.SaveToLog(string.Format("Internal Emails: {0}", row.Internal));

                                    //Add dataRow
                                    ds.ProcessedData.AddProcessedDataRow(row);

                                    // Keep for next row
                                    startDate = currentDate;
                                    total = 0;
                                    internalEmails = 0;
                                    inboundEmails = 0;
                                    outboundEmails = 0;

                                    row = ds.ProcessedData.NewProcessedDataRow();
                                }
                                // Check which counter to increment
                                switch (direction)
                                {
                                    case FILTER_DIRECTION.OUTBOUND_INTERNAL:
                                        total += Convert.ToInt32(dr["Total"]);
                                        internalEmails += Convert.ToInt32(dr["Total"]);
                                        outboundEmails += Convert.ToInt32(dr["Total"]);
                                        break;
                                    case FILTER_DIRECTION.INBOUND_INTERNAL:
                                        internalEmails += Convert.ToInt32(dr["Total"]);
                                        break;
                                    case FILTER_DIRECTION.INBOUND:
                                        inboundEmails += Convert.ToInt32(dr["Total"]);
                                        break;
                                    case FILTER_DIRECTION.OUTOBOUND:
                                        outboundEmails += Convert.ToInt32(dr["Total"]);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            string @all = Resources.ReportFormating_cs_All;
            string user = string.IsNullOrEmpty(values.Email) ? @all : values.Email;

            DateTime dateFrom = DateTime.Now;
            DateTime dateTo = DateTime.Now;
            dateFrom = SupportUtils.ConvertToDate(values.Date.FromDate);
            dateTo = SupportUtils.ConvertToDate(values.Date.ToDate);

            string serverName = string.IsNullOrEmpty(values.Server.ServerName) ? Resources.ReportFormating_Filter_Server_All : values.Server.ServerName;
            string serverFilter = string.Format("{0} {1}", Resources.ReportFormating_Filter_Server, serverName.ToUpperInvariant());

            // The filter row holds only long dates, user and server; direction is not part of this
            // table's description.
            dsEmailDirectionTabular.FilterRow filterRow = ds.Filter.NewFilterRow();
            filterRow.StartDate = dateFrom.ToLongDateString();
            filterRow.EndDate = dateTo.ToLongDateString();
            filterRow.FilterUser = user;
            filterRow.Server = serverFilter;
            ds.Filter.AddFilterRow(filterRow);            

            // The filter row was added above, but returning null discards it when no period rows
            // exist.
            if (ds.ProcessedData.Count == 0)
            {
                Log.SaveToLog("Warning: Returning Email Direction Tabular DataSet as null");
                return null;
            }

            Log.SaveToLog("Returning Email Direction Tabular DataSet");
            return ds;
        }

        /*
         * This method is going to retrieve the report data from database and build
         * the dataset with all information that will be required.
         * For Spam Filter Tabular
         */
        private dsSpamFilterReport GetSpamFilterTabularDS(Query qry, Query supportQry, Filter filter, FilterValues values)
        {
            //Creating the DataSet for MEC.Sid
            dsSpamFilterReport ds = null;

            // Query to get the total emails received per day
            using (DbDataAdapter adapter = GetDataAdapter(qry, filter, values, string.Empty, false, true))
            {
                // Per-period table of blocked counts by antispam plugin. qry rows carry PluginId,
                // Period and Total. The support query gives one Total per Period, which becomes
                // each row's Total. Rows of one period must be adjacent, as in the other
                // control-break loops. The method returns null when no period rows were produced.
                using (DataSet dsData = new DataSet())
                {
                    // The support totals are loaded before the main query runs, and Tables[0] is
                    // the first result set of that query.
                    DataTable supportTable = GetSpamFilterTabularSupportDS(qry, supportQry, filter, values).Tables[0];

                    using (ds = new dsSpamFilterReport())
                    {

                        adapter.Fill(dsData);

                        dsSpamFilterReport.ProcessedDataRow row = ds.ProcessedData.NewProcessedDataRow();

                        // Counters for the different antispam plugins
                        int blacklist = 0;
                        int headerChecking = 0;
                        int keywordChecking = 0;
                        int bayesian = 0;
                        int ipDnsBlockList = 0;
                        int spf = 0;
                        int directoryHarvesting = 0;
                        int uriDnsBlockList = 0;
                        int newSenders = 0;
                        int antiPhishing = 0;
                        int spamRazer = 0;
                        int greylist = 0;
                        int antiSpoofing = 0;
                        int ipblocklist = 0;
                        int languageAnalyzer = 0;

                        DateTime currentDate = DateTime.Now;
                        DateTime startDate = DateTime.MinValue;
                        ANTISPAM plugin = ANTISPAM.PHISHING;
                        DataRow drData = null;

                        if (dsData.Tables[0].Rows.Count > 0)
                        {
                            for (int i = 0; i <= dsData.Tables[0].Rows.Count; i++)
                            {
                                if (i < dsData.Tables[0].Rows.Count)
                                {
                                    drData = dsData.Tables[0].Rows[i];
                                    Object obj = drData["PluginId"];
                                    // PluginId is unboxed into ANTISPAM, so the column must hold
                                    // the enum's underlying type or the cast throws.
                                    plugin = (ANTISPAM)obj;
                                    currentDate = Convert.ToDateTime(drData["Period"]);
                                }
                                if (i == 0)
                                {
                                    startDate = currentDate;
                                }

                                // add rows when date changes and when loop approachs its end
                                if (startDate != currentDate || i == dsData.Tables[0].Rows.Count)
                                {
                                    // Fill in the values for the new row
                                    row.Blacklist = blacklist;
                                    row.HeaderChecking = headerChecking;
                                    row.KeywordChecking = keywordChecking;
                                    row.Bayesian = bayesian;
                                    row.IpDnsBlockList = ipDnsBlockList;
                                    row.SPF = spf;
                                    row.DirectoryHarvesting = directoryHarvesting;
                                    row.UriDnsBlockList = uriDnsBlockList;
                                    row.NewSenders = newSenders;
                                    row.AntiPhishing = antiPhishing;
                                    row.SpamRazer = spamRazer;
                                    row.Greylist = greylist;
                                    row.AntiSpoofing = antiSpoofing;
                                    row.IPBlocklist = ipblocklist;
                                    row.LanguageAnalyzer = languageAnalyzer;
                                    // The label comes from startDate, the period being flushed,
                                    // and the filter's To and From dates, in the order
                                    // GetPeriodByFormat expects.
                                    row.DatePeriod = GetPeriodByFormat(values.GroupBy, startDate, SupportUtils.ConvertToDate(values.Date.ToDate), SupportUtils.ConvertToDate(values.Date.FromDate));

                                    // Total stays 0 when no support row has the same Period. A
                                    // matching support row is removed after use, so later periods
                                    // scan fewer rows and no period picks up a total twice.
                                    row.Total = 0;
                                    //Looking for the Total emails per date period
                                    for (int ii = 0; ii < supportTable.Rows.Count; ii++)
                                    {
                                        DataRow supportRow = supportTable.Rows[ii];
                                        if (startDate == Convert.ToDateTime(supportRow["Period"]))
                                        {
                                            row.Total = Convert.ToInt32(supportRow["Total"]);
                                            supportTable.Rows.Remove(supportRow);
                                            break;
                                        }
                                    }

                                    // Keep for next row
                                    startDate = currentDate;

                                    //Add dataRow
                                    ds.ProcessedData.AddProcessedDataRow(row);

                                    // Reset variables
                                    newSenders = languageAnalyzer = ipblocklist = antiSpoofing = greylist = 
                                      spamRazer = antiPhishing = newSenders = uriDnsBlockList = directoryHarvesting =
                                      spf = ipDnsBlockList = bayesian = keywordChecking = headerChecking = 
                                      blacklist = 0;

                                    // A new row is created only after the previous one has been
                                    // added, so each period writes into its own row.
                                    row = ds.ProcessedData.NewProcessedDataRow();
                                }
                                // Check counters to increment
                                switch (plugin)
                                {
                                    // Both blacklist plugin values add into the same counter, so 3
                                    // BLACKLIST and 2 BLACKLIST_DYNAMIC in one period give
                                    // Blacklist 5.
                                    case ANTISPAM.BLACKLIST:
                                    case ANTISPAM.BLACKLIST_DYNAMIC:
                                        blacklist += Convert.ToInt32(drData["Total"]);
                                        break;
                                    case ANTISPAM.HEADER_CHECKS:
                                        headerChecking = Convert.ToInt32(drData["Total"]);
                                        break;
                                    case ANTISPAM.BODY_KEYWORDS:
                                        keywordChecking = Convert.ToInt32(drData["Total"]);
                                        break;
                                    case ANTISPAM.BAYESIAN_ANALYSIS:
                                        bayesian = Convert.ToInt32(drData["Total"]);
                                        break;
                                    case ANTISPAM.DNSBL_SERVICE:
                                        ipDnsBlockList = Convert.ToInt32(drData["Total"]);
                                        break;
                                    case ANTISPAM.SPF:
                                        spf = Convert.ToInt32(drData["Total"]);
                                        break;
                                    case ANTISPAM.DIRECTORY_HARVESTING:
                                        directoryHarvesting = Convert.ToInt32(drData["Total"]);
                                        break;
                                    case ANTISPAM.SURBLDNS_SERVICE:
                                        uriDnsBlockList = Convert.ToInt32(drData["Total"]);
                                        break;
                                    case ANTISPAM.NEW_USERS:
                                        newSenders = Convert.ToInt32(drData["Total"]);
                                        break;
                                    case ANTISPAM.PHISHING:
                                        antiPhishing = Convert.ToInt32(drData["Total"]);
                                        break;
                                    case ANTISPAM.SPAMRAZER:
                                        spamRazer = Convert.ToInt32(drData["Total"]);
                                        break;
                                    case ANTISPAM.GREYLIST:
                                        greylist = Convert.ToInt32(drData["Total"]);
                                        break;
                                    case ANTISPAM.ANTISPOOFING:
                                        antiSpoofing = Convert.ToInt32(drData["Total"]);
                                        break;
                                    case ANTISPAM.ANTIVIRUS_RBL:
                                        ipblocklist = Convert.ToInt32(drData["Total"]);
                                        break;
                                    case ANTISPAM.LANGUAGE_ANALYZER:
                                        languageAnalyzer = Convert.ToInt32(drData["Total"]);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        // The support table is disposed once all periods have been matched against
                        // it.
                        supportTable.Dispose();
                    }
                }
            }

            // The user label falls back to the localized "All" text when no email filter value was
            // given.
            string @all = Resources.ReportFormating_cs_All;
            string user = string.IsNullOrEmpty(values.Email) ? @all : values.Email;

            DateTime dateFrom = DateTime.Now;
            DateTime dateTo = DateTime.Now;
            dateFrom = SupportUtils.ConvertToDate(values.Date.FromDate);
            dateTo = SupportUtils.ConvertToDate(values.Date.ToDate);

            string serverName = string.IsNullOrEmpty(values.Server.ServerName) ? Resources.ReportFormating_Filter_Server_All : values.Server.ServerName;
            string serverFilter = string.Format("{0} {1}", Resources.ReportFormating_Filter_Server, serverName.ToUpperInvariant());

            dsSpamFilterReport.FilterSettingsRow filterRow = ds.FilterSettings.NewFilterSettingsRow();
            filterRow.FromDate = dateFrom.ToLongDateString();
            filterRow.EndDate = dateTo.ToLongDateString();
            filterRow.User = user;
            filterRow.Server = serverFilter;
            ds.FilterSettings.AddFilterSettingsRow(filterRow);

            // The filter row is built before this test, so it is discarded together with the
            // dataset when no period rows exist.
            if (ds.ProcessedData.Count == 0)
            {
                Log.SaveToLog("Warning: Returning Spam Filter Tabular DataSet as null");
                return null;
            }

            Log.SaveToLog("Returning Spam Filter Tabular DataSet");
            return ds;
        }

        /*
         * This method is going to retrieve the report data from database and build
         * the "support" dataset with all information that will be required.
         * For Spam Filter Tabular
         */
        private DataSet GetSpamFilterTabularSupportDS(Query qry, Query supportQry, Filter filter, FilterValues values)
        {
            // Runs supportQry through GetDataAdapter with no table name and returns the filled
            // DataSet. GetSpamFilterTabularDS reads its first table to find the Total for each
            // period.
            using (DbDataAdapter adapter = GetDataAdapter(supportQry, filter, values, string.Empty, false, true))
            {
                using (DataSet dsData = new DataSet())
                {
                    adapter.Fill(dsData);
                    return dsData;
                }
            }
        }

        /*
         * This method is going to retrieve the report data from database and build
         * the dataset with all information that will be required.
         * For Spam Filter Graph
         */
        private dsSpamFilterGraph GetSpamFilterDS(Query qry,Query supportQry, Filter filter, FilterValues values)
        {
            //Creating the DataSet for MEC.Sid
            dsSpamFilterGraph ds = null;

            // Plugin summary for the whole range. One RawData row per distinct ANTISPAM value,
            // starting at Blocked 0, collects each plugin's count. A single ProcessedData row
            // holds per-plugin columns plus an overall Total. That row is added only when the
            // query returned rows, so an empty result gives a null return.
            using (ds = new dsSpamFilterGraph())
            {
                using (DbDataAdapter adapter = GetDataAdapter(qry, filter, values, string.Empty, false, true))
                {
                    using (DataSet dsData = new DataSet())
                    {
                        adapter.Fill(dsData);

                        // Adding raw plugins readings.
                        foreach (ANTISPAM plugin in Enum.GetValues(typeof(ANTISPAM)).Cast<ANTISPAM>().Distinct())
                        {
                            dsSpamFilterGraph.RawDataRow row = ds.RawData.NewRawDataRow();
                            row.pluginId = Convert.ToInt32(plugin);
                            row.PluginName = ReportFormating.GetPlugin(plugin);
                            row.Blocked = 0;
                            ds.RawData.AddRawDataRow(row);
                        }

                        // Adding processed emails
                        dsSpamFilterGraph.ProcessedDataRow emailRow = ds.ProcessedData.NewProcessedDataRow();
                        emailRow.Blacklist = 0;
                        emailRow.HeaderChecking = 0;
                        emailRow.KeywordChecking = 0;
                        emailRow.Bayesian = 0;
                        emailRow.IpDnsBlockList = 0;
                        emailRow.SPF = 0;
                        emailRow.IPBlocklist = 0;
                        emailRow.DirectoryHarvesting = 0;
                        emailRow.UriDnsBlockList = 0;
                        emailRow.NewSenders = 0;
                        emailRow.AntiPhishing = 0;
                        emailRow.SpamRazer = 0;
                        emailRow.Greylist = 0;
                        emailRow.AntiSpoofing = 0;
                        emailRow.LanguageAnalyzer = 0;
                        dsSpamFilterGraph.RawDataRow rawRow = null;
                                       
                        if (dsData.Tables[0].Rows.Count > 0)
                        {
                            for (int i = 0; i < dsData.Tables[0].Rows.Count; i++)
                            {
                                DataRow dr = dsData.Tables[0].Rows[i];

                                // Counting # of emails reject per plugin
                                for (int j = 0; j < ds.RawData.Rows.Count; j++)
                                {
                                    rawRow = (dsSpamFilterGraph.RawDataRow)ds.RawData.Rows[j];
                                    if (rawRow.PluginName == ReportFormating.GetPlugin((ANTISPAM)Convert.ToInt32(dr["PluginId"])))
                                    {
                                        break;
                                    }
                                }
                                ANTISPAM plugin = (ANTISPAM)dr["PluginId"];
                                // Total sums every row of every plugin. BLACKLIST 3 and SPF 4 give
                                // a Total of 7, while each RawData row keeps its own plugin's
                                // count.
                                emailRow.Total += Convert.ToInt32(dr["Total"]);
                                rawRow.Blocked += Convert.ToInt32(dr["Total"]);
                                Log.SaveToLog(string.Format("{0}: {1}", plugin, Convert.ToString(dr["Total"])));

                                switch (plugin)
                                {
                                    // Both blacklist plugin values add into the single Blacklist
                                    // column, matching the tabular report.
                                    case ANTISPAM.BLACKLIST:
                                    case ANTISPAM.BLACKLIST_DYNAMIC:
                                        emailRow.Blacklist += Convert.ToInt32(dr["Total"]);
                                        break;
                                    case ANTISPAM.HEADER_CHECKS:
                                        emailRow.HeaderChecking = Convert.ToInt32(dr["Total"]);
                                        break;
                                    case ANTISPAM.BODY_KEYWORDS:
                                        emailRow.KeywordChecking = Convert.ToInt32(dr["Total"]);
                                        break;
                                    case ANTISPAM.BAYESIAN_ANALYSIS:
                                        emailRow.Bayesian = Convert.ToInt32(dr["Total"]);
                                        break;
                                    case ANTISPAM.DNSBL_SERVICE:
                                        emailRow.IpDnsBlockList = Convert.ToInt32(dr["Total"]);
                                        break;
                                    case ANTISPAM.SPF:
                                        emailRow.SPF = Convert.ToInt32(dr["Total"]);
                                        break;
                                    case ANTISPAM.DIRECTORY_HARVESTING:
                                        emailRow.DirectoryHarvesting = Convert.ToInt32(dr["Total"]);
                                        break;
                                    case ANTISPAM.SURBLDNS_SERVICE:
                                        emailRow.UriDnsBlockList = Convert.ToInt32(dr["Total"]);
                                        break;
                                    case ANTISPAM.NEW_USERS:
                                        emailRow.NewSenders = Convert.ToInt32(dr["Total"]);
                                        break;
                                    case ANTISPAM.PHISHING:
                                        emailRow.AntiPhishing = Convert.ToInt32(dr["Total"]);
                                        break;
                                    case ANTISPAM.SPAMRAZER:
                                        emailRow.SpamRazer = Convert.ToInt32(dr["Total"]);
                                        break;
                                    case ANTISPAM.GREYLIST:
                                        emailRow.Greylist = Convert.ToInt32(dr["Total"]);
                                        break;
                                    case ANTISPAM.ANTISPOOFING:
                                        emailRow.AntiSpoofing = Convert.ToInt32(dr["Total"]);
                                        break;
                                    case ANTISPAM.ANTIVIRUS_RBL:
                                        emailRow.IPBlocklist = Convert.ToInt32(dr["Total"]);
                                        break;
                                    case ANTISPAM.LANGUAGE_ANALYZER:
                                        emailRow.LanguageAnalyzer = Convert.ToInt32(dr["Total"]);
                                        break;
                                    default:
                                        break;
                                }
                            }
                            // The single ProcessedData row is added only after all rows are read,
                            // so it holds the totals for the whole range.
                            ds.ProcessedData.AddProcessedDataRow(emailRow);
                        }
                    }
                }
            }

            // The filter row uses the same date, user and server fallbacks as the tabular spam
            // report.
            string @all = Resources.ReportFormating_cs_All;
            string user = string.IsNullOrEmpty(values.Email) ? @all : values.Email;

            DateTime dateFrom = DateTime.Now;
            DateTime dateTo = DateTime.Now;
            dateFrom = SupportUtils.ConvertToDate(values.Date.FromDate);
            dateTo = SupportUtils.ConvertToDate(values.Date.ToDate);

            string serverName = string.IsNullOrEmpty(values.Server.ServerName) ? Resources.ReportFormating_Filter_Server_All : values.Server.ServerName;
            string serverFilter = string.Format("{0} {1}", Resources.ReportFormating_Filter_Server, serverName.ToUpperInvariant());

            dsSpamFilterGraph.FilterSettingsRow filterRow = ds.FilterSettings.NewFilterSettingsRow();
            filterRow.FromDate = dateFrom.ToLongDateString();
            filterRow.EndDate = dateTo.ToLongDateString();
            filterRow.User = user;
            filterRow.Server = serverFilter;
            ds.FilterSettings.AddFilterSettingsRow(filterRow);

            if (ds.ProcessedData.Count == 0)
            {
                Log.SaveToLog("Warning: Returning Spam Filter DataSet as null");
                return null;
            }

            Log.SaveToLog("Returning Spam Filter DataSet");
            return ds;
        }

        /*
         * This method is going to retrieve the report data from database and build
         * the dataset with all information that will be required.
         * For User Report all and existing users
         */
        private dsUserReport GetUserReportDS(Query qry, Query supportQry, Filter filter, FilterValues values)
        {
            // Per-user table. Spam rows and malware rows (qry with each table name) and processed
            // rows (supportQry) are loaded once. Each distinct (UserId, EmailAddress) pair from
            // the processed rows then goes to GetUserReportPerUserDS, which appends that user's
            // row. When filter.UserExists is set, a pair is kept only if
            // UsersHelper.CheckUserByEmail returns true for its address. The method returns null
            // when no user rows were added.
            UsersHelper userHelper = new UsersHelper();
                        
            //Creating the DataSet for MEC.Sid
            dsUserReport ds = null;

            // Query to get the total emails received per day

            DbDataAdapter incomingAdapter = GetDataAdapter(qry, filter, values, this.spamTableName, false, true);
            // The spam and malware DataSets stay outside any using because every per-user call
            // inside the loop reads them; they are disposed explicitly after the loop.
            System.Data.DataSet incomingDs = new DataSet();
            incomingAdapter.Fill(incomingDs);

            DbDataAdapter blockedAdapter = GetDataAdapter(qry, filter, values, this.malwareTableName, false, true);
            System.Data.DataSet blockedDs = new DataSet();
            blockedAdapter.Fill(blockedDs);

            using (DbDataAdapter emailSupportAdapter = GetDataAdapter(supportQry, filter, values, string.Empty, false, true))
            {
                using (DataSet emailSupportDs = new DataSet())
                {
                    emailSupportAdapter.Fill(emailSupportDs);

                    using (ds = new dsUserReport())
                    {
                        //Verify if checkbox "User is Exists at Domain" is checked
                        bool userExists;

                        DataView dt = emailSupportDs.Tables[0].DefaultView;
                        // ToTable with distinct set to true keeps one row per (UserId,
                        // EmailAddress) combination, so a user id seen with two different
                        // addresses gives two pairs.
                        DataTable dtit = dt.ToTable(true, "UserId", "EmailAddress");

                        foreach (DataRow dataRow in dtit.Rows)
                        {
                            userExists = false;
                            // The domain lookup runs only when the filter asks for it, so reports
                            // without the check make no UsersHelper calls.
                            if (filter.UserExists)
                            {
                                string email = System.Convert.ToString(dataRow["EmailAddress"]);                                
                                userExists = userHelper.CheckUserByEmail(email);                               
                            }                            

                            // The condition reduces to !filter.UserExists || userExists: with the
                            // check off every pair passes, and with it on only confirmed addresses
                            // pass.
                            if ((filter.UserExists == true && userExists != false) || filter.UserExists == false)
                            {
                                // The same ds is passed in and returned, because
                                // GetUserReportPerUserDS always adds a row and so never takes its
                                // null return; the assignment keeps the same instance.
                                ds = GetUserReportPerUserDS( incomingDs, blockedDs, emailSupportDs, ds, System.Convert.ToInt32(dataRow["UserId"]));
                            }
                        }                        
                    }
                }
            }  
            
            // These adapters and DataSets are released only now, after the last per-user call has
            // read them.
            incomingAdapter.Dispose();
            incomingDs.Dispose();
            blockedAdapter.Dispose();
            blockedDs.Dispose();
            
            string @all = Resources.ReportFormating_cs_All;
            string user = string.IsNullOrEmpty(values.Email) ? @all : values.Email;

            DateTime dateFrom = DateTime.Now;
            DateTime dateTo = DateTime.Now;
            dateFrom = SupportUtils.ConvertToDate(values.Date.FromDate);
            dateTo = SupportUtils.ConvertToDate(values.Date.ToDate);

            string serverName = string.IsNullOrEmpty(values.Server.ServerName) ? Resources.ReportFormating_Filter_Server_All : values.Server.ServerName;
            string serverFilter = string.Format("{0} {1}", Resources.ReportFormating_Filter_Server, serverName.ToUpperInvariant());

            // The filter row is built after the user rows, so it is present even though a null
            // return discards it.
            dsUserReport.FilterSettingsRow filterRow = ds.FilterSettings.NewFilterSettingsRow();
            filterRow.FromDate = dateFrom.ToLongDateString();
            filterRow.EndDate = dateTo.ToLongDateString();
            filterRow.Email = user;
            filterRow.Server = serverFilter;
            ds.FilterSettings.AddFilterSettingsRow(filterRow);

            if (ds.tblUserReport.Count == 0)
            {
                Log.SaveToLog("Warning: Returning User Report DataSet as null");
                return null;
            }

            Log.SaveToLog("Returning User Report DataSet");
            return ds;
        }

        /*
         * This method is going to retrieve the report data from datasets and build
         * the support dataset with all information that will be required.
         * For User Reports all and existing
         */
        private dsUserReport GetUserReportPerUserDS(System.Data.DataSet spamDS, System.Data.DataSet malwareDS, System.Data.DataSet emailSupportDS, dsUserReport ds, int userId)
        {

            // Totals one user's spam, malware and processed rows by direction, choosing rows with
            // the DataTable filter expression "UserId = n". Blocked counts are spam plus malware,
            // and legitimate counts are processed minus blocked. The row is always added, so the
            // method returns the ds it was given.
            dsUserReport.tblUserReportRow dataRow = ds.tblUserReport.NewtblUserReportRow();            
            int countInternalBlockedFromSpam = 0;
            int countInboundBlockedFromSpam = 0;
            int countOutboundBlockedFromSpam = 0;
            int countInternalBlockedFromMalware = 0;
            int countInboundBlockedFromMalware = 0;
            int countOutboundBlockedFromMalware = 0;
            int internalEmailsCount = 0;
            int inboundEmailsCount = 0;
            int outboundEmailsCount = 0;
            string emailAddress = "";
            
            //SPAM COUNTING
            foreach (DataRow dr in spamDS.Tables[0].Select("UserId = " + userId))
            {
                USERTYPE userType = (USERTYPE)dr["UserType"];
                FILTER_DIRECTION direction = (FILTER_DIRECTION)dr["Direction"];
                switch (direction)
                {
                    case FILTER_DIRECTION.OUTBOUND_INTERNAL:
                        // For OUTBOUND_INTERNAL the user's role decides the buckets: as RECEIPIENT
                        // or RECEIPIENT_SENDER a row counts as internal and outbound, as SENDER
                        // only as internal, and any other user type is ignored for this direction.
                        if (userType == USERTYPE.RECEIPIENT || userType == USERTYPE.RECEIPIENT_SENDER)
                        {
                            countInternalBlockedFromSpam += Convert.ToInt32(dr["Total"]);
                            countOutboundBlockedFromSpam += Convert.ToInt32(dr["Total"]);
                        }
                        else if (userType == USERTYPE.SENDER)
                        {
                            countInternalBlockedFromSpam += Convert.ToInt32(dr["Total"]);
                        }
                        break;
                    case FILTER_DIRECTION.INBOUND_INTERNAL:
                        countInternalBlockedFromSpam += Convert.ToInt32(dr["Total"]);
                        break;
                    case FILTER_DIRECTION.INBOUND:
                        countInboundBlockedFromSpam += Convert.ToInt32(dr["Total"]);
                        break;
                    case FILTER_DIRECTION.OUTOBOUND:
                        countOutboundBlockedFromSpam += Convert.ToInt32(dr["Total"]);
                        break;
                    default:
                        break;
                }
            }

            //MALWARE COUNTING
            foreach (DataRow dr in malwareDS.Tables[0].Select("UserId = " + userId))
            {
                USERTYPE userType = (USERTYPE)dr["UserType"];
                FILTER_DIRECTION direction = (FILTER_DIRECTION)dr["Direction"];
                switch (direction)
                {
                    case FILTER_DIRECTION.OUTBOUND_INTERNAL:
                        if (userType == USERTYPE.RECEIPIENT || userType == USERTYPE.RECEIPIENT_SENDER)
                        {
                            countInternalBlockedFromMalware += Convert.ToInt32(dr["Total"]);
                            countOutboundBlockedFromMalware += Convert.ToInt32(dr["Total"]);
                        }
                        else if (userType == USERTYPE.SENDER)
                        {
                            countInternalBlockedFromMalware += Convert.ToInt32(dr["Total"]);
                        }
                        break;
                    case FILTER_DIRECTION.INBOUND_INTERNAL:
                        countInternalBlockedFromMalware += Convert.ToInt32(dr["Total"]);
                        break;
                    case FILTER_DIRECTION.INBOUND:
                        countInboundBlockedFromMalware += Convert.ToInt32(dr["Total"]);
                        break;
                    case FILTER_DIRECTION.OUTOBOUND:
                        countOutboundBlockedFromMalware += Convert.ToInt32(dr["Total"]);
                        break;
                    default:
                        break;
                }
            }

            //RECEIVED & SENT & EMAIL AND USERTYPE
            foreach (DataRow dr in emailSupportDS.Tables[0].Select("UserId = " + userId))
            {
                // The address comes from the last matching processed row; a user with no processed
                // rows keeps the empty string.
                emailAddress = Convert.ToString(dr["EmailAddress"]);
                USERTYPE userType = (USERTYPE)dr["UserType"];
                FILTER_DIRECTION direction = (FILTER_DIRECTION)dr["Direction"];
                switch (direction)
                {
                    case FILTER_DIRECTION.OUTBOUND_INTERNAL:
                        if (userType == USERTYPE.RECEIPIENT || userType == USERTYPE.RECEIPIENT_SENDER)
                        {
                            internalEmailsCount += Convert.ToInt32(dr["Total"]);
                            outboundEmailsCount += Convert.ToInt32(dr["Total"]);
                        }
                        else if (userType == USERTYPE.SENDER)
                        {
                            internalEmailsCount += Convert.ToInt32(dr["Total"]);
                        }
                        break;
                    case FILTER_DIRECTION.INBOUND_INTERNAL:
                        internalEmailsCount += Convert.ToInt32(dr["Total"]);
                        break;
                    case FILTER_DIRECTION.INBOUND:
                        inboundEmailsCount += Convert.ToInt32(dr["Total"]);
                        break;
                    case FILTER_DIRECTION.OUTOBOUND:
                        outboundEmailsCount += Convert.ToInt32(dr["Total"]);
                        break;
                    default:
                        break;
                }
            }
            
            // Every count is set to zero first and then overwritten below, so the row ends with
            // the computed values.
            dataRow.InboudBlockedCount = 0;
            dataRow.InternalBlockedCount = 0;
            dataRow.OutboundBlockedCount = 0;
            dataRow.InboudCount = 0;
            dataRow.InternalCount = 0;
            dataRow.OutboundCount = 0;
            dataRow.InboudCount = 0;
            dataRow.InternalCount = 0;
            dataRow.OutboundCount = 0;
            dataRow.emailaddress = emailAddress;
            dataRow.InboudBlockedCount = (countInboundBlockedFromMalware + countInboundBlockedFromSpam);
            dataRow.InternalBlockedCount = (countInternalBlockedFromMalware + countInternalBlockedFromSpam);
            dataRow.OutboundBlockedCount = (countOutboundBlockedFromMalware + countOutboundBlockedFromSpam);
            // Inbound legitimate mail is processed minus blocked. With 50 processed, 8 spam and 2
            // malware, InboudBlockedCount is 10 and InboudCount is 40.
            dataRow.InboudCount = (inboundEmailsCount - (countInboundBlockedFromMalware + countInboundBlockedFromSpam));
            dataRow.InternalCount = (internalEmailsCount - (countInternalBlockedFromMalware + countInternalBlockedFromSpam));
            dataRow.OutboundCount = (outboundEmailsCount - (countOutboundBlockedFromMalware + countOutboundBlockedFromSpam));

            Log.SaveToLog(string.Format("Email address: {0}", dataRow.emailaddress));
            Log.SaveToLog(string.Format("Inboud Blocked Count: {0}", dataRow.InboudBlockedCount));
            Log.SaveToLog(string.Format("Internal Blocked Count: {0}", dataRow.InternalBlockedCount));
            Log.SaveToLog(string.Format("Outbound Blocked Count: {0}", dataRow.OutboundBlockedCount));
            Log.SaveToLog(string.Format("Inbound Legitimate: {0}", dataRow.InboudCount));
            Log.SaveToLog(string.Format("Internal Legitimate: {0}", dataRow.InternalCount));
            Log.SaveToLog(string.Format("Outbound Legitimate: {0}", dataRow.OutboundCount));

            ds.tblUserReport.AddtblUserReportRow(dataRow);

            if (ds.tblUserReport.Count == 0)
            {
                return null;
            }

            return ds;
        }
        #endregion

        #region "Support Methods"

        /*
         * This method is going to link and create the DataAdapter and the DataSet
         * for each reporting that will be generated.
         * It receives the query from the main DataSet method.
         */
        private DbDataAdapter GetDataAdapter(Query qry, Filter filter, FilterValues values, string table, bool sqlWhereRequired, bool isLocalRequired)
        {
            //Creating and setting the command properties
            DbCommand cmd = connectionManager.Connection.CreateCommand();
            // Builds the SELECT text and parameters for one query and returns an adapter that
            // holds the command without running it; callers fill and dispose it. The text is
            // assembled in order: qry.Select, filter clauses, GROUP BY, placeholder substitution,
            // then ORDER BY. Every call in this class passes sqlWhereRequired false, so each
            // clause is joined with AND and the select text must carry its own WHERE.
            cmd.CommandType = CommandType.Text;
            // A CommandTimeout of 0 lets long report queries run without an ADO.NET time limit.
            cmd.CommandTimeout = 0;
            // Starting the StringBuilder with the original SQL statement
            StringBuilder sqlCmd = new StringBuilder();
            sqlCmd.Append(qry.Select);

            // The @IsLocal parameter's type follows the database: a Boolean true for SQL Server
            // and an Int32 1 for Firebird. For any other ReportDB value no parameter is added.
            if (isLocalRequired)
            {
                if (connectionManager.ReportDB == REPORTDB.SQLSERVER)
                {
                    DbParameter parameterIsLocalRequired = connectionManager.ConnectionFactory.CreateParameter();
                    parameterIsLocalRequired.ParameterName = "@IsLocal";
                    parameterIsLocalRequired.DbType = DbType.Boolean;
                    parameterIsLocalRequired.Value = true;
                    cmd.Parameters.Add(parameterIsLocalRequired);
                }
                else if (connectionManager.ReportDB == REPORTDB.FIREBIRD)
                {
                    DbParameter parameterIsLocalRequired = connectionManager.ConnectionFactory.CreateParameter();
                    parameterIsLocalRequired.ParameterName = "@IsLocal";
                    parameterIsLocalRequired.DbType = DbType.Int32;
                    parameterIsLocalRequired.Value = 1;
                    cmd.Parameters.Add(parameterIsLocalRequired);
                }
            }           

            //Checking if Server dropdown is checked
            if (filter.Server && values.Server.ServerId != -1)
            {
                // The first clause added switches sqlWhereRequired off, so when a caller asks for
                // WHERE, only the first clause gets it and the rest get AND.
                if (sqlWhereRequired)
                {
                    sqlCmd.Append(SQL_WHERE);
                    sqlWhereRequired = false;
                }
                else
                {
                    sqlCmd.Append(SQL_AND);
                }
                sqlCmd.Append(qry.Where.ServerId);
                DbParameter parameter = connectionManager.ConnectionFactory.CreateParameter();
                parameter.ParameterName = "@ServerId";
                parameter.Value = values.Server.ServerId;
                cmd.Parameters.Add(parameter);
            }

            //Checking if Direction dropdown is checked
            if (filter.Direction && !string.IsNullOrWhiteSpace(values.Direction.ToString()) && (int)values.Direction != -1)
            {
                if (sqlWhereRequired)
                {
                    sqlCmd.Append(SQL_WHERE);
                    sqlWhereRequired = false;
                }
                else
                {
                    sqlCmd.Append(SQL_AND);
                }
                sqlCmd.Append(qry.Where.Direction);
                DbParameter parameter = connectionManager.ConnectionFactory.CreateParameter();
                parameter.ParameterName = "@Direction";
                parameter.Value = values.Direction;
                cmd.Parameters.Add(parameter);
            }

            //Checking if Email is checked
            if (filter.Email && !string.IsNullOrWhiteSpace(values.Email.ToString()))
            {
                if (sqlWhereRequired)
                {
                    sqlCmd.Append(SQL_WHERE);
                    sqlWhereRequired = false;
                }
                else
                {
                    sqlCmd.Append(SQL_AND);
                }
                sqlCmd.Append(qry.Where.Email);
                DbParameter parameter = connectionManager.ConnectionFactory.CreateParameter();
                parameter.ParameterName = "@Email";
                // The address is wrapped in % wildcards, which match any text on either side in a
                // LIKE comparison, so a partial address also matches.
                parameter.Value = "%" + values.Email + "%";
                cmd.Parameters.Add(parameter);
            }

            //Checking if Calendar check-box is checked
            if (filter.Date && !string.IsNullOrWhiteSpace(values.Date.FromDate) && !string.IsNullOrWhiteSpace(values.Date.ToDate))
            {
                if (sqlWhereRequired)
                {
                    sqlCmd.Append(SQL_WHERE);
                    sqlWhereRequired = false;
                }
                else
                {
                    sqlCmd.Append(SQL_AND);
                }
                sqlCmd.Append(qry.Where.Date);
                DbParameter parameter = connectionManager.ConnectionFactory.CreateParameter();
                parameter.ParameterName = "@DateFrom";
                parameter.DbType = DbType.DateTime;                
                // The stored date strings are converted with SupportUtils.ConvertToDate, the same
                // conversion the builders use for the filter labels, so the query and the labels
                // agree on the range.
                parameter.Value = SupportUtils.ConvertToDate(values.Date.FromDate);
                cmd.Parameters.Add(parameter);
                parameter = connectionManager.ConnectionFactory.CreateParameter();
                parameter.ParameterName = "@DateTo";
                parameter.DbType = DbType.DateTime;                
                parameter.Value = SupportUtils.ConvertToDate(values.Date.ToDate);
                cmd.Parameters.Add(parameter);
            }

            //Checking if Calendar check-box is checked and we need to format the date field
            if (!string.IsNullOrWhiteSpace(qry.SelectGroupBy) ||
                (filter.GroupBy && !string.IsNullOrWhiteSpace(values.GroupBy.ToString())))
            {
                sqlCmd.Append(SQL_GROUP);
                if (!string.IsNullOrWhiteSpace(qry.SelectGroupBy) &&
                    filter.GroupBy && !string.IsNullOrWhiteSpace(values.GroupBy.ToString()))
                {
                    sqlCmd.Append(qry.SelectGroupBy);
                    sqlCmd.Append(SQL_SEPARATOR);
                    sqlCmd.Append(qry.GroupBy);
                }
                else if (!string.IsNullOrWhiteSpace(qry.SelectGroupBy))
                {
                    sqlCmd.Append(qry.SelectGroupBy);
                }
                else if (filter.GroupBy && !string.IsNullOrWhiteSpace(values.GroupBy.ToString()))
                {
                    sqlCmd.Append(qry.GroupBy);
                }
            }

            // Fills the string.Format placeholders. With grouping on and a table given, {0} gets
            // the period expression from GetSqlPeriod and {1} the table name. With a table but no
            // grouping, {0} is the table. With grouping but no table, {0} is the period. Literal
            // braces in the query text must be doubled, because string.Format treats them as
            // format items.
            if ((!string.IsNullOrWhiteSpace(table) &&
                 (filter.GroupBy && !string.IsNullOrWhiteSpace(values.GroupBy.ToString()))))
            {
                string s = string.Format(sqlCmd.ToString(), values.GetSqlPeriod(values.GroupBy, connectionManager.ReportDB), table);
                sqlCmd.Clear();
                sqlCmd.Append(s);
            }
            else if (filter.GroupBy && !string.IsNullOrWhiteSpace(values.GroupBy.ToString()))
            {
                string s = string.Format(sqlCmd.ToString(), values.GetSqlPeriod(values.GroupBy, connectionManager.ReportDB));
                sqlCmd.Clear();
                sqlCmd.Append(s);
            }
            else if (!string.IsNullOrWhiteSpace(table))
            {
                string s = string.Format(sqlCmd.ToString(), table); 
                sqlCmd.Clear();
                sqlCmd.Append(s);
            }

            //Checking if it needs to be ordered
            if (!string.IsNullOrWhiteSpace(qry.OrderBy))
            {
                sqlCmd.Append(SQL_ORDER);
                // With grouping on, the whole text is formatted a second time so the ORDER BY can
                // use {0} for the period. Text substituted in the first pass therefore must not
                // contain braces.
                if (filter.GroupBy)
                {
                    sqlCmd.Append(qry.OrderBy);
                    string s = string.Format(sqlCmd.ToString(), values.GetSqlPeriod(values.GroupBy, connectionManager.ReportDB));
                    sqlCmd.Clear();
                    sqlCmd.Append(s);

                }
                else
                {
                    sqlCmd.Append(qry.OrderBy);
                }
            }

            // Line breaks become spaces and tabs are removed, so query text stored over several
            // lines runs as one line and is logged as one line.
            cmd.CommandText = sqlCmd.ToString().Replace("\n", " ").Replace("\t", "").Replace("\r", " ");
            DbDataAdapter adapter = connectionManager.ConnectionFactory.CreateDataAdapter();
            adapter.SelectCommand = cmd;
            Log.SaveToLog(string.Format("SQL Command text for DataAdapter: {0}", cmd.CommandText));
            return adapter;
        }

        /*
         * Support method for dsEmailBlocked tabular.
         * It Receives the date and returns 
         * an List with the internal, inbound and outbound
         * emails received for "period".
         */
        private List<QueryValues> GetQueryValues(DateTime period, int internalEmails, int inboundEmails, int outboundEmails)
        {
            // Expands one period's three counters into entries for INBOUND_INTERNAL, INBOUND and
            // OUTOBOUND, in ascending enum value order. OUTBOUND_INTERNAL and any other value get
            // no entry because their counts are already folded in. For (D1, 5, 100, 20) the list
            // holds (D1, INBOUND_INTERNAL, 5), (D1, INBOUND, 100) and (D1, OUTOBOUND, 20).
            QueryValues qv = new QueryValues();
            List<QueryValues> list = new List<QueryValues>();

            foreach (FILTER_DIRECTION direction in Enum.GetValues(typeof(FILTER_DIRECTION)).Cast<FILTER_DIRECTION>().Distinct())
            {
                // A new QueryValues is made on every pass, so each list entry is its own object.
                qv = new QueryValues();
                switch (direction)
                {
                    case FILTER_DIRECTION.INBOUND_INTERNAL:
                        qv.PeriodStart = period;
                        qv.Direction = FILTER_DIRECTION.INBOUND_INTERNAL;
                        qv.Total = internalEmails;                        
                        list.Add(qv);
                        break;
                   case FILTER_DIRECTION.INBOUND:
                        qv.PeriodStart = period;
                        qv.Direction = FILTER_DIRECTION.INBOUND;
                        qv.Total = inboundEmails;                        
                        list.Add(qv);
                        break;
                    case FILTER_DIRECTION.OUTOBOUND:
                        qv.PeriodStart = period;
                        qv.Direction = FILTER_DIRECTION.OUTOBOUND;
                        qv.Total = outboundEmails;                        
                        list.Add(qv);
                        break;
                    default:
                        break;
                }
            }

            return list;
        }
        
        /*
         * This method is going to check and verify
         * whether the period needs to set following
         * the "Received Emails by Day, Week or Month" 
         * properties
         */
        private string GetPeriodByFormat(FILTER_GROUP groupBy, DateTime startDate, DateTime endDate, DateTime startDateFilter)
        {
            // Turns a period start into its row label. Month and week labels are built by
            // ReportFormating from the filter's range bounds. A day label is the short date in the
            // current culture and a year label is the year number. Any other grouping value gives
            // an empty string.
            string period = string.Empty;

            switch (groupBy)
            {
                case FILTER_GROUP.BY_MONTH:                   
                    return ReportFormating.GetMonthRange(startDate.Month, startDate.Year, startDate, endDate, startDateFilter);
                case FILTER_GROUP.BY_WEEK:
                    return ReportFormating.GetWeekRange(startDate, endDate, startDateFilter);
                case FILTER_GROUP.BY_DAY:
                    return startDate.ToShortDateString();
                case FILTER_GROUP.BY_YEAR:
                    return startDate.Year.ToString();
                default:
                    return period;
            }
        }

        /*
         * This method is going to retrieve all the
         * MEC.Eel Reporting servers available.
         *
         * It will be used to populate the Server Dropdown at
         * the Filter Form.
         */
        public List<FilterReportingServer> GetReportingServers()
        {            
            // Lists the servers in the reporting database as (id, name) pairs. On any failure the
            // error is logged and whatever was collected so far is returned, which is an empty
            // list if the failure came before reading.
            List<FilterReportingServer> servers = new List<FilterReportingServer>();
            try
            {
                // A separate ConnectionManager is used here, so listing servers neither touches
                // nor closes the shared connection that report generation uses.
                ConnectionManager connection = new ConnectionManager();
                using (connection.Connection)
                using (DbCommand cmd = connection.Connection.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    if (connection.ReportDB == REPORTDB.SQLSERVER)
                    {
                        // The SQL Server text leaves the table name unquoted, while the Firebird
                        // text double-quotes it so the lower-case name is matched as written.
                        cmd.CommandText = "SELECT * FROM aldafen_servers";                        
                    }
                    else
                    {
                        cmd.CommandText = "SELECT * FROM \"aldafen_servers\"";
                    }
                    connection.Connection.Open();
                    DbDataAdapter adapter = connection.ConnectionFactory.CreateDataAdapter();
                    adapter.SelectCommand = cmd;
                    using (DataSet ds = new DataSet())
                    {
                        adapter.Fill(ds);

                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            FilterReportingServer server = new FilterReportingServer();
                            // Columns are read by position, so the table's first column must be
                            // the id and its second the name.
                            server.ServerId = Convert.ToInt32(dr[0]);
                            server.ServerName = dr[1].ToString();
                            servers.Add(server);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.SaveToLog(string.Format("Error: Problem when retrieving the Reporting servers at GetReportingServers(): {0}", e));
            }

            return servers;
        }
        #endregion
    }

}

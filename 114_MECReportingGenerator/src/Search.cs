/*
 * Runs two report queries against the reporting database and hands their results to a reporting
 * helper. TriggerUsersRetrieval and Trigger are the entry points. Each runs its query (GetUsers or
 * GetEmails), then reports COMPLETE with the data or FAILED with null through the helper obtained
 * in the constructor, logging any exception instead of rethrowing it. Both queries build a command
 * on the shared ConnectionManager. They choose double-quoted or bracketed identifiers by its
 * ReportDB, stretch the end date to 23:59:59, and call CleanUp on the manager after the fill
 * whether it succeeds or not. GetEmails also folds the per-participant rows it reads into one row
 * per message.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using MEC.Reporting.Base;
using MEC.Reporting.Utilities;

namespace MEC.Reporting.Generator
{
    /// <summary>
    /// Search Object
    /// To work on its own thread
    /// </summary>
    public class Search
    {
        /// <summary>
        /// Supplies the connection, the parameter and adapter factory, and the database kind. It is
        /// created in the constructor and recreated by either query if it is null.
        /// </summary>
        ConnectionManager connectionManager;
        /// <summary>
        /// Reporting helper that receives the final COMPLETE or FAILED status from the two Trigger
        /// methods.
        /// </summary>
        private IReporting rh;
        string culture = "en";

        /// <summary>
        /// Constructs and initialize the object
        /// </summary>
        public Search(string culture)
        {
            // The reporting helper is fetched once here and reused by both Trigger methods.
            connectionManager = new ConnectionManager();
            this.culture = culture;
            rh = MEC.Reporting.Utilities.SupportUtils.GetReportingHelperInstance();

        }

        /// <summary>
        /// To call Search in a thread safe manner.
        /// Any failures would need to update the status.
        /// 
        /// </summary>
        public void TriggerUsersRetrieval(UsersProperties up)
        {
            // Never rethrows: a failed query is turned into a FAILED status, so a worker thread
            // running this sees the outcome through the helper rather than as an exception.
            try
            {
                DataSet def = GetUsers(up.UsersParams);
                rh.UpdateUsersStatus(up.UsersStatus.Id, PROGRESS.COMPLETE, def);
            }
            catch (Exception e)
            {
                try
                {
                    // The status update can itself fail; that error is logged on its own so the
                    // original query error below is still written.
                    rh.UpdateUsersStatus(up.UsersStatus.Id, PROGRESS.FAILED, null);
                }
                catch (Exception dex)
                {
                    Log.SaveToLog(string.Format("Error: Failure when Updating Users Retrieval Status at TriggerUsersRetrieval(): {0}", dex));
                }

                // Logged after the status attempt, so the log shows a status-update failure before
                // the query failure that caused it.
                Log.SaveToLog(string.Format("Error: Failure when triggering Users Retrieval at TriggerUsersRetrieval(): {0}", e));
            }

        }
        /// <summary>
        /// List of users with total count address sent
        /// </summary>
        /// <param name="up"></param>
        /// <returns></returns>
        public DataSet GetUsers(UsersParams up)
        {
            // The same manager is reused across calls, with CleanUp run after each fill; a null
            // manager is replaced with a new one.
            if (connectionManager == null)
            {
                connectionManager = new ConnectionManager();
            }

            DataSet res = new DataSet();

            // Counts processed messages per local user address. Each message row is joined through
            // the link table to its users, only users flagged local are kept, and the count is
            // grouped by address into the columns Emails and from.
            System.Data.Common.DbCommand cmd = connectionManager.Connection.CreateCommand();

            // SQLite has no boolean type, so the local flag is bound as the integer 1 there and as
            // Boolean true otherwise. The SQL text of the two branches differs only in identifier
            // quoting.
            if (connectionManager.ReportDB == REPORTDB.SQLLITE)
            {
                cmd.CommandText = @"SELECT COUNT (""meces_processed"".""uniqueguid"") AS ""Emails"",
                                    ""meces_users"".""emailaddress"" AS ""from""
                                    FROM ""meces_processed"", ""meces_emailusers"", ""meces_users""
                                    WHERE ""meces_processed"".""uniqueguid"" = ""meces_emailusers"".""emailid""
                                    AND ""meces_emailusers"".""userid"" = ""meces_users"".""id""
                                    AND ""meces_users"".""islocal"" = @IsLocal
                                    AND ""meces_processed"".""datetime"" BETWEEN @DateFrom AND @DateTo
                                    Group by ""meces_users"".""emailaddress""";
                var parameterDummy = connectionManager.ConnectionFactory.CreateParameter();
                parameterDummy.ParameterName = "@IsLocal";
                parameterDummy.DbType = System.Data.DbType.Int32;
                parameterDummy.Value = 1;
                cmd.Parameters.Add(parameterDummy);
            }
            else
            {
                cmd.CommandText = @"SELECT COUNT (meces_processed.uniqueguid) AS Emails,
                                    meces_users.emailaddress AS [from]
                                    FROM meces_processed, meces_emailusers, meces_users
                                    WHERE meces_processed.uniqueguid = meces_emailusers.emailid
                                    AND meces_emailusers.userid = meces_users.id
                                    AND meces_users.islocal = @IsLocal
                                    AND meces_processed.datetime BETWEEN @DateFrom AND @DateTo
                                    Group by meces_users.emailaddress";

                var parameterDummy = connectionManager.ConnectionFactory.CreateParameter();
                parameterDummy.ParameterName = "@IsLocal";
                parameterDummy.DbType = System.Data.DbType.Boolean;
                parameterDummy.Value = true;
                cmd.Parameters.Add(parameterDummy);
            }

            //start date with zero minutes and seconds and zero hour
            DateTime dateFrom = new DateTime(up.StartDate.Year, up.StartDate.Month, up.StartDate.Day, 0, 0, 0);
            //end date with the last second of the day
            DateTime dateTo = new DateTime(up.EndDate.Year, up.EndDate.Month, up.EndDate.Day, 23, 59, 59);

            // BETWEEN includes both ends, so with dateFrom at midnight of StartDate and dateTo at
            // 23:59:59 of EndDate, whole days are covered. A StartDate of 14:30 still counts from
            // 00:00 of that day.
            var paramDateFrom = connectionManager.ConnectionFactory.CreateParameter();
            paramDateFrom.ParameterName = "@DateFrom";
            paramDateFrom.Value = dateFrom;
            paramDateFrom.DbType = System.Data.DbType.DateTime;
            cmd.Parameters.Add(paramDateFrom);

            var paramDateTo = connectionManager.ConnectionFactory.CreateParameter();
            paramDateTo.ParameterName = "@DateTo";
            paramDateTo.Value = dateTo;
            paramDateTo.DbType = System.Data.DbType.DateTime;
            cmd.Parameters.Add(paramDateTo);

            cmd.CommandType = CommandType.Text;
            // A timeout of 0 lets the query run without a time limit.
            cmd.CommandTimeout = 0;
            var dataAdapterUsers = connectionManager.ConnectionFactory.CreateDataAdapter();
            dataAdapterUsers.SelectCommand = cmd;
            try
            {
                dataAdapterUsers.Fill(res);
                // Fill puts the result in the first table, whose row count is the number of
                // distinct local addresses found.
                Log.SaveToLog(string.Format("UserCommunicationReport GetUsers method was successful using with a total of {0} users.", res.Tables[0].Rows.Count));
            }
            catch (System.Data.Common.DbException sqlEx)
            {
                Log.SaveToLog(string.Format("Error: UserCommunicationReport GetUsers Method failed: {0}", sqlEx));
                // Rethrown so TriggerUsersRetrieval can record FAILED. Only database exceptions
                // are logged here; others pass through the finally block to the caller unlogged.
                throw;
            }
            finally
            {
                // Runs on success and failure alike, so the manager is cleaned up before the
                // DataSet is returned or the exception leaves.
                if (connectionManager != null)
                {
                    connectionManager.CleanUp();
                }
            }

            return res;
        }
        /// <summary>
        /// To call Search in a thread safe manner.
        /// Any failures would need to update the status.
        /// 
        /// </summary>
        public void Trigger(SearchProperties sp)
        {
            // Same pattern as TriggerUsersRetrieval. It runs GetEmails and reports COMPLETE with
            // the built dsDefault; on any exception it reports FAILED with null and logs, without
            // rethrowing.
            try
            {
                dsDefault def = GetEmails(sp.SearchParams);
                rh.UpdateSearchStatus(sp.SearchStatus.Id, PROGRESS.COMPLETE, def);
            }
            catch (Exception e)
            {

                try
                {
                    // A failure here is logged separately so the search error below is still
                    // written.
                    rh.UpdateSearchStatus(sp.SearchStatus.Id, PROGRESS.FAILED, null);
                }
                catch (Exception dex)
                {
                    Log.SaveToLog(string.Format("Error: Failure when Updating Search Status at Trigger(): {0}", dex));
                }

                Log.SaveToLog(string.Format("Error: Failure when triggering Search at Trigger(): {0}", e));
            }

        }


        /// <summary>
        /// To retriece emails based on the search filters defined
        /// </summary>
        /// <param name="searchParams"></param>
        /// <returns></returns>
        public dsDefault GetEmails(SearchParams searchParams)
        {
            // Result returned to Trigger. It stays empty when no rows match, and is returned only
            // if nothing throws.
            dsDefault definition = new dsDefault();

            try
            {
                if (connectionManager == null)
                {
                    connectionManager = new ConnectionManager();
                }

                // The filter receives the database kind before GetExpression is called on it
                // further down.
                if (searchParams.Filter != null)
                {
                    searchParams.Filter.ReportDB = connectionManager.ReportDB;
                }

                MEC.Reporting.Base.dsReportingWebSearch.SqlDataDataTable dt = new MEC.Reporting.Base.dsReportingWebSearch.SqlDataDataTable();
                // Only the end date is moved to 23:59:59 of its day. The start date is used
                // exactly as given, so a start time after midnight leaves out earlier messages of
                // that day.
                searchParams.EndDate = new DateTime(searchParams.EndDate.Year, searchParams.EndDate.Month, searchParams.EndDate.Day, 23, 59, 59);

                System.Data.Common.DbCommand command = connectionManager.Connection.CreateCommand();
                command.CommandType = CommandType.Text;
                command.CommandTimeout = 0;
                // The two date parameters get no DbType, so the provider infers their type from
                // the DateTime values.
                var paraStartDate = connectionManager.ConnectionFactory.CreateParameter();
                paraStartDate.ParameterName = "@startDate";
                paraStartDate.Value = searchParams.StartDate;
                command.Parameters.Add(paraStartDate);
                var paraEndDate = connectionManager.ConnectionFactory.CreateParameter();
                paraEndDate.ParameterName = "@endDate";
                paraEndDate.Value = searchParams.EndDate;
                command.Parameters.Add(paraEndDate);

                // The sender address must equal a participant address in the inner query for a
                // message to be picked.
                var paramFrom = connectionManager.ConnectionFactory.CreateParameter();
                paramFrom.ParameterName = "@from";
                paramFrom.Value = searchParams.FromEmail;
                paramFrom.DbType = System.Data.DbType.String;
                command.Parameters.Add(paramFrom);

                string filterQuery;
                // Both branches build the same two-level query and differ only in identifier
                // quoting. The inner query picks the uniqueguid of every message in the date range
                // where @from appears as any participant and the optional filter holds. The outer
                // query returns one row per participant of those messages.
                if (connectionManager.ReportDB == REPORTDB.SQLLITE)
                {
                    filterQuery = string.Empty;
                    if (searchParams.Filter != null)
                    {
                        // The column name is wrapped in double quotes with embedded quotes
                        // doubled, e.g. a name a"b becomes "a""b", and a null name becomes the
                        // empty string. The operator text comes from GetExpression, and a
                        // parameter named @ plus the unescaped column name carries the value.
                        filterQuery = " AND \"" + (searchParams.Filter.ColumnName ?? string.Empty).Replace("\"", "\"\"") + "\"" + searchParams.Filter.GetExpression();
                        var parameterDummy = connectionManager.ConnectionFactory.CreateParameter();
                        parameterDummy.ParameterName = "@" + searchParams.Filter.ColumnName;
                        parameterDummy.Value = searchParams.Filter.FilterValue;
                        command.Parameters.Add(parameterDummy);
                    }

                    // Sorting by datetime and then uniqueguid keeps all participant rows of one
                    // message adjacent, which the grouping loop below relies on. The type sort is
                    // descending, so within a message types 3 and 2, which the loop treats as the
                    // sender, come before lower types.
                    command.CommandText = @"
                    SELECT  
                    ""meces_processed"".""uniqueguid"" as ""UniqueId"", 
                    ""meces_processed"".""datetime"" as ""ProcDateTime"", 
                    ""meces_processed"".""subject"" as ""Subject"",
                    ""meces_processed"".""direction"" as ""Direction"",
                    ""meces_processed"".""size"" as ""Size"",
  	                ""meces_users"".""emailaddress"" as ""EmailAddress"",
                    ""meces_emailusers"".""type"" as ""EmailType""
 
                    FROM  
                    ""meces_processed"",
                    ""meces_users"",
                    ""meces_emailusers""


                    WHERE ""meces_processed"".""uniqueguid"" IN 

                    (
                    SELECT  
	                    ""meces_processed"".""uniqueguid""
	
                    FROM  
	                    ""meces_processed"",
	                    ""meces_users"",
	                    ""meces_emailusers""
	
                    WHERE 
	                    ""meces_processed"".""uniqueguid"" = ""meces_emailusers"".""emailid"" AND
	                    ""meces_emailusers"".""userid"" = ""meces_users"".""id"" AND
	                    ""meces_processed"".""datetime"" BETWEEN @startDate AND @endDate  AND
	                    ""meces_users"".""emailaddress"" = @from
                        " + filterQuery + @"
                    ) AND
	
 
                    ""meces_processed"".""uniqueguid"" = ""meces_emailusers"".""emailid"" AND
                    ""meces_emailusers"".""userid"" = ""meces_users"".""id""
                
                    ORDER BY
                    ""meces_processed"".""datetime"", ""meces_processed"".""uniqueguid"", ""meces_emailusers"".""type"" DESC";

                }
                else
                {
                    filterQuery = string.Empty;
                    if (searchParams.Filter != null)
                    {
                        // Same filter as the SQLite branch but in bracket quoting, with any
                        // closing bracket doubled, e.g. a]b becomes [a]]b].
                        filterQuery = " AND [" + (searchParams.Filter.ColumnName ?? string.Empty).Replace("]", "]]") + "]" + searchParams.Filter.GetExpression();
                        var parameterDummy = connectionManager.ConnectionFactory.CreateParameter();
                        parameterDummy.ParameterName = "@" + searchParams.Filter.ColumnName;
                        parameterDummy.Value = searchParams.Filter.FilterValue;
                        command.Parameters.Add(parameterDummy);
                    }

                    command.CommandText = @"
                    SELECT  
                    [meces_processed].[uniqueguid] as [UniqueId], 
                    [meces_processed].[datetime] as [ProcDateTime], 
                    [meces_processed].[subject] as [Subject],
                    [meces_processed].[direction] as [Direction],
                    [meces_processed].[size] as [Size],
  	                [meces_users].[emailaddress] as [EmailAddress],
                    [meces_emailusers].[type] as [EmailType]
 
                    FROM  
                    [meces_processed],
                    [meces_users],
                    [meces_emailusers]


                    WHERE [meces_processed].[uniqueguid] IN 

                    (
                    SELECT  
	                    [meces_processed].[uniqueguid]
	
                    FROM  
	                    [meces_processed],
	                    [meces_users],
	                    [meces_emailusers]
	
                    WHERE 
	                    [meces_processed].[uniqueguid] = [meces_emailusers].[emailid] AND
	                    [meces_emailusers].[userid] = [meces_users].[id] AND
	                    [meces_processed].[datetime] BETWEEN @startDate AND @endDate  AND
	                    [meces_users].[emailaddress] = @from
                        " + filterQuery + @"
                    ) AND
	
 
                    [meces_processed].[uniqueguid] = [meces_emailusers].[emailid] AND
                    [meces_emailusers].[userid] = [meces_users].[id]
                
                    ORDER BY
                    [meces_processed].[datetime], [meces_processed].[uniqueguid], [meces_emailusers].[type] DESC";
                }


                //Fill the DataTable;
                try
                {
                    // The adapter is disposed right after the fill; CleanUp in the finally block
                    // runs whether the fill succeeds or not.
                    using (var da = connectionManager.ConnectionFactory.CreateDataAdapter())
                    {
                        da.SelectCommand = command;
                        da.Fill(dt);
                    }
                    Log.SaveToLog(@"DataSet GetEmails Record count: " + dt.Rows.Count);
                }
                catch (System.Data.Common.DbException dbEx)
                {
                    // The factory type name is logged to show which provider failed. The exception
                    // is then rethrown and logged again by the outer catch.
                    Log.SaveToLog(string.Concat("error: dbexception UserCommunicationReport GetEmails for Report method have failed when using Connection Type of ",
                        connectionManager.ConnectionFactory.GetType().Name, " with the error message of ", dbEx));
                    throw;
                }
                catch (Exception ex)
                {
                    Log.SaveToLog(string.Concat("error: UserCommunicationReport GetEmails for Report method have failed when using Connection Type of ",
                        connectionManager.ConnectionFactory.GetType().Name, " with the error message of ", ex));
                    throw;
                }
                finally
                {
                    if (connectionManager != null)
                    {
                        connectionManager.CleanUp();
                    }
                }


                //Construct the DataSet
                dsDefault.MECES_ProcessedRow row = definition.MECES_Processed.NewMECES_ProcessedRow();
                // Placeholder values. If the first UniqueId differs from the empty string, this
                // row is replaced before use; with no result rows it is never added, so
                // MECES_Processed stays empty.
                row.uniqueguid = String.Empty;
                row.dateTime = DateTime.Now;
                row.subject = String.Empty;
                row.direction = "Sent";
                row.size = 0;
                row.SenderEmail = String.Empty;
                row.ReceiverEmail = String.Empty;

                // Tracks the message whose participant rows are being folded into row. Starting
                // empty makes the first result row open a new message.
                string currentUnique = String.Empty;
                string tmpString = String.Empty;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // A new UniqueId closes the previous message. From the second message on, the
                    // finished row gets its short forms and is added; then a fresh row is started
                    // with the new message's id, time, size and subject.
                    if (currentUnique != dt[i].UniqueId)
                    {


                        if (i > 0)
                        {
                            // Receiver lists of 70 or more characters become the first 65 plus
                            // ..., e.g. an 80-character list becomes 68 characters. Subjects over
                            // 75 characters become the first 70 plus ..., i.e. 73 characters.
                            if (row.ReceiverEmail.Length >= 70)
                            {
                                tmpString = row.ReceiverEmail.Remove(65);
                                tmpString += @"...";
                                row.ReceiverEmailShort = tmpString;
                            }
                            else
                            {
                                row.ReceiverEmailShort = row.ReceiverEmail;
                            }

                            if (row.subject.Length > 75)
                            {
                                tmpString = row.subject.Remove(70);
                                tmpString += @"...";
                                row.subjectShort = tmpString;
                            }
                            else
                            {
                                row.subjectShort = row.subject;
                            }

                            definition.MECES_Processed.AddMECES_ProcessedRow(row);
                        }

                        // Defaults are reset before the new message's values are copied in, so
                        // every message starts as Sent with both address fields empty.
                        row = definition.MECES_Processed.NewMECES_ProcessedRow();
                        row.uniqueguid = String.Empty;
                        row.dateTime = DateTime.Now;
                        row.subject = String.Empty;
                        row.direction = "Sent";
                        row.size = 0;
                        row.SenderEmail = String.Empty;
                        row.ReceiverEmail = String.Empty;

                        currentUnique = dt[i].UniqueId;

                        row.uniqueguid = dt[i].UniqueId;
                        row.dateTime = dt[i].ProcDateTime;
                        row.size = dt[i].Size;
                        row.subject = dt[i].Subject;

                    }
                    //Direction
                    if (row.direction != "SentReceived")
                    switch (dt[i].Direction)
                    {
                        // Once a row is SentReceived it stays so. Otherwise each participant row
                        // sets the direction again: Direction 1 gives Sent and any other value
                        // gives Received, so the last such row of the message decides.
                        case 1:
                            row.direction = "Sent"; break;
                        default:
                            row.direction = "Received"; break;
                    }

                    //EmailType
                    if ((dt[i].EmailType == 2
                        || dt[i].EmailType == 3))
                    {
                        // Types 2 and 3 set the sender, with later rows overwriting earlier ones.
                        // Type 3 also marks the message SentReceived and replaces the receiver
                        // list with that address, so a type 3 row a followed by a type 1 row b
                        // gives sender a and receivers a; b.
                        row.SenderEmail = dt[i].EmailAddress;
                        if (dt[i].EmailType != 2)
                        {
                            row.direction = "SentReceived";
                            row.ReceiverEmail = dt[i].EmailAddress;
                        }

                    }
                    else
                    {

                        // All other types are appended to the receiver list with a ; separator,
                        // e.g. b then c give b; c.
                        if (row.ReceiverEmail != string.Empty)
                        {
                            row.ReceiverEmail += "; ";
                        }
                        row.ReceiverEmail += dt[i].EmailAddress;
                    }

                }


                // The last message has no later UniqueId change to flush it, so it gets its short
                // forms and is added here, but only when the query returned rows.
                if (dt.Rows.Count > 0)
                {
                    if (row.ReceiverEmail.Length >= 70)
                    {
                        tmpString = row.ReceiverEmail.Remove(65);
                        tmpString += @"...";
                        row.ReceiverEmailShort = tmpString;
                    }
                    else
                    {
                        row.ReceiverEmailShort = row.ReceiverEmail;
                    }

                    if (row.subject.Length > 75)
                    {
                        tmpString = row.subject.Remove(70);
                        tmpString += @"...";
                        row.subjectShort = tmpString;
                    }
                    else
                    {
                        row.subjectShort = row.subject;
                    }

                    definition.MECES_Processed.AddMECES_ProcessedRow(row);
                }

            }
            catch (Exception ex)
            {
                // Every failure, including those already logged by the inner catches, is logged
                // again and rethrown so Trigger can set FAILED.
                Log.SaveToLog("Error: GetEmails - " + ex);
                throw;
            }

            // One row per distinct message, so this count can be smaller than the raw record count
            // logged earlier.
            Log.SaveToLog("Row count - " + definition.MECES_Processed.Rows.Count);
            return definition;
        }
    }


}

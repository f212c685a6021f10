/*
 * Depending on the three products' modes, this either removes per-user configuration from the Jet
 * (.mdb) databases under the MEC install path or merges a user list from the MSec path into the
 * MEC one, then writes a report of what was removed. Upgrade is the single entry point: it picks
 * MSecSMTPMerge, or RemoveME and/or RemoveMSec followed by GenerateReport. The removal methods
 * record what they delete in MailMonitoring, Disclaimers, ContentFiltering and
 * RemovedRemoteCommandsUsers, and GenerateReport reads those members, so the report must come
 * after them on the same instance. The path properties and session must be set, as the
 * seven-argument constructor does, before Upgrade runs.
 */
using System.Data.OleDb;
namespace LANDETRO.Installer.Actions
{
    using Microsoft.Deployment.WindowsInstaller;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Text;

    internal class CUserModeUpgrade
    {
        /// <summary>
        /// Backing fields for the path properties; each holds its path with the trailing backslash
        /// added by the setter, so connection strings can append a relative file name directly.
        /// </summary>
        private string m_MEPath;
        private string m_MSecPath;
        private string m_MECPath;
        /// <summary>
        /// Created lazily by the matching properties, filled during removal and read by
        /// GenerateReport.
        /// </summary>
        private ArrayList m_MailMonitoring;
        private ArrayList m_Disclaimers;
        private ArrayList m_ContentFiltering;

        public CUserModeUpgrade()
        {
        }

        /// <summary>
        /// Assigns through the properties, so each path gets its trailing backslash; a null path
        /// would throw in the setter's EndsWith call.
        /// </summary>
        public CUserModeUpgrade(string mePath, Mode meMode, string msecPath, Mode msecMode, string mecPath, Mode mecMode, Session _session)
        {
            this.MEPath = mePath;
            this.MEMode = meMode;
            this.MSecPath = msecPath;
            this.MSecMode = msecMode;
            this.MECPath = mecPath;
            this.MECMode = mecMode;
            this.session = _session;
        }

        /// <summary>
        /// Returns true only when every step run in the chosen branch succeeded. When both products
        /// are in SMTP mode the merge branch runs, whatever MECMode is; otherwise a removal runs
        /// only for a product whose mode differs from MECMode. If MECMode is neither SMTP nor AD,
        /// nothing runs and false is returned.
        /// </summary>
        public bool Upgrade()
        {
            bool success = false;
            if ((Mode.SMTP == this.MEMode) && (Mode.SMTP == this.MSecMode))
            {
                this.session.Log("CUserModeUpgrade : Mode.SMTP == MEMode && Mode.SMTP == MSecMode");
                success = this.MSecSMTPMerge();
            }
            else if (Mode.SMTP == this.MECMode)
            {
                this.session.Log("CUserModeUpgrade : Mode.SMTP == MECMode");
                if (Mode.SMTP != this.MEMode)
                {
                    this.session.Log("CUserModeUpgrade : Mode.SMTP != MEMode");
                    success = this.RemoveME();
                }
                if (Mode.SMTP != this.MSecMode)
                {
                    this.session.Log("CUserModeUpgrade : Mode.SMTP != MSecMode");
                    // RemoveMSec is called before the && so it always runs here; the result also
                    // needs RemoveME to have succeeded unless it was skipped. Example: MEMode
                    // SMTP, MSecMode AD and RemoveMSec true give true && (false || true) = true.
                    success = this.RemoveMSec() && (success || Mode.SMTP == this.MEMode);
                }
                // Runs even when a removal failed, reporting whatever was collected before the
                // failure.
                this.GenerateReport();
            }
            else if (Mode.AD == this.MECMode)
            {
                this.session.Log("CUserModeUpgrade : Mode.AD == MECMode");
                if (Mode.AD != this.MEMode)
                {
                    this.session.Log("CUserModeUpgrade : Mode.AD != MEMode");
                    success = this.RemoveME();
                }
                if (Mode.AD != this.MSecMode)
                {
                    this.session.Log("CUserModeUpgrade : Mode.AD != MSecMode");
                    // If both products are already in AD mode, neither step runs, success stays
                    // false and the report is still written.
                    success = this.RemoveMSec() && (success || Mode.AD == this.MEMode);
                }
                this.GenerateReport();
            }
            return success;
        }

        /// <summary>
        /// Works in four stages against the MEC antispam config.mdb and returns false as soon as a
        /// stage fails: clear remote-command users, delete custom disclaimers, collect
        /// mail-monitoring profile ids, then delete those profiles. Later stages reuse the
        /// connection and command that the first stage creates.
        /// </summary>
        private bool RemoveME()
        {
            this.session.Log("CUserModeUpgrade: >> RemoveME()");
            bool bCleanUp = false;
            OleDbConnection conn = null;
            OleDbCommand cmd = null;
            OleDbTransaction transaction = null;
            string connStr = string.Format(@"Provider=Microsoft.Jet.OleDB.4.0;Data Source={0}Antispam\config.mdb",
                this.MECPath);
            this.session.Log(string.Format("CUserModeUpgrade: Connection String: {0}", connStr));
            try
            {
                this.RemovedRemoteCommandsUsers = false;
                conn = new OleDbConnection(connStr);
                conn.Open();
                cmd = new OleDbCommand("SELECT COUNT(*) FROM adbr_users", conn);
                // Deletes only when rows exist, so RemovedRemoteCommandsUsers reports an actual
                // deletion.
                if (Convert.ToInt32(cmd.ExecuteScalar()) > 0)
                {
                    this.RemovedRemoteCommandsUsers = true;
                    transaction = conn.BeginTransaction();
                    cmd.Transaction = transaction;
                    cmd.CommandText = "DELETE FROM adbr_users";
                    cmd.ExecuteNonQuery();
                    transaction.Commit();
                }
                bCleanUp = true;
            }
            catch (Exception exc)
            {
                this.session.Log(string.Format("CUserModeUpgrade: RemoveME() - Error - Message = {0}", exc.Message));
                this.session.Log(string.Format("CUserModeUpgrade: RemoveME() - Error - Stack Trace = {0}", exc.StackTrace));
                if (transaction != null)
                {
                    transaction.Rollback();
                }
            }
            finally
            {
                if ((conn != null) && (ConnectionState.Open == conn.State))
                {
                    conn.Close();
                }
            }
            // Getting past this check means conn and cmd were created, which the next stage relies
            // on.
            if (!bCleanUp)
            {
                return bCleanUp;
            }
            bCleanUp = false;
            OleDbDataAdapter adapter = null;
            transaction = null;
            DataTable dtDisclaimers = new DataTable();
            try
            {
                // Fill opens the closed connection itself and closes it again, so the connection
                // is opened explicitly afterward for the deletes. Disclaimers with id up to 10 are
                // kept, and only the names of those above are recorded for the report.
                adapter = new OleDbDataAdapter("SELECT displayname FROM Disclaimers WHERE id > 10", conn);
                adapter.Fill(dtDisclaimers);
                foreach (DataRow drDisclaimer in dtDisclaimers.Rows)
                {
                    this.Disclaimers.Add(drDisclaimer[0].ToString());
                }
                conn.Open();
                transaction = conn.BeginTransaction();
                cmd.Transaction = transaction;
                cmd.CommandText = "DELETE FROM Disclaimers WHERE id > 10";
                cmd.ExecuteNonQuery();
                // Every exclusion is removed, not only those of the deleted disclaimers.
                cmd.CommandText = "DELETE FROM disclaimers_exclusions";
                cmd.ExecuteNonQuery();
                transaction.Commit();
                bCleanUp = true;
            }
            catch (Exception exc2)
            {
                this.session.Log(string.Format("CUserModeUpgrade: RemoveME() - Disclaimers - Error - Message = {0}", exc2.Message));
                this.session.Log(string.Format("CUserModeUpgrade: RemoveME() - Disclaimers - Error - Stack Trace = {0}", exc2.StackTrace));
                if (transaction != null)
                {
                    transaction.Rollback();
                }
            }
            finally
            {
                if ((conn != null) && (ConnectionState.Open == conn.State))
                {
                    conn.Close();
                }
            }
            if (!bCleanUp)
            {
                return bCleanUp;
            }
            bCleanUp = false;
            {
                DataTable dtProfileIds = new DataTable();
                try
                {
                    // Four queries gather the ids of profiles that involve object type 0 in
                    // exclusions, rules or the profile itself; AddProfileIds merges them into
                    // MailMonitoring without duplicates.
                    adapter = new OleDbDataAdapter("SELECT DISTINCT profile_id FROM mm_sender_exclude WHERE object_type = 0", conn);
                    adapter.Fill(dtProfileIds);
                    this.AddProfileIds(dtProfileIds);
                    // Clearing both rows and columns lets the next Fill build its schema afresh
                    // from its own select.
                    dtProfileIds.Rows.Clear();
                    dtProfileIds.Columns.Clear();
                    adapter.SelectCommand = new OleDbCommand("SELECT DISTINCT profile_id FROM mm_recipient_exclude WHERE object_type = 0", conn);
                    adapter.Fill(dtProfileIds);
                    this.AddProfileIds(dtProfileIds);
                    dtProfileIds.Rows.Clear();
                    dtProfileIds.Columns.Clear();
                    adapter.SelectCommand = new OleDbCommand("SELECT DISTINCT profile_id FROM mm_rules WHERE sender_object_type = 0 OR recipient_object_type = 0", conn);
                    adapter.Fill(dtProfileIds);
                    this.AddProfileIds(dtProfileIds);
                    dtProfileIds.Rows.Clear();
                    dtProfileIds.Columns.Clear();
                    adapter.SelectCommand = new OleDbCommand("SELECT DISTINCT id FROM mm_profiles WHERE object_type = 0", conn);
                    adapter.Fill(dtProfileIds);
                    this.AddProfileIds(dtProfileIds);
                    dtProfileIds.Rows.Clear();
                    dtProfileIds.Columns.Clear();
                    bCleanUp = true;
                }
                catch (Exception exc3)
                {
                    this.session.Log(string.Format("CUserModeUpgrade: RemoveME() - MailMonitoring - Getting profile ids - Error - Message = {0}", exc3.Message));
                    this.session.Log(string.Format("CUserModeUpgrade: RemoveME() - MailMonitoring - Getting profile ids - Error - Stack Trace = {0}", exc3.StackTrace));
                }
                if (!bCleanUp)
                {
                    return bCleanUp;
                }
                // Joins the int ids into a SQL list, e.g. ids 3 and 7 become "3,7"; an empty
                // result means there is nothing to delete, and the method succeeds.
                string profileIdsStr = string.Join(",", this.MailMonitoring.Cast<int>());
                if (profileIdsStr.Length == 0)
                {
                    this.session.Log("CUserModeUpgrade: << RemoveME()");
                    return bCleanUp;
                }
                bCleanUp = false;
                try
                {
                    // Display names are read before the deletes so the report can show them;
                    // dtProfileIds was cleared, so it now holds only these names.
                    adapter.SelectCommand = new OleDbCommand(string.Format("SELECT displayname FROM mm_profiles WHERE id IN ({0})", profileIdsStr), conn);
                    adapter.Fill(dtProfileIds);
                    conn.Open();
                    transaction = conn.BeginTransaction();
                    cmd.Transaction = transaction;
                    // Exclusion and rule rows are deleted before the profiles themselves, all
                    // inside one transaction.
                    cmd.CommandText = string.Format("DELETE FROM mm_recipient_exclude WHERE profile_id IN ({0})", profileIdsStr);
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = string.Format("DELETE FROM mm_sender_exclude WHERE profile_id IN ({0})", profileIdsStr);
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = string.Format("DELETE FROM mm_rules WHERE profile_id IN ({0})", profileIdsStr);
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = string.Format("DELETE FROM mm_profiles WHERE id IN ({0})", profileIdsStr);
                    cmd.ExecuteNonQuery();
                    transaction.Commit();
                    bCleanUp = true;
                }
                catch (Exception exc4)
                {
                    this.session.Log(string.Format("CUserModeUpgrade: RemoveME() - MailMonitoring - Deleting profile ids - Error - Message = {0}", exc4.Message));
                    this.session.Log(string.Format("CUserModeUpgrade: RemoveME() - MailMonitoring - Deleting profile ids - Error - Stack Trace = {0}", exc4.StackTrace));
                    if ((conn != null) && (ConnectionState.Open == conn.State))
                    {
                        transaction.Rollback();
                    }
                }
                finally
                {
                    if ((conn != null) && (ConnectionState.Open == conn.State))
                    {
                        conn.Close();
                    }
                }
                // Replaces the int ids with the display names read earlier; this runs whether or
                // not the deletes committed.
                this.MailMonitoring.Clear();
                foreach (DataRow drProfileId in dtProfileIds.Rows)
                {
                    this.MailMonitoring.Add(drProfileId[0].ToString());
                }
                this.session.Log("CUserModeUpgrade: << RemoveME()");
                return bCleanUp;
            }
        }

        /// <summary>
        /// Works on the MEC EmailSecurity avapicfg.mdb without a transaction: it records rule types
        /// for the report, removes every user-to-rule link, then disables the content-check and
        /// attachment rules that had users. Returns true only if every step completes; changes made
        /// before an exception stay.
        /// </summary>
        private bool RemoveMSec()
        {
            this.session.Log("CUserModeUpgrade: >> RemoveMSec()");
            bool bCleanUp = false;
            OleDbConnection conn = null;
            string connStr = string.Format(@"Provider=Microsoft.Jet.OleDB.4.0;Data Source={0}EmailSecurity\Data\avapicfg.mdb",
                this.MECPath);
            this.session.Log(string.Format("CUserModeUpgrade: Connection String: {0}", connStr));
            DataTable dtProfileIds = new DataTable();
            try
            {
                conn = new OleDbConnection(connStr);
                // The adapter opens and closes the connection for each Fill, so conn is opened
                // explicitly only for the commands.
                OleDbDataAdapter adapter = new OleDbDataAdapter("SELECT DISTINCT ruletype FROM tb_ruleusers", conn);
                adapter.Fill(dtProfileIds);
                foreach (DataRow drDisclaimer in dtProfileIds.Rows)
                {
                    this.ContentFiltering.Add(drDisclaimer[0].ToString());
                }
                // Clearing rows and columns lets the second Fill take the ruleid column's schema.
                dtProfileIds.Clear();
                dtProfileIds.Columns.Clear();
                adapter.SelectCommand.CommandText = "SELECT DISTINCT ruleid FROM tb_ruleusers";
                adapter.Fill(dtProfileIds);
                StringBuilder sbRuleIds = new StringBuilder();
                sbRuleIds.Append("(");
                foreach (DataRow drRuleId in dtProfileIds.Rows)
                {
                    // Single quotes are doubled so each id is a valid Jet string literal.
                    sbRuleIds.AppendFormat("'{0}',", drRuleId[0].ToString().Replace("'", "''"));
                }
                conn.Open();
                // The links are deleted before the rules are disabled; the ids to disable were
                // already read above.
                OleDbCommand cmd = new OleDbCommand("DELETE FROM tb_ruleusers", conn);
                cmd.ExecuteNonQuery();
                // The builder holds only "(" unless an id was appended, so a length above two
                // means at least one id. Example: ids r1 and r2 give "('r1','r2'," which becomes
                // "('r1','r2')" once the trailing comma is dropped.
                if (sbRuleIds.Length > 2)
                {
                    sbRuleIds.Remove(sbRuleIds.Length - 1, 1);
                    sbRuleIds.Append(")");
                    cmd.CommandText = "UPDATE tb_contcheck SET enabled = 0 WHERE id IN " + sbRuleIds.ToString();
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "UPDATE tb_attachauth SET enabled = 0 WHERE id IN " + sbRuleIds.ToString();
                    cmd.ExecuteNonQuery();
                }
                bCleanUp = true;
            }
            catch (Exception exc)
            {
                this.session.Log(string.Format("CUserModeUpgrade: RemoveMSec() - Error - Message = {0}", exc.Message));
                this.session.Log(string.Format("CUserModeUpgrade: RemoveMSec() - Error - Stack Trace = {0}", exc.StackTrace));
            }
            finally
            {
                if ((conn != null) && (ConnectionState.Open == conn.State))
                {
                    conn.Close();
                }
            }
            this.session.Log("CUserModeUpgrade: << RemoveMSec()");
            return bCleanUp;
        }

        /// <summary>
        /// Copies each user in the MSec userlist.mdb into the MEC userlist.mdb, matched by mail,
        /// and keeps the MEC rule assignments in tb_ruleusers pointing at whatever id each user
        /// ends up with. No transaction is used, so rows handled before an exception keep their
        /// changes.
        /// </summary>
        private bool MSecSMTPMerge()
        {
            this.session.Log("CUserModeUpgrade : >> SMTPMerge()");
            bool bCleanUp = true;
            string MSecConnStr = string.Format(@"Provider=Microsoft.Jet.OleDB.4.0;Data Source={0}Data\userlist.mdb", this.MSecPath);
            string MECConnStr = string.Format(@"Provider=Microsoft.Jet.OleDB.4.0;Data Source={0}EmailSecurity\Data\userlist.mdb", this.MECPath);
            string MECRLConnStr = string.Format(@"Provider=Microsoft.Jet.OleDB.4.0;Data Source={0}EmailSecurity\Data\avapicfg.mdb", this.MECPath);
            OleDbConnection MECConn = null;
            OleDbConnection MECRLConn = null;
            try
            {
                this.session.Log("CUserModeUpgrade : Getting MSEC usertable");
                // Column 0 of usertable is read as the user id and column 1 as the mail address;
                // the adapter opens its own connection from the string.
                OleDbDataAdapter adapter = new OleDbDataAdapter("SELECT * FROM usertable", MSecConnStr);
                DataTable dt = new DataTable();
                adapter.Fill(dt);
                this.session.Log("CUserModeUpgrade : Got the MSEC usertable");
                this.session.Log("CUserModeUpgrade : Opening connection to MEC Userlist");
                MECConn = new OleDbConnection(MECConnStr);
                MECConn.Open();
                this.session.Log("CUserModeUpgrade : Opening connection to MEC avapicfg.mdb");
                MECRLConn = new OleDbConnection(MECRLConnStr);
                MECRLConn.Open();
                // OleDb binds ? placeholders by position, so parameters must be added in the order
                // they appear. The command text is reset on each row because the not-found branch
                // switches it to a count by id.
                OleDbCommand cmdUserTbl = new OleDbCommand("SELECT COUNT(id) FROM usertable WHERE mail = ?", MECConn);
                OleDbCommand cmdInsert = new OleDbCommand("INSERT INTO usertable (id, mail) VALUES (?, ?)", MECConn);
                OleDbCommand cmdUpdate = new OleDbCommand("UPDATE tb_ruleusers SET userid = ? WHERE userid = ?", MECRLConn);
                this.session.Log("CUserModeUpgrade : Enumerating the MSEC usertable");
                foreach (DataRow dr in dt.Rows)
                {
                    this.session.Log("CUserModeUpgrade : ==================");
                    this.session.Log(string.Format("CUserModeUpgrade : Checking if ID [{0}] of MAIL [{1}] exists....", dr[0], dr[1]));
                    cmdUserTbl.CommandText = "SELECT id FROM usertable WHERE mail = ?";
                    cmdUserTbl.Parameters.Clear();
                    cmdUserTbl.Parameters.Add(new OleDbParameter("mail", dr[1].ToString()));
                    object val = cmdUserTbl.ExecuteScalar();
                    // When no row matches, the result is null; both null and DBNull, whose
                    // ToString is empty, count as mail not found.
                    string id = (val == null) ? string.Empty : val.ToString();
                    if (!id.Equals(string.Empty))
                    {
                        this.session.Log(string.Format("CUserModeUpgrade : MAIL [{0}] Exists", dr[1]));
                        this.session.Log(string.Format("CUserModeUpgrade : Checking existing ID [{0}] and returned ID [{1}]", dr[0], id));
                        // Same mail under a different id: MEC rules that reference the MSec id are
                        // repointed to the existing MEC id.
                        if (!id.Equals(dr[0].ToString()))
                        {
                            this.session.Log("CUserModeUpgrade : IDs are NOT Equal...updating tb_ruleusers...");
                            cmdUpdate.Parameters.Clear();
                            cmdUpdate.Parameters.Add(new OleDbParameter("idNew", id));
                            cmdUpdate.Parameters.Add(new OleDbParameter("idOld", dr[0].ToString()));
                            cmdUpdate.ExecuteNonQuery();
                            this.session.Log("CUserModeUpgrade : Updating succeeded");
                        }
                        else
                        {
                            this.session.Log("CUserModeUpgrade : Both Mail and ID are equal...leaving everything as is");
                        }
                    }
                    else
                    {
                        Guid newGuid;
                        int recordCount;
                        this.session.Log(string.Format("CUserModeUpgrade : MAIL [{0}] Does NOT Exists", dr[1]));
                        this.session.Log(string.Format("CUserModeUpgrade : Checking if ID [{0}] exists....", dr[0]));
                        cmdUserTbl.Parameters.Clear();
                        cmdUserTbl.CommandText = "SELECT COUNT(id) FROM usertable WHERE id = ?";
                        cmdUserTbl.Parameters.Add(new OleDbParameter("id", dr[0].ToString()));
                        // Mail absent and id unused: the user is inserted with its MSec id, so
                        // existing rule links need no change.
                        if (Convert.ToInt32(cmdUserTbl.ExecuteScalar()) == 0)
                        {
                            this.session.Log(string.Format("CUserModeUpgrade : ID [{0}] DOES NOT Exist...inserting record into usertable", dr[0]));
                            cmdInsert.Parameters.Clear();
                            cmdInsert.Parameters.Add(new OleDbParameter("id", dr[0].ToString()));
                            cmdInsert.Parameters.Add(new OleDbParameter("mail", dr[1].ToString()));
                            cmdInsert.ExecuteNonQuery();
                        }
                        else
                        {
                            this.session.Log(string.Format("CUserModeUpgrade : ID [{0}] Exists...generating a new one", dr[0]));
                            // Id already taken by another mail: GUIDs are drawn until one is
                            // unused in usertable, then the user is inserted under it and its rule
                            // links are moved from the old id.
                            do
                            {
                                newGuid = Guid.NewGuid();
                                this.session.Log(string.Format("CUserModeUpgrade : Generated a new GUID [ {0}] ...checking if its unique...", newGuid));
                                cmdUserTbl.Parameters.Clear();
                                cmdUserTbl.CommandText = "SELECT COUNT(id) FROM usertable WHERE id = ?";
                                cmdUserTbl.Parameters.Add(new OleDbParameter("id", newGuid.ToString()));
                                recordCount = Convert.ToInt32(cmdUserTbl.ExecuteScalar());
                                if (recordCount != 0)
                                {
                                    this.session.Log(string.Format("CUserModeUpgrade : [{0}] is not unique...generating another value", newGuid));
                                }
                            }
                            while (recordCount != 0);
                            this.session.Log("CUserModeUpgrade : Generated GUID IS UNIQUE");
                            this.session.Log(string.Format("CUserModeUpgrade : Inserting...ID [{0}] and Mail [{1}]", newGuid, dr[1]));
                            cmdInsert.Parameters.Clear();
                            cmdInsert.Parameters.Add(new OleDbParameter("id", newGuid.ToString()));
                            cmdInsert.Parameters.Add(new OleDbParameter("mail", dr[1].ToString()));
                            cmdInsert.ExecuteNonQuery();
                            this.session.Log("CUserModeUpgrade : Inserting Succeeded");
                            this.session.Log(string.Format("CUserModeUpgrade : Updating...NewID [{0}] and OldID [{1}]", newGuid, dr[0]));
                            cmdUpdate.Parameters.Clear();
                            cmdUpdate.Parameters.Add(new OleDbParameter("idNew", newGuid.ToString()));
                            cmdUpdate.Parameters.Add(new OleDbParameter("idOld", dr[0].ToString()));
                            cmdUpdate.ExecuteNonQuery();
                            this.session.Log("CUserModeUpgrade : Updating Succeeded");
                        }
                    }
                    this.session.Log("CUserModeUpgrade : ==================");
                }
                this.session.Log("CUserModeUpgrade : Ready from insertions");
            }
            catch (Exception exc)
            {
                this.session.Log(string.Format("CUserModeUpgrade : MSecSMTPMerge() - Error - Message = {0}", exc.Message));
                this.session.Log(string.Format("CUserModeUpgrade : MSecSMTPMerge() - Error - Stack Trace = {0}", exc.StackTrace));
                bCleanUp = false;
            }
            finally
            {
                if ((MECConn != null) && (ConnectionState.Open == MECConn.State))
                {
                    MECConn.Close();
                }
                if ((MECRLConn != null) && (ConnectionState.Open == MECRLConn.State))
                {
                    MECRLConn.Close();
                }
            }
            this.session.Log("CUserModeUpgrade : << SMTPMerge()");
            return bCleanUp;
        }

        /// <summary>
        /// Converts each first-column value to int and appends it only if not already present, so
        /// ids from several queries stay unique; a value that cannot be converted throws to the
        /// caller.
        /// </summary>
        private void AddProfileIds(DataTable dtProfileIds)
        {
            foreach (DataRow dr in dtProfileIds.Rows)
            {
                if (!MailMonitoring.Contains(Convert.ToInt32(dr[0])))
                    MailMonitoring.Add(Convert.ToInt32(dr[0]));
            }
        }

        /// <summary>
        /// Writes to MigrationReport\UserModeUpgrade.log under MECPath, creating the folder if
        /// needed and overwriting any earlier report; each section appears only when its list is
        /// non-empty.
        /// </summary>
        private void GenerateReport()
        {
            string logPath = string.Format("{0}MigrationReport", this.MECPath);
            if (!Directory.Exists(logPath))
            {
                Directory.CreateDirectory(logPath);
            }
            logPath += @"\UserModeUpgrade.log";
            StreamWriter sw = new StreamWriter(logPath) { AutoFlush = true };
            if (this.MailMonitoring.Count > 0)
            {
                sw.WriteLine("The following Mail Monitoring rules where deleted: ");
                // Items are written as objects because this list may hold int ids or display-name
                // strings, depending on how far RemoveME got.
                foreach (object s in this.MailMonitoring)
                {
                    sw.WriteLine(s);
                }
            }
            if (this.Disclaimers.Count > 0)
            {
                sw.WriteLine("The following Disclaimers where deleted: ");
                foreach (string s in this.Disclaimers)
                {
                    sw.WriteLine(s);
                }
            }
            if (this.ContentFiltering.Count > 0)
            {
                sw.WriteLine("The following Content Filtering rules where deleted: ");
                foreach (string s in this.ContentFiltering)
                {
                    sw.WriteLine(s);
                }
            }
            if (this.RemovedRemoteCommandsUsers)
            {
                sw.WriteLine("The remote command users where deleted");
            }
            sw.Flush();
            sw.Close();
            sw.Dispose();
        }

        /// <summary>
        /// Appends a trailing backslash when it is missing, e.g. "C:\MEC" becomes "C:\MEC\", so
        /// connection strings can add a relative path directly.
        /// </summary>
        public string MEPath
        {
            get
            {
                return this.m_MEPath;
            }
            set
            {
                this.m_MEPath = (value.EndsWith("\\")) ? value : value + @"\";
            }
        }

        public Mode MEMode { get; set; }

        public string MSecPath
        {
            get
            {
                return this.m_MSecPath;
            }
            set
            {
                this.m_MSecPath = (value.EndsWith("\\")) ? value : value + @"\";
            }
        }

        public Mode MSecMode { get; set; }

        public string MECPath
        {
            get
            {
                return this.m_MECPath;
            }
            set
            {
                this.m_MECPath = (value.EndsWith("\\")) ? value : value + @"\";
            }
        }

        public Mode MECMode { get; set; }

        public Session session { get; set; }

        /// <summary>
        /// The getter creates the list on first use. The setter does not replace the list; it
        /// appends the assigned value to it as a single element.
        /// </summary>
        public ArrayList MailMonitoring
        {
            get
            {
                return this.m_MailMonitoring ?? (this.m_MailMonitoring = new ArrayList());
            }
            set
            {
                if (this.m_MailMonitoring == null)
                {
                    this.m_MailMonitoring = new ArrayList();
                }
                this.m_MailMonitoring.Add(value);
            }
        }

        /// <summary>
        /// Same lazy creation and append-on-set behaviour as MailMonitoring.
        /// </summary>
        public ArrayList Disclaimers
        {
            get
            {
                return this.m_Disclaimers ?? (this.m_Disclaimers = new ArrayList());
            }
            set
            {
                if (this.m_Disclaimers == null)
                {
                    this.m_Disclaimers = new ArrayList();
                }
                this.m_Disclaimers.Add(value);
            }
        }

        public bool RemovedRemoteCommandsUsers { get; set; }

        /// <summary>
        /// Same lazy creation and append-on-set behaviour as MailMonitoring.
        /// </summary>
        public ArrayList ContentFiltering
        {
            get
            {
                return this.m_ContentFiltering ?? (this.m_ContentFiltering = new ArrayList());
            }
            set
            {
                if (this.m_ContentFiltering == null)
                {
                    this.m_ContentFiltering = new ArrayList();
                }
                this.m_ContentFiltering.Add(value);
            }
        }
    }
}

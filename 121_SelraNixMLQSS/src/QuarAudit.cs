/*
 * Writes a yearly CSV audit log of quarantine operations, taking the file name from the general
 * rule in a rules database obtained through remoting. RefreshPath builds the path from the
 * QUARAUDITFNAME value, or a default under dataDir, plus "_" and the current year. The Enabled
 * getter re-runs it whenever auditing is on, so a new year or a changed name is picked up only at
 * construction or when Enabled is read. AddEntry appends rows under a lock, while AuditFile,
 * DeleteLog and GetLog act on whatever path was last computed.
 */
namespace SelraNix.ML.QSS
{
    using LANDETRO.Common.ModuleContext;
    using MEC;
    using MEC.ConfigurationServices;
    using System;
    using System.IO;
    using System.Threading;

    public class QuarAudit : MarshalByRefObject, IQuarAudit
    {
        /// <summary>
        /// Empty until RefreshPath runs at the end of the constructor.
        /// </summary>
        private string path = string.Empty;
        private string dataDir = string.Empty;
        private IMcx m_mcx;
        private const string filename = "quarantineAudit";
        private const string ext = ".log";
        /// <summary>
        /// Serializes AddEntry calls on this instance so concurrent appends do not interleave lines
        /// or collide when opening the file.
        /// </summary>
        private object _writeLock = new object();
        private readonly RemotingActivator _remotingActivator;
        private readonly IRuleDb _gfidb;

        public QuarAudit(IMcx mcx, string dataDir)
        {
            _remotingActivator = new RemotingActivator();
            _gfidb = (IRuleDb)_remotingActivator.GetObject(typeof(IRuleDb));

            this.dataDir = dataDir;
            m_mcx = mcx;

            m_mcx.logDebugInfo("Audit: " + path);

            RefreshPath();
        }

        private void RefreshPath()
        {
            string fullName = null;
            try
            {
                IRule rule = this._gfidb.Read("Rule://general/<General>");
                fullName = Convert.ToString(rule.GetValue("QUARAUDITFNAME"));
                rule.Close();
            }
            catch (Exception exception)
            {
                m_mcx.logDebugError("Failed to Check if Audit Path " + exception);
                // Any failure reading the rule, including a null rule, falls back to the default
                // name inside dataDir.
                fullName = Path.Combine(dataDir, filename + ext);
            }
            if (string.IsNullOrEmpty(fullName)) // the rule holds no file name (or the rules database handed back an empty rule)
                fullName = Path.Combine(dataDir, filename + ext);
            // Example: a value "quarantineAudit.log" under some folder becomes "quarantineAudit_"
            // plus the four-digit current year plus ".log" in that same folder; a name with no
            // folder part yields just the new file name, relative to the working directory.
            string extension = Path.GetExtension(fullName);
            string directoryName = Path.GetDirectoryName(fullName);
            string newFullName = Path.GetFileNameWithoutExtension(fullName) + "_" + DateTime.Now.Year + extension;
            this.path = Path.Combine(directoryName, newFullName);
        }

        public bool Enabled
        {
            get
            {
                try
                {
                    IRule rule = this._gfidb.Read("Rule://general/<General>");
                    bool auditEnabled = Convert.ToBoolean(rule.GetValue("ENABLEQUARAUDIT"));
                    rule.Close();
                    if (auditEnabled)
                    {
                        // The path is refreshed only when auditing is on, so entries written after
                        // a year change land in the new file once Enabled has been checked.
                        RefreshPath();
                    }
                    return auditEnabled;
                }
                catch (Exception exception)
                {
                    m_mcx.logDebugError("Failed to Check if Audit Enabled " + exception);
                    // When the rule cannot be read, auditing is reported as on but the path is not
                    // refreshed, so entries keep going to the last computed file.
                    return true;
                }
            }
        }

        public bool AddEntry(string user, DateTime dt, AuditOperation operation, string details)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(this._writeLock, ref lockTaken);
                try
                {
                    string dir = Path.GetDirectoryName(path);
                    if (!Directory.Exists(dir))
                    {
                        m_mcx.logDebugInfo("Creating Audit Directory");
                        Directory.CreateDirectory(dir);
                    }
                    using (StreamWriter writer = new StreamWriter(path, true))
                    {
                        // A new or nearly empty file of at most 6 bytes gets the column header
                        // first; the length is that of the file opened for appending.
                        if (writer.BaseStream.Length <= 6L)
                        {
                            m_mcx.logDebugInfo("Writing Audit Header");
                            writer.WriteLine("Date, Time, User, Operation, Sender, Recipients, Subject, Other");
                        }
                        // details is written unquoted as the fifth field, so the caller supplies
                        // the Sender, Recipients, Subject and Other columns already
                        // comma-separated. The time uses a 24-hour clock with no leading zero on
                        // the hour.
                        writer.WriteLine("\"{0}\",\"{1}\",\"{2}\",\"{3}\",{4}", new object[] { dt.ToString("yyyy-MM-dd"), dt.ToString("H:mm:ss"), user, operation, details });
                        writer.Close();
                    }
                }
                catch (Exception exception)
                {
                    m_mcx.logDebugError("Failed to Create Audit Directory..." + exception);
                    // Any failure while creating the folder or writing is logged and reported as
                    // false; the outer finally still releases the lock.
                    return false;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this._writeLock);
                }
            }
            return true;
        }

        public string AuditFile
        {
            get
            {
                return this.path;
            }
        }

        /// <summary>
        /// Returns true only when an existing file was deleted; a missing file or a failed deletion
        /// returns false.
        /// </summary>
        public bool DeleteLog()
        {
            try
            {
                if (File.Exists(this.path))
                {
                    this.m_mcx.logDebugInfo("Audit Delete");
                    File.Delete(this.path);
                    this.m_mcx.logDebugInfo("Audit Delete OK");
                    return true;
                }
                this.m_mcx.logDebugInfo("Audit Delete NotFound");
            }
            catch
            {
                this.m_mcx.logDebugInfo("Audit Delete Failed");
            }
            return false;
        }

        /// <summary>
        /// The caller owns the returned reader and must dispose it, since it keeps the file open
        /// until then. When the current path has no file, this returns false and strm is null.
        /// </summary>
        public bool GetLog(out StreamReader strm)
        {
            strm = null;
            if (!File.Exists(path))
            {
                return false;
            }
            m_mcx.logDebugInfo("GetLog...");
            StreamReader reader = new StreamReader(path);
            strm = reader;
            m_mcx.logDebugInfo("GetLog...OK");
            return true;
        }

    }
}

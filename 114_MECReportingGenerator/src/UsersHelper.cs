/*
 * Decides whether an email address is a known user, using one of two lookups chosen from registry
 * settings. CheckUserByEmail is the entry point. On its first call it reads the mode, and that
 * reads the ini file and registry to fill regKeyIni and productFolder. It then uses either a SID
 * lookup by email or a row count in a Jet database under the product folder. The mode, key and
 * folder are kept in fields so later calls on the same instance skip those reads, though an empty
 * folder triggers the ini read again. Failures are logged and reported as false.
 */
using System;
using System.Linq;
using System.Data.OleDb;
using System.IO;

using Microsoft.Win32;

namespace MEC.Reporting.Generator
{
    /// <summary>
    /// NONE marks that the mode has not been read yet; GetUserMode only ever sets one of the other
    /// two values.
    /// </summary>
    public enum USERMODE
    {
        GFIADCACHE = 1,
        ADO = 2,
        NONE = 3
    }

    public class UsersHelper
    {
        /// <summary>
        /// Relative file name: File.Exists below checks it against the process's current directory,
        /// and the IniFile is opened with that directory prepended.
        /// </summary>
        const string REGKEY_INIFILE = @"registrykey.ini";
        /// <summary>
        /// Registry key path read from the ini file; the settings paths are built under it.
        /// </summary>
        private string regKeyIni = string.Empty;
        /// <summary>
        /// Install folder read from the registry. It stays empty until a read succeeds, and its
        /// being empty is what triggers ReadRegistryKeyIni.
        /// </summary>
        private string productFolder = string.Empty;
        private USERMODE usermode = USERMODE.NONE;
        public UsersHelper()
        {
        }

        public bool CheckUserByEmail(string email)
        {
            try
            {
                bool checkResult = false;

                // The mode is read once per instance; after GetUserMode it is never NONE again.
                if (usermode == USERMODE.NONE)
                    GetUserMode();

                if (usermode == USERMODE.GFIADCACHE)
                    checkResult = CheckByAD(email);
                else if (usermode == USERMODE.ADO)
                    checkResult = CheckByADO(email);

                return checkResult;
            }
            catch (Exception ex)
            {
                // Exceptions from the mode lookup end here, so the caller gets false instead of an
                // exception.
                Log.SaveToLog(string.Format("Error: Check by Active Directory failed for email [{0}] with error {1}: ", email, ex.Message));
                return false;
            }
        }
        /// <summary>
        /// Checks whether the email is known to Active Directory.
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        private bool CheckByAD(string email)
        {
            try
            {
                // Any non-blank SID means found; a blank or null SID, or any exception, means not
                // found.
                string sID = MEC.Sid.GetSId.GetSIDFromEmail(email);
                if (string.IsNullOrWhiteSpace(sID))
                {
                    Log.SaveToLog(string.Format("Check by Active Directory DID NOT FIND email [{0}]: ", email));
                    return false;
                }

                Log.SaveToLog(string.Format("Check by Active Directory FOUND email [{0}]: ", email));
                return true;
            }
            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Check by Active Directory failed for email [{0}] with error {1}: ", email, ex.Message));
                return false;
            }

        }

        private bool CheckByADO(string email)
        {
            try
            {
                // If the ini read fails, the folder stays empty and Path.Combine yields just the
                // relative database path.
                if (string.IsNullOrWhiteSpace(productFolder))
                    ReadRegistryKeyIni();

                int cResult = 0;
                // Opens the user list with the Jet OLE DB provider; the connection and command are
                // disposed once the count is read.
                string connStr = string.Format(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};User Id=admin;Password=;",
                                            Path.Combine(productFolder, @"EmailSecurity\Data\userlist.mdb"));
                using (OleDbConnection conn = new OleDbConnection(connStr))
                {
                    conn.Open();
                    using (OleDbCommand cmd = conn.CreateCommand())
                    {
                        // The address is lowercased before it is bound. OLE DB binds parameters by
                        // position, so this single parameter fills the one placeholder.
                        cmd.CommandText = @"SELECT COUNT(*) FROM usertable WHERE mail = @email";
                        OleDbParameter param = cmd.CreateParameter();
                        param.ParameterName = "@mail";
                        param.Value = email.ToLowerInvariant();
                        cmd.Parameters.Add(param);
                        cResult = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }

                // Any count above zero means the address is in the user table.
                if (cResult > 0)
                {
                    Log.SaveToLog(string.Format("Check by ADO Userlist.mdb FOUND email [{0}] ", email));
                    return true;
                }

                Log.SaveToLog(string.Format("Check by ADO Userlist.mdb DID NOT FIND email [{0}] ", email));
                return false;
            }
            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Check by ADO Userlist.mdb failed for email [{0}] with error {1}: ", email, ex.Message));
                return false;
            }

        }

        private void GetUserMode()
        {
            if (string.IsNullOrWhiteSpace(productFolder))
                ReadRegistryKeyIni();
            // Only the exact value ADO selects the database lookup. Any other value, including the
            // empty string returned when the key or value is missing, selects the SID lookup.
            string result = GetRegistryEntry(regKeyIni, @"\EmailSecurity\Config", "usermode");
            if (result == @"ADO")
            {
                usermode = USERMODE.ADO;
            }
            else
            {
                usermode = USERMODE.GFIADCACHE;
            }
        }

        private bool ReadRegistryKeyIni()
        {
            bool fResult = true;
            // A missing file or empty suitekey returns false and leaves regKeyIni and
            // productFolder unchanged. A suite key missing from the registry also returns false,
            // but still stores the key and tries to read the folder.
            if (File.Exists(REGKEY_INIFILE))
            {
                IniFile ini = new IniFile(Path.Combine(System.Environment.CurrentDirectory, REGKEY_INIFILE));
                string section = @"registrykey";
                string suiteKey = ini.Read(section, "suitekey");
                if (string.IsNullOrEmpty(suiteKey))
                {
                    fResult = false;
                    Log.SaveToLog("ERROR: Reading useKey registry from registry.ini failed");
                }
                else
                {
                    // The key is checked in the 32-bit registry view only; GetRegistryEntry also
                    // falls back to the 64-bit view.
                    using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                    using (RegistryKey key = localKey.OpenSubKey(suiteKey))
                    {
                        if (key == null)
                        {
                            Log.SaveToLog(string.Format("ERROR: Cannot obtain registry entry {0}", suiteKey));
                            localKey.Close();
                            fResult = false;
                        }
                    }

                    regKeyIni = suiteKey;
                    Log.SaveToLog(@"RegKeyIni: " + regKeyIni);
                    // The install folder is the Path value directly under the suite key; an empty
                    // result leaves productFolder empty.
                    productFolder = GetRegistryEntry(regKeyIni, string.Empty, @"Path");
                    Log.SaveToLog(string.Format(@"Product folder: {0}", productFolder));
                }
            }
            else
            {
                fResult = false;
                Log.SaveToLog(string.Format(@"ERROR: Registry.ini file [{0}] failed", REGKEY_INIFILE));
            }
            return fResult;
        }

        /// <summary>
        /// Get value from Local Machine Reg key
        /// </summary>
        /// <param name="rKey">Reg key under the Local Machine hive</param>
        /// <param name="rSubKey">Reg Subkey appended to the key; may be empty</param>
        /// <param name="rValueName">Value name under the Reg subKey</param>
        /// <returns>REg value if successful; empty string if failed</returns>
        private string GetRegistryEntry(string rKey, string rSubKey, string rValueName)
        {
            // Returns the empty string on any failure, so callers cannot tell a missing key from
            // an empty value.
            string fResult = string.Empty;
            try
            {

                using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {


                    //Software is under WOW6432Node. Need to read the 32bit reg until we have our 64bit build aplikasi.


                    if (!string.IsNullOrEmpty(rSubKey))
                        rKey = rKey + @"\" + rSubKey;

                    // The 32-bit view is tried first and the 64-bit view only when the key is
                    // missing there. A missing value under an existing key is not retried in the
                    // other view.
                    using (RegistryKey key = localKey.OpenSubKey(rKey))
                    {
                        if (key == null)
                        {
                            Log.SaveToLog(@"Warning: Registry key on the 32 Bit Hive NOT found");
                            using (RegistryKey localKey1 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                            using (RegistryKey key1 = localKey1.OpenSubKey(rKey))
                            {
                                if (key1 == null)
                                {
                                    Log.SaveToLog(string.Format(@"Error: Registry key NOT found: {0}", rKey));

                                }
                                else
                                {
                                    // GetValue returns null for a missing value, and
                                    // Convert.ToString turns that into the empty string.
                                    fResult = Convert.ToString(key1.GetValue(rValueName));
                                }
                            }
                        }
                        else
                        {
                            fResult = Convert.ToString(key.GetValue(rValueName));
                        }

                    }

                    // The combined key path, value name and result are logged on every read that
                    // does not throw.
                    Log.SaveToLog(string.Format(@"Reading regkey: {0}[{1}]={2}", rKey, rValueName, fResult));
                    return fResult;
                }
            }
            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error: Get Registry Entry failed: {0}", ex.Message));
                return string.Empty;
            }
        }

    }
}

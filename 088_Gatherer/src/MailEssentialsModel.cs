/*
 * Tells a gathering tool which registry keys, files and folders belong to one product, and builds
 * all of those lists in the constructor. The install path comes from the 32-bit registry view
 * through GetInstallPath, with a second key tried when the first gives nothing. The file and
 * folder entries are added only when a path was found, and the temp install.log is added only when
 * its text names the product. The lists live in base-class fields that the inherited GatherLogs
 * works with. ExtractDB writes up to 100 rows of each table of a JET database into a text file in
 * the temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Gatherer.Helpers;
using System.Data.Common;
using System.Data.OleDb;
using System.Data;
using Gatherer.Types;
using Microsoft.Win32;

namespace Gatherer
{
    public class MailEssentialsModel : ProductModel, IGathererModel
    {
        /// <summary>
        /// Fixed identifier given to the base class; every instance reports 1.
        /// </summary>
        protected override int _productID
        {
            get { return 1; }
        }

        /// <summary>
        /// The two try blocks are separate, so a failed path lookup still lets the second block add
        /// the registry keys; the file and folder entries depend on _installPath being non-empty.
        /// </summary>
        public MailEssentialsModel(IGathererController controller)
            : base(controller)
        {
            // Get installation path
            try
            {
                //get complete installation path from Registry
                string registryKey = @"SOFTWARE\\LANDETRO\\MailEssentials";
                _installPath = GetInstallPath(registryKey);
                //in case the installation path is empty check the old reg key for ME15
                if (string.IsNullOrWhiteSpace(_installPath))
                {
                    registryKey = @"SOFTWARE\\LANDETRO\\ME15";
                    _installPath = GetInstallPath(registryKey);
                }
            }
            catch (Exception ex)
            {
                LogEvent("Could not locate install path. Ex: {0}", ex);
            }

            // Get list of registry values

            // Get list of files
            try
            {
                // These keys are added whether or not an install path was found.
                _productRegistryValues.Add(@"HKEY_LOCAL_MACHINE\SOFTWARE\LANDETRO\ME15");
                _productRegistryValues.Add(@"HKEY_LOCAL_MACHINE\SOFTWARE\LANDETRO\MailEssentials");

                if (!String.IsNullOrEmpty(_installPath))
                {
                    // Each name is relative to the install path, for example C:\App plus
                    // Antispam\config.mdb gives C:\App\Antispam\config.mdb.
                    List<string> tempList = new List<string>()
                    {
                        @"Antispam\config.mdb",
                        @"userlist.mdb",
                        @"autowhitelist.mdb",
                        @"checklic51.txt",
                        @"config.mdb",
                        @"options.ini",
                        @"readme.txt",
                        @"registrykey.ini",
                        @"usertimecnt.txt",
                        @"wwwconf\web.config",
                        @"wwwconf\settings\feconfig.xml"
                    };

                    foreach (string fn in tempList)
                    {
                        _productFiles.Add(Path.Combine(_installPath, fn));
                    }

                    // This extension list is passed only to the Data folder entry; every other
                    // folder entry passes null.
                    List<string> ext = new List<string>();
                    ext.Add(".fdb");
                    ext.Add(".mdb");
                    _productFolders.Add(new ProductFolder(Path.Combine(_installPath, "gfimon"), null));
                    _productFolders.Add(new ProductFolder(Path.Combine(_installPath, "DebugLogs"), null));
                    _productFolders.Add(new ProductFolder(Path.Combine(_installPath, "Data"), ext));
                    // From here the entries use the three-argument constructor, repeating the
                    // relative folder name as the second argument, unlike the two-argument entries
                    // above.
                    _productFolders.Add(new ProductFolder(Path.Combine(_installPath, @"EmailSecurity\Data"), @"EmailSecurity\Data", null));
                    _productFolders.Add(new ProductFolder(Path.Combine(_installPath, @"EmailSecurity\DebugLogs"), @"EmailSecurity\DebugLogs", null));
                    _productFolders.Add(new ProductFolder(Path.Combine(_installPath, @"Antispam\Data"), @"Antispam\Data", null));
                    _productFolders.Add(new ProductFolder(Path.Combine(_installPath, @"Antispam\DebugLogs"), @"Antispam\DebugLogs", null));
                    _productFolders.Add(new ProductFolder(Path.Combine(_installPath, @"wwwconf\debuglogs"), @"wwwconf\debuglogs", null));
                    _productFolders.Add(new ProductFolder(Path.Combine(_installPath, @"Attendant\data"), @"Attendant\data", null));
                    _productFolders.Add(new ProductFolder(Path.Combine(_installPath, @"Backend\data"), @"Backend\data", null));
                    _productFolders.Add(new ProductFolder(Path.Combine(_installPath, @"ActionServices\data"), @"ActionServices\data", null));
                    _productFolders.Add(new ProductFolder(Path.Combine(_installPath, @"Attendant\debuglogs"), @"Attendant\debuglogs", null));
                    _productFolders.Add(new ProductFolder(Path.Combine(_installPath, @"Backend\debuglogs"), @"Backend\debuglogs", null));
                    _productFolders.Add(new ProductFolder(Path.Combine(_installPath, @"ActionServices\debuglogs"), @"ActionServices\debuglogs", null));
                }
                // Install.log
                string installLog = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "install.log");

                if (File.Exists(installLog))
                {
                    // Reading line by line and using AppendLine rebuilds the text with
                    // Environment.NewLine endings before matching.
                    StringBuilder str = new StringBuilder();
                    using (StreamReader sr = new StreamReader(installLog))
                    {
                        string log;
                        while ((log = sr.ReadLine()) != null)
                        {
                            str.AppendLine(log);
                        }
                    }

                    string logContent = str.ToString();
                    // One case-insensitive occurrence anywhere in the log is enough to include the
                    // file; without a match the log is left out.
                    System.Text.RegularExpressions.Regex rg = new System.Text.RegularExpressions.Regex("MailEssentials", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    if (rg.IsMatch(logContent))
                    {
                        _productFiles.Add(installLog);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the remaining additions, but entries already added stay in
                // the lists.
                LogEvent("Failed to initialize. Ex: {0}", ex);
            }
        }

        /// <summary>
        /// Gets installation path for the specific LANDETRO software registry key
        /// </summary>
        /// <param name="rKey">The software identifier</param>
        /// <returns>Software installation path </returns>
        private string GetInstallPath(string rKey)
        {
            // Stays empty when the subkey is missing; Convert.ToString of a null value also gives
            // an empty string, so a missing Path value has the same result.
            string ret = string.Empty;
            // The 32-bit view means that on 64-bit Windows the lookup reads the WOW6432Node branch
            // of HKLM.
            using (RegistryKey regHKLM = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (RegistryKey regKey = regHKLM.OpenSubKey(rKey))
                {
                    if (regKey != null)
                    {
                        ret = Convert.ToString(regKey.GetValue("Path"));
                    }
                }
            }
            return ret;
        }

        public override string ProductDisplayName
        {
            get
            {
                return "MailEssentials";
            }
        }

        /// <summary>
        /// The first argument is a database file path that is turned into a JET connection string;
        /// the second is a file name under the temp folder that output is appended to.
        /// </summary>
        private void ExtractDB(string configConnectionString, string path)
        {
            try
            {
                configConnectionString = "Provider=Microsoft.JET.OLEDB.4.0;data source=" + configConnectionString;
                // Create factory and connection to the database
                DbProviderFactory dbFactory = DbProviderFactories.GetFactory("System.Data.OleDb");
                DataTable AvailablePeopleTable = null;
                using (DbConnection dbCon = dbFactory.CreateConnection())
                {
                    dbCon.ConnectionString = configConnectionString;

                    //Following statement restricts the schema returned to just tables
                    // we do not want the system tables
                    string[] excludeSysTables = new string[4];
                    // The schema restrictions are catalog, schema, table name and table type; only
                    // the type is set, and the null entries leave the others unrestricted.
                    excludeSysTables[3] = "Table";

                    dbCon.Open();
                    //Generate a table containing the table schema
                    AvailablePeopleTable = dbCon.GetSchema("Tables", excludeSysTables);
                    //Extract table names from schema table
                    List<string> tableNames = new List<string>();
                    for (int i = 0; i < AvailablePeopleTable.Rows.Count; i++)
                    {
                        // Column 2 of each schema row holds the table name.
                        tableNames.Add(AvailablePeopleTable.Rows[i][2].ToString());
                    }

                    foreach (string t in tableNames)
                    {
                        // Doubling any ] keeps odd names as one identifier, for example a]b
                        // becomes [a]]b]; TOP 100 caps the rows read per table.
                        String sqlString = "SELECT top 100 * FROM [" + t.Replace("]", "]]") + "]";
                        // Each table gets its own connection while dbCon stays open; dbCon is used
                        // only to read the schema.
                        using (OleDbConnection cn = new OleDbConnection(configConnectionString))
                        {
                            //Create command
                            using (OleDbCommand selectCommand = new OleDbCommand(sqlString, cn))
                            {
                                //Open connection, create reader, write to file
                                cn.Open();
                                using (OleDbDataReader reader = selectCommand.ExecuteReader())
                                {
                                    // AppendText creates the file or adds to its end, so repeated
                                    // calls build up output in the same file.
                                    using (StreamWriter sw = File.AppendText(Path.Combine(Path.GetTempPath(), path)))
                                    {
                                        sw.WriteLine(t + " TABLE");
                                        string tstamp = null;
                                        while (reader.Read())
                                        {
                                            for (int i = 0; i < reader.FieldCount; i++)
                                            {
                                                // Each row becomes one line of space-led,
                                                // comma-ended values, for example a row (1, x) gives
                                                // " 1, x,"; database nulls print as empty text.
                                                tstamp = tstamp + " " + reader[i].ToString() + ",";
                                            }
                                            sw.WriteLine(tstamp);
                                            // Reset so the next row does not carry over this row's
                                            // values.
                                            tstamp = null;
                                        } //end of while
                                        // A blank line separates one table's rows from the next
                                        // table's header.
                                        sw.WriteLine();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An error stops all remaining tables, and lines already written stay in the file.
                LogEvent("Error occurred when attempting to extract database", e);
            }
        }

        /// <summary>
        /// Collects the log files from the LANDETRO product.
        /// </summary>
        public override void GatherLogs()
        {
            // Adds nothing of its own; the base class works from the lists filled in the
            // constructor.
            base.GatherLogs();
        }

        public string GetCultureCode()
        {
            // Returns a fixed code whatever the machine's culture settings are.
            return "EN-US";
        }
    }
}

/*
 * Makes sure the embedded Firebird file LOGS.FDB exists at the latest schema version, in the Data
 * folder beside the application's folder. Main attaches or allocates a console and reads the
 * stored version. It then leaves the file alone, copies it to a .bak backup and migrates it, or
 * creates it from scratch. Migration and creation both take their SQL from CodedScript and run it
 * as one batch over a connection from GetConnectionString, which reads the static dbPath set early
 * in Main. Failures in the database steps go to Trace instead of leaving Main as exceptions.
 */
using System;
using System.IO;
using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Isql;
using System.Data.Common;
using System.Reflection;
using System.Diagnostics;

namespace LogsFDBCreator
{
    public class Program
    {
		/// <summary>
		/// Value passed to AttachConsole to attach to the parent process's console.
		/// </summary>
		private const uint ATTACH_PARENT_PROCESS = 0xffffffff;
        /// <summary>
        /// Folder that holds the running assembly; the Data folder is looked up in its parent.
        /// </summary>
        static string dirMetaData = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Assigned in Main before any database call; GetConnectionString reads it, so it must be
        /// set first.
        /// </summary>
        static string dbPath;
		const string logCategory = "LogsFDBCreator";
        /// <summary>
        /// Compared with the version read from the database; it has to match the last entry of
        /// CodedScript's version list for an up-to-date file to be skipped.
        /// </summary>
        const double LatestSchemaVersion = 4.1;
        const string BackupExtension = ".bak";

		[System.Runtime.InteropServices.DllImport("Kernel32.dll",
		EntryPoint = "AttachConsole")]
		static extern bool AttachConsole(uint dwProcessId);

		[System.Runtime.InteropServices.DllImport("Kernel32.dll",
        EntryPoint = "AllocConsole")]
		static extern bool AllocConsole();

		[STAThread]
        static void Main(string[] args)
        {
			try 
			{ 
				// Uses the parent's console when started from one, otherwise opens a new console.
				if (!AttachConsole (ATTACH_PARENT_PROCESS))
				{
					AllocConsole ();
					Trace.WriteLine ("Alloc Console", logCategory);
				}
				else
					Trace.WriteLine ("Attached Console", logCategory);
			} 
			catch 
			{ 
				// without Kernel32 (Mono) AllocConsole throws too: the process already has its console
				try { AllocConsole(); } catch (TypeLoadException) { }
				Trace.WriteLine ("Alloc Console", logCategory);
			}
            DirectoryInfo dirInfoObj = Directory.GetParent(dirMetaData);
            // Example: with the assembly in App/bin, the database path becomes App/Data/LOGS.FDB.
            dbPath = Path.Combine(dirInfoObj.FullName, "Data", "LOGS.FDB");
            try
            {
                // Stays false only when no usable database file exists, which sends control to the
                // fresh creation further down.
                bool created = false;
                // If DB already exists and has current schema version, skip physical creation
                if (File.Exists(dbPath))
                {
                    // Throws if the file cannot be opened or has no VERSION table; the outer catch
                    // then ends the work, so nothing is backed up or changed.
                    double currentVersion = GetCurrentDBSchemaVersion(dbPath);
                    // Compares with a tolerance because the value is parsed from text into a
                    // double.
                    if (Math.Abs(currentVersion - LatestSchemaVersion) < 0.00001)
                    {
                        created = true; // already at latest version
                    }
                    if (!created)
                    {
                        // Always take a backup BEFORE any schema modification (migration or recreation)
                        string backupPath = dbPath + BackupExtension;
                        try
                        {
                            if (File.Exists(backupPath))
                            {
                                File.Delete(backupPath);
                            }
                        }
                        catch (Exception backupEx)
                        {
                            Trace.WriteLine(string.Format("Warning: Could not delete existing backup '{0}': {1}", backupPath, backupEx.Message), logCategory);
                        }

                        // Overwrites any old backup; if this copy fails, the outer catch ends Main
                        // before the database is touched.
                        File.Copy(dbPath, backupPath, true);

						try
						{
							// For 0 this runs the full creation script and for 1.0 up to 4.0 an
							// upgrade; any other value leaves CodedScript without a script.
							ExecuteMigration (currentVersion);
							Trace.WriteLine ("LOGS.FDB schema migrated in place to latest version", logCategory);
							created = true;
						}
						catch (Exception ex)
						{
							Trace.WriteLine ("Migration failed: " + ex, logCategory);
							// Fallback: recreate the database from scratch
							try 
							{ 
								// Removes the file so the CreateDatabase call below starts from an
								// empty database; the .bak copy made above keeps the old data.
								File.Delete (dbPath); 
							} 
							catch (Exception delEx) 
							{
								Trace.WriteLine ("Warning: Could not delete original DB before fallback recreate: " + delEx.Message, logCategory);
							}
							FbConnection.CreateDatabase (GetConnectionString ());
							Trace.WriteLine ("Database Created without schema (fallback)", logCategory);
							CreateDBStructure (GetConnectionString ());
							Trace.WriteLine ("Schema added (fallback)", logCategory);
							created = true;
						}
                    }
                }
                // Reached when no database file existed at dbPath.
                if (!created)
                {
                    FbConnection.CreateDatabase(GetConnectionString());
                    Trace.WriteLine("Database Created without schema", logCategory);
                    CreateDBStructure(GetConnectionString());
                    Trace.WriteLine("Schema added", logCategory);
                }
            }
			catch (Exception e) 
			{
				Trace.WriteLine ("Exception - " + e.Message, logCategory);
			}
        }

        /// <summary>
        /// Runs CodedScript's full creation script against a database that already exists and is
        /// empty. Each statement is parsed on its own and appended to one batch, and the batch
        /// executes once.
        /// </summary>
        private static void CreateDBStructure(String connectionString)
        {
            using (FbConnection myConnection = new FbConnection(connectionString))
            {
                myConnection.Open();
                FbBatchExecution myScriptExec = new FbBatchExecution(myConnection);
                CodedScript codeScript = new CodedScript(0, "");
                foreach (String tempStr in codeScript.ScriptResults)
                {
                    // FirebirdClient 10 takes parsed statements (SqlStatements is gone)
                    FbScript script = new FbScript(tempStr);
                    script.Parse();
                    myScriptExec.AppendSqlStatements(script);
                }
                myScriptExec.Execute();
                myConnection.Close();
            }
        }
        

        /// <summary>
        /// Reads the VERSION row and turns a comma separator into a dot before parsing in the
        /// invariant culture, so "4,1" and "4.1" both give 4.1. A null result, such as when there
        /// is no row, converts to 0.
        /// </summary>
        private static double GetCurrentDBSchemaVersion(String dbPath)
        {
            double tmpDBSchemaVersion = 0;
            {
                using (FbConnection myConnection = new FbConnection(GetConnectionString()))
                {
                    using (FbCommand myCommand = new FbCommand("SELECT VERSION.DBVERSION FROM VERSION", myConnection))
                    {
                        myConnection.Open();
                        tmpDBSchemaVersion = Convert.ToDouble((myCommand.ExecuteScalar() as string)?.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                        myConnection.Close();
                        return tmpDBSchemaVersion;
                    }
                }
            }
        }

        /// <summary>
        /// Builds an embedded-server connection string for the static dbPath. With pooling off,
        /// closing a connection releases it instead of keeping it in a pool.
        /// </summary>
        private static String GetConnectionString()
        {
            return new FbConnectionStringBuilder
            {
                Database = dbPath,
                UserID = "SYSDBA",
                Password = "masterkey",
                ServerType = FbServerType.Embedded,
                Pooling = false
            }.ToString();
        }

        /// <summary>
        /// Uses the same batch approach as CreateDBStructure, but runs the script CodedScript picks
        /// for currentVersion against the existing file.
        /// </summary>
        private static void ExecuteMigration(double currentVersion)
        {
            using (FbConnection myConnection = new FbConnection(GetConnectionString()))
            {
                myConnection.Open();
                FbBatchExecution myScriptExec = new FbBatchExecution(myConnection);
                CodedScript codeScript = new CodedScript(currentVersion, dbPath);
                foreach (String tempStr in codeScript.ScriptResults)
                {
                    // FirebirdClient 10 takes parsed statements (SqlStatements is gone)
                    FbScript script = new FbScript(tempStr);
                    script.Parse();
                    myScriptExec.AppendSqlStatements(script);
                }
                myScriptExec.Execute();
                myConnection.Close();
            }
        }
    }
}

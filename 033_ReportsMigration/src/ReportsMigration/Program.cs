/*
 * Console entry point that chooses and runs one kind of report database merge. A hard-coded
 * program mode limits which merge routes are offered. The command-line arguments, or console
 * prompts when the arguments are not accepted, then settle a MergeType together with the database
 * paths or a SQL Server connection string. One IDbMerge implementation is built for that type, its
 * StartMerge does the migration, and the program waits for a key before exiting.
 */
using System;
using System.Data.SqlClient;
using System.Linq;

namespace ReportsMigration
{
    /// <summary>
    /// Selects which merge routes are offered; Main reads it to gate the help text, argument
    /// handling and prompts.
    /// </summary>
    public enum ProgramMode
    {
        FullVersion,
        AccessToAccessOnly,
        AccessToFirebirdOnly,
        SqlToSqlOnly
    }
    
    /// <summary>
    /// Values 1 and 2 are the same numbers the full-mode menu asks the user to type, so a validated
    /// choice is cast straight to this enum.
    /// </summary>
    public enum MergeType
    {
        AccessToAccess = 1,
        AccessToFirebird = 2,
        SqlToSql = 3
    }

    class Program
    {
        static void Main(string[] args)
        {
			// With the mode set to Access-to-Firebird, one argument is taken as the source path,
			// while zero or two arguments lead to a single source-path prompt. mt starts as
			// AccessToFirebird and keeps that value on both routes.
			ProgramMode Mode = ProgramMode.AccessToFirebirdOnly;
            MergeType mt = MergeType.AccessToFirebird;
            Console.Clear();
            Console.WriteLine("===============================================================================");
            Console.WriteLine("                   LANDETRO MailEssentials - Report Migration Tool                  ");
            Console.WriteLine("===============================================================================\n");
            Console.WriteLine("WARNING: This process may take anywhere between a few seconds to a number of");
            Console.WriteLine("         hours depending on system resources and mail flow.\n");
			
            string sourcedatabasePath = string.Empty;
            string destinationdatabasePath = string.Empty;
            string sqlConnString = string.Empty;
            bool argumentsAccepted = false;

            //check if Help (?) is requested
            if (args.Length == 1 && args[0].Equals("?"))
            {
                // A lone ? argument prints usage and returns before the one-argument branch runs,
                // so ? is never taken as a database path.
                if (Mode == ProgramMode.FullVersion)
                    Console.WriteLine("Usage:\n\n1) To merge 2 Microsoft Access databases in 1 database:\n   ReportsMigration.exe <path to source database> <path to destination database>\n\n2) To merge from Microsoft Access to Firebird:\n   ReportsMigrations.exe <path to source database>\n\nPress any key to exit.");
                else if (Mode == ProgramMode.AccessToAccessOnly)
                    Console.WriteLine("Usage:\n\nTo merge 2 Microsoft Access databases in 1 database:\n   ReportsMigration.exe <path to source database> <path to destination database>\n\nPress any key to exit.");
                else if (Mode == ProgramMode.AccessToFirebirdOnly)
                    Console.WriteLine("Usage:\n\nTo merge from Microsoft Access to Firebird:\n   ReportsMigrations.exe <path to source database>\n\nPress any key to exit.");

                Console.ReadKey();
                return;
            }
			
            //if 1 argument is specified
            if (args.Length == 1)
            {
                if (Mode == ProgramMode.AccessToFirebirdOnly || Mode == ProgramMode.FullVersion)
                {
                    sourcedatabasePath = args[0];
                    mt = MergeType.AccessToFirebird;
                    argumentsAccepted = true;
                }
            }
			
            //if 2 arguments are specified
            if (args.Length == 2)
            {
                //if command line arguments are accepted
                if (Mode == ProgramMode.AccessToAccessOnly || Mode == ProgramMode.FullVersion)
                {
                    sourcedatabasePath = args[0];
                    destinationdatabasePath = args[1];
                    mt = MergeType.AccessToAccess;
                    argumentsAccepted = true;
                }
            }

            // Reached when the argument count does not fit the mode, for example two arguments in
            // the Access-to-Firebird mode; the given arguments are then ignored and every value
            // comes from the console.
            if (!argumentsAccepted)
            {
                if (Mode == ProgramMode.SqlToSqlOnly)
                {
                    Console.Write("Please input Sql Server Path: ");
                    string dataSource = Console.ReadLine();
                    Console.Write("Please input Sql Server Database: ");
                    string catalog = Console.ReadLine();
                    Console.Write("Please input Sql Server Username: ");
                    string userId = Console.ReadLine();
                    Console.Write("Please input Sql Server Password: ");
                    string password = Console.ReadLine();

                    SqlConnectionStringBuilder connBuilder = new SqlConnectionStringBuilder();
                    // ReadLine returns null at end of input, so each answer falls back to an empty
                    // string; the builder then formats the values into a valid connection string.
                    connBuilder.DataSource = dataSource ?? string.Empty;
                    connBuilder.InitialCatalog = catalog ?? string.Empty;
                    connBuilder.IntegratedSecurity = false;
                    connBuilder.UserID = userId ?? string.Empty;
                    connBuilder.Password = password ?? string.Empty;
                    sqlConnString = connBuilder.ConnectionString;
                    mt = MergeType.SqlToSql;
                }
                else
                {
                    //if full version
                    if (Mode == ProgramMode.FullVersion)
                    {
                        Console.Write("1) Merge 2 Microsoft Access Databases\n2) Merge from Microsoft Access to Firebird\n\nYour choice: ");
                        int choice;
                        // Non-numeric input, or any number other than 1 or 2, ends the program; 3
                        // is rejected here even though it equals SqlToSql.
                        if (!int.TryParse(Console.ReadLine(), out choice) || (choice != (int)MergeType.AccessToAccess && choice != (int)MergeType.AccessToFirebird))
                        {
                            Console.WriteLine("Invalid choice.\n\nPress any key to exit.");
                            Console.ReadKey();
                            return;
                        }
                        mt = (MergeType)choice;
                    }

                    Console.Write("Please input source database path: ");
                    sourcedatabasePath = Console.ReadLine();

                    // The destination prompt is reached only when mt is AccessToAccess and the
                    // mode allows that route; otherwise the destination path stays empty.
                    if (mt == MergeType.AccessToAccess)
                    {
                        //if merging 2 Microsoft Access databases
                        if (Mode == ProgramMode.AccessToAccessOnly || Mode == ProgramMode.FullVersion)
                        {
                            Console.Write("Please input destination database path: ");
                            destinationdatabasePath = Console.ReadLine();
                        }
                    }
                }
            }

            // Exactly one merge implementation is chosen from mt, and the paths or connection
            // string are handed over exactly as typed.
            IDbMerge dbMerge;	
            //if User wants to merge 2 Access Database
            if (mt == MergeType.AccessToAccess)
            {
                dbMerge = new CAccessMerge(sourcedatabasePath, destinationdatabasePath);
            }
            else if (mt == MergeType.AccessToFirebird)
            {
                dbMerge = new CFirebirdMerge(sourcedatabasePath);
            }
            else
            {
                // Every type other than the two Access routes, which leaves only SqlToSql, gets
                // the SQL merge with the connection string built from the prompts.
                dbMerge = new CSqlMerge(sqlConnString); 
            }
			
            //start the merging
            Console.Clear();
            // The screen is cleared first so the merge output starts on an empty console; the
            // completion message is printed only after StartMerge returns.
            dbMerge.StartMerge();

            Console.WriteLine("\nMigration done.\n\nPress any key to exit.");
            Console.ReadKey();
        }
    }

    /// <summary>
    /// Contract shared by the merge classes: each is constructed with its source and target
    /// details, and StartMerge then performs the migration.
    /// </summary>
    public interface IDbMerge
    {
        void StartMerge();
    }
}

/*
 * Builds the ordered list of Firebird SQL statements that either create the LOGS database schema
 * from nothing or upgrade an older schema, chosen by the version number passed to the constructor.
 * The constructor fills the known version list and takes the latest version string from its last
 * entry. It then picks one script, which callers read through ScriptResults and run entry by
 * entry. NextVersion walks the same version list to find the version that follows a given one.
 */
using System;
using System.Collections;

namespace LogsFDBCreator
{
    public class CodedScript
    {
        /// <summary>
        /// Statements in execution order; stays null when the constructor's version matches none of
        /// its branches, for example 4.1 or 0.5.
        /// </summary>
        private ArrayList scriptResults;
        /// <summary>
        /// Known schema versions in ascending order; NextVersion depends on that order and the last
        /// entry is taken as the latest.
        /// </summary>
        private ArrayList dbVersions;

        public CodedScript(double currentVersion, String dbPath)
        {
            dbVersions = new ArrayList();
            dbVersions.Add(1.0);
            dbVersions.Add(1.1);
            dbVersions.Add(2.0);
            dbVersions.Add(3.0);
            dbVersions.Add(4.0);
            dbVersions.Add(4.1);
            // Formats the last entry with one decimal in the invariant culture, so 4.1 becomes
            // "4.1" whatever the machine's decimal separator; this string is what the scripts
            // write into VERSION.
            String latestVersion = Convert.ToDouble(dbVersions[dbVersions.Count - 1]).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
            // Zero stands for a database with no schema yet, so the full creation script is built.
            if (currentVersion == 0)
            {
                scriptResults = new ArrayList();
                CreateDatabase(latestVersion);
            }
            else if (currentVersion == 4.0)
            {
                // 4.0 is tested before the general range below, so it gets a plain ALTER without
                // the existence check.
                scriptResults = new ArrayList();
                scriptResults.Add("ALTER TABLE LOGS ADD DKIMSIGNED SMALLINT");
                scriptResults.Add("UPDATE VERSION SET VERSION.DBVERSION = '" + latestVersion + "';");
                scriptResults.Add("COMMIT WORK");
            }
            else if (currentVersion >= 1.0 && currentVersion < 4.1)
            {
                // Migrate from any older version (>=1.0) directly to latest (4.1).
                scriptResults = new ArrayList();
                // Add DKIMSIGNED column if missing (ignore duplicates)
                scriptResults.Add("SET TERM ^ ; /* Check if DKIMSIGNED column exists before adding */ " +
                    "EXECUTE BLOCK AS BEGIN" +
                    "  IF (NOT EXISTS(SELECT 1 FROM RDB$RELATION_FIELDS WHERE RDB$FIELD_NAME = 'DKIMSIGNED' AND RDB$RELATION_NAME = 'LOGS')) THEN" +
                    "    EXECUTE STATEMENT 'ALTER TABLE LOGS ADD DKIMSIGNED SMALLINT';" +
                    " END^");
                // The version row is written only after the column step, and the final COMMIT WORK
                // commits both.
                scriptResults.Add("UPDATE VERSION SET VERSION.DBVERSION = '" + latestVersion + "';");
                scriptResults.Add("COMMIT WORK");
            }
        }

        /// <summary>
        /// Appends the full schema for a new database: the ID generator, the LOGS table with
        /// DKIMSIGNED already included, the VERSION table seeded with latestVersion, and hourly and
        /// daily count tables keyed by their timestamp.
        /// </summary>
        private void CreateDatabase(String latestVersion)
        {
            scriptResults.Add("CREATE GENERATOR GEN_LOGS_ID");
            scriptResults.Add("SET GENERATOR GEN_LOGS_ID TO 1");
            scriptResults.Add(@"CREATE TABLE LOGS (
   ID				INTEGER NOT NULL,
    MESSAGEID		VARCHAR(500) CHARACTER SET UNICODE_FSS,
    SCANDATETIME	TIMESTAMP NOT NULL,
    RECEIVEDDATETIME TIMESTAMP NOT NULL,
    SENDER			VARCHAR(500) CHARACTER SET UNICODE_FSS NOT NULL,
    RECIPIENT		VARCHAR(500) CHARACTER SET UNICODE_FSS NOT NULL,
    SUBJECT			VARCHAR(500) CHARACTER SET UNICODE_FSS NOT NULL,
    SCANRESULT		INTEGER NOT NULL,
    SCANDIRECTION	INTEGER NOT NULL,
    SCANACTION	INTEGER,
    SCANACTIONCAT	INTEGER,
    SCANMODULE		INTEGER NOT NULL,
    GUID			VARCHAR(36),
    DKIMSIGNED		SMALLINT
)");

            scriptResults.Add(@"CREATE TABLE ""VERSION"" (
    DBVERSION  VARCHAR(10)
)");
            scriptResults.Add(@"CREATE TABLE ""HOUR_COUNT"" (""Hour"" timestamp NOT NULL, ""Legitimate_Count"" integer NOT NULL, ""Malware_Count"" integer NOT NULL, ""Content_Count"" integer NOT NULL, ""Spam_Count"" integer NOT NULL, ""Failed_Count"" integer NOT NULL,	CONSTRAINT ""PK_HOUR_COUNT"" PRIMARY KEY (""Hour""))");
            scriptResults.Add(@"CREATE TABLE ""DAY_COUNT"" (""Day"" timestamp NOT NULL, ""Legitimate_Count"" integer NOT NULL, ""Malware_Count"" integer NOT NULL, ""Content_Count"" integer NOT NULL, ""Spam_Count"" integer NOT NULL, ""Failed_Count"" integer NOT NULL, CONSTRAINT ""PK_DAY_COUNT"" PRIMARY KEY (""Day""))");
            scriptResults.Add("INSERT INTO \"VERSION\" (DBVERSION) VALUES ('" + latestVersion + "')");
            scriptResults.Add("COMMIT WORK");
            // The LOGS primary key and the GUID and scan-date indexes come after the commit, as
            // statements separate from the table creation.
            scriptResults.Add("ALTER TABLE LOGS ADD CONSTRAINT PK_LOGS PRIMARY KEY (ID)");
            scriptResults.Add("CREATE INDEX GUIDINDEX ON LOGS COMPUTED BY (GUID);");
            scriptResults.Add("CREATE DESCENDING INDEX SCANDATEINDEXDESC ON LOGS COMPUTED BY (SCANDATETIME);");
            scriptResults.Add("CREATE INDEX SCANDATEINDEX ON LOGS COMPUTED BY (SCANDATETIME);");
        }

        /// <summary>
        /// Returns in nextVersion the entry that follows currentVersion in dbVersions, using exact
        /// double equality. Example: 1.1 gives 2.0, and 0 gives 1.0 because previousVersion starts
        /// at 0. 4.1, or any value not in the list, leaves 0.
        /// </summary>
        public void NextVersion(double currentVersion, out double nextVersion)
        {
            nextVersion = 0;
            if (dbVersions != null)
            {
                double previousVersion = 0;
                foreach (double tempDouble in dbVersions)
                {
                    if (previousVersion == currentVersion)
                    {
                        nextVersion = tempDouble;
                        break;
                    }
                    previousVersion = tempDouble;
                }
            }
        }

        /// <summary>
        /// Null unless the constructor chose one of its branches.
        /// </summary>
        public ArrayList ScriptResults
        {
            get { return scriptResults; }
        }
    }
}

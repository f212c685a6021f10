/*
 * Installer custom actions that settle and apply the user mode of previously installed products.
 * DetermineUserModeState checks which legacy products exist, works out each product's mode from
 * session properties or its old user list database, and writes USERMODE, COPYUSERLISTDB and
 * UI.ASKFORUSERMODE back to the session. Upgrade reads paths and modes from its custom action data
 * and hands them to CUserModeUpgrade. Upgrade returns Success even when that reports false.
 */
using LANDETRO.Installer.Actions.Core;
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Data.OleDb;
using System.IO;

namespace LANDETRO.Installer.Actions
{
    public class UserModeUpgrade
    {
        /// <summary>
        /// Everything this action uses arrives through the CustomActionData keys MEPath, MEMode,
        /// MSECPath, MSECMode, MECPath and MECMode.
        /// </summary>
        [CustomAction("UserMode.Upgrade")]
        public static ActionResult Upgrade(Session session)
        {
            SetupLogger log = SetupLogger.CreateForSession(session, "UserModeUpgrade");
            log.Info(">>");

            var meFilePath = session.CustomActionData["MEPath"];
            // "ADO" in any case gives Mode.SMTP (2), matching the USERMODE "2" that
            // DetermineUserModeState sets for ADO. Any other text, including an empty one, gives
            // Mode.AD.
            var meUserMode = string.Equals(session.CustomActionData["MEMode"], "ADO", StringComparison.OrdinalIgnoreCase) ? Mode.SMTP : Mode.AD;
            log.Info(string.Format("Upgrade - MEPath = [{0}]", meFilePath));
            log.Info(string.Format("Upgrade - MEMode = [{0}]", meUserMode));

            var mscFilePath = session.CustomActionData["MSECPath"];
            var mscUserMode = string.Equals(session.CustomActionData["MSECMode"], "ADO", StringComparison.OrdinalIgnoreCase) ? Mode.SMTP : Mode.AD;
            log.Info(string.Format("Upgrade - MSecPath = [{0}]", mscFilePath));
            log.Info(string.Format("Upgrade - MSecMode = [{0}]", mscUserMode));

            var mecFilePath = session.CustomActionData["MECPath"];
            // Unlike the other two, MECMode is an integer: "1" gives Mode.AD and "2" gives
            // Mode.SMTP.
            var mecUserMode = (Mode)Convert.ToInt32(session.CustomActionData["MECMode"]);
            log.Info(string.Format("Upgrade - MECPath = [{0}]", mecFilePath));
            log.Info(string.Format("Upgrade - MECMode = [{0}]", mecUserMode));

            var umu = new CUserModeUpgrade(meFilePath, meUserMode, mscFilePath, mscUserMode, mecFilePath, mecUserMode, session);
            // The boolean result is only logged.
            var success = umu.Upgrade();

            log.Info("Upgrade - umu.Upgrade() returned " + success);
            log.Info("<<");

            return ActionResult.Success;
        }

        /// <summary>
        /// Handles three exclusive cases: ME only, MSC only, and both. When neither legacy product
        /// is found, no property is changed.
        /// </summary>
        [CustomAction("DetermineUserModeState")]
        public static ActionResult DetermineUserModeState(Session session)
        {
            /**
             * Determine the user mode based on 
             *  - the detected previous version
             *  - the database contents
             **/

            var meExists = ProductUpgradesHelper.CheckForLegacyMailEssentials(session);
            var mscExists = ProductUpgradesHelper.CheckForLegacyMailSecurity(session);

            if(meExists && !mscExists) // ME was installed is but MSC wasn't - only upgrade ME
            {
                var meUserMode = session["PM.USERMODE.MES"];
                var meOldUserListMdb = session["OLD_MES_USERLISTMDB"];

                // A blank PM.USERMODE.MES is inferred from the old user list database. An empty
                // usertable gives the non-ADO string and any rows give "ADO". A missing or unnamed
                // file also gives the non-ADO string. The inferred value is written back to the
                // session.
                if (string.IsNullOrWhiteSpace(meUserMode)) // try to determine from userlist.mdb file
                {
                    if (!string.IsNullOrWhiteSpace(meOldUserListMdb) && File.Exists(meOldUserListMdb))
                    {
                        var sql = string.Format("Provider=Microsoft.Jet.OleDB.4.0;Data Source={0}", meOldUserListMdb);
                        using (var conn = new OleDbConnection(sql))
                        {
                            conn.Open();
                            using (var cmd = conn.CreateCommand())
                            {
                                cmd.CommandText = "SELECT count(*) FROM [usertable]";
                                // For example, 3 rows in usertable yield "ADO", so below USERMODE
                                // becomes "2" and COPYUSERLISTDB "1".
                                var rowCount = (int)cmd.ExecuteScalar();
                                meUserMode = rowCount == 0 ? "GFIADCACHE" : "ADO";
                            }
                        }
                    }
                    else
                        meUserMode = "GFIADCACHE";

                    session["PM.USERMODE.MES"] = meUserMode;
                }

                if (!string.IsNullOrWhiteSpace(meUserMode))
                {
                    if (string.Equals(meUserMode, "ADO", StringComparison.OrdinalIgnoreCase))
                    {
                        // ADO maps to USERMODE 2 and also asks for the old user list database to
                        // be copied.
                        session["USERMODE"] = "2";
                        session["COPYUSERLISTDB"] = "1";
                    }
                    else
                        session["USERMODE"] = "1";

                    // A mode has been settled, so the user is not asked for one.
                    session["UI.ASKFORUSERMODE"] = "0";
                }
            }

            // Runs the same inference as the ME block, but on PM.USERMODE.MSC and
            // OLD_MSC_USERLISTMDB.
            if(!meExists)
            { 
                // MSC was installed but ME wasn't - only upgrade MSC
                if (mscExists)
                {
                    var mscUserMode = session["PM.USERMODE.MSC"];
                    var mscOldUserListMdb = session["OLD_MSC_USERLISTMDB"];

                    if (string.IsNullOrWhiteSpace(mscUserMode)) // try to determine from userlist.mdb file
                    {
                        if (!string.IsNullOrWhiteSpace(mscOldUserListMdb) && File.Exists(mscOldUserListMdb))
                        {
                            var sql = string.Format("Provider=Microsoft.Jet.OleDB.4.0;Data Source={0}", mscOldUserListMdb);
                            using (var conn = new OleDbConnection(sql))
                            {
                                conn.Open();
                                using (var cmd = conn.CreateCommand())
                                {
                                    cmd.CommandText = "SELECT count(*) FROM [usertable]";
                                    var rowCount = (int)cmd.ExecuteScalar();
                                    mscUserMode = rowCount == 0 ? "GFIADCACHE" : "ADO";
                                }
                            }
                        }
                        else
                            mscUserMode = "GFIADCACHE";

                        session["PM.USERMODE.MSC"] = mscUserMode;
                    }

                    if (!string.IsNullOrWhiteSpace(mscUserMode))
                    {
                        if (string.Equals(mscUserMode, "ADO", StringComparison.OrdinalIgnoreCase))
                        {
                            session["USERMODE"] = "2";
                            session["COPYUSERLISTDB"] = "1";
                        }
                        else
                            session["USERMODE"] = "1";

                        session["UI.ASKFORUSERMODE"] = "0";
                    }
                }
            }

            // When both products existed, each mode is inferred on its own as above. The shared
            // USERMODE is set only if the two agree, compared ignoring case.
            if (meExists) // both were installed
            {
                if (mscExists)
                {
                    var meUserMode = session["PM.USERMODE.MES"];
                    var meOldUserListMdb = session["OLD_MES_USERLISTMDB"];

                    var mscUserMode = session["PM.USERMODE.MSC"];
                    var mscOldUserListMdb = session["OLD_MSC_USERLISTMDB"];

                    if (string.IsNullOrWhiteSpace(meUserMode)) // try to determine from userlist.mdb file
                    {
                        if (!string.IsNullOrWhiteSpace(meOldUserListMdb) && File.Exists(meOldUserListMdb))
                        {
                            var sql = string.Format("Provider=Microsoft.Jet.OleDB.4.0;Data Source={0}", meOldUserListMdb);
                            using (var conn = new OleDbConnection(sql))
                            {
                                conn.Open();
                                using (var cmd = conn.CreateCommand())
                                {
                                    cmd.CommandText = "SELECT count(*) FROM [usertable]";
                                    var rowCount = (int)cmd.ExecuteScalar();
                                    meUserMode = rowCount == 0 ? "GFIADCACHE" : "ADO";
                                }
                            }
                        }
                        else
                            meUserMode = "GFIADCACHE";

                        session["PM.USERMODE.MES"] = meUserMode;
                    }

                    if (string.IsNullOrWhiteSpace(mscUserMode)) // try to determine from userlist.mdb file
                    {
                        if (!string.IsNullOrWhiteSpace(mscOldUserListMdb) && File.Exists(mscOldUserListMdb))
                        {
                            var sql = string.Format("Provider=Microsoft.Jet.OleDB.4.0;Data Source={0}", mscOldUserListMdb);
                            using (var conn = new OleDbConnection(sql))
                            {
                                conn.Open();
                                using (var cmd = conn.CreateCommand())
                                {
                                    cmd.CommandText = "SELECT count(*) FROM [usertable]";
                                    var rowCount = (int)cmd.ExecuteScalar();
                                    mscUserMode = rowCount == 0 ? "GFIADCACHE" : "ADO";
                                }
                            }
                        }
                        else
                            mscUserMode = "GFIADCACHE";

                        session["PM.USERMODE.MSC"] = mscUserMode;
                    }

                    // Differing modes, for example "ADO" for ME and the non-ADO string for MSC,
                    // leave USERMODE untouched and set UI.ASKFORUSERMODE to "1".
                    if (!string.IsNullOrWhiteSpace(meUserMode) && string.Equals(mscUserMode, meUserMode, StringComparison.OrdinalIgnoreCase))
                    {
                        if (string.Equals(meUserMode, "ADO", StringComparison.OrdinalIgnoreCase))
                        {
                            session["USERMODE"] = "2";
                            session["COPYUSERLISTDB"] = "1";
                        }
                        else
                            session["USERMODE"] = "1";

                        session["UI.ASKFORUSERMODE"] = "0";
                    }
                    else
                        session["UI.ASKFORUSERMODE"] = "1"; // user needs to select the user mode
                }
            }
            return ActionResult.Success;
        }
    }
}

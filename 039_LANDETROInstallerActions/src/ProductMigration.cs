/*
 * Detects older MSC and MES installs from installer properties, build numbers and the version row
 * in each product's config database. It then sets session properties that drive the rest of the
 * upgrade. DetermineProductMigration writes MSECISORWASINSTALLED and MESISORWASINSTALLED.
 * SetupProductMigrationChain later converts those to ints to pick a ProductMigrationMode and
 * invokes the other actions through session.DoAction with CustomActionData. Each name passed to
 * DoAction matches a CustomAction entry point here that hands the session to a migrator's
 * DoMigration. Unsupported products found during detection become temporary ListBox rows for a
 * dialog and stop migration from being flagged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;
using System.IO;
using System.Data.OleDb;
using LANDETRO.Installer.Actions.Core;
using System.Xml;
using LANDETRO.Installer.Actions.Migrators;

namespace LANDETRO.Installer.Actions
{
    /// <summary>
    /// Holds only static custom action entry points. Calls share no state except what they pass
    /// through session properties and custom action data.
    /// </summary>
    public class ProductMigration
    {
        #region Product detection

        /// <summary>
        /// Determines migration and sets custom action data.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult DetermineProductMigration(Session session)
        {
            SetupLogger log = SetupLogger.CreateForSession(session, "DetrmineMigration");

            // check if supported product was installed
            // products & their respective property names
            Dictionary<string, bool> UPGRADABLE_MSC_PRODUCTS = new Dictionary<string, bool>()
            {
                {"MSC08_INSTALLED", false},
                {"MSC09_INSTALLED", false},
                {"MSC10_INSTALLED", true},
                {"MSC11_INSTALLED", true},
            };

            // Same shape as the MSC table above: the key is the installer property to read, and
            // the value says whether that generation can be migrated. Only the later entries are
            // true.
            Dictionary<string, bool> UPGRADABLE_MES_PRODUCTS = new Dictionary<string, bool>()
            {
                {"MES08_INSTALLED", false},
                {"MES09_INSTALLED", false},
                {"MES10_INSTALLED", false},
                {"MES11_INSTALLED", false},
                {"MES12_INSTALLED", true},
                {"MES14_INSTALLED", true},
                {"MES15_INSTALLED", true},
            };

            // Names are looked up only for entries flagged false in the two tables above. Every
            // false key therefore needs a name here or the indexer throws KeyNotFoundException,
            // while true keys need none.
            Dictionary<string, string> ALL_PRODUCTS = new Dictionary<string, string>()
            {
                {"MES08_INSTALLED", "LANDETRO MailEssentials 8"},
                {"MES09_INSTALLED", "LANDETRO MailEssentials 9"},
                {"MES10_INSTALLED", "LANDETRO MailEssentials 10"},
                {"MES11_INSTALLED", "LANDETRO MailEssentials 11"},

                {"MSC09_INSTALLED", "LANDETRO MailSecurity 9"},
                {"MSC08_INSTALLED", "LANDETRO MailSecurity 8"},
            };

            // determine supported installers
            bool supportedMscDetected = false;
            // The four flags are independent. A family can end up both supported and unsupported
            // when the property and the build disagree, and the unsupported flags alone decide the
            // early exit further down.
            bool unsupportedMscDetected = false;
            bool supportedMesDetected = false;
            bool unsupportedMesDetected = false;

            // MSEC finds all supported/unsupported ones
            List<string> unsupportedProducts = new List<string>();
            string productName;
            // Stops at the first property it finds with a value, so at most one MSC product from
            // this table is recorded, whether supported or not.
            foreach (var prod in UPGRADABLE_MSC_PRODUCTS)
            {
                productName = session[prod.Key];
                if (string.IsNullOrEmpty(productName) == false)
                {
                    if (prod.Value)
                    {
                        log.Info("A supported build of MailSecurity detected (propname/prodid: {0}/{1})", prod.Key, productName);
                        supportedMscDetected = true;
                        break;
                    }
                    else
                    {
                        log.Info("An unsupported build of MailSecurity detected (propname/prodid: {0}/{1})", prod.Key, productName);
                        unsupportedMscDetected = true;
                        unsupportedProducts.Add(ALL_PRODUCTS[prod.Key]);
                        break;
                    }
                }
            }
            // msec with build
            if (!string.IsNullOrEmpty(session["MSC_BUILD"]))
            {
                string sZeBuild = session["MSC_BUILD"];
                sZeBuild = sZeBuild.Trim('#'); // installshield props start with # (unsupported 2008 versions will be started with #)
                // Trim('#') strips the marker from both ends, so '#20080615' gives 20080615, above
                // 20080614 and supported, while '#20080614' is unsupported. This runs even when
                // the loop already found a product, so it can set the opposite flag too.
                int iZeBuild = Convert.ToInt32(sZeBuild);
                if (iZeBuild > 20080614)
                {
                    log.Info("A supported build of MailSecurity detected (build: {0})", iZeBuild);
                    supportedMscDetected = true;
                }
                else
                {
                    // unsupported
                    log.Info("An unsupported build of MailSecurity detected (build: {0})", iZeBuild);
                    unsupportedMscDetected = true;
                    unsupportedProducts.Add(string.Format("LANDETRO MailSecurity (build: {0})", iZeBuild));
                }
            }

            // supports configdb detection
            string MSCCfgDBPath = session["MSC_AVAPICFGDBPATH"];
            // The db is read only when its path is set and the file exists. Its version string is
            // stored in AVAPICFG_VERSION whether or not it is needed for detection here.
            if (string.IsNullOrEmpty(MSCCfgDBPath) == false && File.Exists(MSCCfgDBPath))
            {
                log.Info("Opening EmailSecurity Config Db - {0}", MSCCfgDBPath);
                using (OleDbConnection connMSECDB = Db.OpenDatabaseConnection(MSCCfgDBPath))
                {
                    using (OleDbCommand cmd = connMSECDB.CreateCommand())
                    {
                        cmd.CommandText = "SELECT [version] FROM [tb_version_info] WHERE [id]='versioninfo'";
                        string sversion = (string)cmd.ExecuteScalar();
                        session["AVAPICFG_VERSION"] = sversion;

                        // The db version decides support only when neither the product properties
                        // nor the build gave an answer. For example, 20070511 counts as supported
                        // and 20070510 as unsupported.
                        if (!supportedMscDetected && !unsupportedMscDetected && !string.IsNullOrEmpty(sversion))
                        {
                            try
                            {
                                // A version that does not parse as an int is swallowed by the
                                // empty catch, leaving both MSC flags as they were.
                                int configDbDate = Convert.ToInt32(sversion);
                                if (configDbDate > 20070510)
                                {
                                    log.Info("EmailSecurity db version is within supported range ({0})", configDbDate);
                                    supportedMscDetected = true;
                                }
                                else
                                {
                                    log.Info("EmailSecurity db version is NOT WITHIN supported range ({0})", configDbDate);
                                    unsupportedMscDetected = true;
                                    unsupportedProducts.Add(string.Format("LANDETRO MailSecurity (unknown build/invalid configuration ({0}))", configDbDate));
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            else
            {
                log.Info("EmailSecurity Config Db does not exist - {0}", MSCCfgDBPath);
                // Without the config db the supported flag is cleared even if a property or build
                // set it, so an MSC migration needs the db file. The unsupported flag is left
                // unchanged.
                supportedMscDetected = false;
            }
            // set production migration flags

            // msec
            if (supportedMscDetected)
            {
                // Migration is flagged only if the old install directory still exists; this "1" is
                // what SetupProductMigrationChain reads to choose its mode.
                if (!string.IsNullOrEmpty(session["MSC_INSTALLPATH"]) && Directory.Exists(session["MSC_INSTALLPATH"]))
                {
                    log.Info("Migrating from an old MailSecurity installation");
                    session["MSECISORWASINSTALLED"] = "1";
                }
                else
                {
                    log.Info("MailSecurity install path not found, not upgrading");
                }
            }

            // mes
            foreach (var prod in UPGRADABLE_MES_PRODUCTS)
            {
                // Same first-match rule as the MSC loop: the first MES property with a value
                // decides, and the loop stops.
                productName = session[prod.Key];
                if (string.IsNullOrEmpty(session[prod.Key]) == false)
                {
                    if (prod.Value)
                    {
                        log.Info("Supported legacy MailEssentials detected (propname/prodid: {0}/{1})", prod.Key, productName);
                        supportedMesDetected = true;
                        break;
                    }
                    else
                    {
                        log.Info("Unsupported legacy MailEssentials detected (propname/prodid: {0}/{1})", prod.Key, productName);
                        unsupportedMesDetected = true;
                        unsupportedProducts.Add(ALL_PRODUCTS[prod.Key]);
                        break;
                    }
                }
            }

            // mes with build
            if (!string.IsNullOrEmpty(session["MES_BUILD"]))
            {
                // Substring(1) drops the first character whatever it is, so '#20060309' gives
                // 20060309, above 20060308 and supported, while '#20060308' is unsupported.
                int iZeBuild = Convert.ToInt32(session["MES_BUILD"].Substring(1));
                if (iZeBuild > 20060308)
                {
                    log.Info("Supported legacy MailEssentials detected (build: {0})", iZeBuild);
                    supportedMesDetected = true;
                }
                else
                {
                    // unsupported
                    log.Info("Unsupported legacy MailEssentials detected (build: {0})", iZeBuild);
                    unsupportedMesDetected = true;
                    unsupportedProducts.Add(string.Format("LANDETRO MailEssentials (build: {0})", iZeBuild));
                }
            }

            // take only the ones that supports antispamconfigdb
            // check if has antispamdbconfigdb
            string AntispamCfgDBPath = session["MES_CONFIGDBPATH"];
            // Mirrors the MSC db check but stores the version in ASCFGB_VERSION, which the
            // quarantine notification step below reads again.
            if (string.IsNullOrEmpty(AntispamCfgDBPath) == false && File.Exists(AntispamCfgDBPath))
            {
                log.Info("Opening Antispam Config Db - {0}", AntispamCfgDBPath);

                using (OleDbConnection connASCFGDB = Db.OpenDatabaseConnection(AntispamCfgDBPath))
                {
                    using (OleDbCommand cmd = connASCFGDB.CreateCommand())
                    {
                        cmd.CommandText = "SELECT [version] FROM [version_info] WHERE [id]=1";
                        string sversion = (string)cmd.ExecuteScalar();
                        session["ASCFGB_VERSION"] = sversion;

                        // Used only when neither properties nor build decided. The test here is
                        // >=, so 20050215 itself is supported and 20050214 is not.
                        if (!supportedMesDetected && !unsupportedMesDetected && !string.IsNullOrEmpty(sversion))
                        {
                            int configDbDate = Convert.ToInt32(sversion);
                            if (configDbDate >= 20050215)
                            {
                                log.Info("Antispam db version is within supported range ({0})", configDbDate);
                                supportedMesDetected = true;
                            }
                            else
                            {
                                log.Info("Antispam db version is NOT WITHIN supported range ({0})", configDbDate);
                                unsupportedMesDetected = true;
                                unsupportedProducts.Add(string.Format("LANDETRO MailEssentials (unknown build/invalid configuration ({0}))", configDbDate));
                            }
                        }
                    }
                }

            }
            else
            {
                log.Info("Antispam Config Db does not exist - {0}", AntispamCfgDBPath);
                // As with MSC, a missing db clears MES support regardless of what earlier sources
                // found.
                supportedMesDetected = false;
            }

            if (supportedMesDetected)
            {
                if (!string.IsNullOrEmpty(session["MES_INSTALLPATH"]) && Directory.Exists(session["MES_INSTALLPATH"]))
                {
                    log.Info("Migrating from an old MailEssentials version");
                    // Read back by SetupProductMigrationChain; it is set only when the old MES
                    // directory is still present.
                    session["MESISORWASINSTALLED"] = "1";
                }
                else
                {
                    log.Info("Old MailEssentials install path not found, not upgrading");
                }
            }

            // if there are any unsupported products installed, flag them for the Unsupported products dialog
            if (unsupportedMesDetected || unsupportedMscDetected)
            {
                // Any unsupported product ends detection here. The dialog flag and ListBox rows
                // are set, but the quarantine flags, migration flags and store paths below are
                // skipped. The ISORWASINSTALLED flags already set above stay in place.
                log.Info("Trying to upgrade from unsupported version(s), populating dialog");
                session["UNSUPPORTED_GFIPRODUCTSDETECTED"] = "1";
                // populate unsupported products dialog items
                PopulateUnsupportedProducts(unsupportedProducts, session);
                return ActionResult.Success;
            }

            // if MSEC build is <= 20090101, force quarcert update (need to update the cert to a stronger key,
            // previous one was not allowing smime encrypted messages smaller than 200 bytes)
            if (!string.IsNullOrEmpty(session["MSC_BUILD"]))
            {
                string sZeBuild = session["MSC_BUILD"];
                sZeBuild = sZeBuild.Trim('#'); // installshield props start with # (unsupported 2008 versions will be started with #)
                long lZeBuild;
                // Reaching here means MSC_BUILD, if set, was above 20080614. A build of 20090101
                // after trimming sets both flags, 20090102 does not, and a build that fails
                // long.TryParse sets neither.
                if (long.TryParse(sZeBuild, out lZeBuild) &&
                    lZeBuild <= 20090101)
                {
                    session["ASK_FOR_QUARUPDATE"] = "1";
                    session["QSSUPGRADENEED"] = "1";
                }
            }

            // if MES build is <= 20091123 (or config db <= 20091030), clear notification of quar locations
            if (!supportedMscDetected && supportedMesDetected)
            {
                // Applies only to an MES-only migration. MES_BUILD is preferred, and the db
                // version saved in ASCFGB_VERSION is the fallback when no build is known.
                if (!string.IsNullOrEmpty(session["MES_BUILD"]))
                {
                    string sZeBuild = session["MES_BUILD"];
                    // Here the build is trimmed of '#' rather than losing its first character.
                    // 20091123 sets NOTIFY_QUAR_LOCATIONS to 0, while 20091124 or an unparsable
                    // value leaves it alone.
                    sZeBuild = sZeBuild.Trim('#'); // installshield props start with # (unsupported 2008 versions will be started with #)
                    long lZeBuild;
                    if (long.TryParse(sZeBuild, out lZeBuild) &&
                        lZeBuild <= 20091123)
                    {
                        session["NOTIFY_QUAR_LOCATIONS"] = "0";
                    }
                }
                else if (!string.IsNullOrEmpty(session["ASCFGB_VERSION"]))
                {
                    string sConfigDbVersion = session["ASCFGB_VERSION"];
                    // With no build, the stored db version decides: 20091030 sets the flag to 0
                    // and 20091031 does not.
                    int configDbDate = Convert.ToInt32(sConfigDbVersion);
                    if (configDbDate <= 20091030)
                    {
                        session["NOTIFY_QUAR_LOCATIONS"] = "0";
                    }
                }
            }



            // check for presence of a supported LANDETRO product
            if (supportedMscDetected || supportedMesDetected)
            {
                // Reached only with no unsupported product and at least one supported family.
                session["PRODUCTMIGRATION"] = "1";
                session["DO_PRODUCTMIGRATION"] = "1";
                session["DO_PRODUCTMIGRATION2"] = "1";
            }
            else
            {
                // With nothing supported, the quarantine store properties below keep their
                // existing values.
                return ActionResult.Success;
            }

            // reuse the existing quarantine locations of the old installs

            // migrate mailsec
            if (!string.IsNullOrEmpty(session["MSC_INSTALLPATH"]))
            {
                // This runs whenever MSC_INSTALLPATH is set, even in an MES-only migration. The
                // old folder is reused only if it exists, and both the store and store-dir
                // properties get the same path.
                string quarpath = Path.Combine(session["MSC_INSTALLPATH"], "QuarStoreFB");
                if (Directory.Exists(quarpath))
                {
                    // mailsec quarstore
                    session["MALWARE_QUARSTORE"] = quarpath;
                    session["MALWARE_QUARSTOREDIR"] = quarpath;
                }
            }

            // migrate antispam
            if (!string.IsNullOrEmpty(session["MES_INSTALLPATH"]))
            {
                // Same as the MSC step, using the old MES install's Quarantine folder for both
                // antispam store properties.
                string quarpath = Path.Combine(session["MES_INSTALLPATH"], "Quarantine");
                if (Directory.Exists(quarpath))
                {
                    // antispam quarstore
                    session["ANTISPAM_QUARSTORE"] = quarpath;
                    session["ANTISPAM_QUARSTOREDIR"] = quarpath;
                }
            }

            log.Info("Doing product migration from old MES and/or MSEC and/or ZENVIVIO");

            // other db migration ops are contigent on install/upgrade and install path
            return ActionResult.Success;
        }

        /// <summary>
        /// Populates the list of products found in the UnsupportedProdsList dialog 
        /// </summary>
        /// <param name="unsupportedProductNames">Product names</param>
        /// <param name="session">The installation session</param>
        /// <returns></returns>
        public static ActionResult PopulateUnsupportedProducts(IList<string> unsupportedProductNames, Session session)
        {
            // Called directly by DetermineProductMigration rather than as an entry point. An empty
            // list only logs a note and adds no rows.
            if (unsupportedProductNames == null) { throw new ArgumentNullException("unsupportedProductNames"); }
            if (session == null) { throw new ArgumentNullException("session"); }
            session.Log("PopulateUnsupportedProducts: >>");
            View view = session.Database.OpenView("SELECT * FROM ListBox");
            view.Execute();
            int Order = 0;
            if (!unsupportedProductNames.Any())
            {
                session.Log("PopulateUnsupportedProducts: No products detected :(");
            }
            Record record;
            foreach (string prodName in unsupportedProductNames)
            {
                session.Log("PopulateUnsupportedProducts: Adding ({0})", prodName);
                // Fields are 1-based and follow the ListBox columns Property, Order, Value and
                // Text. Value and Text both hold the product name, and three products get orders
                // 1, 2 and 3.
                record = new Record(4); // column count
                record[1] = "UNSUPPORTED_PRODUCTS";
                record[2] = ++Order;
                record[3] = prodName;
                record[4] = prodName;
                // InsertTemporary adds the row only for the running session, without persisting it
                // to the package.
                view.Modify(ViewModifyMode.InsertTemporary, record);
                record.Close();
            }
            view.Close();
            session.Log("PopulateUnsupportedProducts: <<");
            return ActionResult.Success;
        }

        #endregion

        /// <summary>
        /// Sets up Pwlbl Db migration from the existing ControlLists.sdf
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult SetupMigratePwlblDb(Session session)
        {
            SetupLogger log = SetupLogger.CreateForSession(session, "SetupMigratePwlblDb");
            log.Info("SetupMigratePwlblDb() >>");
            // The ControlLists.sdf path is built from Antispam.Data.dir without checking that the
            // file exists and goes to MigratePwlblDb as its only custom action data entry.
            string DataDir = session["Antispam.Data.dir"];
            string oldPwordlessDb = Path.Combine(DataDir, "ControlLists.sdf");
            
            log.Info("Migration table structure in [{0}]", oldPwordlessDb);
            session.DoAction("MigratePwlblDb", new CustomActionData { { "ControlListDb", oldPwordlessDb } });

            log.Info("SetupMigratePwlblDb() <<");
            return ActionResult.Success;
        }

        /// <summary>
        /// Migrate the pwordlessdb
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult MigratePwlblDb(Session session)
        {
            // Reports Success once DoMigration returns without throwing.
            PwlblDbMigrator pwlblMigrator = new PwlblDbMigrator();
            pwlblMigrator.DoMigration(session);
            return ActionResult.Success;
        }

        /// <summary>
        /// Migrates WebUI db users
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult MigrateWebUiDbUsers(Session session)
        {
            // Invoked by SetupProductMigrationChain when the old quarantine site has no file-based
            // allow rules, with InstallDir, MSECDATADIR and UserMode in its data.
            WebUiDbUsersMigrator webUiDbUsersMigrator = new WebUiDbUsersMigrator();
            webUiDbUsersMigrator.DoMigration(session);
            return ActionResult.Success;
        }

        /// <summary>
        /// Migrates WebUI users.
        /// </summary>
        /// <remarks>
        /// This needs to happen before product migration, because the metabase will be populated 
        /// by new product installs in a new key.. need to be added at the end for user mode to be the same 
        /// as the old setting.
        /// </remarks>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult MigrateWebUiUsers(Session session)
        {
            // Invoked up to three times by SetupProductMigrationChain with different Path, RssMode
            // and MesMode values: admin site (0/0), RSS site (1/0) and quarantine site (0/1).
            WebUiUsersMigrator webUiUsersMigrator = new WebUiUsersMigrator();
            webUiUsersMigrator.DoMigration(session);
            return ActionResult.Success;
        }

        /// <summary>
        /// Backs up reports.mdb
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult RenameLegacyReportsDatabase(Session session)
        {
            // All inputs come from the custom action data keys ReportingPath and InstallDir rather
            // than from session properties.
            SetupLogger log = session.GetLogger("RenameLegacyReportsDb");
            try
            {
                CustomActionData data = session.CustomActionData;
                string oldDbPath = data["ReportingPath"];
                string newDbName;
                string dirParentPath;

                // Falls back to InstallDir\Data\reports.mdb when ReportingPath is empty or names
                // no existing file. In that case the backup keeps the base name 'reports'.
                if (string.IsNullOrEmpty(oldDbPath) || !File.Exists(oldDbPath))
                {
                    string installDir = data["InstallDir"];
                    oldDbPath = Path.Combine(installDir, "Data\\reports.mdb");
                    newDbName = "reports";
                    dirParentPath = Path.Combine(installDir, "Data");
                    log.Info("Reports.mdb path (*) -> {0}", oldDbPath);
                }
                else
                {
                    log.Info("Reports.mdb path -> {0}", oldDbPath);
                    newDbName = Path.GetFileNameWithoutExtension(oldDbPath);
                    // parent dir path
                    dirParentPath = Directory.GetParent(oldDbPath).FullName;
                }

                if (File.Exists(oldDbPath))
                {
                    // find distinct name
                    int suffixNum = 0;
                    // The time is taken once, so retries change only the numeric suffix.
                    DateTime timeNow = DateTime.Now;
                    string suffixTime;
                    string movedDbPath;
                    do
                    {
                        // Builds
                        // '<name>.<year><month><day><hour><minute><second><millisecond>.<suffix>.mdb'
                        // with no zero padding. If 'reports.<time>.0.mdb' exists, the next try is
                        // 'reports.<time>.1.mdb', and so on until a name is free.
                        suffixTime = string.Format("{8}.{0}{1}{2}{3}{4}{5}{6}.{7}.mdb",
                            timeNow.Year, timeNow.Month, timeNow.Day, timeNow.Hour, timeNow.Minute, timeNow.Second, timeNow.Millisecond,
                            suffixNum, newDbName);
                        suffixNum++;
                        movedDbPath = Path.Combine(dirParentPath, suffixTime);
                    }
                    while (File.Exists(movedDbPath));

                    log.Info("Moving to '{0}'", movedDbPath);
                    // The file is moved, not copied, so nothing remains at the old path
                    // afterwards.
                    File.Move(oldDbPath, movedDbPath);
                }
                else
                {
                    log.Warn("Reports.mdb not found, skipping move ...");
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from the move, is only logged. The action still
                // returns Success, so the install carries on.
                log.Error("Failure while moving reports db: {0}", ex);
            }
            return ActionResult.Success;
        }

        /// <summary>
        /// Migrates the reporting autopurge settings.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        [CustomAction("MigrateRepAutopurge")]
        public static ActionResult MigrateReportingAutopurge(Session session)
        {
            // Registered under the name MigrateRepAutopurge, which is the name
            // SetupProductMigrationChain passes to DoAction along with InstallDir.
            ReportingAutopurgeMigrator migrator = new ReportingAutopurgeMigrator();
            migrator.DoMigration(session);
            return ActionResult.Success;
        }

        /// <summary>
        /// Determines product migration
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult SetupProductMigrationChain(Session session)
        {
            #region Determine Product Migration Mode

            SetupLogger log = SetupLogger.CreateForSession(session, "SetupProductMigrationChain");
            // Both properties go through Convert.ChangeType, so they must hold numbers.
            // DetermineProductMigration sets each to "1" when an old install is found, and only 1
            // and 0 are matched below.
            int MSCIsUpgrade = (int)Convert.ChangeType(session["MSECISORWASINSTALLED"], typeof(int));
            int MESIsUpgrade = (int)Convert.ChangeType(session["MESISORWASINSTALLED"], typeof(int));

            // determine mode
            ProductMigrationMode Mode;
            // Any other combination, such as both 0, means no migration, and none of the later
            // actions is invoked.
            if (MSCIsUpgrade == 1 && MESIsUpgrade == 1) // both
            {
                Mode = ProductMigrationMode.MailEssentialsWithMailSecurity;
            }
            else if (MESIsUpgrade == 1 && // mes only
                     MSCIsUpgrade == 0)
            {
                Mode = ProductMigrationMode.MailEssentialsOnly;
            }
            else if (MESIsUpgrade == 0 && // mails only
                     MSCIsUpgrade == 1)
            {
                Mode = ProductMigrationMode.MailSecurityOnly;
            }
            else
            {
                log.Info("No ProductMigration detected ...");
                return ActionResult.Success;
            }
            log.Info("Product Migration mode [{0}]", Mode);

            #endregion

            // sequence custom actions
            string OldMscWebconfig = session["OLD_MSC_WEBCONFIG"];
            string OldMscRssWebconfig = session["OLD_MSC_RSSWEBCONFIG"];
            string OldMesQuarwebconfig = session["OLD_MES_QUARWEBCONFIG"];
            string MSECDataDir = session["MSEC.DataDir"];
            string UserMode = session["USERMODE"];
            log.Info("Setting up migration of WebUI users ...");
            // Admin and RSS site users are migrated only for an MSC upgrade, and only from config
            // files that still exist. Each site gets its own MigrateWebUiUsers call with its own
            // data.
            if (MSCIsUpgrade == 1)
            {
                // ok webuiusers migration can be done now

                if (!String.IsNullOrEmpty(OldMscWebconfig) &&
                    File.Exists(OldMscWebconfig))
                {
                    CustomActionData caMigrateWUA = new CustomActionData();
                    caMigrateWUA["MSECDATADIR"] = MSECDataDir;
                    caMigrateWUA["Path"] = OldMscWebconfig;
                    caMigrateWUA["UserMode"] = UserMode;
                    caMigrateWUA["RssMode"] = "0";
                    caMigrateWUA["MesMode"] = "0";
                    log.Info("Migrating Admin Website Users");
                    session.DoAction("MigrateWebUiUsers", caMigrateWUA);
                }
                if (!String.IsNullOrEmpty(OldMscRssWebconfig) &&
                    File.Exists(OldMscRssWebconfig))
                {
                    CustomActionData caMigrateRSS = new CustomActionData();
                    caMigrateRSS["MSECDATADIR"] = MSECDataDir;
                    caMigrateRSS["Path"] = OldMscRssWebconfig;
                    caMigrateRSS["UserMode"] = UserMode;
                    caMigrateRSS["RssMode"] = "1";
                    caMigrateRSS["MesMode"] = "0";
                    log.Info("Migrating RSS Website Users");
                    session.DoAction("MigrateWebUiUsers", caMigrateRSS);
                }
            }

            // check if there's any file-based auth section first, if there is,
            // read users from them, otherwise, if there are any MES administrators,
            // fetch them from the db
            if (!String.IsNullOrEmpty(OldMesQuarwebconfig) && MESIsUpgrade == 1)
            {
                // Defaults to the db route, so a set path whose file is missing still migrates
                // admins from the db.
                bool UseDbAuthorization = true;
                if (File.Exists(OldMesQuarwebconfig))
                {
                    XmlDocument quarWebconfig = new XmlDocument();
                    // A null resolver keeps Load from fetching external DTDs or entities
                    // referenced by the old config.
                    quarWebconfig.XmlResolver = null;
                    quarWebconfig.Load(OldMesQuarwebconfig);
                    // Looks for allow rules under the location element for default.aspx. Any match
                    // means users are listed in the file, so the file route is used.
                    XmlNodeList userNodes = quarWebconfig.SelectNodes("configuration/location[@path=\"default.aspx\"]/system.web/authorization/allow");
                    UseDbAuthorization = (userNodes == null || userNodes.Count == 0);
                }

                if (UseDbAuthorization)
                {
                    CustomActionData caMigrateWDU = new CustomActionData();
                    caMigrateWDU["InstallDir"] = session["MEC.InstallRoot"];
                    caMigrateWDU["MSECDATADIR"] = MSECDataDir;
                    caMigrateWDU["UserMode"] = UserMode;
                    log.Info("Migrating Antispam Quarantine Admins (DB)");
                    session.DoAction("MigrateWebUiDbUsers", caMigrateWDU);
                }
                else
                {
                    CustomActionData caMigrateWU = new CustomActionData();
                    caMigrateWU["MSECDATADIR"] = MSECDataDir;
                    caMigrateWU["Path"] = session["OLD_MES_QUARWEBCONFIG"];
                    caMigrateWU["UserMode"] = UserMode;
                    caMigrateWU["RssMode"] = "0";
                    caMigrateWU["MesMode"] = "1";
                    log.Info("Migrating Antispam Quarantine Admins");
                    session.DoAction("MigrateWebUiUsers", caMigrateWU);
                }
            }

            // only mes option here
            if (MESIsUpgrade == 1)
            {
                log.Info("Migrating Reporting Autopurge Settings");

                // Autopurge migration runs only for MES upgrades, after the user migrations.
                CustomActionData reportingAutopurgeMigrator = new CustomActionData();
                reportingAutopurgeMigrator["InstallDir"] = session["MEC.InstallRoot"];
                session.DoAction("MigrateRepAutopurge", reportingAutopurgeMigrator);
            }

            CustomActionData caMigrateSettings = new CustomActionData();
            caMigrateSettings["installdir"] = session["MEC.InstallRoot"];
            // Mode is passed as the enum's integer value in text. The proxy and greylist steps run
            // in all three modes that reach this point.
            caMigrateSettings["mode"] = ((int)Mode).ToString();
            session.DoAction("MigrateProxySettings", caMigrateSettings);

            // not supported by mailsecurity
            CustomActionData caMigrateGreylist = new CustomActionData();
            caMigrateGreylist["InstallDir"] = session["MEC.InstallRoot"];
            caMigrateGreylist["MESInstallDir"] = session["MES_INSTALLPATH"];
            // MES_INSTALLPATH is passed even in an MSC-only migration, where it may be empty.
            session.DoAction("MigrateGreylistDbLogs", caMigrateGreylist);
            

            return ActionResult.Success;
        }

        /// <summary>
        /// Migrates Proxy settings
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult MigrateProxySettings(Session session)
        {
            // Like the other wrappers, this reports Success once DoMigration returns without
            // throwing.
            ProxySettingsMigrator migrator = new ProxySettingsMigrator();
            migrator.DoMigration(session);
            return ActionResult.Success;
        }

        /// <summary>
        /// Migrates Greylist database log files
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        [CustomAction("MigrateGreylistDbLogs")]
        public static ActionResult MigrateGreylistDb(Session session)
        {
            // Exposed under the name MigrateGreylistDbLogs, which is what
            // SetupProductMigrationChain passes to DoAction along with InstallDir and
            // MESInstallDir.
            GreylistDbMigrator migrator = new GreylistDbMigrator();
            migrator.DoMigration(session);
            return ActionResult.Success;
        }
    }
}

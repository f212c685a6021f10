/*
 * Custom actions that prepare installer properties, registry values and data when an earlier
 * install is being upgraded or migrated. DetermineUpgrade derives ISUPGRADE, ISMAJORUPGRADE and a
 * cleaned OLD_MEC_BUILD from properties filled by earlier searches. GetQSSStorePath reads
 * ISUPGRADE, so it must run after DetermineUpgrade. It then locates the quarantine store path,
 * from product.config or a folder fallback, and publishes it as QSS_STORE_PATH and
 * QSS_STORE_PATH_ROOT. The other actions strip '#' prefixes from greylist properties, zero two
 * flags under three 32-bit registry keys, number rows in a configuration table and uninstall one
 * fixed product code.
 */
using System;
using System.Collections.Generic;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using MailEssentials.Utilities.Collections;
using System.Data.OleDb;
using LANDETRO.Installer.Actions.Core;
using System.Xml;
using System.IO;

namespace LANDETRO.Installer.Actions
{
    public class ProductUpgrades
    {
        /// <summary>
        /// Registry search results for DWORD values arrive as '#' followed by the number, such as
        /// "#30". This action turns them back into plain numbers like "30".
        /// </summary>
        [CustomAction("FixGreylistCustomReg")]
        public static ActionResult FixGreylistCustomRegistryValues(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            var greylistCustomInstallProps = new List<string>
            {
                "GREYLIST_BLOCKPERIOD",
                "GREYLIST_PASSPERIOD",
                "GREYLIST_MAINTENANCEPERIOD",
                "GREYLIST_MAINTINTERVAL",
                "GREYLIST_AUTHMAINTINTERVAL"
            };

            foreach (var glkey in greylistCustomInstallProps)
            {
                string v = session[glkey];
                // Trim('#') removes every leading and trailing '#', so "##5#" becomes "5". Blank
                // values and values not starting with '#' are written back unchanged.
                if (!string.IsNullOrWhiteSpace(v) && v[0]=='#')
                {
                    v = v.Trim('#');
                }
                session[glkey] = v;
            }

            return ActionResult.Success;
        }

        [CustomAction("ProductUpgrades.HideMESUninstallReason")]
        public static ActionResult HackMES15InstallHideUninstallReason(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }
            var log = SetupLogger.CreateForSession(session, "HideUninstallReason");

            // Opening the 32-bit view means that on 64-bit Windows the keys are read and written
            // under the WOW6432Node branch.
            var reg32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            var regKeys = new List<string> 
            { 
                @"SOFTWARE\LANDETRO\ME14\Config",
                @"SOFTWARE\LANDETRO\ME15\Config",
                @"SOFTWARE\LANDETRO\ME12\Config",
            };
            foreach (var r in regKeys)
            {
                // CreateSubKey creates a missing key, so both flags are set to 0 under all three
                // paths even if some were never present before.
                var key = reg32.CreateSubKey(r);
                if (key != null)
                {
                    log.Info("Setting StatusNotifications and AdvancedRequests flags for [{0}]", r);
                    key.SetValue("StatusNotifications", 0);
                    key.SetValue("AdvancedRequests", 0);
                    key.Close();
                }
            }
            reg32.Close();
            return ActionResult.Success;
        }

        [CustomAction("ProductUpgrades.GetQSSStorePath")]
        public static ActionResult GetQSSStorePath(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }
            var log = SetupLogger.CreateForSession(session, "GetQSSPath");

            var mscInstallPath = session["MSC_INSTALLPATH"];
            var mecInstallPath = session["MEC_INSTALLPATH"];
            // not an upgrade
            if (string.IsNullOrWhiteSpace(mscInstallPath) && string.IsNullOrWhiteSpace(mecInstallPath))
            {
                log.Info("Not an upgrade/product migration");
                return ActionResult.Success;
            }

            string baseInstallPath;

            // for product migration scenarios MSC_INSTALLPATH is always set
            if (session["DO_PRODUCTMIGRATION"] == "1")
            {
                baseInstallPath = mscInstallPath;
            }
            else if (session["ISUPGRADE"] == "1")
            {
                int majorVersion;
                // The '#' from the registry search is trimmed before parsing. An unset property
                // yields an empty string, which fails to parse and ends the action with Success
                // and no store path.
                if (!int.TryParse(session["OLD_MEC_MAJORVER"].Trim('#'), out majorVersion))
                {
                    log.Error("Cannot determine majorversion, treating this as a non upgrade");
                    return ActionResult.Success;
                }
                int minorVersion;
                if (!int.TryParse(session["OLD_MEC_MINORVER"].Trim('#'), out minorVersion))
                {
                    log.Info("Cannot determine minorversion");
                    minorVersion = 0;
                }
                // Major and minor are folded into one number. Version 17.5 gives 1705, which is
                // below 1800, so "EmailSecurity" is used; 18.0 gives 1800 and selects "Backend". A
                // minor version that cannot be parsed counts as 0.
                var vernum = majorVersion*100 + minorVersion;
                baseInstallPath = Path.Combine(mecInstallPath, (vernum < 1800) ? "EmailSecurity" : "Backend");
            }
            else
            {
                log.Info("Not an upgrade/product migration");
                return ActionResult.Success;
            }

            var productConfigFilepath = Path.Combine(baseInstallPath, @"Data\product.config");
            // product.config not found, build the store path from the install path
            if (!File.Exists(productConfigFilepath))
            {
                log.Info("Product.config not found, building the QuarStoreFB path from registry");
                string qssPath = Path.Combine(baseInstallPath, "QuarStoreFB");
                // The properties are set only when the folder exists. Otherwise they stay unset
                // and the action still succeeds.
                if (Directory.Exists(qssPath))
                {
                    session["QSS_STORE_PATH"] = qssPath;
                    // The root is the parent folder, so "D:\X\QuarStoreFB" gives "D:\X".
                    session["QSS_STORE_PATH_ROOT"] = Path.GetDirectoryName(qssPath);
                }
                else
                {
                    log.Info("QuarStoreFB folder not found");
                }
                return ActionResult.Success;
            }

            var productConfig = new XmlDocument();
            productConfig.Load(productConfigFilepath);
            // The XPath is relative to the document node, so appSettings must be the root element
            // of product.config for either lookup to match.
            var qsNode = (XmlElement)productConfig.SelectSingleNode("appSettings/add[@key='QuarStorePath']");

            // Should never hit this
            if (qsNode == null)
            {
                session.Log("GetQSSStorePath: QuarStorePath key not found, falling back on defaults");
                var productPathNode = (XmlElement)productConfig.SelectSingleNode("appSettings/add[@key='ProductPath']");
                if (productPathNode == null)
                {
                    session.Log("GetQSSStorePath: Could not get product path");
                    return ActionResult.Success;
                }

                if (!productPathNode.HasAttribute("value"))
                {
                    session.Log("GetQSSStorePath: Could not get product path (no val)");
                    return ActionResult.Success;
                }

                var prodpath = productPathNode.Attributes["value"].Value;
                // The fallback path is the product path plus "QuarStoreFB", used only when that
                // folder exists.
                baseInstallPath = Path.Combine(prodpath, "QuarStoreFB");

                // upgrading for an MSEC build that does not use Firebird quarantine
                if (!Directory.Exists(baseInstallPath))
                {
                    log.Info("Migrating from a version of MSEC that does not use Firebird quarantine");
                    return ActionResult.Success;
                }
            }
            else
            {
                if (!qsNode.HasAttribute("value"))
                {
                    return ActionResult.Success;
                }

                // An explicit QuarStorePath is taken as is, without checking that the folder
                // exists.
                baseInstallPath = qsNode.Attributes["value"].Value;
            }

            session["QSS_STORE_PATH"] = baseInstallPath;
            session["QSS_STORE_PATH_ROOT"] = Path.GetDirectoryName(baseInstallPath);

            return ActionResult.Success;
        }

        [CustomAction("DetermineUpgrade")]
        public static ActionResult DetermineUpgrade(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            var mecompleteInstalled = session["MECOMPLETE_INSTALLED"];
            var oldInstallPath = session["MEC_INSTALLPATH"];

            // Both properties blank means neither detection method found an earlier install, so no
            // property is changed.
            if (string.IsNullOrWhiteSpace(oldInstallPath) &&
                string.IsNullOrWhiteSpace(mecompleteInstalled))
            {
                session.Log("DetermineUpgrade: Not an upgrade from ME2012 or later");
                return ActionResult.Success;
            }

            var detectedOldInstall = false;
            // Both detection routes set the same flag; they differ only in the logged message.
            if (!string.IsNullOrWhiteSpace(mecompleteInstalled))
            {
                session.Log("DetermineUpgrade: MailEssentials detected (via FindRelatedProducts)");
                session["ISUPGRADE"] = "1";
                detectedOldInstall = true;
            }
            else if (!string.IsNullOrWhiteSpace(oldInstallPath))
            {
                session.Log("DetermineUpgrade: MailEssentials detected (via AppSearch)");
                session["ISUPGRADE"] = "1";
                detectedOldInstall = true;
            }

            if (!string.IsNullOrWhiteSpace(session["OLD_MEC_BUILD"]))
            {
                var oldMecBuild = session["OLD_MEC_BUILD"];
                // The build property is rewritten without its '#' markers so later actions can use
                // it as plain text.
                oldMecBuild = oldMecBuild.Trim('#');
                session["OLD_MEC_BUILD"] = oldMecBuild;
            }

            if (!detectedOldInstall)
            {
                return ActionResult.Success;
            }

            var oldMajorVersion = session["OLD_MEC_MAJORVER"];
            
            if (!string.IsNullOrWhiteSpace(oldMajorVersion))
            {
                try
                {
                    // Substring(1) drops the first character, turning "#15" into "15".
                    oldMajorVersion = oldMajorVersion.Substring(1);
                    int oldMVer;
                    int newMVer;
                    // A major upgrade is flagged when either version fails to parse or the old one
                    // is lower. Old "#14" with MAJORVER "15" gives 14 < 15 and sets "1". Equal
                    // versions leave the flag unset.
                    if (!int.TryParse(oldMajorVersion, out oldMVer) || 
                        !int.TryParse(session["MAJORVER"], out newMVer) ||
                        (oldMVer < newMVer))
                    {
                        session["ISMAJORUPGRADE"] = "1";
                    }
                }
                catch
                {
                    session["ISMAJORUPGRADE"] = "1";
                }
            }

            return ActionResult.Success;
        }

        [CustomAction("PopulateSubjectOperand")]
        public static ActionResult PopulateSubjectOperand(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }
            
            var customActionData = session.CustomActionData;
            var log = SetupLogger.CreateForSession(session, "PopulateSubjectOperand");
            var targetDir = customActionData["InstallDir"];

            // The configuration object is disposed when the block ends, including when the update
            // fails.
            using (var config = Db.OpenConfiguration(session, targetDir))
            {
                var dbQueries = config.GetMalwareConfDb();
                
                try
                {
                    // Any database error is logged, and the action still reports Success.
                    GetDistinctRules(dbQueries, log);
                }
                catch (Exception ex)
                {

                    log.Error("Could not Populate Subject Operand ({0})", ex.ToString());
                }
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// For each parent_id that has rows with a null operand, renumbers every row of that parent
        /// as 0, 1, 2, ... in the order the reader returns them, including rows that already had an
        /// operand. OleDb binds the '?' markers by position, so the order of AddWithValue calls is
        /// what matters, not the parameter names.
        /// </summary>
        private static void GetDistinctRules(OleDbConnection connection, SetupLogger log)
        {
            using (var com = connection.CreateCommand())
            {
                log.Info("Populating Subject Operand");
                com.CommandText = "SELECT DISTINCT [parent_id] FROM [tb_contcheck_subject_list] WHERE [operand] is null";
                using (var dr = com.ExecuteReader())
                {
                    while (dr != null && dr.Read())
                    {
                        var ruleId = (string)dr["parent_id"];
                        int count = 0;
                        using (var comRules = connection.CreateCommand())
                        {

                            comRules.CommandText = "SELECT [Id] FROM [tb_contcheck_subject_list] WHERE [parent_id] = ?";
                            comRules.Parameters.AddWithValue("@parentId", ruleId);
                            using (var dr2 = comRules.ExecuteReader())
                            {

                                while (dr2 != null && dr2.Read())
                                {
                                    // For a parent whose rows have ids 7, 9 and 12, the operands
                                    // become 0, 1 and 2 respectively.
                                    var id = (int)dr2["id"];
                                    using (var comUpdate = connection.CreateCommand())
                                    {
                                        comUpdate.CommandText = "UPDATE [tb_contcheck_subject_list] SET [operand] = ? WHERE [id] = ?";
                                        comUpdate.Parameters.AddWithValue("@operand", count);
                                        comUpdate.Parameters.AddWithValue("@id", id);
                                        comUpdate.ExecuteNonQuery();
                                    }
                                    // The counter restarts at 0 for each parent because it is
                                    // declared inside the outer loop.
                                    count++;
                                }
                            }
                        }
                    }
                }
            }
        }

        [CustomAction("RemoveExistingProductsEx")]
        public static ActionResult RemoveExistingProductsEx(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            var log = session.GetLogger("RemoveExistingProductsEx");
            var guids = new List<string>
            {
                "{7271E994-8271-4A99-84DB-CFA6060132E3}"
            };
            log.Info("Starting removal of products");
            guids.ForEach(productCode =>
                {
                    var transFilePath = string.Format("mes_install.repex.{0}.log", productCode);
                    transFilePath = Path.Combine(Path.GetTempPath(), transFilePath);
                    log.Info("Removing '{0}' (log file: {1})", productCode, transFilePath);
                    // ConfigureProduct with InstallState.Absent uninstalls the product and passes
                    // the property string to that uninstall. An error from the call escapes the
                    // action as an exception.
                    Microsoft.Deployment.WindowsInstaller.Installer.ConfigureProduct(productCode, 0, InstallState.Absent, "GFISETUPUPGRADE=1");
                });
            log.Info("Products removoved successfully");
            return ActionResult.Success;
        }
    }
}

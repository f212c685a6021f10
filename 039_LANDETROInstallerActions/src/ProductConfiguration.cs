/*
 * Windows Installer custom actions that carry the product's configuration through install, upgrade
 * and migration, and adjust a few single settings along the way. The main path has two phases.
 * LoadConfigurationData reads the earlier configuration into session properties and copies
 * settings files into hidden temp files. SetupUpdateConfigurationData packs those properties into
 * CustomActionData and schedules UpdateConfigurationData, which writes the values into the new
 * configuration, copies each staged file back and then deletes its temp copy.
 * PrepareProductConfigFiles likewise turns table rows into DeferredSetProdConfigValue calls, one
 * appSettings key each, while the other actions update OLE DB configuration tables, read database
 * versions, manage the certificate and switch on debug logging; state moves between actions
 * through session properties, CustomActionData and files on disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Deployment.WindowsInstaller;
using System.Data.SqlClient;
using System.IO;
using System.Security;
using System.Xml;
using System.ServiceProcess;
using System.Data.OleDb;
using System.Threading;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using LANDETRO.Installer.Actions.Core;
using System.Xml.Linq;
using Microsoft.Win32;
using Common;
using FileAttributes = System.IO.FileAttributes;

namespace LANDETRO.Installer.Actions
{
    /// <summary>
    /// Handles product configuration operations for MailEssentials.
    /// This class provides custom actions for managing certificates, database configurations,
    /// configuration files, and migrating settings between versions.
    /// </summary>
    public class ProductConfiguration
    {
        /// <summary>
        /// Generates a new unique identifier (GUID) and stores it in the MSI session.
        /// This GUID is used to uniquely identify the product installation.
        /// </summary>
        /// <param name="session">The Windows Installer session object.</param>
        /// <returns>Success result.</returns>
        [CustomAction]
        public static ActionResult GenerateNewGuid(Session session)
        {
            // A new value is generated on every run, so any value the property already held in
            // this session is replaced rather than reused.
            Guid guid = Guid.NewGuid();

            // The "D" format is 32 hex digits in hyphenated groups of 8-4-4-4-12 with no braces,
            // 36 characters in all.
            session["LANDETRO_UNIQUEID"] = guid.ToString("D");

            return ActionResult.Success;
        }

        /// <summary>
        /// Unregister the VSAPI known as VirusScan
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction("UnregVSAPI" /*Do not localize*/)]
        public static ActionResult VSApiUnregistration(Session session)
        {
            SetupLogger logger = SetupLogger.CreateForSession(session, "VSApiUnregistration");
            logger.Info("yep2");
            // RegistryView.Default follows the bitness of the running process, so a 32-bit host on
            // 64-bit Windows sees the redirected 32-bit view of the machine hive.
            RegistryKey localMachine =
                           RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                                                    RegistryView.Default);
            try
            {
                logger.Info("Opening MSEXCHANGEIS registry key ...");
                // Write access is requested because DeleteSubKey below needs it. If the service
                // key does not exist, OpenSubKey returns null, the next call throws, and the
                // exception ends up in the catch block.
                using (RegistryKey exIsKey = localMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\MSExchangeIS", true /* writing */))
                {

                    // removing VSAPI2 registration under MsExchangeIS
                    logger.Info("Removing VSAPI registration key ...");
                    // Passing false for throwOnMissingSubKey makes an absent subkey a no-op.
                    // DeleteSubKey still throws if the subkey has subkeys of its own, which is
                    // then only logged.
                    exIsKey.DeleteSubKey("VirusScan", false);
                    logger.Info("Removing VSAPI registration key ... done");
                }

            }
            catch (Exception ex)
            {
                // Every exception is logged and swallowed here.
                logger.Error("Exception while changing VSAPI state [{0}]", ex);
            }

            // Success is returned whether or not the subkey was removed, so this step cannot stop
            // the installation.
            return ActionResult.Success;
        }

        /// <summary>
        /// Details a better URL to be saved at the back end, so quarantine users can navigate properly 
        /// (issue exists if they have different port or use HTTPS)
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction("ProdConf.SetASQuarURL" /*Do not localize*/)]
        public static ActionResult SetASQuarURL(Session session)
        {
            SetupLogger logger = SetupLogger.CreateForSession(session, "SetAntispamQuarUrl");

            // All three inputs come from CustomActionData, so the values must be packed into the
            // action's data by whatever schedules it; session properties are not read here.
            string websiteAddress = session.CustomActionData["ASWebsiteAddress"];
            string virtualDir = session.CustomActionData["ASVirtualDir"];
            string antispamPath = session.CustomActionData["ASPath"];

            if (!websiteAddress.EndsWith("/"))
                websiteAddress += '/';

            // The logged values show the address after the trailing slash was added, so the log
            // shows the exact prefix stored below.
            logger.Info("WEBSITEADDRESS[{0}],VIRTUALDIR[{1}],MEPATH[{2}]", websiteAddress, virtualDir, antispamPath);

            // Three attempts with a two-second pause between them, so the worst case adds about
            // four seconds of sleeping plus the time of each failed connection.
            const int MaxAttempts = 3;
            for (int attempt = 1; attempt <= MaxAttempts; attempt++)
            {
                try
                {
                    // The connection and command are disposed at the end of each attempt, so a
                    // retry always opens a fresh connection rather than reusing a broken one.
                    using (OleDbConnection connection = Db.OpenAntispamConfigurationDb(antispamPath))
                    using (OleDbCommand command = connection.CreateCommand())
                    {
                        // There is no WHERE clause, so every row of the quarantine table receives
                        // the same URL and directory name. OLE DB binds the ? markers by position,
                        // so the parameter names are ignored and the Add calls must stay in the
                        // same order as the markers.
                        command.CommandText = "UPDATE [quarantine] SET [quarurl]=?, [virtualdirname]=?;";
                        command.Parameters.Add("@p1", OleDbType.VarChar).Value = websiteAddress + virtualDir;
                        // A null virtual directory is stored as an empty string instead of a
                        // database null.
                        command.Parameters.Add("@p2", OleDbType.VarChar).Value = virtualDir ?? string.Empty;
                        logger.Info("SQL > {0}", command.CommandText);

                        // An update that touches zero rows, as with an empty table, is not treated
                        // as a failure: nothing is logged and the action still succeeds.
                        if (command.ExecuteNonQuery() > 0)
                            logger.Info("URL saved in db");
                    }

                    // Returning from inside the loop stops the retries on the first successful
                    // attempt.
                    return ActionResult.Success;
                }
                // avoid transient OLE DB connectivity failures from aborting the install at the very end
                catch (OleDbException oleDbEx)
                {
                    logger.Warn("SetASQuarURL: attempt {0}/{1} failed: {2}",
                        attempt, MaxAttempts, oleDbEx.Message);

                    // No pause follows the last attempt; the loop simply ends and falls through to
                    // the final return.
                    if (attempt < MaxAttempts)
                        Thread.Sleep(2000);
                    else
                        logger.Warn("SetASQuarURL: all retries exhausted, continuing installation");
                }
            }

            // Reached only after all three attempts threw; the action still reports Success so the
            // install carries on without the URL update.
            return ActionResult.Success;
        }


        /// <summary>
        /// Enables / Disables info store scanning option conditionally
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction("ProdConf.SetInfoStoreScanning")]
        public static ActionResult SetInformationStoreScanning(Session session)
        {
            // Path and state come from CustomActionData, so this is meant to run with data
            // prepared by its scheduling action.
            string emailSecurityPath = session.CustomActionData["EmailSecurityPath"];
            // Convert.ToInt32 turns a null string into 0 and throws FormatException for
            // non-numeric text. That call is outside the retry loop, so bad input fails the action
            // instead of being retried.
            int state = Convert.ToInt32(session.CustomActionData["State"]);
            session.Log("SetInformationStoreScanning >>");
            session.Log("SetInformationStoreScanning: EmailSecurityPath[{0}],State[{1}]",
                emailSecurityPath, state);

            // Updating the info store scanning setting
            const int MaxAttempts = 3;
            // Same retry scheme as SetASQuarURL: three attempts, two seconds apart, and only
            // OleDbException is caught.
            for (int attempt = 1; attempt <= MaxAttempts; attempt++)
            {
                try
                {
                    using (OleDbConnection connection = Db.OpenEmailSecurityConfigurationDb(emailSecurityPath))
                    {
                        using (OleDbCommand command = connection.CreateCommand())
                        {
                            // The statement has no WHERE clause, so scaninternal is set on every
                            // row of tb_virusscan. The single parameter is bound by position to
                            // the one marker.
                            command.CommandText = "UPDATE tb_virusscan SET scaninternal=@state";
                            command.Parameters.Add("@state", OleDbType.Integer).Value = state;
                            // The affected row count is only logged. Zero rows is not treated as
                            // failure.
                            int count = command.ExecuteNonQuery();
                            session.Log("SetInformationStoreScanning: Updated [{0} rows]", count);
                        }
                        connection.Close();
                    }

                    session.Log("SetInformationStoreScanning <<");
                    // Success on the first attempt that gets through the update; later attempts
                    // are skipped.
                    return ActionResult.Success;
                }
                // don't fail the install on a transient connectivity error
                catch (OleDbException ex)
                {
                    session.Log("SetInformationStoreScanning: attempt {0}/{1} failed: {2}",
                        attempt, MaxAttempts, ex.Message);

                    // The two-second pause gives a briefly locked or unavailable database time to
                    // recover before the next attempt.
                    if (attempt < MaxAttempts)
                        Thread.Sleep(2000);
                    else
                        session.Log("SetInformationStoreScanning: all retries exhausted, continuing installation");
                }
            }

            // Reached only when every attempt failed; the method still returns Success, so the
            // scanning flag may stay at its previous value.
            session.Log("SetInformationStoreScanning <<");
            return ActionResult.Success;
        }


        /// <summary>
        /// Retrieves database version information from EmailSecurity and Antispam configuration databases.
        /// </summary>
        /// <param name="session">The Windows Installer session for logging and property access.</param>
        /// <returns>Success result when version information is retrieved.</returns>
        [CustomAction("GetConfigurationDbVersions")]
        public static ActionResult GetDbVersionInfo(Session session)
        {
            // Both paths stay null unless one of the two branches below fills them. A null path
            // means that database's version is not read.
            string emailSecurityPath = null;
            string antispamPath = null;

            // The migration branch wins: when both PRODUCTMIGRATION and DO_PRODUCTMIGRATION are
            // "1", ISUPGRADE is not looked at even if it is also "1".
            if ("1".Equals(session["PRODUCTMIGRATION"]) &&
                "1".Equals(session["DO_PRODUCTMIGRATION"]))
            {
                // The two database path properties only decide whether to read each install path.
                // The path handed to the Db helpers below is the install directory, not the
                // database file name.
                string mesConfigDbFullName = session["MES_CONFIGDBPATH"];
                string mscConfigDbFullName = session["MSC_AVAPICFGDBPATH"];

                // A non-empty MES_CONFIGDBPATH selects MES_INSTALLPATH as the Antispam location;
                // an empty one leaves antispamPath null even if MES_INSTALLPATH is set.
                if (!string.IsNullOrEmpty(mesConfigDbFullName))
                    antispamPath = session["MES_INSTALLPATH"];

                if (!string.IsNullOrEmpty(mscConfigDbFullName))
                    emailSecurityPath = session["MSC_INSTALLPATH"];
            }
            else if ("1".Equals(session["ISUPGRADE"]))
            {
                // On an upgrade both install directories are taken as they are. Either one may
                // still be empty, which the checks below handle separately.
                emailSecurityPath = session["MSECINSTALLDIR"];
                antispamPath = session["MESINSTALLDIR"];
            }

            // With no usable path, the action ends early and leaves AVAPICFG_VERSION and
            // ASCFGB_VERSION untouched.
            if (string.IsNullOrEmpty(emailSecurityPath) && string.IsNullOrEmpty(antispamPath))
            {
                session.Log(
                    "GetDbVersionInfo: could not determine EmailSecurity and AS paths to configuration DBs");

                return ActionResult.Success;
            }

            if (!string.IsNullOrEmpty(emailSecurityPath))
            {
                session.Log("GetDbVersionInfo: Opening EmailSecurity Config Db");
                // Unlike the update actions above, these reads have no try/catch, so a failure to
                // open or query either database propagates and fails the action.
                using (OleDbConnection escfgb = Db.OpenEmailSecurityConfigurationDb(emailSecurityPath))
                using (OleDbCommand cmd = escfgb.CreateCommand())
                {
                    cmd.CommandText = "SELECT [version] FROM [tb_version_info] WHERE [id]='versioninfo'";
                    // ExecuteScalar returns null when no row matches, which is stored as is; a
                    // non-string column value would make the cast throw InvalidCastException.
                    string versionId = (string)cmd.ExecuteScalar();

                    session["AVAPICFG_VERSION"] = versionId;
                }
            }

            if (!string.IsNullOrEmpty(antispamPath))
            {
                session.Log("GetDbVersionInfo: Opening Antispam Config Db");
                using (OleDbConnection escfgb = Db.OpenAntispamConfigurationDb(antispamPath))
                using (OleDbCommand cmd = escfgb.CreateCommand())
                {
                    // The Antispam table is keyed by the number 1, whereas the EmailSecurity table
                    // above uses the text id 'versioninfo'.
                    cmd.CommandText = "SELECT [version] FROM [version_info] WHERE [id]=1";
                    string versionId = (string)cmd.ExecuteScalar();

                    session["ASCFGB_VERSION"] = versionId;
                }
            }

            session.Log("GetDbVersionInfo: Complete...");
            return ActionResult.Success;
        }

        /// <summary>
        /// Determines whether the administrator email was supplied by the bootstrapper.
        /// </summary>
        /// <param name="usingBootstrapper">The USINGBOOTSTRAPPER MSI property value.</param>
        /// <param name="adminEmail">The ADMINEMAIL MSI property value.</param>
        /// <returns>
        /// True when USINGBOOTSTRAPPER is 1 and ADMINEMAIL contains a non-blank value
        /// (other than the placeholder "0"); otherwise false.
        /// </returns>
        internal static bool IsAdminEmailSuppliedByBootstrapper(string usingBootstrapper, string adminEmail)
        {
            return "1".Equals(usingBootstrapper) &&
                   !string.IsNullOrWhiteSpace(adminEmail) &&
                   !"0".Equals(adminEmail.Trim());
        }

        /// <summary>
        /// Loads configuration data from existing installations for migration/upgrade scenarios.
        /// This action reads configuration from migration config or existing installation directories
        /// and prepares the data to be reapplied to the new installation.
        /// </summary>
        /// <param name="session">The Windows Installer session containing installation properties.</param>
        /// <returns>Success result.</returns>
        [CustomAction]
        public static ActionResult LoadConfigurationData(Session session)
        {
            // Staging steps below log through this logger and carry on after their own failures,
            // so the log is the only record of which parts were staged.
            SetupLogger log = session.GetLogger("LoadConfigData");
            // The migration configuration is tried first, then the configuration found in the
            // installed directory structure. If both return null, the action ends with Success and
            // leaves every property it would set unchanged.
            MailEssentials.Configuration.IConfiguration conf = Db.OpenProductMigrationConfiguration(session);

            if (conf == null)
            {
                log.Info("LoadConfigurationData: Could not open mig/upgrade config, trying to open cfg from dir structure");
                conf = Db.OpenConfiguration(session);

                if (conf == null)
                {
                    log.Info("LoadConfigurationData: Could not open configuration");
                    return ActionResult.Success;
                }
            }

            // Disposing conf at the end of this block happens after every staging step, including
            // the quarantine query that borrows its Antispam connection.
            using (conf)
            {
                // The stored email is read before the bootstrapper check so it can be compared
                // with, or copied into, ADMINEMAIL.
                string adminEmail = conf.AdministratorEmail;
                bool usingBootstrapper = IsAdminEmailSuppliedByBootstrapper(
                    session["USINGBOOTSTRAPPER"],
                    session["ADMINEMAIL"]);

                // When the bootstrapper supplied an email, the stored one is ignored. The log line
                // reports whether they differ, ignoring case and surrounding spaces on the session
                // value. Trim is reached only after the helper has rejected null and blank values.
                if (usingBootstrapper)
                {
                    // An admin email was supplied by the bootstrapper (e.g. via the installer UI),
                    // keep it as-is and never overwrite it with a previously stored value.
                    log.Info("LoadConfigurationData: keeping the administrator email from the bootstrapper (changed from stored: {0})",
                        !string.Equals(session["ADMINEMAIL"].Trim(), adminEmail, StringComparison.OrdinalIgnoreCase));
                }
                else if (!string.IsNullOrEmpty(adminEmail))
                    session["ADMINEMAIL"] = adminEmail;

                // An empty or null stored serial leaves SERIALKEY with whatever value it already
                // had.
                string serialKey = conf.SerialKey;
                if (!string.IsNullOrEmpty(serialKey))
                    session["SERIALKEY"] = serialKey;

                var domains = conf.LocalDomains;
                // Fifteen characters per domain is only the builder's starting capacity; longer
                // names simply make it grow.
                var sequencedDomainList = new StringBuilder(domains.Count * 15);
                foreach (MailEssentials.Configuration.Sections.LocalDomain domain in domains)
                {
                    // Each domain is followed by a colon. With a.com and b.org the builder holds
                    // "a.com:b.org:".
                    sequencedDomainList.Append(domain.Domain);
                    sequencedDomainList.Append(":");
                }

                // The extra leading colon gives ":a.com:b.org:". The empty pieces at both ends are
                // dropped by the RemoveEmptyEntries split in the LDom handler of
                // UpdateConfigurationData. With no domains the property is not set at all.
                if (sequencedDomainList.Length > 0)
                    session["LOCALDOMAINSLIST"] = ":" + sequencedDomainList.ToString();

                // asettings stays null when no install directory is known, which skips the
                // notification block below and leaves FAILEDMAILNOTIFICATION untouched.
                string asettings = null;
                bool es = true;

                // A set MSECINSTALLDIR selects its asettings.xml and the FailedMailsNotify plug-in
                // path. Otherwise MSC_INSTALLPATH is used and es=false switches the XPath to the
                // FMNotify plug-in.
                if (string.IsNullOrEmpty(session["MSECINSTALLDIR"]))
                {
                    es = false;
                    if (!string.IsNullOrEmpty(session["MSC_INSTALLPATH"]))
                        asettings = Path.Combine(session["MSC_INSTALLPATH"], "Data", "asettings.xml");
                }
                else
                    asettings = Path.Combine(session["MSECINSTALLDIR"], "Data", "asettings.xml");

                if (!string.IsNullOrEmpty(asettings) && File.Exists(asettings))
                {
                    XmlDocument doc = new XmlDocument();
                    // Load is outside the try below, so a malformed asettings.xml throws out of
                    // the whole action instead of defaulting the setting.
                    doc.Load(asettings);

                    XmlNamespaceManager manager = new XmlNamespaceManager(doc.NameTable);
                    // The prefix matters only for the root step. Under XPath 1.0, the unprefixed
                    // PlugIn and Path steps match only elements in no namespace.
                    manager.AddNamespace("landetro", "http://landetro.com/SelraNix/AttendantSettings.xsd");
                    manager.PushScope();

                    try
                    {
                        // The C# escape "\\" puts a single backslash into the XPath literal, so
                        // the expression compares Path with MiddleLayer\MEC.FailedMailsNotify.dll.
                        string xpath = "landetro:AttendantSettings/PlugIn[Path='MiddleLayer\\MEC.FailedMailsNotify.dll']";
                        if (!es)
                            xpath = "landetro:AttendantSettings/PlugIn[Path='MiddleLayer\\SelraNix.ML.FMNotify.dll']";

                        XmlNodeList nodeList = doc.SelectNodes(xpath, manager);

                        // Only the first matching plug-in is used. If there are several matches,
                        // the rest are ignored.
                        var node = nodeList.Cast<XmlElement>().FirstOrDefault();
                        if (node != null)
                        {
                            // GetAttribute returns an empty string when Enabled is missing, which
                            // maps to "1". Only "false" in any letter case gives "0":
                            // Enabled="False" gives "0", while Enabled="no" gives "1".
                            if ("false".Equals(node.GetAttribute("Enabled").ToLower()))
                                session["FAILEDMAILNOTIFICATION"] = "0";
                            else
                                session["FAILEDMAILNOTIFICATION"] = "1";
                        }
                        else
                            session["FAILEDMAILNOTIFICATION"] = "1";
                    }
                    catch
                    {
                        // Any XPath or attribute error falls back to "1", the same result as a
                        // missing plug-in node.
                        session["FAILEDMAILNOTIFICATION"] = "1";
                    }
                }

                // Reading quarantine store path from antispam classic configuration database
                // reading the quarantine store path directly from the configuration db
                // rather than depending on the Mec.Core APIs to pickup the configuration path
                // the retrieval using the APIs might fail due to assemblies not loaded, etc
                // we are in an action server, things not so streight forward
                try
                {
                    log.Info("Loading quarantine store path from AS configuration db ...");
                    // The connection comes from the configuration object and is not disposed in
                    // this block; only the command is.
                    OleDbConnection cfgConn = conf.GetAntispamConfDb();
                    using (OleDbCommand command = cfgConn.CreateCommand())
                    {
                        command.CommandText = "SELECT [DBPath] FROM [quarantine]";
                        // A null result skips the assignment. A DBNull or other non-string value
                        // makes the cast throw, which reaches the catch below and is only logged
                        // as a warning.
                        string quarStorePath = (string)command.ExecuteScalar();

                        // The stored path is kept only if that directory exists on this machine
                        // right now. Both properties receive the same value.
                        if (!string.IsNullOrEmpty(quarStorePath) && Directory.Exists(quarStorePath))
                        {
                            session["ANTISPAM_QUARSTORE"] = quarStorePath;
                            session["ANTISPAM_QUARSTOREDIR"] = quarStorePath;
                        }
                    }
                    log.Info("Loading quarantine store path from AS configuration db ... done");
                }
                catch (Exception)
                {
                    // The exception is dropped without its message, so the log shows only that
                    // this step failed.
                    log.Warn("Loading quarantine store path from AS configuration db ... failed");
                }

                try
                {
                    log.Info("Reporting Configuration ...");
                    // The backend enum is cast to its number and formatted with "D", so a value of
                    // 2 is stored as "2". A null path is stored as an empty string.
                    session["REPORTING_MODE"] = ((int)conf.Reporting.BackendType).ToString("D");
                    session["REPORTING_PATH"] = conf.Reporting.Path ?? string.Empty;
                }
                catch (Exception ex)
                {
                    log.Warn("Reporting Configuration Load ... Failed [{0}]", ex);
                }

                try
                {
                    // Stage per-domain DKIM settings into a hidden temp XML, to be replayed
                    // into the rebuilt Antispam DB by UpdateConfigurationData.
                    log.Info("Staging DKIM migration data ...");
                    // The staged document holds a DkimMigration root with one Domain element per
                    // local domain. UpdateConfigurationData reads it back and compares the
                    // booleans case-insensitively against "true".
                    XmlDocument dkimDoc = new XmlDocument();
                    XmlElement dkimRoot = dkimDoc.CreateElement("DkimMigration");
                    dkimDoc.AppendChild(dkimRoot);

                    foreach (MailEssentials.Configuration.Sections.LocalDomain ld in conf.LocalDomains)
                    {
                        XmlElement domainEl = dkimDoc.CreateElement("Domain");
                        // Null strings become empty attributes because SetAttribute is given ""
                        // rather than null; the reader side skips domains whose name ends up
                        // empty.
                        domainEl.SetAttribute("name", ld.Domain ?? string.Empty);
                        domainEl.SetAttribute("enabled", ld.DkimEnabled ? "true" : "false");
                        domainEl.SetAttribute("privateKeyStore", ld.DkimPrivateKeyStore ?? string.Empty);
                        domainEl.SetAttribute("privateKeyInfo", ld.DkimPrivateKeyInfo ?? string.Empty);
                        domainEl.SetAttribute("certificateName", ld.DkimCertificateName ?? string.Empty);
                        // The TTL is written as a plain integer string so the restore side can
                        // read it back with int.TryParse.
                        domainEl.SetAttribute("signatureTtl", ld.DkimSignatureTtl.ToString());
                        domainEl.SetAttribute("headersFrom", ld.DkimHeadersFrom ? "true" : "false");
                        domainEl.SetAttribute("headersTo", ld.DkimHeadersTo ? "true" : "false");
                        domainEl.SetAttribute("headersSubject", ld.DkimHeadersSubject ? "true" : "false");
                        domainEl.SetAttribute("headersDate", ld.DkimHeadersDate ? "true" : "false");
                        domainEl.SetAttribute("headersMessageId", ld.DkimHeadersMessageId ? "true" : "false");
                        domainEl.SetAttribute("selector", ld.DkimSelector ?? string.Empty);
                        dkimRoot.AppendChild(domainEl);
                    }

                    // GetTempFileName creates an empty, uniquely named file in the user's temp
                    // folder. It throws IOException once that folder holds 65535 such files, which
                    // this block's catch turns into a warning.
                    string tempFile = Path.GetTempFileName();
                    // FileMode.Create truncates the empty file just created, and FileShare.None
                    // keeps others from opening it while the XML is written.
                    using (var fs = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.None))
                    using (var writer = new XmlTextWriter(fs, Encoding.UTF8))
                    {
                        writer.Formatting = Formatting.Indented;
                        dkimDoc.Save(writer);
                    }

                    // Hide the file so it doesn't clutter the temp folder
                    try { File.SetAttributes(tempFile,
                        File.GetAttributes(tempFile) | FileAttributes.Hidden | FileAttributes.Temporary); }
                    catch { }

                    // Only the temp path travels on, through this property.
                    // UpdateConfigurationData deletes the file after applying it, so if that
                    // action never runs, the hidden temp file stays behind. A failure to set the
                    // hidden attribute above is swallowed because the written file is still
                    // usable.
                    session["DKIM_MIGRATION_FILE"] = tempFile;
                    log.Info("Staging DKIM migration data ... done [{0}]", tempFile);
                }
                catch (Exception ex)
                {
                    log.Warn("Staging DKIM migration data ... failed [{0}]", ex);
                }

                try
                {
                    // Stage the SpamTag settings file from the Antispam data folder
                    string installDir = session["INSTALLDIR"];
                    // Only INSTALLDIR is checked here; the settings file is looked for under
                    // INSTALLDIR\Antispam\Data.
                    if (!string.IsNullOrEmpty(installDir))
                    {
                        string spamTagSettings = Path.Combine(installDir, "Antispam", "Data", "outlook_plugin_settings.xml");
                        if (File.Exists(spamTagSettings))
                        {
                            string tempFile = Path.GetTempFileName();
                            // Overwrite must be true because GetTempFileName has already created
                            // the destination; without it File.Copy would throw IOException.
                            File.Copy(spamTagSettings, tempFile, true);
                            try { File.SetAttributes(tempFile, File.GetAttributes(tempFile) | FileAttributes.Hidden | FileAttributes.Temporary); } catch { }
                            // The property holds the temp copy's path. UpdateConfigurationData
                            // later copies it into the Antispam data folder it is given.
                            session["SPAMTAG_SETTINGS_FILE"] = tempFile;
                            log.Info("Staged SpamTag settings file from [{0}] to [{1}]", spamTagSettings, tempFile);
                        }
                        else
                            log.Info("SpamTag settings file not found at [{0}]", spamTagSettings);
                    }
                }
                catch (Exception ex)
                {
                    log.Warn("Staging SpamTag settings file ... failed [{0}]", ex);
                }

                try
                {
                    // Stage user configuration files (rclientsettings.xml for antispam/emailsecurity, connectorwhitelist.xml)
                    string antispamData = string.Empty;
                    // An empty install property leaves the matching data folder empty, which skips
                    // that component's files below.
                    string emailSecData = string.Empty;
                    if (!string.IsNullOrEmpty(session["MESINSTALLDIR"]))
                        antispamData = Path.Combine(session["MESINSTALLDIR"], "Data");
                    if (!string.IsNullOrEmpty(session["MSECINSTALLDIR"]))
                        emailSecData = Path.Combine(session["MSECINSTALLDIR"], "Data");

                    // All three copies share one try, so an exception while staging the first file
                    // also skips the two after it.
                    if (!string.IsNullOrEmpty(antispamData))
                    {
                        string rclientAntispam = Path.Combine(antispamData, "rclientsettings.xml");
                        if (File.Exists(rclientAntispam))
                        {
                            string tempFile = Path.GetTempFileName();
                            File.Copy(rclientAntispam, tempFile, true);
                            try { File.SetAttributes(tempFile, File.GetAttributes(tempFile) | FileAttributes.Hidden | FileAttributes.Temporary); } catch { }
                            // This property and the two below are read by
                            // SetupUpdateConfigurationData under the Staged* keys. The restore for
                            // these files merges rather than plainly copies.
                            session["RCLIENT_ANTISPAM_FILE"] = tempFile;
                            log.Info("Staged Antispam rclientsettings.xml from [{0}]", rclientAntispam);
                        }
                    }

                    if (!string.IsNullOrEmpty(emailSecData))
                    {
                        string rclientEmailSec = Path.Combine(emailSecData, "rclientsettings.xml");
                        if (File.Exists(rclientEmailSec))
                        {
                            string tempFile = Path.GetTempFileName();
                            File.Copy(rclientEmailSec, tempFile, true);
                            try { File.SetAttributes(tempFile, File.GetAttributes(tempFile) | FileAttributes.Hidden | FileAttributes.Temporary); } catch { }
                            session["RCLIENT_EMAILSEC_FILE"] = tempFile;
                            log.Info("Staged EmailSecurity rclientsettings.xml from [{0}]", rclientEmailSec);
                        }
                    }

                    if (!string.IsNullOrEmpty(antispamData))
                    {
                        // The connector whitelist is taken only from the Antispam data folder,
                        // never from EmailSecurity.
                        string connectorWhitelist = Path.Combine(antispamData, "connectorwhitelist.xml");
                        if (File.Exists(connectorWhitelist))
                        {
                            string tempFile = Path.GetTempFileName();
                            File.Copy(connectorWhitelist, tempFile, true);
                            try { File.SetAttributes(tempFile, File.GetAttributes(tempFile) | FileAttributes.Hidden | FileAttributes.Temporary); } catch { }
                            session["CONNECTOR_WHITELIST_FILE"] = tempFile;
                            log.Info("Staged connectorwhitelist.xml from [{0}]", connectorWhitelist);
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Warn("Staging user configuration files ... failed [{0}]", ex);
                }

                try
                {
                    // Stage REPORTING_XML_FILE - reporting module settings (module enable/disable + logging)
                    List<string> reportingXmlCandidates = new List<string>();
                    // Candidates are probed in a fixed order: InstallRoot\Backend\Data,
                    // InstallRoot\Data, then the same two under MEC_INSTALLPATH. If only
                    // MEC_INSTALLPATH\Data holds the file, the fourth candidate is used.
                    string mecInstallRoot = session["MEC.InstallRoot"];
                    string mecInstallPath = session["MEC_INSTALLPATH"];

                    if (!string.IsNullOrEmpty(mecInstallRoot))
                    {
                        reportingXmlCandidates.Add(Path.Combine(mecInstallRoot, "Backend", "Data", "MECES_Reporting.xml"));
                        reportingXmlCandidates.Add(Path.Combine(mecInstallRoot, "Data", "MECES_Reporting.xml"));
                    }
                    if (!string.IsNullOrEmpty(mecInstallPath))
                    {
                        reportingXmlCandidates.Add(Path.Combine(mecInstallPath, "Backend", "Data", "MECES_Reporting.xml"));
                        reportingXmlCandidates.Add(Path.Combine(mecInstallPath, "Data", "MECES_Reporting.xml"));
                    }

                    // The break stops at the first file that exists, so at most one reporting XML
                    // is staged even if several candidates exist.
                    foreach (string candidatePath in reportingXmlCandidates)
                    {
                        if (File.Exists(candidatePath))
                        {
                            string tempFile = Path.GetTempFileName();
                            File.Copy(candidatePath, tempFile, true);

                            try { File.SetAttributes(tempFile,
                                File.GetAttributes(tempFile) | FileAttributes.Hidden | FileAttributes.Temporary); }
                            catch { }

                            session["REPORTING_XML_FILE"] = tempFile;
                            log.Info("Staged Reporting XML from [{0}] to [{1}]", candidatePath, tempFile);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Warn("Staging Reporting XML ... failed [{0}]", ex);
                }

                try
                {
                    // Stage SmtpRelay configuration (INI + secrets) so migration can restore after rebuild
                    // Prefer new "smtprelay" folder; fall back to legacy "SmtpRelay"
                    string installRoot = session["MEC.InstallRoot"];
                    // Only MEC.InstallRoot is used for the relay files; with that property empty,
                    // this whole block is skipped.
                    if (!string.IsNullOrEmpty(installRoot))
                    {
                        var candidateInis = new List<string>();
                        // The lower-case folder is probed before the mixed-case one. On a
                        // case-insensitive file system both candidates name the same folder, so
                        // the first match is taken.
                        candidateInis.Add(Path.Combine(installRoot, "smtprelay", "smtprelay.ini"));
                        candidateInis.Add(Path.Combine(installRoot, "SmtpRelay", "smtprelay.ini"));
                        foreach (string candidateIni in candidateInis)
                        {
                            if (File.Exists(candidateIni))
                            {
                                string tempFile = Path.GetTempFileName();
                                File.Copy(candidateIni, tempFile, true);
                                try { File.SetAttributes(tempFile, File.GetAttributes(tempFile) | FileAttributes.Hidden | FileAttributes.Temporary); } catch { }
                                session["SMTPRELAY_INI_FILE"] = tempFile;
                                log.Info("Staged SmtpRelay ini from [{0}] to [{1}]", candidateIni, tempFile);
                                break;
                            }
                        }

                        // The .env file is found separately from the INI, so either can be staged
                        // without the other.
                        var candidateEnv = new List<string>();
                        candidateEnv.Add(Path.Combine(installRoot, "smtprelay", ".env"));
                        candidateEnv.Add(Path.Combine(installRoot, "SmtpRelay", ".env"));
                        foreach (string candidateEnv2 in candidateEnv)
                        {
                            if (File.Exists(candidateEnv2))
                            {
                                string temp2 = Path.GetTempFileName();
                                File.Copy(candidateEnv2, temp2, true);
                                try { File.SetAttributes(temp2, File.GetAttributes(temp2) | FileAttributes.Hidden | FileAttributes.Temporary); } catch { }
                                session["SMTPRELAY_ENV_FILE"] = temp2;
                                log.Info("Staged SmtpRelay .env from [{0}] to [{1}]", candidateEnv2, temp2);
                                break;
                            }
                        }

                        // Stage allow/deny lists (allowed_users/denied_users or legacy .txt names)
                        string smtpFolder = Path.Combine(installRoot, "smtprelay");
                        string smtpFolderLegacy = Path.Combine(installRoot, "SmtpRelay");
                        // The two plain names and the two .txt names share one property pair. When
                        // several exist, the last name in this array order wins; with both
                        // allowed_users and allowed_users.txt present, the properties end up
                        // pointing at the .txt copy.
                        string[] candidateLists = new string[] { "allowed_users", "allowed_users.txt", "denied_users", "denied_users.txt" };
                        foreach (string name in candidateLists)
                        {
                            string src1 = Path.Combine(smtpFolder, name);
                            string src2 = Path.Combine(smtpFolderLegacy, name);
                            // Each name is checked in the lower-case folder first, and src prefers
                            // it when both folders hold the file.
                            if (File.Exists(src1) || File.Exists(src2))
                            {
                                string src = File.Exists(src1) ? src1 : src2;
                                string temp = Path.GetTempFileName();
                                File.Copy(src, temp, true);
                                try { File.SetAttributes(temp, File.GetAttributes(temp) | FileAttributes.Hidden | FileAttributes.Temporary); } catch { }

                                // The name prefix chooses the property pair. The *_NAME property
                                // keeps the real file name so the restore writes the file back
                                // under the same name.
                                if (name.StartsWith("allowed_", StringComparison.OrdinalIgnoreCase))
                                {
                                    session["SMTPRELAY_ALLOWED_USERS_FILE"] = temp;
                                    session["SMTPRELAY_ALLOWED_USERS_NAME"] = Path.GetFileName(src);
                                    log.Info("Staged SmtpRelay allowed list from [{0}] to [{1}]", src, temp);
                                }
                                else if (name.StartsWith("denied_", StringComparison.OrdinalIgnoreCase))
                                {
                                    session["SMTPRELAY_DENIED_USERS_FILE"] = temp;
                                    session["SMTPRELAY_DENIED_USERS_NAME"] = Path.GetFileName(src);
                                    log.Info("Staged SmtpRelay denied list from [{0}] to [{1}]", src, temp);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Warn("Staging SmtpRelay ini ... failed [{0}]", ex);
                }
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Prepares product configuration files by reading the ManagedProductConfig table
        /// and scheduling deferred actions to create XML configuration files.
        /// </summary>
        /// <param name="session">The Windows Installer session.</param>
        /// <returns>Success result.</returns>
        [CustomAction]
        public static ActionResult PrepareProductConfigFiles(Session session)
        {
            var logger = SetupLogger.CreateForSession(session, "PrepareProdConf");
            // Each row is expected to provide condition, overwrite, value, path and key columns,
            // which are read by name below.
            var view = session.Database.OpenView("SELECT * FROM ManagedProductConfig");

            view.Execute();

            foreach (var row in view)
            {
                // The condition column uses Windows Installer condition syntax. A row whose
                // condition is false is logged but not scheduled.
                bool cond = session.EvaluateCondition(((string)row["condition"]));
                bool overwrite = true;

                // An empty overwrite column counts as true, so existing keys are replaced by
                // default.
                if (!row.IsNull("overwrite"))
                    overwrite = session.EvaluateCondition(((string)row["overwrite"]));

                string value = ((string)row["value"]);
                // A one-field record is used as a format template in field 0. FormatRecord expands
                // property references, so "[INSTALLDIR]Data" becomes the directory's value
                // followed by "Data". An empty value is passed on unformatted.
                var record = new Record(1);
                if (!string.IsNullOrEmpty(value))
                {
                    logger.Info("Formatting entry value (o: {0})", value);
                    record[0] = ((string)row["value"]);
                    value = session.FormatRecord(record);
                }

                logger.Info("Path: ({0}), Key: ({1}), Value: ({2}), Cond: ({3}), Overwrite: ({4})", row["path"], row["key"], value, cond, overwrite);

                if (cond)
                {
                    // The same record is reused: field 0 now holds the path template, which is
                    // expanded the same way into the target file name.
                    record[0] = ((string)row["path"]);
                    string path = session.FormatRecord(record);

                    var data = new CustomActionData();
                    data["Path"] = path;
                    data["Key"] = (string)row["key"];
                    data["Value"] = value;
                    data["Overwrite"] = overwrite ? "1" : "0";

                    // Each matching row schedules its own deferred call with its own data. Rows
                    // naming the same file run in table order, and each call reads the file left
                    // by the one before it.
                    session.DoAction("DeferredSetProdConfigValue", data);
                }
            }
            return ActionResult.Success;
        }

        /// <summary>
        /// Deferred action that writes a product configuration value to an XML file.
        /// Creates or updates the appSettings section with the specified key/value pair.
        /// </summary>
        /// <param name="session">The Windows Installer session with custom action data.</param>
        /// <returns>Success result.</returns>
        [CustomAction]
        public static ActionResult DeferredSetProdConfigValue(Session session)
        {
            // Everything comes from CustomActionData, so this only works when scheduled by
            // PrepareProductConfigFiles or with the same four keys.
            session.Log("DeferredSetProdConfigValue: Writing prodconf value ...");
            CustomActionData data = session.CustomActionData;

            XmlDocument doc = new XmlDocument();
            XmlElement prop = null;

            string path = data["Path"];
            // A missing file is not an error: prop stays null and a new appSettings document is
            // built below.
            if (File.Exists(path))
            {
                using (var reader = new XmlTextReader(File.OpenRead(path)))
                    doc.Load(reader);

                // Only an existing root named appSettings is reused as the parent for new keys.
                if (doc.DocumentElement == null)
                    session.Log("DeferredSetProdConfigValue: File exists, but format incorrect, overwriting {0}", path);
                else
                    if (doc.DocumentElement.Name != "appSettings")
                        session.Log("DeferredSetProdConfigValue: File exists, but format incorrect, overwriting {0}", path);
                    else
                        prop = doc.DocumentElement;
            }

            if (prop == null)
            {
                session.Log("DeferredSetProdConfigValue: Creating new prodconf file {0}", path);

                prop = doc.CreateElement("appSettings");
                doc.AppendChild(prop);
            }

            // wr records whether the document changed. The file is rewritten only when a key was
            // added or an existing one was replaced.
            bool wr = false;
            XmlElement el = null;
            // The lookup is anchored at the appSettings root, so only its direct add children
            // count. A key of LogLevel gives the expression appSettings/add[@key='LogLevel'].
            el = (XmlElement)doc.SelectSingleNode(string.Format("appSettings/add[@key='{0}']", data["Key"]));

            if (el != null)
            {
                // With Overwrite "0", an existing key keeps its value and the file is not
                // rewritten. A missing key is added whatever the flag says.
                bool overwrite = data["Overwrite"] == "1";
                session.Log("DeferredSetProdConfigValue: Key found in file, overwrite? {0}", overwrite ? "yes" : "no");
                if (overwrite)
                {
                    session.Log("DeferredSetProdConfigValue: Modifying key '{0}' with value '{1}'", data["Key"], data["Value"]);

                    el.SetAttribute("value", data["Value"]);
                    wr = true;
                }
            }
            else
            {
                session.Log("DeferredSetProdConfigValue: Adding key '{0}' with value '{1}'", data["Key"], data["Value"]);

                // New keys are appended after any existing add elements, so the file keeps its
                // earlier order.
                el = (XmlElement)prop.AppendChild(doc.CreateElement("add"));
                el.SetAttribute("key", data["Key"]);
                el.SetAttribute("value", data["Value"]);
                wr = true;
            }

            if (wr)
            {
                // The file is deleted first because FileMode.OpenOrCreate does not truncate;
                // otherwise a shorter document would leave old bytes trailing after the new
                // content.
                if (File.Exists(path))
                    File.Delete(path);

                using (var writer = new XmlTextWriter(File.Open(path, FileMode.OpenOrCreate, FileAccess.Write), Encoding.UTF8))
                {
                    session.Log("DeferredSetProdConfigValue: Writing prodconf file");
                    writer.Formatting = Formatting.Indented;
                    doc.Save(writer);
                }
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Updates configuration data by extracting properties from session and forwarding
        /// to the UpdateConfigurationData action.
        /// </summary>
        /// <param name="session">The Windows Installer session.</param>
        /// <returns>Success result.</returns>
        [CustomAction("Setup.UpdateConfigurationData")]
        public static ActionResult SetupUpdateConfigurationData(Session session)
        {
            var logger = SetupLogger.CreateForSession(session, "Setup.UpdateConfigData");
            // Keys are the CustomActionData names read by UpdateConfigurationData, and values are
            // the session properties filled mostly by LoadConfigurationData. Renaming either side
            // without the other silently drops that setting.
            var knownParams = new Dictionary<string, string>() {
                { "InstallPath", "MEC.InstallRoot" },
                { "AntispamPath", "MESINSTALLDIR" },
                { "ModExch", "MODEXCH" },
                { "MailBoxServer", "E2K7MAILBOXSERVER" },
                { "AdminEmail", "ADMINEMAIL" },
                { "Serial", "SERIALKEY" },
                { "LDom", "LOCALDOMAINSLIST" },
                { "FailMailNotify", "FAILEDMAILNOTIFICATION" },
                { "smtpsvcinstance", "SMTPSERVER" },
                { "DkimMigrationFile", "DKIM_MIGRATION_FILE" },
                { "SpamTagSettingsFile", "SPAMTAG_SETTINGS_FILE" },
                { "ReportingXmlFile", "REPORTING_XML_FILE" },
                { "SmtpRelayIniFile", "SMTPRELAY_INI_FILE" },
                { "SmtpRelayEnvFile", "SMTPRELAY_ENV_FILE" },
                { "SmtpRelayAllowedUsersFile", "SMTPRELAY_ALLOWED_USERS_FILE" },
                { "SmtpRelayAllowedUsersName", "SMTPRELAY_ALLOWED_USERS_NAME" },
                { "SmtpRelayDeniedUsersFile", "SMTPRELAY_DENIED_USERS_FILE" },
                { "SmtpRelayDeniedUsersName", "SMTPRELAY_DENIED_USERS_NAME" },
                { "StagedRclientAntispam", "RCLIENT_ANTISPAM_FILE" },
                { "StagedRclientEmailSec", "RCLIENT_EMAILSEC_FILE" },
                { "StagedConnectorWhitelist", "CONNECTOR_WHITELIST_FILE" }
            };

            CustomActionData data = new CustomActionData();
            foreach (var param in knownParams)
            {
                // Empty or missing properties are left out of the data, so the receiving action
                // finds no key for them and skips the matching handler or restore step.
                string sessionData = session[param.Value];

                if (string.IsNullOrEmpty(sessionData))
                {
                    logger.Info("Property [{0}] not found in session, skipping ...", param.Value);
                }
                else
                {
                    logger.Info("Property [{0}] found [{1}], setting ({2})...", param.Value, sessionData, param.Key);
                    data[param.Key] = sessionData;
                }
            }

            // Passing CustomActionData to DoAction schedules the deferred UpdateConfigurationData
            // with exactly these pairs. This action returns Success regardless.
            session.DoAction("UpdateConfigurationData", data);
            return ActionResult.Success;
        }

        /// <summary>
        /// Applies configuration data to the MailEssentials migrated configuration.
        /// Updates install paths, administrator email, serial key, domains, notifications, and other settings.
        /// </summary>
        /// <param name="session">The Windows Installer session with custom action data.</param>
        /// <returns>Success result.</returns>
        [CustomAction]
        public static ActionResult UpdateConfigurationData(Session session)
        {
            // Both paths are used to build every destination below. The fixed path assignments
            // further down sit outside any try, so a null path there would make Path.Combine throw
            // and fail the action.
            string installPath = session.CustomActionData["InstallPath"];
            string asPath = session.CustomActionData["AntispamPath"];
            var log = SetupLogger.CreateForSession(session, "UpdateConfigData");
            // The configuration is opened against the new install path, and every handler below
            // writes through this one object until Dispose at the end.
            var conf = Db.OpenConfiguration(session, installPath);

            // Each handler is keyed by a CustomActionData name and runs only when that key is
            // present and non-empty; one handler's failure does not stop the others.
            Dictionary<string, Action<string>> actions = new Dictionary<string, Action<string>>();
            actions["ModExch"] = (x) => {
                // The numeric text is cast straight to the presence enum. Non-numeric text throws
                // FormatException, which the loop's catch logs.
                conf.ExchangeEnvironment.Mode = (MailEssentials.Utilities.ExchangePresence)Convert.ToInt32(x);
            };
            actions["MailBoxServer"] = (x) => {
                // Only the exact string "1" marks a mailbox server; any other value clears the
                // flag.
                conf.ExchangeEnvironment.IsMailboxServer = x == "1";
            };
            actions["AdminEmail"] = (x) => {
                conf.AdministratorEmail = x;
            };
            actions["Serial"] = (x) => {
                conf.SerialKey = x;
            };
            // The domain list is replaced, not merged: existing entries are cleared first. For
            // example ":a.com:b.org:" becomes a.com and b.org, while ":" leaves the list empty.
            actions["LDom"] = (x) => {
                log.Info("Processing LDom value: '{0}'", x);
                var domains = conf.LocalDomains;
                log.Info("Clearing existing domain list...");
                domains.Clear();
                log.Info("Domain list cleared successfully");

                // RemoveEmptyEntries drops the empty pieces made by the leading and trailing
                // colons that LoadConfigurationData adds.
                string[] chsplit = x.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                log.Info("Split domains into {0} parts: [{1}]", chsplit.Length, string.Join(", ", chsplit));

                foreach (string domain in chsplit)
                {
                    log.Info("Adding domain: '{0}'", domain);
                    domains.Add(domain, null);
                    log.Info("Domain '{0}' added successfully", domain);
                }
                log.Info("All domains processed successfully");
            };
            actions["FailMailNotify"] = (x) => {
                // The file is always taken from installPath\EmailSecurity\Data, and only the
                // FailedMailsNotify plug-in path is searched, whichever path was used when the
                // state was read.
                string asettings = Path.Combine(installPath, "EmailSecurity", "Data", "asettings.xml");
                log.Info("Saving FMNotify state ...");
                XmlDocument doc = new XmlDocument();
                // A load failure here is outside the inner try and is caught by the loop's handler
                // catch instead.
                doc.Load(asettings);

                XmlNamespaceManager manager = new XmlNamespaceManager(doc.NameTable);
                manager.AddNamespace("landetro", "http://landetro.com/SelraNix/AttendantSettings.xsd");
                manager.PushScope();

                try
                {
                    string xpath = "landetro:AttendantSettings/PlugIn[Path='MiddleLayer\\MEC.FailedMailsNotify.dll']";

                    XmlNodeList nodeList = doc.SelectNodes(xpath, manager);

                    if (nodeList != null)
                    {
                        var node = nodeList.Cast<XmlElement>().FirstOrDefault();

                        if (node != null)
                        {
                            log.Info("Setting the state of the FailedMailNotify setting [{0}]", "0".Equals(x) ? "false" : "true");
                            // "0" disables the plug-in; any other non-empty value enables it.
                            node.SetAttribute("Enabled", "0".Equals(x) ? "false" : "true");
                        }

                        // The file is saved even when no plug-in node matched, which rewrites it
                        // without changes.
                        doc.Save(asettings);
                        log.Info("Saving FMNotify state ... done");
                    }
                    else
                    {
                        log.Info("Could not set the state of the FMNotify plugin");
                    }
                }
                catch
                {
                    log.Info("Could not set the state of the Failed Mails Notification option");
                }
            };
            actions["smtpsvcinstance"] = (x) => {
                // The connection comes from the configuration object and is not disposed here. A
                // zero-row update only logs a message and does not throw.
                OleDbConnection connection = conf.GetMalwareConfDb();
                int state = Convert.ToInt32(x);

                using (OleDbCommand command = connection.CreateCommand())
                {
                    // The update is limited to the row whose id is '<General>', and the instance
                    // number is bound positionally to @p1.
                    command.CommandText = "UPDATE [tb_general] SET [smtpsvcinstance]=@p1 WHERE [id]='<General>'";
                    command.Parameters.Add("@p1", OleDbType.Integer).Value = state;
                    if (command.ExecuteNonQuery() == 0)
                        log.Info("Could not set SMTP svc instance :(");
                    else
                        log.Info("ES SMTP Virtual Instance updated [{0}]", state);
                }
            };

            // Keys present but empty are logged as unset, while absent keys are logged as not
            // found; neither runs a handler.
            foreach (var item in actions)
            {
                if (!session.CustomActionData.ContainsKey(item.Key))
                {
                    log.Info("Setting {0} not found", item.Key);
                    continue;
                }

                string str = session.CustomActionData[item.Key];
                if (!string.IsNullOrEmpty(str))
                {
                    log.Info("Setting {0}='{1}' in configuration", item.Key, str);
                    try
                    {
                        var action = item.Value;
                        action.Invoke(str);
                    }
                    catch (Exception ex)
                    {
                        // The message and the full exception are logged, and the loop moves on, so
                        // one bad value does not block the remaining settings.
                        log.Info("Error occured when setting [{0}]: {1}", item.Key, ex.Message);
                        log.Info("Exception details: {0}", ex.ToString());
                        // Continue with other settings
                    }
                }
                else
                    log.Info("Setting {0} not found/unset", item.Key);
            }

            // Ensuring upgrade-specific settings are updated relating to the install path in case paths vary
            conf.AutoUpdateProfiles["bayesian"].LocalPath = Path.Combine(installPath, "Antispam", "Autoupdate");
            // Auto-update profile folders are rebuilt under installPath\Antispam, so with an
            // install path of C:\P this profile points at C:\P\Antispam\AuAntiphish2. These
            // assignments have no try, so an exception here fails the action.
            conf.AutoUpdateProfiles["auantiphish2"].LocalPath = Path.Combine(installPath, "Antispam", "AuAntiphish2");
            conf.AutoUpdateProfiles["spamscore"].LocalPath = Path.Combine(installPath, "Antispam", "Spamscore", "AuTemp");

            // Greylisting and Bayesian files are placed under AntispamPath\Data rather than under
            // installPath.
            conf.Greylisting.DatabasePath = Path.Combine(asPath, "Data", "greylisting.db");
            conf.Bayesian.WeightsFilePath = Path.Combine(asPath, "Data", "weights.bsp");
            conf.Bayesian.LegitimateTokenFilePath = Path.Combine(asPath, "Data", "ham_tmp.tok");
            conf.Bayesian.SpamTokenFilePath = Path.Combine(asPath, "Data", "spam_tmp.tok");
            // The interface mode is set to Full on every run, whatever the earlier configuration
            // held.
            conf.UserInterfaceMode = MailEssentials.Configuration.MailEssentialsUiMode.Full;

            log.Info("Syncing proxy settings ....");
            conf.ProxySettings.ForceSave();

            // Apply SpamTag settings file if staged (restore outlook_plugin_settings.xml to ES path)
            try
            {
                // Each staged-file restore has its own try: it checks that the key exists and the
                // temp file is present, copies with overwrite, and then deletes the temp file,
                // ignoring any delete error.
                if (session.CustomActionData.ContainsKey("SpamTagSettingsFile"))
                {
                    string staged = session.CustomActionData["SpamTagSettingsFile"];
                    if (!string.IsNullOrEmpty(staged) && File.Exists(staged))
                    {
                        // The SpamTag settings are restored into AntispamPath\Data, which is
                        // created if it does not exist yet.
                        string esData = Path.Combine(asPath, "Data");
                        if (!Directory.Exists(esData))
                            Directory.CreateDirectory(esData);

                        string destPath = Path.Combine(esData, "outlook_plugin_settings.xml");
                        File.Copy(staged, destPath, true);
                        log.Info("Restored SpamTag settings file to [{0}]", destPath);
                        try { File.Delete(staged); } catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Info("Could not restore SpamTag settings file: {0}", ex.Message);
            }

            // Apply staged rclientsettings.xml (Antispam component + EmailSecurity component)
            try
            {
                if (session.CustomActionData.ContainsKey("StagedRclientAntispam"))
                {
                    string staged = session.CustomActionData["StagedRclientAntispam"];
                    if (!string.IsNullOrEmpty(staged) && File.Exists(staged))
                    {
                        string asData = Path.Combine(asPath, "Data");
                        if (!Directory.Exists(asData))
                            Directory.CreateDirectory(asData);

                        string destPath = Path.Combine(asData, "rclientsettings.xml");
                        // The Antispam client settings go through the merge helper rather than a
                        // plain copy, so components that exist only in the newly installed file
                        // are kept.
                        RestoreRemotingClientSettingsFile(staged, destPath, log, "Antispam");
                        try { File.Delete(staged); } catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Info("Could not restore Antispam rclientsettings.xml: {0}", ex.Message);
            }

            try
            {
                if (session.CustomActionData.ContainsKey("StagedRclientEmailSec"))
                {
                    string staged = session.CustomActionData["StagedRclientEmailSec"];
                    if (!string.IsNullOrEmpty(staged) && File.Exists(staged))
                    {
                        // The EmailSecurity client settings go under
                        // installPath\EmailSecurity\Data, the same folder the FailMailNotify
                        // handler edits.
                        string esData = Path.Combine(installPath, "EmailSecurity", "Data");
                        if (!Directory.Exists(esData))
                            Directory.CreateDirectory(esData);

                        string destPath = Path.Combine(esData, "rclientsettings.xml");
                        RestoreRemotingClientSettingsFile(staged, destPath, log, "EmailSecurity");
                        try { File.Delete(staged); } catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Info("Could not restore EmailSecurity rclientsettings.xml: {0}", ex.Message);
            }

            // Apply staged connectorwhitelist.xml (Antispam Data folder)
            try
            {
                if (session.CustomActionData.ContainsKey("StagedConnectorWhitelist"))
                {
                    string staged = session.CustomActionData["StagedConnectorWhitelist"];
                    if (!string.IsNullOrEmpty(staged) && File.Exists(staged))
                    {
                        // The connector whitelist is restored to AntispamPath\Data with a plain
                        // overwrite and no merge.
                        string esData = Path.Combine(asPath, "Data");
                        if (!Directory.Exists(esData))
                            Directory.CreateDirectory(esData);

                        string destPath = Path.Combine(esData, "connectorwhitelist.xml");
                        File.Copy(staged, destPath, true);
                        log.Info("Restored connectorwhitelist.xml to [{0}]", destPath);
                        try { File.Delete(staged); } catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Info("Could not restore connectorwhitelist.xml: {0}", ex.Message);
            }

            // Apply staged DKIM migration settings to the rebuilt Antispam DB
            try
            {
                if (session.CustomActionData.ContainsKey("DkimMigrationFile"))
                {
                    string dkimFile = session.CustomActionData["DkimMigrationFile"];
                    if (!string.IsNullOrEmpty(dkimFile) && File.Exists(dkimFile))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(dkimFile);

                        // Here the connection from the configuration object is disposed by the
                        // using block, unlike the borrowed connections elsewhere in this class.
                        using (OleDbConnection antispamConn = conf.GetAntispamConfDb())
                        {
                            // Each staged domain is applied on its own. Elements with an empty
                            // name are skipped because the name is the row key.
                            foreach (XmlElement domainEl in doc.SelectNodes("/DkimMigration/Domain"))
                            {
                                string name = domainEl.GetAttribute("name");
                                if (string.IsNullOrEmpty(name))
                                    continue;

                                // GetAttribute returns "" for a missing attribute, so any flag
                                // that is absent, or not "true" in any letter case, is stored as
                                // false.
                                bool enabled = string.Equals(domainEl.GetAttribute("enabled"), "true", StringComparison.OrdinalIgnoreCase);
                                string privateKeyStore = domainEl.GetAttribute("privateKeyStore") ?? string.Empty;
                                string privateKeyInfo = domainEl.GetAttribute("privateKeyInfo") ?? string.Empty;
                                string certificateName = domainEl.GetAttribute("certificateName") ?? string.Empty;
                                int signatureTtl = 604800;
                                int.TryParse(domainEl.GetAttribute("signatureTtl"), out signatureTtl);
                                bool headersFrom = string.Equals(domainEl.GetAttribute("headersFrom"), "true", StringComparison.OrdinalIgnoreCase);
                                bool headersTo = string.Equals(domainEl.GetAttribute("headersTo"), "true", StringComparison.OrdinalIgnoreCase);
                                bool headersSubject = string.Equals(domainEl.GetAttribute("headersSubject"), "true", StringComparison.OrdinalIgnoreCase);
                                bool headersDate = string.Equals(domainEl.GetAttribute("headersDate"), "true", StringComparison.OrdinalIgnoreCase);
                                bool headersMessageId = string.Equals(domainEl.GetAttribute("headersMessageId"), "true", StringComparison.OrdinalIgnoreCase);

                                using (OleDbCommand cmd = antispamConn.CreateCommand())
                                {
                                    // Eleven positional parameters follow in the same order as the
                                    // ? markers; the last one fills the WHERE entry match.
                                    cmd.CommandText =
                                        "UPDATE [domain_list] SET dkim_enabled=?, dkim_private_key_store=?, dkim_private_key_info=?, dkim_certificate_name=?, dkim_signature_ttl=?, dkim_headers_from=?, dkim_headers_to=?, dkim_headers_subject=?, dkim_headers_date=?, dkim_headers_message_id=? WHERE entry=?";
                                    cmd.Parameters.Add("@p1", OleDbType.Boolean).Value = enabled;
                                    cmd.Parameters.Add("@p2", OleDbType.VarChar).Value = privateKeyStore;
                                    cmd.Parameters.Add("@p3", OleDbType.VarChar).Value = privateKeyInfo;
                                    cmd.Parameters.Add("@p4", OleDbType.VarChar).Value = certificateName;
                                    cmd.Parameters.Add("@p5", OleDbType.Integer).Value = signatureTtl;
                                    cmd.Parameters.Add("@p6", OleDbType.Boolean).Value = headersFrom;
                                    cmd.Parameters.Add("@p7", OleDbType.Boolean).Value = headersTo;
                                    cmd.Parameters.Add("@p8", OleDbType.Boolean).Value = headersSubject;
                                    cmd.Parameters.Add("@p9", OleDbType.Boolean).Value = headersDate;
                                    cmd.Parameters.Add("@p10", OleDbType.Boolean).Value = headersMessageId;
                                    cmd.Parameters.Add("@p11", OleDbType.VarChar).Value = name;
                                    int rows = cmd.ExecuteNonQuery();

                                    // Zero rows updated means the domain is missing from the
                                    // rebuilt table. It is then inserted with the description
                                    // "Imported", so a staged c.net that was not in the table ends
                                    // up as a new row carrying its DKIM settings.
                                    if (rows == 0)
                                    {
                                        // Domain not present in the rebuilt DB; insert it
                                        using (OleDbCommand insertCmd = antispamConn.CreateCommand())
                                        {
                                            // The insert has twelve columns: entry and description
                                            // first, then the same ten values as the update, bound
                                            // by position.
                                            insertCmd.CommandText =
                                                "INSERT INTO [domain_list] (entry, description, dkim_enabled, dkim_private_key_store, dkim_private_key_info, dkim_certificate_name, dkim_signature_ttl, dkim_headers_from, dkim_headers_to, dkim_headers_subject, dkim_headers_date, dkim_headers_message_id) VALUES (?,?,?,?,?,?,?,?,?,?,?,?)";
                                            insertCmd.Parameters.Add("@e", OleDbType.VarChar).Value = name;
                                            insertCmd.Parameters.Add("@d", OleDbType.VarChar).Value = "Imported";
                                            insertCmd.Parameters.Add("@en", OleDbType.Boolean).Value = enabled;
                                            insertCmd.Parameters.Add("@ks", OleDbType.VarChar).Value = privateKeyStore;
                                            insertCmd.Parameters.Add("@ki", OleDbType.VarChar).Value = privateKeyInfo;
                                            insertCmd.Parameters.Add("@cn", OleDbType.VarChar).Value = certificateName;
                                            insertCmd.Parameters.Add("@tt", OleDbType.Integer).Value = signatureTtl;
                                            insertCmd.Parameters.Add("@hf", OleDbType.Boolean).Value = headersFrom;
                                            insertCmd.Parameters.Add("@ht", OleDbType.Boolean).Value = headersTo;
                                            insertCmd.Parameters.Add("@hs", OleDbType.Boolean).Value = headersSubject;
                                            insertCmd.Parameters.Add("@hd", OleDbType.Boolean).Value = headersDate;
                                            insertCmd.Parameters.Add("@hm", OleDbType.Boolean).Value = headersMessageId;
                                            insertCmd.ExecuteNonQuery();
                                        }
                                    }
                                }
                            }
                        }

                        // The staged file is deleted only after every domain was processed. An
                        // exception skips this, leaves the temp file in place and is logged by the
                        // catch below.
                        log.Info("Applied DKIM migration settings from [{0}]", dkimFile);
                        try { File.Delete(dkimFile); } catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Info("Could not apply DKIM migration settings: {0}", ex.Message);
            }

            // Apply staged REPORTING_XML_FILE (overwrite MECES_Reporting.xml)
            try
            {
                if (session.CustomActionData.ContainsKey("ReportingXmlFile"))
                {
                    string staged = session.CustomActionData["ReportingXmlFile"];
                    if (!string.IsNullOrEmpty(staged) && File.Exists(staged))
                    {
                        // The destination is fixed to installPath\Backend\Data, whichever of the
                        // four candidate locations the file was staged from.
                        string destPath = Path.Combine(installPath, "Backend", "Data", "MECES_Reporting.xml");
                        string destDir = Path.GetDirectoryName(destPath);
                        if (!Directory.Exists(destDir))
                            Directory.CreateDirectory(destDir);

                        File.Copy(staged, destPath, true);
                        log.Info("Restored Reporting XML to [{0}]", destPath);
                        try { File.Delete(staged); } catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Info("Could not restore Reporting XML: {0}", ex.Message);
            }

            // Apply staged SmtpRelay INI + ENV (restore secrets so relays keep working)
            try
            {
                if (session.CustomActionData.ContainsKey("SmtpRelayIniFile"))
                {
                    string staged = session.CustomActionData["SmtpRelayIniFile"];
                    if (!string.IsNullOrEmpty(staged) && File.Exists(staged))
                    {
                        // The relay INI and .env are restored to the lower-case smtprelay folder
                        // even if they were staged from the legacy one.
                        string destFolder = Path.Combine(installPath, "smtprelay");
                        if (!Directory.Exists(destFolder))
                            Directory.CreateDirectory(destFolder);

                        string destPath = Path.Combine(destFolder, "smtprelay.ini");
                        File.Copy(staged, destPath, true);
                        log.Info("Restored SmtpRelay ini to [{0}]", destPath);
                        try { File.Delete(staged); } catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Info("Could not restore SmtpRelay ini: {0}", ex.Message);
            }

            try
            {
                if (session.CustomActionData.ContainsKey("SmtpRelayEnvFile"))
                {
                    string staged = session.CustomActionData["SmtpRelayEnvFile"];
                    if (!string.IsNullOrEmpty(staged) && File.Exists(staged))
                    {
                        string destFolder = Path.Combine(installPath, "smtprelay");
                        if (!Directory.Exists(destFolder))
                            Directory.CreateDirectory(destFolder);

                        string destPath = Path.Combine(destFolder, ".env");
                        File.Copy(staged, destPath, true);
                        log.Info("Restored SmtpRelay .env to [{0}]", destPath);
                        try { File.Delete(staged); } catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Info("Could not restore SmtpRelay .env: {0}", ex.Message);
            }

            // Restore staged allow/deny lists to installPath\smtprelay
            try
            {
                // The folder is created before either list is checked, so it exists afterwards
                // even when no list was staged. Both lists share this one try.
                string destFolder = Path.Combine(installPath, "smtprelay");
                if (!Directory.Exists(destFolder))
                    Directory.CreateDirectory(destFolder);

                if (session.CustomActionData.ContainsKey("SmtpRelayAllowedUsersFile"))
                {
                    string staged = session.CustomActionData["SmtpRelayAllowedUsersFile"];
                    // Without a staged name, the plain allowed_users name is used; with one, the
                    // original name, possibly ending in .txt, is kept.
                    string name = session.CustomActionData.ContainsKey("SmtpRelayAllowedUsersName") ?
                        session.CustomActionData["SmtpRelayAllowedUsersName"] : "allowed_users";
                    if (!string.IsNullOrEmpty(staged) && File.Exists(staged))
                    {
                        string dest = Path.Combine(destFolder, name);
                        File.Copy(staged, dest, true);
                        log.Info("Restored SmtpRelay allowed list to [{0}]", dest);
                        try { File.Delete(staged); } catch { }
                    }
                }

                if (session.CustomActionData.ContainsKey("SmtpRelayDeniedUsersFile"))
                {
                    string staged = session.CustomActionData["SmtpRelayDeniedUsersFile"];
                    string name = session.CustomActionData.ContainsKey("SmtpRelayDeniedUsersName") ?
                        session.CustomActionData["SmtpRelayDeniedUsersName"] : "denied_users";
                    if (!string.IsNullOrEmpty(staged) && File.Exists(staged))
                    {
                        string dest = Path.Combine(destFolder, name);
                        File.Copy(staged, dest, true);
                        log.Info("Restored SmtpRelay denied list to [{0}]", dest);
                        try { File.Delete(staged); } catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Info("Could not restore SmtpRelay allow/deny lists: {0}", ex.Message);
            }

            // The configuration is disposed only when execution reaches this line; an exception
            // thrown from the unguarded assignments above leaves the method before it.
            conf.Dispose();
            return ActionResult.Success;
        }

        /// <summary>
        /// Installs an X.509 certificate for the product.
        /// </summary>
        /// <param name="session">The Windows Installer session.</param>
        /// <returns>Success result.</returns>
        [CustomAction]
        public static ActionResult InstallCertificate(Session session)
        {
            var logger = SetupLogger.CreateForSession(session, "InstallCertificate");
            // Success is returned without looking at any outcome of the call. Only an exception it
            // throws would fail the action.
            X509CertificateManager.CreateCertificate(logger);
            return ActionResult.Success;
        }

        /// <summary>
        /// Removes the product X.509 certificate from the certificate store.
        /// Called during uninstallation to clean up installed certificates.
        /// </summary>
        /// <param name="session">The Windows Installer session.</param>
        /// <returns>Success result.</returns>
        [CustomAction]
        public static ActionResult RemoveCertificate(Session session)
        {
            var logger = SetupLogger.CreateForSession(session, "RemoveCertificate");
            // As with installation, the action reports Success unless the removal call throws.
            X509CertificateManager.RemoveCertificate(logger);
            return ActionResult.Success;
        }

        /// <summary>
        /// Enables debug logging across all product components if MES_DEFAULT_DEBUGLOGS is set to 1.
        /// Updates both registry keys and .config files for all components.
        /// </summary>
        /// <param name="session">The Windows Installer session.</param>
        /// <returns>Success result or failure if config updates fail.</returns>
        [CustomAction("SetupDebuglogs")]
        public static ActionResult SetupDebugLogs(Session session)
        {
            SetupLogger logger = SetupLogger.CreateForSession(session, "SetupDebugLogs");

            // First check if Env-Variable to set up Debuglogs is available
            string setDebuglogsVar = Environment.GetEnvironmentVariable("MES_DEFAULT_DEBUGLOGS");
            // Accepted values are "1" or "True" in any letter case. "true" enables logging, while
            // "yes", "0" or an unset variable end the action early with Success and no changes.
            if (setDebuglogsVar == null || (setDebuglogsVar != "1" && !setDebuglogsVar.Equals("True", StringComparison.OrdinalIgnoreCase)))
            {
                logger.Info("MES_DEFAULT_DEBUGLOGS varenv not set to 1 nor True. Will not enable logs.");
                return ActionResult.Success;
            }

            // Retrieve the key where we want to toggle debuglogs
            IniFile FileObject = new IniFile(Path.Combine(Environment.CurrentDirectory, IniFile.REGKEY_INIFILE));
            string useKey = FileObject.Read("registrykey", "suitekey");

            // An invalid key ends the action with Success, so debug logging is skipped without
            // failing the install. The install path for the config file search is read from this
            // key's Path value.
            if (!RegistryUtils.isSubkeyOk(useKey, logger))
            {
                logger.Warn("Invalid key, debuglogs will not be enabled!");
                return ActionResult.Success;
            }

            // Get installation path, will use it to find our product XML files
            string instPath = RegistryUtils.GetRegistryEntry(useKey, "", "Path", logger);

            // Toggle debuglogs for main Install registry keys
            if (!SetAllRegistryDebugLogs(useKey, true, logger))
            {
                // A registry failure also returns Success, and any of the seven values written
                // before the failing one stay set.
                logger.Warn("An error occurred while setting a registry key");
                return ActionResult.Success;
            }

            // Retrieve all config files across all our product
            List<string> GetConfigItems = new List<string>();
            // The search covers every .config file under the install path, including subfolders.
            // An empty or missing path makes GetFiles throw, and that exception is not caught.
            GetConfigItems.AddRange(System.IO.Directory.GetFiles(instPath, "*.config", SearchOption.AllDirectories));
            logger.Info("Found " + GetConfigItems.Count + " config files accross product");

            // Toggle debuglogs for .config files associated with product components
            bool err = false;
            // The loop stops at the first file that cannot be updated; files after it are not
            // touched. Only this path returns Failure.
            if (GetConfigItems.Count > 0)
            {
                foreach (string cfgFilePath in GetConfigItems)
                {
                    if (!SetManagedTracingSettings(cfgFilePath, true, logger))
                    {
                        err = true;
                        break;
                    }
                }
            }

            logger.Info("Finished");
            return (!err) ? ActionResult.Success : ActionResult.Failure;
        }

        /// <summary>
        /// Sets debug logging enabled or disabled for all main install registry keys.
        /// </summary>
        /// <param name="useKey">The base registry key path.</param>
        /// <param name="logEnabled">True to enable logging, false to disable.</param>
        /// <param name="logger">Logger instance.</param>
        /// <returns>True if all registry keys were successfully updated; false as soon as one update fails.</returns>
        private static Boolean SetAllRegistryDebugLogs(string useKey, Boolean logEnabled, SetupLogger logger)
        {
            // The values are written as DWORD 1 or 0 under the key's Config entry.
            int actualSetting = (logEnabled) ? 1 : 0;
            // The && chain short-circuits: seven keys are set in order (the base key, then
            // Antispam, EmailSecurity, ActionServices, Attendant, Backend, WwwConf), and the first
            // failure stops the rest from being written.
            bool fileOk =
            RegistryUtils.SetRegistryEntry(useKey, "Config", "Debug", actualSetting, RegistryValueKind.DWord, logger) &&
            RegistryUtils.SetRegistryEntry(useKey + "\\Antispam", "Config", "Debug", actualSetting, RegistryValueKind.DWord, logger) &&
            RegistryUtils.SetRegistryEntry(useKey + "\\EmailSecurity", "Config", "Debug", actualSetting, RegistryValueKind.DWord, logger) &&
            RegistryUtils.SetRegistryEntry(useKey + "\\ActionServices", "Config", "Debug", actualSetting, RegistryValueKind.DWord, logger) &&
            RegistryUtils.SetRegistryEntry(useKey + "\\Attendant", "Config", "Debug", actualSetting, RegistryValueKind.DWord, logger) &&
            RegistryUtils.SetRegistryEntry(useKey + "\\Backend", "Config", "Debug", actualSetting, RegistryValueKind.DWord, logger) &&
            RegistryUtils.SetRegistryEntry(useKey + "\\WwwConf", "Config", "Debug", actualSetting, RegistryValueKind.DWord, logger);

            return fileOk;
        }

        /// <summary>
        /// Sets the trace settings for the specified .NET application
        /// </summary>
        /// <param name="sAppConfigFile">Name of the application's configuration file</param>
        /// <param name="bEnableTracing"> Boolean to enable or disable the trace settings</param>
        /// <param name="logger">Logger instance.</param>
        /// <returns>Boolean indicating success or failure</returns>
        private static Boolean SetManagedTracingSettings(string sAppConfigFile, bool bEnableTracing, SetupLogger logger)
        {
            // Only the first listeners node matched by this path is edited; any other matches are
            // ignored.
            string sXPathTraceNode = "//configuration/system.diagnostics/trace/listeners";

            // Setting the trace settings for the given application
            try
            {
                if (bEnableTracing)
                    logger.Info("Enabling trace settings for " + sAppConfigFile);
                else
                    logger.Info("Disabling trace settings for " + sAppConfigFile);

                XmlDocument xmlAppConfigFile = new XmlDocument();
                XmlTextReader xmlAppConfigReader = new XmlTextReader(sAppConfigFile);
                // A null resolver stops the reader from fetching any external resources the config
                // file refers to.
                xmlAppConfigReader.XmlResolver = null;
                // The reader is closed in finally so the file is no longer held open when it is
                // saved back at the end.
                try
                {
                    xmlAppConfigFile.Load(xmlAppConfigReader);
                }
                finally
                {
                    xmlAppConfigReader.Close();
                }

                // Check that node exists in file
                XmlNodeList xmlTraceNodes = xmlAppConfigFile.SelectNodes(sXPathTraceNode);
                if (xmlTraceNodes == null)
                {
                    logger.Info("No trace settings found for " + sAppConfigFile);
                    xmlAppConfigReader.Close();
                    return true;
                }
                // A file with no trace listeners counts as success and is left unsaved, so it does
                // not stop the caller's loop.
                if (xmlTraceNodes.Count == 0)
                {
                    logger.Info("No trace settings found for " + sAppConfigFile);
                    xmlAppConfigReader.Close();
                    return true;
                }

                // Setting the trace setting for the specified process
                foreach (XmlNode xmlNode in xmlTraceNodes[0].ChildNodes.Cast<XmlNode>().ToList())
                {
                    // The ToList snapshot allows children to be removed and appended during the
                    // loop, and the moved nodes are not visited again. Changed entries end up at
                    // the end of the listeners element.
                    switch (xmlNode.NodeType)
                    {
                        case XmlNodeType.Element:
                            {
                                // Disabling turns each add element into a comment with the same
                                // text, so <add name="x"/> becomes <!--<add name="x"/>-->. When
                                // enabling, elements are left alone.
                                if ((xmlNode.OuterXml.Trim().StartsWith("<add")) && (!bEnableTracing))
                                {
                                    //Inserting XML node as a comment
                                    XmlNode xmlCommentNode = xmlAppConfigFile.CreateNode(XmlNodeType.Comment, "add", "");
                                    xmlCommentNode.Value = xmlNode.OuterXml;
                                    xmlTraceNodes[0].RemoveChild(xmlNode);
                                    xmlTraceNodes[0].AppendChild(xmlCommentNode);
                                }
                                break;
                            }
                        case XmlNodeType.Comment:
                            {
                                // Enabling reverses that: a comment whose trimmed text starts with
                                // "<add" is parsed as XML. Text that is not well-formed makes
                                // LoadXml throw, and this method then returns false.
                                if ((xmlNode.Value.Trim().StartsWith("<add")) && (bEnableTracing))
                                {
                                    //Transforming comment as an XML document
                                    XmlDocument xmlDocComment = new XmlDocument();
                                    xmlDocComment.LoadXml(xmlNode.Value.Trim());

                                    // The comment text has no declaration, so the first child node
                                    // of the parsed document is the add element itself.
                                    XmlNode xmlDocCommentNode = xmlDocComment.ChildNodes[0];

                                    //Replacing the comment node with the node from the comment
                                    xmlTraceNodes[0].RemoveChild(xmlNode);
                                    // ImportNode is required because the parsed node belongs to a
                                    // different XmlDocument and cannot be appended as is.
                                    xmlTraceNodes[0].AppendChild(xmlAppConfigFile.ImportNode(xmlDocCommentNode, true));
                                }
                                break;
                            }
                    }
                }

                // Save the updated file
                xmlAppConfigReader.Close();
                // The file is saved whenever listeners exist, even when no entry changed, for
                // example when enabling a file with no commented entries.
                xmlAppConfigFile.Save(sAppConfigFile);
                logger.Info("Trace settings successfully adjusted for " + sAppConfigFile);

                return true;
            }
            catch (Exception ex)
            {
                // Any failure is logged with its message only, and false is returned to
                // SetupDebugLogs.
                logger.Info("Error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Restores a staged client settings file to destPath. If the installed and staged files
        /// both parse, components found only in the installed file are merged into the staged
        /// document, which is then saved over the installed one. If only the staged file parses, it
        /// is saved as it is. If the staged file does not parse, the installed file is kept when it
        /// parses, and otherwise the staged file is copied raw.
        /// </summary>
        private static void RestoreRemotingClientSettingsFile(string stagedPath, string destPath, SetupLogger log, string label)
        {
            // Without a logger nothing is restored. The callers delete the staged file after this
            // returns, whatever happened.
            if (log == null)
                return;

            if (string.IsNullOrEmpty(stagedPath) || !File.Exists(stagedPath))
            {
                log.Warn("RestoreRemotingClientSettingsFile: staged rclientsettings.xml missing for [{0}]", label);
                return;
            }

            if (string.IsNullOrEmpty(destPath))
            {
                log.Warn("RestoreRemotingClientSettingsFile: destination path empty for [{0}]", label);
                return;
            }

            try
            {
                // Failing to create the directory is only a warning; a later write to destPath
                // would then throw to the caller, which logs it.
                string destDir = Path.GetDirectoryName(destPath);
                if (!string.IsNullOrEmpty(destDir) && !Directory.Exists(destDir))
                    Directory.CreateDirectory(destDir);
            }
            catch (Exception ex)
            {
                log.Warn("RestoreRemotingClientSettingsFile: could not create destination directory for [{0}]: {1}", label, ex.Message);
            }

            XmlDocument targetDoc = null;
            bool targetLoaded = false;
            string targetLoadError;

            if (File.Exists(destPath))
            {
                // The installed file, when it exists and parses, supplies the default components
                // for the merge below.
                targetLoaded = TryLoadXml(destPath, out targetDoc, out targetLoadError);
                if (!targetLoaded)
                    log.Warn("Installed [{0}] rclientsettings.xml at [{1}] could not be parsed ({2}). Will restore staged file without merge.", label, destPath, targetLoadError);
            }

            XmlDocument stagedDoc;
            string stagedLoadError;
            if (!TryLoadXml(stagedPath, out stagedDoc, out stagedLoadError))
            {
                // When the staged copy cannot be parsed, a parsed installed file wins and the
                // staged contents are dropped.
                if (File.Exists(destPath) && targetLoaded)
                {
                    log.Warn("Staged [{0}] rclientsettings.xml could not be parsed ({1}). Keeping installed file [{2}].", label, stagedLoadError, destPath);
                    return;
                }

                log.Warn("Staged [{0}] rclientsettings.xml could not be parsed ({1}). Attempting raw restore copy to [{2}].", label, stagedLoadError, destPath);
                // The raw copy is used only when no parsed installed file is available, so a
                // broken staged file can still replace a missing or broken installed one.
                File.Copy(stagedPath, destPath, true);
                log.Info("Restored [{0}] rclientsettings.xml to [{1}] (staged file copied)", label, destPath);
                return;
            }

            if (targetLoaded && targetDoc != null)
            {
                // The staged document is passed as the merge target and the installed one as the
                // source. For example, staged components A and B plus installed A, B and C give A,
                // B and C, with added equal to 1.
                int added = MergeMissingRemotingClientComponents(stagedDoc, targetDoc);
                SaveXmlDocument(stagedDoc, destPath);
                log.Info("Restored [{0}] rclientsettings.xml to [{1}] (merged {2} component(s) from installed defaults)", label, destPath, added);
            }
            else
            {
                // With no usable installed file the staged document is written through
                // SaveXmlDocument, so its formatting is normalized even though its content is
                // unchanged.
                SaveXmlDocument(stagedDoc, destPath);
                log.Info("Restored [{0}] rclientsettings.xml to [{1}] (installed defaults unavailable)", label, destPath);
            }
        }

        private static bool TryLoadXml(string path, out XmlDocument doc, out string error)
        {
            // The out values are reset first, so on failure callers get a null document and the
            // exception's message, and on success an empty error string.
            doc = null;
            error = string.Empty;

            try
            {
                var loaded = new XmlDocument();
                loaded.XmlResolver = null;

                var settings = new XmlReaderSettings();
                // DTD processing is prohibited, so a file that contains a DOCTYPE fails to load
                // and is reported as unparsable.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;

                using (XmlReader reader = XmlReader.Create(path, settings))
                    loaded.Load(reader);

                doc = loaded;
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                doc = null;
                return false;
            }
        }

        private static int MergeMissingRemotingClientComponents(XmlDocument target, XmlDocument source)
        {
            // A missing document or root element means nothing is merged, and 0 is returned.
            if (target == null || target.DocumentElement == null || source == null || source.DocumentElement == null)
                return 0;

            // Components are matched by the trimmed text of their RemotableObject child, ignoring
            // case. A component without one is never added.
            var existingTargets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (XmlNode node in target.DocumentElement.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element || node.LocalName != "Component")
                    continue;

                string remoteObject = GetChildElementValue(node, "RemotableObject");
                if (!string.IsNullOrEmpty(remoteObject))
                    existingTargets.Add(remoteObject);
            }

            // New components are inserted before the first comment directly under the target root,
            // or appended at the end when the root has no comment.
            XmlNode firstCommentNode = null;
            foreach (XmlNode node in target.DocumentElement.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Comment)
                {
                    firstCommentNode = node;
                    break;
                }
            }

            int added = 0;
            foreach (XmlNode node in source.DocumentElement.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element || node.LocalName != "Component")
                    continue;

                string remoteObject = GetChildElementValue(node, "RemotableObject");
                if (string.IsNullOrEmpty(remoteObject) || existingTargets.Contains(remoteObject))
                    continue;

                XmlNode imported = target.ImportNode(node, true);
                if (firstCommentNode != null)
                    target.DocumentElement.InsertBefore(imported, firstCommentNode);
                else
                    target.DocumentElement.AppendChild(imported);

                // Adding each imported key to the set also stops duplicate components within the
                // source from being copied twice.
                existingTargets.Add(remoteObject);
                added++;
            }

            return added;
        }

        /// <summary>
        /// Only direct children are searched, and the first matching element wins. Its text is
        /// trimmed, and an empty string is returned when none exists.
        /// </summary>
        private static string GetChildElementValue(XmlNode parent, string localName)
        {
            if (parent == null)
                return string.Empty;

            foreach (XmlNode child in parent.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.LocalName == localName)
                    return (child.InnerText ?? string.Empty).Trim();
            }

            return string.Empty;
        }

        private static void SaveXmlDocument(XmlDocument doc, string path)
        {
            var settings = new XmlWriterSettings();
            settings.Indent = true;
            // UTF-8 without a byte order mark, while the XML declaration is still written.
            settings.Encoding = new UTF8Encoding(false);
            settings.OmitXmlDeclaration = false;
            settings.NewLineChars = "\r\n";
            // Replace mode writes every line break, including those inside text content, as the
            // CRLF set above.
            settings.NewLineHandling = NewLineHandling.Replace;

            // XmlWriter.Create with a file path creates or truncates the file, so the output fully
            // replaces any previous content.
            using (XmlWriter writer = XmlWriter.Create(path, settings))
                doc.Save(writer);
        }
    }
}

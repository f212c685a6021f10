using LANDETRO.Installer.Actions.Core;
using MailEssentials.Logger;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml;

namespace LANDETRO.Installer.Actions
{
    public static class FileActions
    {
        /// <summary>
        /// Run a deferred action, which deals with managed (i.e. not zip'ed up) files that are installed as
        /// part of the product.  This operation runs with UAC elevation.
        /// Supply the .NET assembly to run with a method matching the following signature:
        /// <code>public static ActionResult setup_xml_file_for_net40(Session session)</code>
        /// </summary>
        [CustomAction(nameof(SetupDeferredFileActions))]
        public static ActionResult SetupDeferredFileActions(Session session)
        {
            var log = session.GetLogger(nameof(SetupDeferredFileActions));
            log.Info("SetupDeferredFileActions >>>");

            if (!session.Database.Tables.Contains("DeferredFileActions"))
            {
                log.Info("DeferredFileActions table is missing, skipping");
                return ActionResult.Success;
            }
            else
            {
                log.Info("Querying DeferredFileActions table ...");
                
                TableInfo tableDefn = session.Database.Tables["DeferredFileActions"];
                string sql = tableDefn.SqlSelectString;
                log.Info("SQL: {0}",sql);
                using (var view = session.Database.OpenView(sql))
                {
                view.Execute();

                Record record = null;
                while ((record = view.Fetch()) != null)
                {
                    try
                    {
                        string file = record.GetString(1); // File
                        string action = record.GetString(2); // CustomAction
                        string param = record.GetString(3); // Params

                        log.Info("File: {0}", file);
                        log.Info("CustomAction: {0}", action);
                        log.Info("Params: {0}", param);

                        // session.Format expands the string (i.e. replaces the property placeholders with real values)
                        file = session.Format(file);                       
                        
                        // optional params; if they are null, the action will check the count, and exit early
                        if (!String.IsNullOrEmpty(param))
                        {
                            param = session.Format(param);
                        }

                        var customData = new CustomActionData();
                        customData["File"] = file;
                        customData["Params"] = param;

                        log.Info("Executing [{0}] with params [{1}]", action, customData.ToString());
                        session.DoAction(action, customData);
                    }
                    catch (Exception ex)
                    {
                        log.Error("Error while invoking custom actions: {0}", ex);
                    }
                    finally
                    {
                        record.Dispose();
                    }
                }
                }
                log.Info("SetupDeferredFileActions <<<");
                return ActionResult.Success;
            }
        }

        /// <summary>
        /// Deferred action to enable application logging, handles logic for .NET 4 (Logger.TracingNG.DirectoryListener)
        /// </summary>
        [CustomAction("DeferredEnableAppCfgLog")]
        public static ActionResult SetupManagedTracingNet40(Session session)
        {            
            var log = session.GetLogger("DeferredEnableAppCfgLog");
            return SetupManagedTracingImpl(log, session, "MailEssentials.Logger.TracingNG.DirectoryListener, MailEssentials.Logger");          
        }

        /// <summary>
        /// Deferred action to enable application logging, handles logic for .NET 2 (Logger.TracingNG.DirectoryListener.Net20)
        /// </summary>
        [CustomAction("DeferredEnableAppCfgLogNet20")]
        public static ActionResult SetupManagedTracingNet20(Session session)
        {
            var log = session.GetLogger("DeferredEnableAppCfgLogNet20");
            return SetupManagedTracingImpl(log, session, "MailEssentials.Logger.TracingNG.DirectoryListener, MailEssentials.Logger.Net20");
        }

        /// <summary>
        /// Core logic for deferred actions to enable application managed logging, fixes up the XML file described by the 
        /// property 'File'. Replaces directory listener entries with .NET 4 "MailEssentials.Logger.TracingNG.DirectoryListener, MailEssentials.Logger" 
        /// and .NET 2 "MailEssentials.Logger.TracingNG.DirectoryListener, MailEssentials.Logger.Net20"
        /// 
        /// XML file is also updated to point to correct logging path where required (all listener instances are updated)
        /// </summary>
        /// <param name="log"></param>
        /// <param name="session"></param>
        /// <param name="tracingType"></param>
        /// <returns>ActionResult.Success (whether everything succeeds or fails!)</returns>
        static ActionResult SetupManagedTracingImpl(ILogger log, Session session, string tracingType)
        {
            log.Info("SetupManagedTracingImpl >>>");

            var customData = session.CustomActionData;

            if (!customData.ContainsKey("File"))
            {
                // No 'File' parameter in CustomActionData will occur if no 'tracing config' targets exist in the product, this is normal for .NET 20
                log.Error("File parameter missing", customData.Count);
                log.Info("SetupManagedTracingImpl <<<");
                return ActionResult.Success;
            }
            else if (customData.Count != 2)
            {
                log.Error("Missing parameters (2-reqd, {0} provided)",customData.Count);
                log.Info("SetupManagedTracingImpl <<<");
                return ActionResult.Success;
            }

            string filePath = customData["File"];
            string debugLogPath = customData["Params"];

            // Note the 'File' is a full path for these custom actions, the CustomActionData gives us the resolved path.
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                log.Error("File name provided is invalid or it does not exist");
                log.Info("SetupManagedTracingImpl <<<");
                return ActionResult.Success;
            }
            else if (string.IsNullOrEmpty(debugLogPath))
            {
                log.Error("Debuglog path is invalid");
                log.Info("SetupManagedTracingImpl <<<");
                return ActionResult.Success;
            }
            
            // Note that changed nodes must be saved using XmlDocument.Save rather than XmlTextWriter
            // because XmlTextWriter does not preserve comments on save (even if they are not changed)
            var xml = new XmlDocument();

            try
            {
                log.Info("Loading [{0}]", filePath);
                xml.Load(filePath);
            }
            catch (Exception ex)
            {
                log.Error("Failed to load file: {0}", ex);
                log.Info("SetupManagedTracingImpl <<<");
                return ActionResult.Success;
            }

            XmlNodeList listeners = xml.SelectNodes("configuration/system.diagnostics/trace/listeners/comment() | configuration/system.diagnostics/trace/listeners/*");

            if (listeners == null)
            {
                log.Warn("No listeners found, exiting ....");
                log.Info("SetupManagedTracingImpl <<<");
                return ActionResult.Success;
            }
            else
            {
                bool isDirty = false; // overall check to see whether we need to write the xml file
                foreach (XmlNode listener in listeners)
                {
                    // listeners may be commented out, we need to uncomment and save in that case
                    if (listener != null)
                    {
                        XmlElement element = null;

                        if (listener.NodeType == XmlNodeType.Comment)
                        {
                            // The comment may include more than just the add element, only comments starting with an 'add' element are handled
                            if (!listener.Value.Trim().StartsWith("<add"))
                            {
                                continue;
                            }

                            // create an xml doc for this fragment and extract the element
                            XmlDocument commentDoc = new XmlDocument();
                            try
                            {
                                commentDoc.LoadXml(listener.Value.Trim());
                            }
                            catch (XmlException ex)
                            {
                                log.Warn("Skipping listener comment that could not be parsed: {0}", ex.Message);
                                continue;
                            }
                            element = (XmlElement)commentDoc.ChildNodes[0];
                        }
                        
                        // for non-comments Comment just convert from XmlNode to XmlElement
                        if (listener.NodeType == XmlNodeType.Element)
                        {
                            element = (XmlElement)listener;
                        }

                        string type = element.GetAttribute("type");

                        if (String.IsNullOrEmpty(type))
                        {
                            log.Warn("Type attribute in TraceListener configuration is missing :(");
                            continue;
                        }
                        bool itemDirty = false;
                        if (type.StartsWith("LANDETRO.Common.DirectoryListener"))
                        {
                            element.SetAttribute("type", tracingType);
                            element.SetAttribute("initializeData", debugLogPath);
                            itemDirty = true;
                        }
                        else if (type.StartsWith("MailEssentials.Logger.TracingNG.DirectoryListener"))
                        {
                            // updating require for debug log path only
                            element.SetAttribute("initializeData", debugLogPath);
                            itemDirty = true;
                        }

                        isDirty |= itemDirty;

                        // Update the comment node here so that when the file is saved it will be updated
                        if (itemDirty && listener.NodeType == XmlNodeType.Comment)
                        {
                            listener.Value = element.OuterXml;
                        }
                    }
                }

                // No point in saving the xml if we don't change it
                if (isDirty)
                {
                    try
                    {
                        log.Info("Saving [{0}]", filePath);
                        xml.Save(filePath);
                    }
                    catch (Exception ex)
                    {
                        // The file may be locked because Windows Installer schedules a pending file rename (WININIT.EXE) to update the file at next boot.
                        // Instead save to the temp file path recorded in PendingFileRenameOperations so the update takes effect after reboot.
                        log.Warn("Failed to save [{0}]: {1}", filePath, ex.Message);
                        log.Info("Checking PendingFileRenameOperations for a temp file targeting [{0}]", filePath);
                        string tempPath = TryFindPendingRenameSource(log, filePath);
                        if (!string.IsNullOrEmpty(tempPath) && File.Exists(tempPath))
                        {
                            try
                            {
                                log.Info("Saving to pending rename temp file [{0}] instead", tempPath);
                                xml.Save(tempPath);
                                log.Info("Successfully saved to pending rename temp file [{0}] — path will be correct after reboot", tempPath);
                            }
                            catch (Exception ex2)
                            {
                                log.Warn("Failed to save to pending rename temp file [{0}]: {1}", tempPath, ex2.Message);
                            }
                        }
                        else
                        {
                            log.Warn("No pending rename temp file found for [{0}] — config path will not be corrected until manually fixed or reinstalled", filePath);
                        }
                    }
                }
            }

            log.Info("SetupManagedTracingImpl <<<");
            return ActionResult.Success;
        }

        [CustomAction(nameof(InstallUnicornAPISupportUpgrade))]
        public static ActionResult InstallUnicornAPISupportUpgrade(Session session)
        {
            var log = session.GetLogger(nameof(InstallUnicornAPISupportUpgrade));

            try
            {
                string configurationPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\LANDETRO\UicornAPISettings";
                Environment.SetEnvironmentVariable("UNICORNACCOUNTSAPICONFIGBASEPATH", configurationPath, EnvironmentVariableTarget.Machine);
                Directory.CreateDirectory(configurationPath);

                System.Security.Principal.SecurityIdentifier networkUser = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.NetworkServiceSid, null);
                bool setPermissionCorrectly = SetFullAccess(networkUser, configurationPath);

                if (!setPermissionCorrectly)
                {
                    log.Warn("Could not grant user 'NETWORK SERVICE' R/W access to path '{0}'", configurationPath);
                }

                string envUrlString = Environment.GetEnvironmentVariable("UNICORNACCOUNTSAPISERVICEBASEURL", EnvironmentVariableTarget.Machine);
                if (string.IsNullOrEmpty(envUrlString))
                {
                    Environment.SetEnvironmentVariable("UNICORNACCOUNTSAPISERVICEBASEURL", "https://api.vendor.example/accounts/v2", EnvironmentVariableTarget.Machine);
                }
            }
            catch (Exception ex)
            {
                log.Error("Failed to install Unicorn API support: {0}", ex);
                return ActionResult.Failure;
            }
            return ActionResult.Success;
        }

        /// <summary>
        /// Reads values from HKLM\SYSTEM\CurrentControlSet\Control\Session Manager\PendingFileRenameOperations
        /// and returns the source temp file path if one targets <paramref name="targetPath"/>.
        /// </summary>
        static string TryFindPendingRenameSource(ILogger log, string targetPath)
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager"))
                {
                    if (key == null)
                    {
                        log.Info("Registry key [{0}] not found", @"SYSTEM\CurrentControlSet\Control\Session Manager");
                        return null;
                    }

                    var entries = key.GetValue("PendingFileRenameOperations") as string[];
                    if (entries == null || entries.Length < 2)
                    {
                        log.Info("No PendingFileRenameOperations entries found");
                        return null;
                    }

                    log.Info("Found {0} PendingFileRenameOperations entries, searching for target [{1}]", entries.Length, targetPath);

                    // Entries come in pairs: [oldName, newName, oldName, newName, ...]
                    for (int i = 0; i < entries.Length - 1; i += 2)
                    {
                        string oldName = entries[i] ?? "";
                        string newName = entries[i + 1] ?? "";

                        // Strip \??\ NT device path prefix if present
                        if (oldName.StartsWith(@"\??\"))
                            oldName = oldName.Substring(@"\??\".Length);
                        if (newName.StartsWith(@"\??\"))
                            newName = newName.Substring(@"\??\".Length);

                        // The source of the rename (oldName) is the temp file.
                        // Match when newName equals our target path (temp file renamed to target).
                        if (!string.IsNullOrEmpty(newName) &&
                            string.Equals(newName, targetPath, StringComparison.OrdinalIgnoreCase))
                        {
                            log.Info("Found pending rename: [{0}] -> [{1}]", oldName, newName);
                            return oldName; // oldName is the temp file we can save to
                        }
                    }

                    log.Info("No pending rename entry found targeting [{0}]", targetPath);
                }
            }
            catch (Exception ex)
            {
                log.Warn("Failed to read PendingFileRenameOperations: {0}", ex.Message);
            }

            return null;
        }

        static string GetProgramFilesx86()
        {
            if (8 == IntPtr.Size
                || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        // https://support.microsoft.com/en-us/kb/323390
        static bool SetFullAccess(System.Security.Principal.SecurityIdentifier user, string folder)
        {
            var folderAccessRule = new FileSystemAccessRule(user, FileSystemRights.FullControl,
                                                                        InheritanceFlags.None,
                                                                        PropagationFlags.NoPropagateInherit, AccessControlType.Allow);

            // Get a DirectoryInfo object for the specified folder.
            var dInfo = new DirectoryInfo(folder);

            // Get the DirectorySecurity object that represents the current security settings.
            var dSecurity = dInfo.GetAccessControl(AccessControlSections.Access);

            // Add the FileSystemAccessRule to the security settings.
            bool modified = false;
            dSecurity.ModifyAccessRule(AccessControlModification.Set, folderAccessRule, out modified);

            if (!modified)
            {
                return false;
            }

            // re-apply for files
            folderAccessRule = new FileSystemAccessRule(user, FileSystemRights.FullControl,
                                                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                                        PropagationFlags.InheritOnly, AccessControlType.Allow);

            modified = false;
            dSecurity.ModifyAccessRule(AccessControlModification.Add, folderAccessRule, out modified);

            if (!modified)
            {
                return false;
            }
            else
            {
                dInfo.SetAccessControl(dSecurity);
            }

            return true;
        }
    }
}

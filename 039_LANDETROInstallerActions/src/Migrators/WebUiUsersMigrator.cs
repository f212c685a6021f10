/*
 * Builds the role file Usermanagement.xml from the allow lists in a web.config during a deferred
 * installer action. It loads the existing role file or creates a new one, collects user and role
 * names from the config, and resolves each name to a SID through UserManagement.AddRange under one
 * role chosen by the RSS and MES flags. It then makes sure the local administrators group is
 * present, locked and granted FullConfigAdmin, and saves the file. When the MES flag is off, it
 * renames the web.config to a .old file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using LANDETRO.Installer.Actions.Core;
using LANDETRO.Installer.Actions.Model;
using Microsoft.Deployment.WindowsInstaller;
using System.Security.Principal;

namespace LANDETRO.Installer.Actions.Migrators
{
    class WebUiUsersMigrator : IMigrator
    {
        /// <summary>
        /// Migrates the users from the webconfig ...
        /// </summary>
        public void DoMigration(Session session)
        {
            // Every input comes from CustomActionData. A flag is on only when its value is exactly
            // "1".
            var log = SetupLogger.CreateForSession(session, "MigrateWebUiUsers");

            log.Info("Starting ...");

            string webapiFile = session.CustomActionData["Path"];
            string configFolder = session.CustomActionData["MSECDATADIR"];
            bool isRss = "1".Equals(session.CustomActionData["RssMode"]);
            bool isMes = "1".Equals(session.CustomActionData["MesMode"]);
            bool isUserMode = "1".Equals(session.CustomActionData["UserMode"]);

            var userManagementFile = Path.Combine(configFolder, "Usermanagement.xml");

            UserManagement userMgmt;
            if (File.Exists(userManagementFile))
            {
                // An existing file is reused, so SIDs and roles that are already there are kept
                // and merged with what this run adds.
                userMgmt = UserManagement.Load(userManagementFile);
            }
            else
            {
                // isUserMode is passed as the activeDirectoryMode argument, which sets
                // UsingActiveDirectory.
                userMgmt = UserManagement.Create(isUserMode);
            }

            log.Info("Loading {0} ...", webapiFile);
            // query the web.config xml file
            var doc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while the document is
            // parsed.
            doc.XmlResolver = null;
            using (var input = File.OpenRead(webapiFile))
            {
                doc.Load(input);
            }
            log.Info("Loading {0} ... complete", webapiFile);
            //<configuration><system.web><authorization><allow users="..."/>
            var users = new List<String>();
            var nl = doc.SelectNodes("configuration/system.web/authorization/allow[@users]");

            if (nl != null)
            {
                // Each users attribute is split on commas, and empty entries are dropped. For
                // example, "a,b,,c" gives a, b and c. Spaces are not trimmed, so "a, b" yields "
                // b".
                var items =
                    from item in nl.Cast<XmlElement>()
                    select item.GetAttribute("users").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                // The per-element arrays are flattened into one sequence of names.
                var enumerable = from item in items from username in item select username;
                users.AddRange(enumerable);
            }
            else if(isRss)
            {
                log.Info("Authorized rss admins list found empty/missing");
            }
            else
            {
                log.Info("Authorized config admins list found empty/missing");
            }

            //<configuration><system.web><authorization><allow roles="..." /></authorization></system.web></configuration>
            nl = doc.SelectNodes("configuration/system.web/authorization/allow[@roles]");

            if (nl != null)
            {
                var items =
                    from item in nl.Cast<XmlElement>()
                    select item.GetAttribute("roles").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                var enumerable = from item in items from role in item select role;
                // Role names go into the same list as user names, because AddRange resolves each
                // name to a SID whether it is a user or a group.
                users.AddRange(enumerable);
            }
            else if(isRss)
            {
                log.Info("Authorized rss admin groups list found empty/missing");
            }
            else
            {
                log.Info("Authorized config admin groups list found empty/missing");
            }

            if (isRss)
            {
                // AddRange resolves each name to a SID. A name that fails is logged and skipped.
                userMgmt.AddRange(users, log, "RssAccess");
            }
            else
            {
                // Passing FullConfigAdmin to AddRole clears any other roles an existing entry had.
                userMgmt.AddRange(users, log, "FullConfigAdmin");
            }

            List<string> quaradmins;
            string xpath;
            XmlNodeList nl2;
            IEnumerable<string> enumerable2;
            XmlNodeList nl3;
            IEnumerable<string> enumerable3;
            if (!isRss)
            {
                quaradmins = new List<String>();
                // MES installs read the default.aspx location block, and other installs read the
                // quarantine block.
                xpath = isMes ? "configuration/location[@path=\"default.aspx\"]/system.web/authorization/allow[@users]" : "configuration/location[@path=\"quarantine\"]/system.web/authorization/allow[@users]";
                nl2= doc.SelectNodes(xpath);
                if (nl2 != null)
                {
                    var items2 =
                        from item in nl2.Cast<XmlElement>()
                        select item.GetAttribute("users").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    enumerable2 = from item in items2 from userlist in item select userlist;      
                    quaradmins.AddRange(enumerable2);
                } 
                else
                {
                    log.Info("Authorized quarantine users list found empty/missing");
                }

                xpath = isMes ? "configuration/location[@path=\"default.aspx\"]/system.web/authorization/allow[@roles]" : "configuration/location[@path=\"quarantine\"]/system.web/authorization/allow[@roles]";
                nl3 = doc.SelectNodes(xpath);

                if (nl3 != null)
                {
                    var items3 =
                    from item in nl3.Cast<XmlElement>()
                        select item.GetAttribute("roles").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    enumerable3 = from item in items3 from rolelist in item select rolelist;      
                    quaradmins.AddRange(enumerable3);
                }
                else
                {
                    log.Info("Authorized quarantine group list found empty/missing");
                }

                // AddRole(string[]) does not add QuarAdmin to an entry that already holds
                // FullConfigAdmin, so full admins keep a single role.
                userMgmt.AddRange(quaradmins, log, "QuarAdmin");
            }

            // Force create and then always set the SID of the built-in local administrators group to the default/master account
            var administratorsSid = Userlookup.GetAdministratorsGroup();
            // The indexer matches on the SID string. A missing administrators group is added as a
            // group entry.
            if (userMgmt[administratorsSid] == null)
            {
                log.Info("Adding default administrators group  ({0} - {1}) ", administratorsSid.Name, administratorsSid.Value);
                userMgmt.AddRole(administratorsSid.Value, new[] { "FullConfigAdmin" });
                userMgmt[administratorsSid].IsGroup = true;
            }
            log.Info("Setting default administrators group to locked ({0} - {1})", administratorsSid.Name, administratorsSid.Value);
            // Locked makes DeleteRole and DeleteUser refuse to change this entry.
            userMgmt[administratorsSid].Locked = true;
            // This call also runs for an entry that already existed, and it reduces that entry's
            // roles to FullConfigAdmin alone.
            userMgmt.AddRole(administratorsSid.Value, new[] { "FullConfigAdmin" });

            // Bugfix (32284/32286/32287)
            var adminSid2 = Userlookup.GetSecurityIdentifier(WellKnownSidType.WinBuiltinAdministratorsSid);
            // The well-known built-in administrators SID is updated only if a matching entry is
            // already present, for example one added through AddRange. In that case it is set to
            // FullConfigAdmin and marked as a locked group.
            if (userMgmt[adminSid2]!=null)
            {
                log.Info("Updating builtin/administrators group to the correct status due to aliases in AD");
                userMgmt.AddRole(adminSid2.Value, new[] { "FullConfigAdmin" });
                userMgmt[adminSid2].IsGroup = true;
                userMgmt[adminSid2].Locked = true;
            }


            log.Info("saving user management file - {0}", userManagementFile);
            // Save uses File.Create, so it overwrites the previous file.
            userMgmt.Save(userManagementFile);
            log.Info("saving user management file - done");

            if (!isMes)
            {
                // Rename the web config file for MSEC! This fixes a bug with IIS when installing to default /MSEC, /SMTPRELAY or /DIGEST site in IIS
                log.Info("Renaming MSEC web.config file (fixes issue with IIS and product-specific web sites)");
                // The old backup is deleted first because File.Move throws if the destination
                // exists. File.Delete does not throw when the file is missing.
                File.Delete(webapiFile + ".old");
                File.Move(webapiFile, webapiFile + ".old");
            }

        }
    }
}

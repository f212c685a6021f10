/*
 * Turns quarantine on or off in the configuration database, using the IIS helper to check the
 * target site and build the quarantine URL. Setting SiteId immediately resolves the value, either
 * a numeric ID or a site name, to an enumerated site's ID, and throws if no site matches. Execute
 * then either clears the Enabled flag or, when given enable, a resolved site and a vdir name, gets
 * the site's base URL, appends the vdir, and writes the flag, site ID, vdir and URL. Each write
 * opens its own ConfigurationDatabase at the optional db path.
 */
using System;
using System.Data.OleDb;
using System.Diagnostics;
using mesadmin.Core;
using mesadmin.Helpers;
using IISVirtualDirectory;

namespace mesadmin.Tasks
{
    [Core.Task("quarantine")]
    public class QuarantineTask : ITask
    {
        private readonly IISVirDir _iis = new IISVirDir();

        private string _databasePath;
        private bool _enable;
        private bool _disable;
        private string _siteId;
        private string _vdir;

        /// <summary>
        /// Only ProcessSiteId assigns this; it keeps its default of 0 when siteId is never given.
        /// </summary>
        private int _actualSiteId;
        private string _siteName = null;

        [TaskParameter("db", Optional = true)]
        public string DatabasePath
        {
            get { return _databasePath; }
            set { _databasePath = value; }
        }

        [TaskParameter("enable", Optional = true)]
        public bool Enable
        {
            get { return _enable; }
            set { _enable = value; }
        }

        [TaskParameter("disable", Optional = true)]
        public bool Disable
        {
            get { return _disable; }
            set { _disable = value; }
        }

        [TaskParameter("siteId", Optional = true)]
        public string SiteId
        {
            get { return _siteId; }
            // Verification runs during assignment and uses _iis, which the field initializer has
            // already created, so a site value that matches nothing fails while parameters are
            // being set, before Execute.
            set
            {
                _siteId = value;
                if (!ProcessSiteId())
                    throw new Exception("Could not verify Site ID");
            }
        }

        [TaskParameter("vdir", Optional = true)]
        public string VirtualDirectoryName
        {
            get { return _vdir; }
            set { _vdir = value; }
        }

        public void Execute()
        {
            // Setting both flags writes nothing.
            if (_enable && _disable) //silly check but just to be safe
            {
                Trace.TraceError("Cannot use /enable and /disable together");
                return;
            }

            // Disable needs neither a site nor a vdir, so it runs before those checks.
            if (_disable)
            {
                 DisableQuarantine();
                 return;
            }
 
            // With neither flag set, Execute does nothing.
            if (_enable)
            {
                if (_actualSiteId < 0)
                {
                    Trace.TraceError("Site ID is a negative value (possibly quarantine disabled) [value:{0}]", _siteId);
                    return;
                }

                if (string.IsNullOrEmpty(_vdir))
                {
                    Trace.TraceError("VistualDirectoryName is a not set (possibly quarantine disabled) [value:{0}]", _vdir ?? "<null>");
                    return;
                }

                EnableQuarantine();
            }
            
        }

        private void DisableQuarantine()
        {
            using (var database = new ConfigurationDatabase())
            {
                database.LoadFrom(_databasePath);

                // There is no WHERE clause, so every row is updated; only Enabled changes, and the
                // stored site, vdir and URL remain.
                using (var command = database.CreateCommand("UPDATE [quarantine] SET [Enabled]=@enabled"))
                {
                    database.AddParameterTo(command, "@enabled", OleDbType.Integer).Value = 0;
                    Trace.TraceInformation("Executing query to disable quarantine ...");
                    Trace.TraceInformation("Query result [{0}]", command.ExecuteNonQuery());
                }
            }
        }

        private void EnableQuarantine()
        {
            Trace.TraceInformation("Vdir Name: {0}", _vdir);
            Trace.TraceInformation("Site Id (actual): {0}", _actualSiteId);

            string uri;
            if(!_iis.getSiteIdURL(_actualSiteId, out uri))
            {
                Trace.TraceError("Could not retrieve site Url");
                return;
            }

            Trace.TraceInformation("Site Base URI: {0}", uri);

            // A missing virtual directory only produces a warning; the settings are still written.
            if (!_iis.VirtualDirExists(_actualSiteId, _vdir))
            {
                Trace.TraceWarning("Enabling Quarantine but VirtualDirectory does not exist");
            }

            // The slash is added only if it is missing, so base "X" and base "X/" both give
            // "X/quar" for vdir "quar".
            var url = uri;
            if (!url.EndsWith("/"))
            {
                url += "/";
            }

            url += _vdir;
            
            Trace.TraceInformation("Quarantine Site URI: {0}", url);

            using (var database = new ConfigurationDatabase())
            {
                database.LoadFrom(_databasePath);

                // There is no WHERE clause, so every row of the table gets these values.
                using (var command = database.CreateCommand("UPDATE [quarantine] SET [Enabled]=@enabled, [SiteId]=@siteid, [VirtualDirName]=@vdir, [QuarURL]=@quarurl"))
                {
                    database.AddParameterTo(command, "@enabled", OleDbType.Integer).Value = 1;
                    database.AddParameterTo(command, "@siteid", OleDbType.Integer).Value = _actualSiteId;
                    database.AddParameterTo(command, "@vdir", OleDbType.VarChar).Value = _vdir;
                    database.AddParameterTo(command, "@quarurl", OleDbType.VarChar).Value = url;

                    Trace.TraceInformation("Executing query to enable quarantine ...");
                    Trace.TraceInformation("Query result [{0}]",command.ExecuteNonQuery());
                }
            }
        }

        /// <summary>
        /// Walks the sites that EnumWebSites reports and stops at the first one that matches. A
        /// value that parses as an int is compared with each site ID; any other value is compared
        /// with the name from GetWebsiteName using case-sensitive Equals. On a match it stores that
        /// site's ID and name.
        /// </summary>
        protected bool ProcessSiteId()
        {
            bool parsed = true; 
            bool verified = false;
            int siteId;

            // For example, "1" is compared against IDs, while a site name fails to parse and is
            // compared against names.
            if (!int.TryParse(_siteId, out siteId))
            {
                Trace.TraceWarning("Cannot identify site id [{0}], comparing with site names", SiteId);
                parsed = false; 
            }

            int totalWebsites = _iis.EnumWebSites();
            int sid = 0;
            string sitename = null;
            for (int i = 0; i < totalWebsites; ++i)
            {
                Trace.TraceInformation("Getting site [{0}]", i);
                
                _iis.GetNextEnumeratedWebsite(i, out sid, out sitename);

                Trace.TraceInformation("Site Info for [{0}]: {1} ; '{2}'", i, sid, sitename);

                if (parsed)
                {
                    if (sid == siteId)
                        verified = true;
                }
                else
                {
                    string sn = _iis.GetWebsiteName(sid);
                    Trace.TraceInformation("Site Name [{0}]: {1}", i, sn);

                    // Sites whose name is empty are skipped in name mode.
                    if (!string.IsNullOrEmpty(sn))
                        verified = sn.Equals(SiteId);
                }

                if (verified)
                {
                    Trace.TraceInformation("Site ID verified: #{0}, ID: {1}, Name: {2}", i, sid, sitename);
                    _actualSiteId = sid;
                    _siteName = sitename;
                    break;
                }
            }

            // The SiteId setter turns a false result into an exception.
            if (!verified)
            {
                Trace.TraceError("Cannot identify site id (-siteid): {0})", _siteId);
                return false;
            }

            return true;
        }



    }
}

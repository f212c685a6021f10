/*
 * Loads the exported settings files from the Settings folder under an install directory and keeps
 * one deserialized section per settings type. It then builds maps that link policy IDs, policies
 * and Active Directory users. LoadFromDisk must run first: it fills the section cache that the
 * typed properties read, and it gathers antispam, attachment filtering and disclaimer policies
 * into one ID map. It then searches each local domain's directory so that each mail-enabled user
 * found is paired with at most one policy of each kind. Translators later read the sections and
 * ask which users a policy covers, or whether it covers all of them.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using MailEssentials.Logger;
using MailEssentials.Utilities;
using MailEssentials.Utilities.Identity;
using Ninja.Core;
using Ninja.Core.Policies;
using Ninja.Plugins.AntiSpamPlugin;
using Ninja.Plugins.AttachmentFilteringPlugin;
using Ninja.Plugins.Disclaimers;

namespace NinjaImporter.NinjaSettings
{
    /// <summary>
    /// A friendly wrapper for ZENVIVIO configuration information.
    /// </summary>
    public class NinjaConfiguration
    {
        private readonly static ILogger Log = LogManager.GetLogger("NinjaConfig");
        /// <summary>
        /// Keyed by the concrete type of each loaded section, so there is at most one section per
        /// type; Add throws ArgumentException if a second file yields a type already present.
        /// </summary>
        private readonly IDictionary<Type, INinjaSettings> _configurationCache 
            = new Dictionary<Type, INinjaSettings>();

        /// <summary>
        /// One map shared by all three policy kinds; if two kinds use the same ID, the later loop
        /// in LoadFromDisk wins (disclaimer over attachment filtering over antispam).
        /// </summary>
        private readonly Dictionary<int, Policy> _policyMap = new Dictionary<int, Policy>();
        
        private readonly Dictionary<Policy, List<UserInfo>> _policyUserMap
            = new Dictionary<Policy, List<UserInfo>>();

        /// <summary>
        /// Every user the directory search returns gets a key here, even one left with no policy,
        /// so the key count is the number of users scanned.
        /// </summary>
        private readonly Dictionary<UserInfo, List<Policy>> _userPolicyMap
            = new Dictionary<UserInfo, List<Policy>>();

        /// <summary>
        /// Shared read-only result for policies with no users, so no list is allocated per call.
        /// </summary>
        private readonly static List<UserInfo> EmptyUserList 
            = new List<UserInfo>();

        private readonly ZenvivioCharsetManager _charsetManager
            = new ZenvivioCharsetManager();

        public NinjaConfiguration() {
            // Default name of the directory attribute that holds a user's policy IDs; set it
            // before LoadFromDisk, because MapUsersToPolicies reads it then.
            ActiveDirectoryAttribute = "extensionAttribute7";
        }

        public string ActiveDirectoryAttribute { get; set; }
        public string InstallDirectory { get; private set; }
        public string SettingsDirectory { get; private set; }

        /// <summary>
        /// Loads every supported settings file, then builds the policy ID map, then maps users to
        /// policies; the last step needs the sections loaded by the first.
        /// </summary>
        public void LoadFromDisk(string installDirPath)
        {
            string settingsDir = Path.Combine(installDirPath, @"Settings");
            InstallDirectory = installDirPath;
            SettingsDirectory = settingsDir;

            // string.Equals is ordinal, so only a lowercase ".xml" extension matches and a file
            // ending ".XML" is ignored.
            var configFiles = 
                from filename in Directory.EnumerateFiles(settingsDir)
                let extension = Path.GetExtension(filename)
                where ".xml".Equals(extension)
                select filename;

            foreach ( var configFile in configFiles ) {
                using ( var fs = File.OpenRead(configFile) ) {
                    var loader = NinjaSettingsLoader.Load(fs);
                    if ( !loader.IsSupported() ) {
                        Log.Info("Configuration file [{0}] does not contain supported config element", Path.GetFileName(configFile));
                        continue;
                    }
                    // The loader is given this configuration, so a processor can read sections
                    // already loaded.
                    var config = (INinjaSettings)loader.GetConfiguration(this);
                    _configurationCache.Add(config.GetType(), config);
                    Log.Info("Configuration file loaded [{0}]", config.GetType());
                }
            }
            
            _policyMap.Clear();
            // These properties throw KeyNotFoundException if their settings file was not loaded;
            // this code is outside the try block, so the exception reaches the caller.
            foreach(var policy in AntispamSettings.Policies.Cast<AntiSpamPolicy>())
            {
                _policyMap[policy.ID] = policy;
                Log.Info("Policy [{0}] -> '{1}'", policy.ID, policy.Name );
            }
            foreach (var policy0 in AttachmentFilteringSettings.Policies.Cast<AttachmentFilteringPolicy>())
            {
                _policyMap[policy0.ID] = policy0;
                Log.Info("Policy [{0}] -> '{1}'", policy0.ID, policy0.Name );
            }
            foreach (var policy1 in DisclaimerSettings.Policies.Cast<DisclaimersPolicy>())
            {
                _policyMap[policy1.ID] = policy1;
                Log.Info("Policy [{0}] -> '{1}'", policy1.ID, policy1.Name );
            }

            Log.Info("Determing user <-> policy association");
            // Directory failures or a malformed policy ID end the whole mapping; the error is only
            // logged, and the maps keep whatever was added before the failure.
            try 
            { 
                MapUsersToPolicies(); 
            } 
            catch (Exception ex) 
            {
                Log.Error("Failed to map the users to policies in ZENVIVIO ({0})", ex);
            }
        }

        /// <summary>
        /// For each local domain, pages through every user with an SMTP proxy address (names
        /// starting with SystemMailbox excluded). It starts each user from the default policy of
        /// each kind, then applies the IDs in the user's policy attribute, and records the
        /// resulting pairs in both maps.
        /// </summary>
        private void MapUsersToPolicies()
        {
            foreach ( var domain in LocalDomains ) 
            {
                // Build a collection of all Users *and* their proxyAddresses
                using ( var searchRoot = GetSearchRootForSpecifiedDomain(domain.Name) )
                using ( var ds = new DirectorySearcher {
                    PageSize = 999,
                    CacheResults = false,
                    SizeLimit = 0,
                    SearchRoot = searchRoot,
                    PropertiesToLoad = {
                        ActiveDirectoryAttribute,
                        "name",
                        "mail",
                        "objectSid",
                        "objectGUID"
                    },
                    Filter = "(&(objectClass=user)(proxyAddresses=smtp:*)(!(name=SystemMailbox*)))"
                } )
                using ( var matchingObjects = ds.FindAll() )
                foreach ( SearchResult current in matchingObjects ) 
                {
                    // Each attribute is optional and only its first value is used; a missing
                    // attribute leaves that UserInfo field unset.
                    var userInfo = new UserInfo();
                    if (current.Properties.Contains("name"))
                        userInfo.Name = current.Properties["name"][0].ToString();
                    if ( current.Properties.Contains("mail") )
                        userInfo.Mail = current.Properties["mail"][0].ToString();
                    if ( current.Properties.Contains("objectSid") ) {
                        var bytes = (byte[])current.Properties["objectSid"][0];
                        userInfo.Sid = SecurityIdentifier.CreateFromSid(bytes);
                    }
                    if ( current.Properties.Contains("objectGUID") ) {
                        var bytes = (byte[])current.Properties["objectGUID"][0];
                        userInfo.Id = new Guid(bytes);
                    }
                    userInfo.Path = current.Path;
                    // Adding the key before any policy is assigned keeps users with no policy in
                    // the user count used by PolicyAppliesToAllUsers.
                    if ( !_userPolicyMap.ContainsKey(userInfo) )
                        _userPolicyMap[userInfo] = new List<Policy>();

                    // Apply the platform defaults in case we don't find a 
                    // policy assigned to this user for this type.
                    Policy antispamPolicy 
                        = _policyMap.Where(x => x.Value.IsDefault && x.Value is AntiSpamPolicy)
                            .Select(x => x.Value).FirstOrDefault();
                    // Each default is the first policy of that kind flagged IsDefault, or null if
                    // none is. Defaults are recomputed for each user, so one user's overrides
                    // never carry over to the next.
                    Policy disclaimerPolicy 
                        = _policyMap.Where(x => x.Value.IsDefault && x.Value is DisclaimersPolicy)
                            .Select(x => x.Value).FirstOrDefault();
                    Policy attachmentFilteringPolicy 
                        = _policyMap.Where(x => x.Value.IsDefault && x.Value is AttachmentFilteringPolicy)
                            .Select(x => x.Value).FirstOrDefault();

                    // The AD attribute on the User that contains the policies applied to that 
                    // user. For ZENVIVIO this is a semi-colon separated list of integers.
                    if ( current.Properties.Contains(ActiveDirectoryAttribute) ) {
                        var policyIds = current.Properties[ActiveDirectoryAttribute][0].ToString();
                        Log.Info("Supported policies for user [{1}/{2}]: {0}", policyIds, userInfo.Name, userInfo.Mail);
                        // For example, "7;;-3" splits into "7" and "-3"; empty pieces from doubled
                        // or trailing separators are dropped.
                        var pids = policyIds.Split(new []{';'}, StringSplitOptions.RemoveEmptyEntries);
                        // Convert.ToInt32 throws FormatException on a non-numeric piece, which
                        // ends the mapping for all remaining users via the catch in LoadFromDisk.
                        var policyList = pids.Select(x => Convert.ToInt32(x)).ToList();
                        // IDs are applied in order, and later ones override earlier ones. With
                        // "7;-3", where 7 is an antispam policy, the user ends with no antispam
                        // policy; with "-3;7" the user ends with policy 7.
                        foreach ( var pid in policyList ) {
                            if (pid < 0) {
                                // -2 through -4 indicate "No Filtering" for each type
                                switch (pid) {
                                    case -2:
                                        attachmentFilteringPolicy = null;
                                        Log.Info("User [{0}] has no attachment filtering policy", userInfo.Name);
                                        break;
                                    case -3:
                                        antispamPolicy = null;
                                        Log.Info("User [{0}] has no antispam filtering policy", userInfo.Name);
                                        break;
                                    case -4:
                                        disclaimerPolicy = null;
                                        Log.Info("User [{0}] has no disclaimer filtering policy", userInfo.Name);
                                        break;
                                    default:
                                        Log.Warn("User [{0}] has an unknown disabled policy ID", userInfo.Name);
                                        break;
                                }
                            } else if ( !_policyMap.ContainsKey(pid) ) {
                                // An ID not in the map leaves that kind's current choice, usually
                                // the default, unchanged.
                                Log.Warn("User [{0}] has a policy that is not available in this configuration", userInfo.Name);
                                continue;
                            } else {
                                var p = _policyMap[pid];
                                if ( p is AntiSpamPolicy )
                                    antispamPolicy = p;
                                else if ( p is AttachmentFilteringPolicy )
                                    attachmentFilteringPolicy = p;
                                else if ( p is DisclaimersPolicy )
                                    disclaimerPolicy = p;
                                else
                                    Log.Warn("Unknown policy type [{0}]", p.GetType());
                            }
                        }
                    } else {
                        Log.Info("Supported policies for user [{0}/{1}]: Defaults", userInfo.Name, userInfo.Mail);
                    }

                    // At most one policy per kind reaches the maps; a kind set to null by a "no
                    // filtering" ID is skipped below.
                    var policies = new List<Policy> {
                        antispamPolicy,
                        disclaimerPolicy,
                        attachmentFilteringPolicy
                    };
                    foreach ( var policy in policies ) {
                        if ( policy == null )
                            continue;
                        Log.Info("Assigning ZENVIVIO policy [{0}] to user [{1}]", policy.Name, userInfo.Name);
                        if ( !_policyUserMap.ContainsKey(policy) )
                            _policyUserMap[policy] = new List<UserInfo>();
                        _policyUserMap[policy].Add(userInfo);

                        if ( !_userPolicyMap.ContainsKey(userInfo) )
                            _userPolicyMap[userInfo] = new List<Policy>();
                        _userPolicyMap[userInfo].Add(policy);
                    }
                }
            }
        }

        private DirectoryEntry GetSearchRootForSpecifiedDomain(string domain)
        {
            string ldapPath = @"LDAP://" + domain + @"/";
            DirectoryEntry directoryObject = null;
            string defaultNamingContext;
            using ( var rootEntry = new DirectoryEntry(ldapPath + "RootDSE") ) {
                defaultNamingContext = rootEntry.Properties["defaultNamingContext"].Value.ToString();
            }
            directoryObject = new DirectoryEntry(ldapPath + defaultNamingContext);
            return directoryObject;
        }

        /// <summary>
        /// Like the other section properties, this throws KeyNotFoundException when no file
        /// produced that section type.
        /// </summary>
        public NinjaLocalDomains LocalDomains {
            get { return (NinjaLocalDomains) _configurationCache[typeof(NinjaLocalDomains)];}
        }

        public AntiSpamPluginSettings AntispamSettings {
            get { return (AntiSpamPluginSettings) _configurationCache[typeof(AntiSpamPluginSettings)]; }
        }

        public AttachmentFilteringPluginSettings AttachmentFilteringSettings {
            get { return (AttachmentFilteringPluginSettings) _configurationCache[typeof(AttachmentFilteringPluginSettings)]; }
        }

        public DisclaimersPluginSettings DisclaimerSettings {
            get { return (DisclaimersPluginSettings) _configurationCache[typeof(DisclaimersPluginSettings)];}
        }

        public TemplatesCollection DisclaimerTemplates {
            get { return (TemplatesCollection)_configurationCache[typeof(TemplatesCollection)]; }
        }

        /// <summary>
        /// Every section loaded by LoadFromDisk, supported or not by a translator; ImportRunner
        /// walks these.
        /// </summary>
        public IEnumerable<INinjaSettings> ConfigurationSections {
            get { return _configurationCache.Values; }
        }

        public ZenvivioCharsetManager CharsetManager {
            get { return (ZenvivioCharsetManager) _configurationCache[typeof(ZenvivioCharsetManager)]; }
        }
        
        /// <summary>
        /// Returns a read-only view of the users assigned during mapping, or the shared empty list
        /// if the policy was never assigned.
        /// </summary>
        public IEnumerable<UserInfo> GetUsersAssignedToPolicy( Policy p ) {
            if ( !_policyUserMap.ContainsKey(p) )
                return EmptyUserList;
            return _policyUserMap[p].AsReadOnly();
        }

        public bool PolicyAppliesToAllUsers(Policy p) {
            if ( !_policyUserMap.ContainsKey(p) )
                return false;
            // For example, if 40 users were scanned and a policy was assigned to all 40, this is
            // true. Users left with no policy still count toward the 40, so a single one makes it
            // false.
            return _policyUserMap[p].Count == _userPolicyMap.Keys.Count;
        }
    }
}

/*
 * Backs the wizard pane that gathers the administrator e-mail address and, when no Exchange is
 * present or ExchangeVersion is Exchange2003, an SMTP server choice. Setup fills defaults from
 * installer variables, the administrator account name and the machine's DNS names. It also lists
 * SMTP server instances through SmtpServerManager. The selected server type drives several derived
 * flags that views bind to, and its setter notifies all of them together. Commit writes
 * ADMINISTRATOR_EMAIL, USE_LOCAL_SMTP, SMTPSERVER and LOCALDOMAINSLIST, and may shorten
 * INST_REQUIRED_COMPONENTS; Next picks the following pane from ISUPGRADE.
 */
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Installer.Common;
using MailEssentials.Utilities.Identity;
using MailEssentials.Utilities.NativeWrappers;
using MailEssentials.Utilities.Smtp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.DirectoryServices;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Principal;
using SecurityIdentifier = MailEssentials.Utilities.Identity.SecurityIdentifier;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
    public class EmailConfigurationViewModel : WizardPaneModel<EmailConfigurationViewModel>
    {
        private string _administratorEmail;

        private const string IIS_SMTP_SERVER = "IIS SMTP";
        private const string LANDETRO_SMTP_SERVER = "LANDETRO SMTP Server";

        /// <summary>
        /// These names are the entries RemoveSmtpServer2012InRequiredComponents drops from the
        /// semicolon list INST_REQUIRED_COMPONENTS, matched case-insensitively.
        /// </summary>
        private const string DEP_SMTP_SERVICE_2012 = "SMTP_SERVICE_2012";
        private const string DEP_SMTP_SERVICE_2008 = "SMTP_SERVICE_2008_R2";

        private SmtpServer _selectedSmtpServer;
        private bool _showSmtpServerConfiguration;
        /// <summary>
        /// This is true only after Setup's server listing succeeded. It is combined with
        /// IsIisSmtpSelected to decide between the server list and the missing-server message.
        /// </summary>
        private bool _smtpServersFound;
        private ObservableCollection<SmtpServerType> _smtpServerTypes;
        private SmtpServerType _selectedSmtpServerType;

        public IInstallerCore Installer { get; set; }
        public ITargetEnvironment TargetEnvironment { get; set; }

        public override void Setup()
        {
            Log.Info($"AdministratorEmailAddressViewModel::Setup >>");

            // This name is the fallback when the SID lookup below throws. The empty catch lets
            // Setup carry on with it.
            string administratorUserName = "administrator";
            try
            {
                // Try to get the localized name for the Administrator Account
                SecurityIdentifier domainSid = SecurityIdentifier.GetDomainSid();
                // The administrator SID is built from the domain SID, and its Name gives the
                // account's actual name, which can differ from the literal fallback.
                SecurityIdentifier administratorSid = SecurityIdentifier.CreateWellKnownSid(WellKnownSidType.AccountAdministratorSid, domainSid);

                administratorUserName = administratorSid.Name;
            }
            catch 
            {
            }

            _smtpServersFound = false;

            Log.Info($"AdministratorEmailAddressViewModel::Setup Initializing SMTP server types");
            SmtpServerTypes = new ObservableCollection<SmtpServerType>();
            SmtpServerTypes.Add(new SmtpServerType { Name = IIS_SMTP_SERVER });
            SmtpServerTypes.Add(new SmtpServerType { Name = LANDETRO_SMTP_SERVER });

            // This default type stays in place when SMTP configuration is hidden.
            SelectedSmtpServerType = SmtpServerTypes.FirstOrDefault( s => s.Name == LANDETRO_SMTP_SERVER);

            Log.Info($"AdministratorEmailAddressViewModel::Setup Initializing admin email");
            string defaultEmailAddress;
            
            if ( Installer.TryGetStringVariable("ADMINISTRATOR_EMAIL", out defaultEmailAddress)
                && !string.IsNullOrEmpty(defaultEmailAddress))
            {
                AdministratorEmail = defaultEmailAddress;
            }
            else
            {
                IPGlobalProperties machine = IPGlobalProperties.GetIPGlobalProperties();
                if (NetworkManagement.IsJoinedToDomain())
                {
                    AdministratorEmail = string.Format("{0}@{1}", administratorUserName, machine.DomainName);
                }
                else
                {
                    AdministratorEmail = string.Format("{0}@{1}", administratorUserName, machine.HostName);
                }
            }
            
            // The SMTP section is shown only when Exchange is absent or is Exchange2003. For any
            // other version it stays hidden, and Commit keeps an existing USE_LOCAL_SMTP value.
            if (TargetEnvironment.ExchangeInformation.IsPresent == false || TargetEnvironment.ExchangeInformation.Version == ExchangeVersion.Exchange2003)
            {
                Log.Info($"AdministratorEmailAddressViewModel::Setup Initializing SMTP configuration");
                ShowSmtpServerConfiguration = true;
                long lngValue = 0;

                // Only a DIFFERENTSMTPBINDINGS value of 1 turns on the inconsistent-instance
                // warning; any other value or a failed read clears it. This property raises no
                // change notification of its own.
                if ( Installer.TryGetIntegerVariable("DIFFERENTSMTPBINDINGS", out lngValue ) && lngValue ==  1)
                {
                    InconsistentSmtpSvcInstanceWarning = true;
                }
                else
                {
                    InconsistentSmtpSvcInstanceWarning = false;
                }

                SmtpServerManager manager = new SmtpServerManager();

                Log.Info("Trying to enumerating SMTP servers ...");
                IEnumerable<SmtpServer> smtpServers;
                if (manager.TryGetSmtpServers(out smtpServers))
                {
                    Log.Info("Loading SMTP servers ...");
                    _smtpServersFound = true;
                    SmtpServers = new ObservableCollection<SmtpServer>(smtpServers);

                    long useLocalSmtp;
                    // USE_LOCAL_SMTP equal to 1 restores the non-IIS type. Any other value, or a
                    // failed read, selects the IIS type.
                    if ( Installer.TryGetIntegerVariable("USE_LOCAL_SMTP", out useLocalSmtp )
                        &&  useLocalSmtp == 1)
                    {
                        SelectedSmtpServerType = SmtpServerTypes.FirstOrDefault(s => s.Name == LANDETRO_SMTP_SERVER);
                    }
                    else
                    {
                        SelectedSmtpServerType = SmtpServerTypes.FirstOrDefault(s => s.Name == IIS_SMTP_SERVER);
                    }

                    string smtpServerId;
                    // The stored SMTPSERVER is restored by matching InstanceId. An unknown or
                    // blank id falls back to the first listed server, which is null if the listing
                    // came back empty.
                    if (Installer.TryGetStringVariable("SMTPSERVER", out smtpServerId)
                        && !string.IsNullOrWhiteSpace(smtpServerId))
                    {
                        SelectedSmtpServer = SmtpServers.FirstOrDefault(s => smtpServerId.Equals(s.InstanceId));
                        if (SelectedSmtpServer == null)
                        {
                            SelectedSmtpServer = SmtpServers.FirstOrDefault();
                        }
                    }
                    else
                    {
                        SelectedSmtpServer = SmtpServers.FirstOrDefault();
                    }
                }
                else
                {
                    // With no servers found, the non-IIS type is selected and SelectedSmtpServer
                    // stays unset. ShowSmtpServerMissing then becomes true only if the user
                    // switches to IIS.
                    Log.Info("No SMTP servers detected");
                    _smtpServersFound = false;
                    SelectedSmtpServerType = SmtpServerTypes.FirstOrDefault(s => s.Name == LANDETRO_SMTP_SERVER);
                }
            }
            else
            {
                Log.Info($"Exchange 2007 or later detected, hiding SMTP Server configuration");
                ShowSmtpServerConfiguration = false;
            }

            Log.Info($"AdministratorEmailAddressViewModel::Setup <<");
        }

        public bool ShowSmtpServerMissing
        {
            get
            {
                return !_smtpServersFound && IsIisSmtpSelected;
            }
        }

        public bool ShowIISSmtpServerList
        {
            get
            {
                return _smtpServersFound && IsIisSmtpSelected;
            }
        }

        public bool InconsistentSmtpSvcInstanceWarning { get; set; }

        public bool ShowSmtpServerConfiguration
        {
            get
            {
                return _showSmtpServerConfiguration;
            }

            set
            {
                _showSmtpServerConfiguration = value;
                OnPropertyChanged(vm => vm.ShowSmtpServerConfiguration);
            }
        }

        public override bool Validated()
        {
            if (string.IsNullOrWhiteSpace(AdministratorEmail))
            {
                Log.Info($"Validated() << Email Invalid");
                return false;
            }

            // A missing server blocks the pane only while the IIS server list is actually shown.
            // With the non-IIS type, or with the section hidden, a null SelectedSmtpServer is
            // accepted.
            if (ShowSmtpServerConfiguration 
                && ShowIISSmtpServerList
                && SelectedSmtpServer == null)
            {
                Log.Info($"Validated() << SMTP Server invalid");
                return false;
            }

            return true;
        }

        public override void Commit()
        {
            Installer.SetStringVariable("ADMINISTRATOR_EMAIL", AdministratorEmail.Trim());

            if (ShowSmtpServerConfiguration)
            {
                // Choosing the non-IIS type stores 1 and removes the IIS SMTP service entries from
                // INST_REQUIRED_COMPONENTS. Choosing IIS stores 0 and leaves that list alone.
                Installer.SetIntegerVariable("USE_LOCAL_SMTP", IsLandetroSmtpSelected ? 1 : 0);
                if ( IsLandetroSmtpSelected)
                {
                    RemoveSmtpServer2012InRequiredComponents();
                }
            }
            else
            {
                long lValue;
                if ( !Installer.TryGetIntegerVariable("USE_LOCAL_SMTP", out lValue))
                {
                    //  Default to always use IIS smtp if we are not in a special case where we only have and require LANDETRO SMTP Server
                    Installer.SetIntegerVariable("USE_LOCAL_SMTP", 0);
                }
            }

            // Domains are resolved only when a server is selected. Without one, neither SMTPSERVER
            // nor LOCALDOMAINSLIST is written.
            if (SelectedSmtpServer != null)
            {
                Installer.SetStringVariable("SMTPSERVER", SelectedSmtpServer.InstanceId);

                if (TargetEnvironment.ExchangeInformation.Version == ExchangeVersion.Exchange2003)
                {
                    Log.Info("Resolving Exchange 2003 domains");
                    List<string> domains = new List<string>();

                    try
                    {
                        using (DirectoryEntry rootDse = new DirectoryEntry("LDAP://RootDSE"))
                        {
                            // RootDSE's configurationNamingContext names the configuration
                            // partition. Recipient policies are then searched beneath it, loading
                            // only their gatewayproxy values.
                            var configNamingContext = rootDse.Properties["configurationNamingContext"].Value;
                            Log.Info(@"Configuration Naming Context: " + configNamingContext);

                            using (DirectoryEntry searchRoot = new DirectoryEntry(@"LDAP://" + configNamingContext))
                            {
                                using (DirectorySearcher directorySearcher = new DirectorySearcher(searchRoot))
                                {
                                    directorySearcher.PropertiesToLoad.Add(@"gatewayproxy");
                                    directorySearcher.Filter = @"(objectClass=msExchRecipientPolicy)";

                                    using (SearchResultCollection policies = directorySearcher.FindAll())
                                    foreach (SearchResult policy in policies)
                                    {
                                        foreach (string proxy in policy.Properties["gatewayproxy"])
                                        {
                                            Log.Info("Gateway Proxy: [{0}]", proxy);
                                            // Only proxies starting with smtp:, in any case,
                                            // count, and the text after the first '@' is taken as
                                            // the domain. For example, SMTP:@sales.example.com
                                            // yields sales.example.com. Repeats across policies
                                            // are kept once.
                                            if (proxy.ToLower().StartsWith("smtp:"))
                                            {
                                                string proxyDomain = proxy.Substring(proxy.IndexOf('@') + 1);
                                                if (!domains.Contains(proxyDomain))
                                                {
                                                    domains.Add(proxyDomain);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A directory failure is only logged, and the domains gathered before it
                        // are still written below.
                        Log.Error("Failed to resolve Exchange 2003 domains: {0}", ex);
                    }

                    // Domains are joined with ':', as in a.example:b.example. An empty list writes
                    // an empty string.
                    Installer.SetStringVariable("LOCALDOMAINSLIST", String.Join(":", domains));
                }
                else
                {
                    Log.Info("Resolving IIS Smtp Server domains");
                    SmtpServerManager smtpServerManager = new SmtpServerManager();
                    {
                        IEnumerable<SmtpServerDomain> domains;
                        // If the domain query fails, LOCALDOMAINSLIST keeps whatever value it
                        // already had.
                        if (smtpServerManager.TryGetSmtpServerDomains(SelectedSmtpServer, out domains))
                        {
                            Installer.SetStringVariable("LOCALDOMAINSLIST", String.Join(":", domains.Select(d => d.Name)));
                        }
                        else
                        {
                            Log.Info("Failed to get list of local domains for selected SMTPServer");
                        }
                    }
                }
            }
        }

        public string AdministratorEmail
        {
            get
            {
                return _administratorEmail;
            }

            set
            {
                _administratorEmail = value;
                OnPropertyChanged(x => x.AdministratorEmail);
            }
        }

        public override void Next(IWizardNavigator navigator)
        {
            long isUpgrade;

            // An upgrade (ISUPGRADE equal to 1) skips web server setup and goes straight to the
            // ready pane. A failed read counts as not an upgrade.
            if ( Installer.TryGetIntegerVariable("ISUPGRADE", out isUpgrade)
                && isUpgrade == 1 )
            {
                navigator.NavigateTo<ReadyToInstallViewModel>();
            }
            else
            {
                navigator.NavigateTo<WebServerSetupViewModel>();
            }
        }

        public ObservableCollection<SmtpServer> SmtpServers { get; private set; }

        public SmtpServer SelectedSmtpServer
        {
            get { return _selectedSmtpServer; }
            set
            {
                _selectedSmtpServer = value;
                OnPropertyChanged(x => x.SelectedSmtpServer);
            }
        }

        public ObservableCollection<SmtpServerType> SmtpServerTypes
        {
            get { return _smtpServerTypes; }
            set
            {
                _smtpServerTypes = value;
                OnPropertyChanged(x => x.SmtpServerTypes);
            }
        }

        public SmtpServerType SelectedSmtpServerType
        {
            get { return _selectedSmtpServerType; }
            set
            {
                _selectedSmtpServerType = value;
                OnPropertyChanged(x => x.SelectedSmtpServerType);
                // Each derived flag is computed from _selectedSmtpServerType and has no setter of
                // its own. They are notified here so bound views refresh together.
                OnPropertyChanged(x => x.IsIisSmtpSelected);
                OnPropertyChanged( x => x.IsLandetroSmtpSelected);
                OnPropertyChanged(x => x.ShowSmtpServerMissing);
                OnPropertyChanged(x => x.ShowIISSmtpServerList);
            }
        }

        public bool IsIisSmtpSelected
        {
            get {
                if (_selectedSmtpServerType == null)
                {
                    return false;
                }

                // The comparison is case-insensitive. A null type makes both this flag and
                // IsLandetroSmtpSelected false.
                return string.Equals(_selectedSmtpServerType.Name, IIS_SMTP_SERVER, StringComparison.OrdinalIgnoreCase);
            }
        }

        public bool IsLandetroSmtpSelected
        {
            get {
                if (_selectedSmtpServerType == null)
                {
                    return false;
                }

                return string.Equals(_selectedSmtpServerType.Name, LANDETRO_SMTP_SERVER, StringComparison.OrdinalIgnoreCase);
            }
        }

        private void RemoveSmtpServer2012InRequiredComponents()
        {
            string requiredComponents;
            if ( Installer.TryGetStringVariable("INST_REQUIRED_COMPONENTS", out requiredComponents)
                && !string.IsNullOrEmpty(requiredComponents))
            {
                // Replace SMTP Server requirements
                var componentList = requiredComponents.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
                // Entries are split on ';', with empty entries dropped and the rest trimmed, so
                // "A; SMTP_SERVICE_2012 ;B" becomes "A;B". The variable is rewritten only when
                // something was removed, so an untouched list keeps its original spacing.
                int removed = componentList.RemoveAll( c => 
                    string.Equals(c, DEP_SMTP_SERVICE_2012, StringComparison.OrdinalIgnoreCase) 
                    || string.Equals(c, DEP_SMTP_SERVICE_2008, StringComparison.OrdinalIgnoreCase));
                if ( removed > 0)
                {
                    Installer.SetStringVariable("INST_REQUIRED_COMPONENTS", string.Join(";", componentList));
                }
            }
        }
    }
}

/*
 * Runs as a hosted service plugin that checks for available licenses on a background thread about
 * once a day and applies a newly selected product key. Init sets up the remoting objects,
 * configuration service, message resources and event log source. Start launches ServiceMain, and
 * Stop signals it and waits briefly for it to end. Each cycle rebuilds the authorization client,
 * validates the token, fetches licenses and picks one with SelectLicenseProcessRules. A changed,
 * accepted key is saved through SaveNewLicenseKey and reported in the event log, and a counter of
 * cycles that select no license raises a warning entry on the third in a row.
 */
using ML.Svc;
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Remoting;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using MEC.ConfigurationServices;
using System.Diagnostics;
using System.Resources;
using MEC.Configuration.Base;
using MEC.UnicornLicSvc.Base;
using Unicorn.AccountsApi.Client.Models;
using Unicorn.AccountsApi.Client.Exceptions;
using UnicornAuthorization.Providers;
using UnicornAuthorization.Models;
using UnicornAuthorization;
using UnicornAuthorization.Configuration;
using Unicorn.AccountsApi.Client;
using UnicornAuthorization.Helpers;

namespace MEC.UnicornLicSvc
{
    /// <summary>
    /// Derives from MarshalByRefObject so the host can call it across application domains by
    /// reference. Init, Start and Stop must be called in that order, because each uses fields the
    /// previous one sets.
    /// </summary>
    public class UnicornLicSvc : MarshalByRefObject, ML.Svc.IServicePlugin
    {
        #region Private Members

        private const string CATEGORY = "UnicornLicSvc";
        private const string LANDETRO_APP_LOG = "LANDETRO MailEssentials";
        private const string PLUGIN_NAME = "MEC.UnicornLicSvc.UnicornLicSvc";
        private const string SERVICE_NAME = "Unicorn license auto-update service.";

        private IServiceHost _host = null;
        /// <summary>
        /// Upper bound in milliseconds (10 s) that Stop waits for the worker thread; after it, Stop
        /// returns even if the thread is still running.
        /// </summary>
        private const int SERVICE_SHUTDOWN_TIMEOUT = 10000;
        private ManualResetEvent _shutdownEvent = null;
        private Thread _thread = null;
        private const int AUTO_UPDATE_TIMEOUT = 86400000; //24 hours in milliseconds
        private RemotingActivator _activator = null;
        private IRemotingHelper _remoteHelper = null;
         // Configuraiton service
        private ConfigurationService _configService = null;
        /// <summary>
        /// Rebuilt by InitializeUnicornAPI on every cycle; when the customer information was not
        /// read from file, only the provider is replaced and the other three keep their previous
        /// values.
        /// </summary>
        private CustomerInformationProvider _customerInformationProvider = null;
        private IAuthorizationConfiguration _authorizationConfiguration = null;
        private IAuthorizationResultMapper _authorizationResultMapper = null;
        private IAuthorizationClient _authorizationClient = null;

        private const int UNICORN_API_REQUEST_TIMOUT = 600000; //10 minutes
        private const int MAX_FAILED_COUNT_LICENSE_CHECK = 3;
        /// <summary>
        /// Counts cycles since a license was last selected: ServiceMain increments it before each
        /// check and resets it to 0 only when SelectLicenseProcessRules returns a license, so
        /// validation, fetch and selection failures all add to it.
        /// </summary>
        private int _failedConsecutiveLicenseCheck = 0;
        private ResourceManager _stringsProvider = null;

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public UnicornLicSvc()
            : base()
        {
        }
        #endregion Constructors

        # region Remoting
        public override object InitializeLifetimeService()
        {
            // A null lease means the remoting infrastructure never disconnects this object while
            // its domain is alive.
            return null;  // Lives forever.  Leases expire
        }
        #endregion Remoting

        #region Unicorn API
        /// <summary>
        /// Returns true only when the provider loaded from file; it then derives the client id from
        /// the stored authorization username and builds a fresh client. ServiceMain uses the result
        /// to skip a cycle's checks entirely.
        /// </summary>
        private bool InitializeUnicornAPI()
        {
            _customerInformationProvider = new CustomerInformationProvider();
            if (_customerInformationProvider.InitializedFromFile)
            {
                _authorizationConfiguration = new AuthorizationConfiguration();
                _authorizationResultMapper = new AuthorizationResultMapper();
                string clientId = _customerInformationProvider.ClientIdProvider.GetClientId(_customerInformationProvider.AuthorizationResult.Username);
                _authorizationClient = new AuthorizationClient(clientId, _authorizationConfiguration, _authorizationResultMapper);
                return true;
            }
            return false;
        }
        #endregion

        #region IServicePlugin Interface

        /// <summary>
        /// IServicePlugin interface method
        /// </summary>
        public string GetPluginName()
        {
            return PLUGIN_NAME;
        }

        public bool Init(IServiceHost host)
        {
            _host = host;
            UnicornLicSvcBase.LOG("Initializing UnicornLicSvc", CATEGORY);

            // Applies the remoting settings from this domain's configuration file so the activator
            // below can resolve IRemotingHelper and ConfigurationService; false turns off the
            // remoting security check.
            RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
            _activator = new RemotingActivator();
            _remoteHelper = (IRemotingHelper)_activator.GetObject(typeof(IRemotingHelper));
            _configService = (ConfigurationService)_activator.GetObject(typeof(ConfigurationService));
            // The result is ignored here because ServiceMain calls this again on every cycle.
            InitializeUnicornAPI();
            Assembly assemblyStrings = Assembly.Load("MEC.Web.Quarantine.Strings");
            // Event log messages are looked up by key in this resource set in ServiceMain and
            // SaveNewLicenseKey.
            _stringsProvider = new ResourceManager("MEC.Web.Quarantine.Strings.strings", assemblyStrings);
            // Registers the source once, so later entries written under this source name can be
            // logged.
            if (!EventLog.SourceExists(LANDETRO_APP_LOG))
            {
                EventLog.CreateEventSource(LANDETRO_APP_LOG, LANDETRO_APP_LOG);
            }
            UnicornLicSvcBase.LOG("UnicornLicSvc initialized", CATEGORY);
            return true;
        }

        public bool Start()
        {
            _host?.LogEvent("Starting Unicorn license auto-update service.", 1000);

            // Created unsignalled, so ServiceMain's wait runs to its timeout until Stop sets it.
            _shutdownEvent = new ManualResetEvent(false);

            ThreadStart ts = new ThreadStart(this.ServiceMain);
            _thread = new Thread(ts);
            _thread.Start();
            return true;

        }

        public void Stop()
        {
            _host.LogEvent("Stopping Unicorn license auto-update service.", 3000);
            _shutdownEvent.Set();
            // The worker sees the signal at its next WaitOne, which returns at once if the event
            // is already set, so a cycle still in progress can outlast this wait.
            _thread.Join(SERVICE_SHUTDOWN_TIMEOUT);
        }

        /// <summary>
        /// MEC.UnicornLicSvc entry point
        /// </summary>
        protected void ServiceMain()
        {
            UnicornLicSvcBase.LOG("ServiceMain()>>", CATEGORY);

            // One iteration per cycle: a check, then a wait of up to 24 hours that ends early when
            // Stop signals; only that signal breaks the loop.
            while (true)
            {
                try
                {
                    // Rebuilding each cycle picks up changes to the customer information file;
                    // when it was not loaded, the checks are skipped and only the wait runs.
                    if (InitializeUnicornAPI())
                    {
                        // Counted up front, so failures on three successive cycles give 1, 2, 3
                        // and the warning below fires at 3, while a fourth failure makes 4 and
                        // stays silent.
                        _failedConsecutiveLicenseCheck++;
                        Task<bool> taskvalidate = UnicornLicSvcBase.ValidateAuthorizationToken(_customerInformationProvider, _authorizationClient, UNICORN_API_REQUEST_TIMOUT, CATEGORY);
                        // Blocks this worker thread on each asynchronous call, which gets the
                        // 10-minute request timeout; a faulted task throws here and is caught
                        // below.
                        taskvalidate.Wait();
                        if (taskvalidate.Result)
                        {
                            Task<List<License>> taskllicenses = UnicornLicSvcBase.GetAvailableLicenses(_customerInformationProvider, _authorizationClient, UNICORN_API_REQUEST_TIMOUT, CATEGORY);
                            taskllicenses.Wait();
                            List<License> availableLicenses = taskllicenses.Result;
                            if (availableLicenses != null)
                            {
                                // The current key is read before it is overwritten and kept in
                                // Oldkey, which SaveNewLicenseKey uses to compare old and new
                                // license types.
                                LicensingPageObj licInfo = _remoteHelper.GetLicensePageInfo();
                                string strOldLicKey = licInfo.LicenseKey;
                                License licenseSelected = UnicornLicSvcBase.SelectLicenseProcessRules(availableLicenses);
                                if (licenseSelected != null)
                                {
                                    // Ordinal, case-sensitive comparison; an equal key leaves
                                    // configuration untouched but still counts as a successful
                                    // check.
                                    if (strOldLicKey != licenseSelected.ProductKey)
                                    {
                                        _remoteHelper.Oldkey = strOldLicKey;
                                        licInfo.LicenseKey = licenseSelected.ProductKey;
                                        // Saved only if the helper accepts the key and it is not
                                        // the literal evaluation key, compared after trimming and
                                        // lowercasing, so " Evaluation " is also refused.
                                        if (_remoteHelper.ValidateKey(licInfo.LicenseKey) && licInfo.LicenseKey.Trim().ToLowerInvariant() != "evaluation")
                                        {
                                            SaveNewLicenseKey(licInfo);
                                            UnicornLicSvcBase.LOG("License updated.", CATEGORY);
                                            string strMessage = _stringsProvider.GetString("/Licensing_aspx.NewLicenseSubject") + Environment.NewLine;
                                            // The placeholders are filled with Seats1 and then the
                                            // end-date string.
                                            strMessage += string.Format(_stringsProvider.GetString("/Licensing_aspx.NewLicenseMessage"), licenseSelected.Seats1, licenseSelected.LicenseEndDateString) + Environment.NewLine;
                                            EventLog log = new EventLog(LANDETRO_APP_LOG);
                                            log.Source = LANDETRO_APP_LOG;
                                            log.WriteEntry(strMessage, EventLogEntryType.Information);
                                        }
                                    }
                                    else
                                    {
                                        UnicornLicSvcBase.LOG("SelectLicenseProcessRules no change from current licence.", CATEGORY);
                                    }
                                    _failedConsecutiveLicenseCheck = 0;
                                }
                                else
                                {
                                    UnicornLicSvcBase.LOG("SelectLicenseProcessRules Request failed.", CATEGORY);
                                }
                            }
                            else
                            {
                                UnicornLicSvcBase.LOG("GetAvailableLicenses Request failed.", CATEGORY);
                            }
                        }
                        else
                        {
                            UnicornLicSvcBase.LOG("ValidateAuthorizationToken failed : re-authorization needed", CATEGORY);
                        }

                        // Equality rather than a greater-or-equal test keeps the warning to one
                        // entry per run of failures.
                        if (_failedConsecutiveLicenseCheck == MAX_FAILED_COUNT_LICENSE_CHECK)
                        {
                            string strMessage = _stringsProvider.GetString("/Licensing_aspx.FailedReachServerSubject") + Environment.NewLine;
                            strMessage += _stringsProvider.GetString("/Licensing_aspx.FailedReachServerMessage") + Environment.NewLine;
                            EventLog log = new EventLog(LANDETRO_APP_LOG);
                            log.Source = LANDETRO_APP_LOG;
                            log.WriteEntry(strMessage, EventLogEntryType.Information);
                        }
                    }

                    // Returns true only when Stop has set the event; after 24 hours it returns
                    // false and the next cycle starts.
                    if (_shutdownEvent.WaitOne(AUTO_UPDATE_TIMEOUT, false))
                    {
                        UnicornLicSvcBase.LOG("Stop requested", CATEGORY);
                        UnicornLicSvcBase.LOG("ServiceMain()<<", CATEGORY);
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including a faulted task, is logged locally and to the host,
                    // and the loop then continues.
                    UnicornLicSvcBase.LOG("exception: " + ex.ToString(), CATEGORY);
                    _host.LogException(CATEGORY, ex);
                }
            }
        }

        /// <summary>
        /// Save new licence key.
        /// </summary>
        /// After save common tasks to be processed before update completly
        /// <param name="licInfo">New licence key</param>
        private void SaveNewLicenseKey(LicensingPageObj licInfo)
        {
            // Persists the trimmed key as SERIAL in the general rule before sharing it through the
            // remoting helper.
            IRule rule = _configService.Read("Rule://general/<General>");
            rule.SetValue("SERIAL", licInfo.LicenseKey.Trim());
            _configService.Write(rule, false);
            rule.Close();
            _remoteHelper.SetSharedSerialNumber(licInfo.LicenseKey.Trim());

            // Oldkey was set by ServiceMain just before this call; the new type below is read from
            // the untrimmed key.
            LicenseType oldLicenseType = _remoteHelper.GetLicenseType(_remoteHelper.Oldkey);

            LicenseType newLicenseType = _remoteHelper.GetLicenseType(licInfo.LicenseKey);

            // If license has been changed from Evaluation to Full version
            // or EducationVersion, and also 3rd party IVirusScan.dll registred
            // we need to show the warning that 3rd party IVirusScan.dll must
            // be unregistered from VsCore or MESMIG. 
            if (oldLicenseType == LicenseType.Evaluation
                && (newLicenseType == LicenseType.Full
                    || newLicenseType == LicenseType.EducationVersion)
                && _remoteHelper.IsThirdPartyVSAPIDLLRegistered())
            {
                // Only logged; no configuration changes in this case.
                UnicornLicSvcBase.LOG("SaveNewLicenseKey - " + _stringsProvider.GetString("/Licensing_aspx.Warning"), CATEGORY);
            }

            // If license has been changed from any other type
            // to Evaluation, and 3rd party IVirusScan.dll 
            //not registred, then we need to set IVirusScan.dll as default.
            if (newLicenseType == LicenseType.Evaluation)
            {
                if (oldLicenseType == LicenseType.Full
                    || oldLicenseType == LicenseType.EducationVersion)
                {
                    // VSAPI options are turned off only when no third-party DLL is registered,
                    // while the EWS rule below is disabled on every change from Full or
                    // EducationVersion to Evaluation.
                    if (_remoteHelper.IsThirdPartyVSAPIDLLRegistered() == false)
                    {
                        VSAPIObj vsapiObj = new VSAPIObj();
                        vsapiObj.IsEnabled = false;
                        vsapiObj.IsBackgroundScanningEnabled = false;
                        vsapiObj.IsProactiveScanningEnabled = false;
                        _remoteHelper.SetVsapiOptions(vsapiObj);
                    }
                    IRule ewsRule = _configService.Read("Rule://ews/default");
                    // The finally block closes the rule even when the write throws.
                    try
                    {
                        ewsRule.SetValue("ENABLED", false);
                        _configService.Write(ewsRule, false);
                    }
                    finally
                    {
                        ewsRule.Close();
                    }
                }
            }

            // Case-insensitive, unlike the comparison in ServiceMain, so keys that differ only in
            // case do not trigger callHome.
            if (!_remoteHelper.Oldkey.Equals(licInfo.LicenseKey, StringComparison.OrdinalIgnoreCase))
            {
                //Sent stats to our server
                _remoteHelper.callHome(4); //sending license activation info anyway
            }
        }
        #endregion IServicePlugin Interface
    }
}

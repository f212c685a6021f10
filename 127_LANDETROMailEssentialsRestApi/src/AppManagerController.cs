/*
 * Exposes an HTTP API under the api/appmanager prefix for reading and changing mail-filtering
 * settings: per-filter actions, service switches, licensing and server status, users and roles,
 * blocklists, whitelists, greylist settings and content-filtering rules. Most actions resolve an
 * IRemotingHelper through a fresh RemotingActivator and follow a read-modify-write cycle: fetch an
 * info object, change only the fields the request supplies, and pass the whole object back to the
 * matching Set or Save call. Email block and allow entries go instead through a control-list
 * database handler initialised on the product's Data folder. Greylist timings go to the registry,
 * and the anti-spoofing actions go straight to an OLE DB configuration database. Many actions
 * catch errors and return HTTP 500, so sections of one request that were saved before a later
 * failure stay saved.
 */
using LANDETRO.MailEssentials.RestApi.Models;
using LANDETRO.MailEssentials.RestApi.Models.Requests;
using LANDETRO.MailEssentials.RestApi.Helpers;
using MEC.Configuration.Base;
using MEC.Configuration.Base.ControlLists;
using MEC.ConfigurationServices;
using MEC;
using MEC.Sid;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Web.Http;
using System.ServiceProcess;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using Newtonsoft.Json;

namespace LANDETRO.MailEssentials.RestApi
{
    /// <summary>
    /// Web API creates a new controller instance for each request, so the constructor's remote
    /// lookup and database-helper setup run on every call, whichever action is routed.
    /// </summary>
    [RoutePrefix("api/appmanager")]
    public class AppManagerController : ApiController
    {
        #region Constructor

        /// <summary>
        /// Remote helper resolved once per controller instance. The actions below resolve their own
        /// helper through a new RemotingActivator and do not read this field.
        /// </summary>
        private readonly IRemotingHelper _remoteHelper;
        /// <summary>
        /// Reads and writes the greylist whitelist switches, database path and maintenance
        /// timestamps kept in the antispam configuration database. GetGreylistServiceConfiguration
        /// and UpdateGreylist are the two users.
        /// </summary>
        private readonly AntispamConfigDbHelper _antispamConfigDbHelper;

        /// <summary>
        /// Construction needs the remote helper to be reachable, because MEProductFolder is read at
        /// once to build the database helper. If either step throws, the request fails before any
        /// action runs.
        /// </summary>
        public AppManagerController()
        {
            var remoteActivator = new RemotingActivator();
            _remoteHelper = (IRemotingHelper)remoteActivator.GetObject(typeof(IRemotingHelper));
            _antispamConfigDbHelper = new AntispamConfigDbHelper(_remoteHelper.MEProductFolder);
        }

        #endregion

        #region Actions

        /// <summary>
        /// Returns the action settings of fourteen filters in one JSON object. Each filter's
        /// Actions object is copied field by field into an ActionConfiguration, the mirror of
        /// UpdateActionsFromConfiguration, with IsLog exposed as IsLoggingActive. There is no
        /// try/catch here, so a failing remote call or a null info object is not turned into the
        /// explicit 500 that other actions build.
        /// </summary>
        [HttpGet]
        [Route("actions")]
        public IHttpActionResult GetActionsConfigurations()
        {
            var remoteActivator = new RemotingActivator();
            var remoteObject = (IRemotingHelper)remoteActivator.GetObject(typeof(IRemotingHelper));

            // Fourteen independent remote reads. Nothing is written, so their order does not
            // matter; a single failure aborts the whole response.
            var spamRazerInfo = remoteObject.GetSpamRazerInfo();
            var phishingInfo = remoteObject.GetPhishingInfo();
            var directoryHarvestingInfo = remoteObject.GetDirectoryHarvestingInfo();
            var blocklistInfo = remoteObject.GetBlocklistInfo();
            var ipBlocklistInfo = remoteObject.GetIPBlocklistInfo();
            var ipDNSBlocklistInfo = remoteObject.GetIPDNSBlocklistInfo();
            var uridnsBlocklistInfo = remoteObject.GetURIDNSBlocklistInfo();
            var senderPolicyInfo = remoteObject.GetSenderPolicyInfo();
            var antiSpoofingInfo = remoteObject.GetAntiSpoofing();
            var greylistInfo = remoteObject.GetGreylistInfo();
            var languageDetectionInfo = remoteObject.GetLanguageDetectionInfo();
            var headerCheckingInfo = remoteObject.GetHeaderCheckingInfo();
            var spamContentCheckingInfo = remoteObject.GetSpamContentCheckingInfo();
            var bayesianInfo = remoteObject.GetBayesianInfo();

            // A field added to ActionConfiguration has to be added to every block here and to
            // UpdateActionsFromConfiguration, or it will not round-trip between this GET and the
            // POST below.
            var configurationModel = new ActionsConfigurationModel
            {
                SpamRazerConfiguration = new ActionConfiguration
                {
                    ActionType = spamRazerInfo.Actions.ActionType,
                    IsDeliverEmailToMailbox = spamRazerInfo.Actions.IsDeliverEmailToMailbox,
                    ActionDeliveryType = spamRazerInfo.Actions.ActionDeliveryType,
                    ExchangeMailboxSubfolder = spamRazerInfo.Actions.ExchangeMailboxSubfolder,
                    IsSendToEmail = spamRazerInfo.Actions.IsSendToEmail,
                    SendToEmail = spamRazerInfo.Actions.SendToEmail,
                    IsSaveToSpecifiedFolder = spamRazerInfo.Actions.IsSaveToSpecifiedFolder,
                    SaveToSpecifiedFolder = spamRazerInfo.Actions.SaveToSpecifiedFolder,
                    IsTagEmailWithText = spamRazerInfo.Actions.IsTagEmailWithText,
                    TagEmailWithText = spamRazerInfo.Actions.TagEmailWithText,
                    ActionTagType = spamRazerInfo.Actions.ActionTagType,
                    IsAppendBlockReasonToSubject = spamRazerInfo.Actions.IsAppendBlockReasonToSubject,
                    IsLoggingActive = spamRazerInfo.Actions.IsLog,
                    LogPath = spamRazerInfo.Actions.LogPath
                },
                DirectoryHarvestingConfiguration = new ActionConfiguration
                {
                    ActionType = directoryHarvestingInfo.Actions.ActionType,
                    IsDeliverEmailToMailbox = directoryHarvestingInfo.Actions.IsDeliverEmailToMailbox,
                    ActionDeliveryType = directoryHarvestingInfo.Actions.ActionDeliveryType,
                    ExchangeMailboxSubfolder = directoryHarvestingInfo.Actions.ExchangeMailboxSubfolder,
                    IsSendToEmail = directoryHarvestingInfo.Actions.IsSendToEmail,
                    SendToEmail = directoryHarvestingInfo.Actions.SendToEmail,
                    IsSaveToSpecifiedFolder = directoryHarvestingInfo.Actions.IsSaveToSpecifiedFolder,
                    SaveToSpecifiedFolder = directoryHarvestingInfo.Actions.SaveToSpecifiedFolder,
                    IsTagEmailWithText = directoryHarvestingInfo.Actions.IsTagEmailWithText,
                    TagEmailWithText = directoryHarvestingInfo.Actions.TagEmailWithText,
                    ActionTagType = directoryHarvestingInfo.Actions.ActionTagType,
                    IsAppendBlockReasonToSubject = directoryHarvestingInfo.Actions.IsAppendBlockReasonToSubject,
                    IsLoggingActive = directoryHarvestingInfo.Actions.IsLog,
                    LogPath = directoryHarvestingInfo.Actions.LogPath
                },
                PhishingConfiguration = new ActionConfiguration
                {
                    ActionType = phishingInfo.Actions.ActionType,
                    IsDeliverEmailToMailbox = phishingInfo.Actions.IsDeliverEmailToMailbox,
                    ActionDeliveryType = phishingInfo.Actions.ActionDeliveryType,
                    ExchangeMailboxSubfolder = phishingInfo.Actions.ExchangeMailboxSubfolder,
                    IsSendToEmail = phishingInfo.Actions.IsSendToEmail,
                    SendToEmail = phishingInfo.Actions.SendToEmail,
                    IsSaveToSpecifiedFolder = phishingInfo.Actions.IsSaveToSpecifiedFolder,
                    SaveToSpecifiedFolder = phishingInfo.Actions.SaveToSpecifiedFolder,
                    IsTagEmailWithText = phishingInfo.Actions.IsTagEmailWithText,
                    TagEmailWithText = phishingInfo.Actions.TagEmailWithText,
                    ActionTagType = phishingInfo.Actions.ActionTagType,
                    IsAppendBlockReasonToSubject = phishingInfo.Actions.IsAppendBlockReasonToSubject,
                    IsLoggingActive = phishingInfo.Actions.IsLog,
                    LogPath = phishingInfo.Actions.LogPath
                },
                EmailBlocklistConfiguration = new ActionConfiguration
                {
                    ActionType = blocklistInfo.Actions.ActionType,
                    IsDeliverEmailToMailbox = blocklistInfo.Actions.IsDeliverEmailToMailbox,
                    ActionDeliveryType = blocklistInfo.Actions.ActionDeliveryType,
                    ExchangeMailboxSubfolder = blocklistInfo.Actions.ExchangeMailboxSubfolder,
                    IsSendToEmail = blocklistInfo.Actions.IsSendToEmail,
                    SendToEmail = blocklistInfo.Actions.SendToEmail,
                    IsSaveToSpecifiedFolder = blocklistInfo.Actions.IsSaveToSpecifiedFolder,
                    SaveToSpecifiedFolder = blocklistInfo.Actions.SaveToSpecifiedFolder,
                    IsTagEmailWithText = blocklistInfo.Actions.IsTagEmailWithText,
                    TagEmailWithText = blocklistInfo.Actions.TagEmailWithText,
                    ActionTagType = blocklistInfo.Actions.ActionTagType,
                    IsAppendBlockReasonToSubject = blocklistInfo.Actions.IsAppendBlockReasonToSubject,
                    IsLoggingActive = blocklistInfo.Actions.IsLog,
                    LogPath = blocklistInfo.Actions.LogPath
                },
                IPBlocklistConfiguration = new ActionConfiguration
                {
                    ActionType = ipBlocklistInfo.Actions.ActionType,
                    IsDeliverEmailToMailbox = ipBlocklistInfo.Actions.IsDeliverEmailToMailbox,
                    ActionDeliveryType = ipBlocklistInfo.Actions.ActionDeliveryType,
                    ExchangeMailboxSubfolder = ipBlocklistInfo.Actions.ExchangeMailboxSubfolder,
                    IsSendToEmail = ipBlocklistInfo.Actions.IsSendToEmail,
                    SendToEmail = ipBlocklistInfo.Actions.SendToEmail,
                    IsSaveToSpecifiedFolder = ipBlocklistInfo.Actions.IsSaveToSpecifiedFolder,
                    SaveToSpecifiedFolder = ipBlocklistInfo.Actions.SaveToSpecifiedFolder,
                    IsTagEmailWithText = ipBlocklistInfo.Actions.IsTagEmailWithText,
                    TagEmailWithText = ipBlocklistInfo.Actions.TagEmailWithText,
                    ActionTagType = ipBlocklistInfo.Actions.ActionTagType,
                    IsAppendBlockReasonToSubject = ipBlocklistInfo.Actions.IsAppendBlockReasonToSubject,
                    IsLoggingActive = ipBlocklistInfo.Actions.IsLog,
                    LogPath = ipBlocklistInfo.Actions.LogPath
                },
                GreylistConfiguration = new ActionConfiguration
                {
                    ActionType = greylistInfo.Actions.ActionType,
                    IsDeliverEmailToMailbox = greylistInfo.Actions.IsDeliverEmailToMailbox,
                    ActionDeliveryType = greylistInfo.Actions.ActionDeliveryType,
                    ExchangeMailboxSubfolder = greylistInfo.Actions.ExchangeMailboxSubfolder,
                    IsSendToEmail = greylistInfo.Actions.IsSendToEmail,
                    SendToEmail = greylistInfo.Actions.SendToEmail,
                    IsSaveToSpecifiedFolder = greylistInfo.Actions.IsSaveToSpecifiedFolder,
                    SaveToSpecifiedFolder = greylistInfo.Actions.SaveToSpecifiedFolder,
                    IsTagEmailWithText = greylistInfo.Actions.IsTagEmailWithText,
                    TagEmailWithText = greylistInfo.Actions.TagEmailWithText,
                    ActionTagType = greylistInfo.Actions.ActionTagType,
                    IsAppendBlockReasonToSubject = greylistInfo.Actions.IsAppendBlockReasonToSubject,
                    IsLoggingActive = greylistInfo.Actions.IsLog,
                    LogPath = greylistInfo.Actions.LogPath
                },
                IPDNSBlocklistConfiguration = new ActionConfiguration
                {
                    ActionType = ipDNSBlocklistInfo.Actions.ActionType,
                    IsDeliverEmailToMailbox = ipDNSBlocklistInfo.Actions.IsDeliverEmailToMailbox,
                    ActionDeliveryType = ipDNSBlocklistInfo.Actions.ActionDeliveryType,
                    ExchangeMailboxSubfolder = ipDNSBlocklistInfo.Actions.ExchangeMailboxSubfolder,
                    IsSendToEmail = ipDNSBlocklistInfo.Actions.IsSendToEmail,
                    SendToEmail = ipDNSBlocklistInfo.Actions.SendToEmail,
                    IsSaveToSpecifiedFolder = ipDNSBlocklistInfo.Actions.IsSaveToSpecifiedFolder,
                    SaveToSpecifiedFolder = ipDNSBlocklistInfo.Actions.SaveToSpecifiedFolder,
                    IsTagEmailWithText = ipDNSBlocklistInfo.Actions.IsTagEmailWithText,
                    TagEmailWithText = ipDNSBlocklistInfo.Actions.TagEmailWithText,
                    ActionTagType = ipDNSBlocklistInfo.Actions.ActionTagType,
                    IsAppendBlockReasonToSubject = ipDNSBlocklistInfo.Actions.IsAppendBlockReasonToSubject,
                    IsLoggingActive = ipDNSBlocklistInfo.Actions.IsLog,
                    LogPath = ipDNSBlocklistInfo.Actions.LogPath
                },
                URIDNSBlocklistConfiguration = new ActionConfiguration
                {
                    ActionType = uridnsBlocklistInfo.Actions.ActionType,
                    IsDeliverEmailToMailbox = uridnsBlocklistInfo.Actions.IsDeliverEmailToMailbox,
                    ActionDeliveryType = uridnsBlocklistInfo.Actions.ActionDeliveryType,
                    ExchangeMailboxSubfolder = uridnsBlocklistInfo.Actions.ExchangeMailboxSubfolder,
                    IsSendToEmail = uridnsBlocklistInfo.Actions.IsSendToEmail,
                    SendToEmail = uridnsBlocklistInfo.Actions.SendToEmail,
                    IsSaveToSpecifiedFolder = uridnsBlocklistInfo.Actions.IsSaveToSpecifiedFolder,
                    SaveToSpecifiedFolder = uridnsBlocklistInfo.Actions.SaveToSpecifiedFolder,
                    IsTagEmailWithText = uridnsBlocklistInfo.Actions.IsTagEmailWithText,
                    TagEmailWithText = uridnsBlocklistInfo.Actions.TagEmailWithText,
                    ActionTagType = uridnsBlocklistInfo.Actions.ActionTagType,
                    IsAppendBlockReasonToSubject = uridnsBlocklistInfo.Actions.IsAppendBlockReasonToSubject,
                    IsLoggingActive = uridnsBlocklistInfo.Actions.IsLog,
                    LogPath = uridnsBlocklistInfo.Actions.LogPath
                },
                SenderPolicyConfiguration = new ActionConfiguration
                {
                    ActionType = senderPolicyInfo.Actions.ActionType,
                    IsDeliverEmailToMailbox = senderPolicyInfo.Actions.IsDeliverEmailToMailbox,
                    ActionDeliveryType = senderPolicyInfo.Actions.ActionDeliveryType,
                    ExchangeMailboxSubfolder = senderPolicyInfo.Actions.ExchangeMailboxSubfolder,
                    IsSendToEmail = senderPolicyInfo.Actions.IsSendToEmail,
                    SendToEmail = senderPolicyInfo.Actions.SendToEmail,
                    IsSaveToSpecifiedFolder = senderPolicyInfo.Actions.IsSaveToSpecifiedFolder,
                    SaveToSpecifiedFolder = senderPolicyInfo.Actions.SaveToSpecifiedFolder,
                    IsTagEmailWithText = senderPolicyInfo.Actions.IsTagEmailWithText,
                    TagEmailWithText = senderPolicyInfo.Actions.TagEmailWithText,
                    ActionTagType = senderPolicyInfo.Actions.ActionTagType,
                    IsAppendBlockReasonToSubject = senderPolicyInfo.Actions.IsAppendBlockReasonToSubject,
                    IsLoggingActive = senderPolicyInfo.Actions.IsLog,
                    LogPath = senderPolicyInfo.Actions.LogPath
                },
                AntiSpoofingConfiguration = new ActionConfiguration
                {
                    ActionType = antiSpoofingInfo.Actions.ActionType,
                    IsDeliverEmailToMailbox = antiSpoofingInfo.Actions.IsDeliverEmailToMailbox,
                    ActionDeliveryType = antiSpoofingInfo.Actions.ActionDeliveryType,
                    ExchangeMailboxSubfolder = antiSpoofingInfo.Actions.ExchangeMailboxSubfolder,
                    IsSendToEmail = antiSpoofingInfo.Actions.IsSendToEmail,
                    SendToEmail = antiSpoofingInfo.Actions.SendToEmail,
                    IsSaveToSpecifiedFolder = antiSpoofingInfo.Actions.IsSaveToSpecifiedFolder,
                    SaveToSpecifiedFolder = antiSpoofingInfo.Actions.SaveToSpecifiedFolder,
                    IsTagEmailWithText = antiSpoofingInfo.Actions.IsTagEmailWithText,
                    TagEmailWithText = antiSpoofingInfo.Actions.TagEmailWithText,
                    ActionTagType = antiSpoofingInfo.Actions.ActionTagType,
                    IsAppendBlockReasonToSubject = antiSpoofingInfo.Actions.IsAppendBlockReasonToSubject,
                    IsLoggingActive = antiSpoofingInfo.Actions.IsLog,
                    LogPath = antiSpoofingInfo.Actions.LogPath
                },
                LanguageDetectionConfiguration = new ActionConfiguration
                {
                    ActionType = languageDetectionInfo.Actions.ActionType,
                    IsDeliverEmailToMailbox = languageDetectionInfo.Actions.IsDeliverEmailToMailbox,
                    ActionDeliveryType = languageDetectionInfo.Actions.ActionDeliveryType,
                    ExchangeMailboxSubfolder = languageDetectionInfo.Actions.ExchangeMailboxSubfolder,
                    IsSendToEmail = languageDetectionInfo.Actions.IsSendToEmail,
                    SendToEmail = languageDetectionInfo.Actions.SendToEmail,
                    IsSaveToSpecifiedFolder = languageDetectionInfo.Actions.IsSaveToSpecifiedFolder,
                    SaveToSpecifiedFolder = languageDetectionInfo.Actions.SaveToSpecifiedFolder,
                    IsTagEmailWithText = languageDetectionInfo.Actions.IsTagEmailWithText,
                    TagEmailWithText = languageDetectionInfo.Actions.TagEmailWithText,
                    ActionTagType = languageDetectionInfo.Actions.ActionTagType,
                    IsAppendBlockReasonToSubject = languageDetectionInfo.Actions.IsAppendBlockReasonToSubject,
                    IsLoggingActive = languageDetectionInfo.Actions.IsLog,
                    LogPath = languageDetectionInfo.Actions.LogPath
                },
                HeaderCheckingConfiguration = new ActionConfiguration
                {
                    ActionType = headerCheckingInfo.Actions.ActionType,
                    IsDeliverEmailToMailbox = headerCheckingInfo.Actions.IsDeliverEmailToMailbox,
                    ActionDeliveryType = headerCheckingInfo.Actions.ActionDeliveryType,
                    ExchangeMailboxSubfolder = headerCheckingInfo.Actions.ExchangeMailboxSubfolder,
                    IsSendToEmail = headerCheckingInfo.Actions.IsSendToEmail,
                    SendToEmail = headerCheckingInfo.Actions.SendToEmail,
                    IsSaveToSpecifiedFolder = headerCheckingInfo.Actions.IsSaveToSpecifiedFolder,
                    SaveToSpecifiedFolder = headerCheckingInfo.Actions.SaveToSpecifiedFolder,
                    IsTagEmailWithText = headerCheckingInfo.Actions.IsTagEmailWithText,
                    TagEmailWithText = headerCheckingInfo.Actions.TagEmailWithText,
                    ActionTagType = headerCheckingInfo.Actions.ActionTagType,
                    IsAppendBlockReasonToSubject = headerCheckingInfo.Actions.IsAppendBlockReasonToSubject,
                    IsLoggingActive = headerCheckingInfo.Actions.IsLog,
                    LogPath = headerCheckingInfo.Actions.LogPath
                },
                SpamContentCheckingConfiguration = new ActionConfiguration
                {
                    ActionType = spamContentCheckingInfo.Actions.ActionType,
                    IsDeliverEmailToMailbox = spamContentCheckingInfo.Actions.IsDeliverEmailToMailbox,
                    ActionDeliveryType = spamContentCheckingInfo.Actions.ActionDeliveryType,
                    ExchangeMailboxSubfolder = spamContentCheckingInfo.Actions.ExchangeMailboxSubfolder,
                    IsSendToEmail = spamContentCheckingInfo.Actions.IsSendToEmail,
                    SendToEmail = spamContentCheckingInfo.Actions.SendToEmail,
                    IsSaveToSpecifiedFolder = spamContentCheckingInfo.Actions.IsSaveToSpecifiedFolder,
                    SaveToSpecifiedFolder = spamContentCheckingInfo.Actions.SaveToSpecifiedFolder,
                    IsTagEmailWithText = spamContentCheckingInfo.Actions.IsTagEmailWithText,
                    TagEmailWithText = spamContentCheckingInfo.Actions.TagEmailWithText,
                    ActionTagType = spamContentCheckingInfo.Actions.ActionTagType,
                    IsAppendBlockReasonToSubject = spamContentCheckingInfo.Actions.IsAppendBlockReasonToSubject,
                    IsLoggingActive = spamContentCheckingInfo.Actions.IsLog,
                    LogPath = spamContentCheckingInfo.Actions.LogPath
                },
                BayesianConfiguration = new ActionConfiguration
                {
                    ActionType = bayesianInfo.Actions.ActionType,
                    IsDeliverEmailToMailbox = bayesianInfo.Actions.IsDeliverEmailToMailbox,
                    ActionDeliveryType = bayesianInfo.Actions.ActionDeliveryType,
                    ExchangeMailboxSubfolder = bayesianInfo.Actions.ExchangeMailboxSubfolder,
                    IsSendToEmail = bayesianInfo.Actions.IsSendToEmail,
                    SendToEmail = bayesianInfo.Actions.SendToEmail,
                    IsSaveToSpecifiedFolder = bayesianInfo.Actions.IsSaveToSpecifiedFolder,
                    SaveToSpecifiedFolder = bayesianInfo.Actions.SaveToSpecifiedFolder,
                    IsTagEmailWithText = bayesianInfo.Actions.IsTagEmailWithText,
                    TagEmailWithText = bayesianInfo.Actions.TagEmailWithText,
                    ActionTagType = bayesianInfo.Actions.ActionTagType,
                    IsAppendBlockReasonToSubject = bayesianInfo.Actions.IsAppendBlockReasonToSubject,
                    IsLoggingActive = bayesianInfo.Actions.IsLog,
                    LogPath = bayesianInfo.Actions.LogPath
                }
            };

            // The JSON property names come straight from ActionsConfigurationModel, such as
            // PhishingConfiguration or BayesianConfiguration, which is what clients must echo back
            // as data.
            return Json(configurationModel);
        }

        /// <summary>
        /// Builds the OLE DB connection string for config.mdb in the antispam install folder. The
        /// folder comes from a registry Path value. A registry read error or an empty value falls
        /// back to a fixed default folder, and the outer catch returns a fixed string pointing at
        /// that same default, so callers always get a string and never an exception. The Jet OLE DB
        /// provider is used with the admin user and an empty password.
        /// </summary>
        private string GetMEConfigConnString()
        {
            try
            {
                string antiSpamInstallPath = null;
                // Registry.GetValue returns null for a missing key and throws on errors such as
                // denied access. The throw is swallowed here, so both cases end in the default
                // folder below.
                try
                {
                    antiSpamInstallPath = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\LANDETRO\MailEssentials\antispam", "Path", null) as string;
                }
                catch (Exception) { }

                if (string.IsNullOrEmpty(antiSpamInstallPath))
                {
                    antiSpamInstallPath = @"C:\Program Files (x86)\LANDETRO\MailEssentials\Antispam\";
                }

                // Path.Combine inserts a separator only when the folder lacks one, so a registry
                // value with or without a trailing backslash gives the same file path.
                string configFile = Path.Combine(antiSpamInstallPath, "config.mdb");
                string connectionString = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};User Id=admin;Password=;", configFile);

                return connectionString;
            }
            catch (Exception)
            {
                return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=C:\\Program Files (x86)\\LANDETRO\\MailEssentials\\Antispam\\config.mdb;User Id=admin;Password=;";
            }
        }

        /// <summary>
        /// Replaces one filter's action settings. ConfigurationType selects the filter after
        /// ToLower, so "Phishing" and "phishing" both reach the same case. Every field listed in
        /// UpdateActionsFromConfiguration is overwritten, so the client must send the complete
        /// configuration; omitted fields take the model's default values rather than keeping the
        /// stored ones.
        /// </summary>
        [HttpPost]
        [Route("actions")]
        public IHttpActionResult UpdateActionsConfiguration([FromBody] ActionsConfigurationUpdateModel model)
        {
            // These three checks return 400 before any remote object is resolved, so a malformed
            // request touches nothing.
            if (model == null)
            {
                return BadRequest("Request body cannot be empty");
            }

            if (string.IsNullOrEmpty(model.ConfigurationType))
            {
                return BadRequest("ConfigurationType is required");
            }

            if (model.Configuration == null)
            {
                return BadRequest("Configuration is required");
            }

            var remoteActivator = new RemotingActivator();
            var remoteObject = (IRemotingHelper)remoteActivator.GetObject(typeof(IRemotingHelper));

            // Each case fetches the current info object first, so settings outside Actions, such
            // as IsEnabled, survive the Set call unchanged.
            try
            {
                switch (model.ConfigurationType.ToLower())
                {

                    case "spamrazer":
                        {
                            var info = remoteObject.GetSpamRazerInfo();
                            UpdateActionsFromConfiguration(info.Actions, model.Configuration);
                            remoteObject.SetSpamRazerInfo(info);
                            break;
                        }
                    case "directoryharvesting":
                        {
                            var info = remoteObject.GetDirectoryHarvestingInfo();
                            UpdateActionsFromConfiguration(info.Actions, model.Configuration);
                            remoteObject.SetDirectoryHarvestingInfo(info);
                            break;
                        }
                    case "phishing":
                        {
                            var info = remoteObject.GetPhishingInfo();
                            UpdateActionsFromConfiguration(info.Actions, model.Configuration);
                            remoteObject.SetPhishingInfo(info);
                            break;
                        }
                    case "emailblocklist":
                        {
                            var info = remoteObject.GetBlocklistInfo();
                            UpdateActionsFromConfiguration(info.Actions, model.Configuration);
                            remoteObject.SetBlocklistInfo(info);
                            break;
                        }
                    case "ipblocklist":
                        {
                            var info = remoteObject.GetIPBlocklistInfo();
                            UpdateActionsFromConfiguration(info.Actions, model.Configuration);
                            remoteObject.SetIPBlocklistInfo(info);
                            break;
                        }
                    case "greylist":
                        {
                            var info = remoteObject.GetGreylistInfo();
                            UpdateActionsFromConfiguration(info.Actions, model.Configuration);
                            remoteObject.SetGreylistInfo(info);
                            break;
                        }
                    case "ipdnsblocklist":
                        {
                            var info = remoteObject.GetIPDNSBlocklistInfo();
                            UpdateActionsFromConfiguration(info.Actions, model.Configuration);
                            remoteObject.SetIPDNSBlocklistInfo(info);
                            break;
                        }
                    case "uridnsblocklist":
                        {
                            var info = remoteObject.GetURIDNSBlocklistInfo();
                            UpdateActionsFromConfiguration(info.Actions, model.Configuration);
                            remoteObject.SetURIDNSBlocklistInfo(info);
                            break;
                        }
                    case "senderpolicy":
                        {
                            var info = remoteObject.GetSenderPolicyInfo();
                            UpdateActionsFromConfiguration(info.Actions, model.Configuration);
                            remoteObject.SetSenderPolicyInfo(info);
                            break;
                        }
                    // Anti-spoofing has no Set call in this case. After the Actions object is
                    // updated in memory, UpdateAntiSpoofingActionsDirect writes it to the
                    // configuration database, together with the enabled flag and IP list taken
                    // from the info object fetched here.
                    case "antispoofing":
                        {
                            var info = remoteObject.GetAntiSpoofing();

                            // Update actions
                            UpdateActionsFromConfiguration(info.Actions, model.Configuration);

                            // Update actions flag directly
                            UpdateAntiSpoofingActionsDirect(info);
                            break;
                        }
                    case "languagedetection":
                        {
                            var info = remoteObject.GetLanguageDetectionInfo();
                            UpdateActionsFromConfiguration(info.Actions, model.Configuration);
                            remoteObject.SetLanguageDetectionInfo(info);
                            break;
                        }
                    case "headerchecking":
                        {
                            var info = remoteObject.GetHeaderCheckingInfo();
                            UpdateActionsFromConfiguration(info.Actions, model.Configuration);
                            remoteObject.SetHeaderCheckingInfo(info);
                            break;
                        }
                    case "spamcontentchecking":
                        {
                            var info = remoteObject.GetSpamContentCheckingInfo();
                            UpdateActionsFromConfiguration(info.Actions, model.Configuration);
                            remoteObject.SetSpamContentCheckingInfo(info);
                            break;
                        }
                    case "bayesian":
                        {
                            var info = remoteObject.GetBayesianInfo();
                            UpdateActionsFromConfiguration(info.Actions, model.Configuration);
                            remoteObject.SetBayesianInfo(info);
                            break;
                        }
                    // An unrecognised type returns 400 before any read or write of remote
                    // settings.
                    default:
                        return BadRequest($"Unknown configuration type: {model.ConfigurationType}");
                }

                // The message echoes ConfigurationType as the client sent it, not the lower-cased
                // form used for matching.
                return Ok(new { Success = true, Message = $"{model.ConfigurationType} configuration updated successfully" });
            }
            catch (Exception ex)
            {
                // Remote failures and errors from the direct database writes of the anti-spoofing
                // case both end here as 500 with the exception attached.
                return InternalServerError(ex);
            }
        }

        #endregion

        #region License

        /// <summary>
        /// Returns license fields from the remote license-page info. SubscriptionExpiry appears
        /// twice in the response, once under its own name and once as SubscriptionExpiryDate,
        /// holding the same value.
        /// </summary>
        [HttpGet]
        [Route("licensingdetails")]
        public IHttpActionResult GetLicensingDetails()
        {
            var remoteActivator = new RemotingActivator();
            var remoteObject = (IRemotingHelper)remoteActivator.GetObject(typeof(IRemotingHelper));

            var licensePageInfo = remoteObject.GetLicensePageInfo();

            return Ok(new
            {
                licensePageInfo.LicenseKey,
                licensePageInfo.LicenseType,
                licensePageInfo.SubscriptionExpiry,
                licensePageInfo.NumberOfLicensedUsers,
                licensePageInfo.NumberOfCurrentUsers,
                SubscriptionExpiryDate = licensePageInfo.SubscriptionExpiry
            });
        }

        #endregion

        #region Server

        /// <summary>
        /// Combines remote product status with metrics of the machine this API runs on.
        /// SystemMetrics and ServiceMetrics supply CPU, memory, disk, uptime, host name and service
        /// states. There is no try/catch, so a failure in any remote call or metric read is not
        /// converted into an explicit 500.
        /// </summary>
        [HttpGet]
        [Route("serverdetails")]
        public IHttpActionResult GetServerDetails()
        {
            var remoteActivator = new RemotingActivator();
            var remoteObject = (IRemotingHelper)remoteActivator.GetObject(typeof(IRemotingHelper));

            var licensePageInfo = remoteObject.GetLicensePageInfo();
            var centralizeSettingEntity = remoteObject.GetCentralizationSettings();
            // Takes the first element of the version list; an empty list throws here and fails the
            // whole response.
            var moduleVersion = remoteObject.GetVersionInformation()[0];

            // Collect system metrics
            float cpuUtilization = SystemMetrics.GetCpuUtilization();
            var memoryInfo = SystemMetrics.GetMemoryUtilization();
            var diskMetrics = SystemMetrics.GetDiskUsage();

            // VersionList holds the three per-engine Enabled results returned by the remote
            // helper, not version numbers.
            return Ok(new
            {
                VersionList = new
                {
                    BitDefenderEngineVS = remoteObject.BitDefenderEnabled(),
                    AviraEngineVS = remoteObject.AviraEnabled(),
                    SophosEngineVS = remoteObject.SophosEnabled()
                },
                AntispamEngineStatus = licensePageInfo.AntiSpamStatus,
                EmailSecurityStatus = licensePageInfo.EmailSecurityStatus,
                IsUptoDate = licensePageInfo.IsSubscribed,
                LatestVersion = remoteObject.GlobalLatestVersion,
                CurrentVersion = moduleVersion,
                RoleList = centralizeSettingEntity.MultiNodeSetup,
                ServiceInfo = ServiceMetrics.GetServicesStatus(remoteObject),
                ServerDetails = SystemMetrics.GetHostName(),
                // System metrics
                SystemMetrics = new
                {
                    CpuUtilizationPercentage = cpuUtilization,
                    TotalMemoryMB = memoryInfo.TotalPhysicalMemoryMB,
                    AvailableMemoryMB = memoryInfo.AvailablePhysicalMemoryMB,
                    MemoryUtilizationPercentage = memoryInfo.MemoryUtilizationPercentage,
                    DiskUsage = diskMetrics,
                    SystemUptimeSeconds = SystemMetrics.GetUptime(),
                }
            });
        }
        #endregion

        #region Services

        /// <summary>
        /// Gathers the on/off state of fifteen filter services. The Trojan and HTML sanitizer
        /// sections are read from rules in ConfigurationService; the rest come from remote info
        /// objects. An exception from any section turns the whole response into a 500.
        /// </summary>
        [HttpGet]
        [Route("services")]
        public IHttpActionResult GetServiceConfigurations()
        {

            try
            {
                var remoteActivator = new RemotingActivator();
                var remoteObject = (IRemotingHelper)remoteActivator.GetObject(typeof(IRemotingHelper));
                // ConfigurationService comes from the same activator by casting; it reads and
                // writes rules addressed by their rule URL.
                var configurationService = (ConfigurationService)remoteActivator.GetObject(typeof(ConfigurationService));

                var serviceConfigurationModel = new ServiceConfigurationModel
                {
                    SpamRazerServiceConfiguration = GetSpamRazerServiceConfiguration(remoteObject),
                    TrojanServiceConfiguration = GetTrojanServiceConfiguration(configurationService),
                    HtmlSanitizerServiceConfiguration = GetHtmlSanitizerConfiguration(configurationService),
                    BayesianServiceConfiguration = GetBayesianServiceConfiguration(remoteObject),
                    DirectoryHarvestingServiceConfiguration = GetDirectoryHarvestingServiceConfiguration(remoteObject),
                    EmailBlocklistServiceConfiguration = GetEmailBlocklistServiceConfiguration(remoteObject),
                    IPBlocklistServiceConfiguration = GetIPBlocklistServiceConfiguration(remoteObject),
                    IPDNSBlocklistServiceConfiguration = GetIPDNSBlocklistServiceConfiguration(remoteObject),
                    URIDNSBlocklistServiceConfiguration = GetURIDNSBlocklistServiceConfiguration(remoteObject),
                    GreylistServiceConfiguration = GetGreylistServiceConfiguration(remoteObject),
                    WhitelistServiceConfiguration = GetWhitelistServiceConfiguration(remoteObject),
                    NewSendersServiceConfiguration = GetNewSendersServiceConfiguration(remoteObject),
                    SenderPolicyServiceConfiguration = GetSenderPolicyServiceConfiguration(remoteObject),
                    AntiSpoofingServiceConfiguration = GetAntiSpoofingServiceConfiguration(remoteObject),
                    SpamKeywordsServiceConfiguration = GetSpamKeywordsServiceConfiguration(remoteObject)
                };

                return Json(serviceConfigurationModel);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Applies partial service changes. A section is touched only when present in the body, and
        /// inside it each nullable flag is written only when it has a value, so a body holding just
        /// BayesianServiceConfiguration with IsAutoLearn true changes auto-learn alone. Sections
        /// are saved one after another, so if a later section throws, earlier ones stay saved while
        /// the client gets 500. A null body fails at the first member access and is reported
        /// through the catch as 500.
        /// </summary>
        [HttpPost]
        [Route("services")]
        public IHttpActionResult UpdateServiceConfigurations(ServiceConfigurationUpdateModel model)
        {
            try
            {
                var remoteActivator = new RemotingActivator();
                var remoteObject = (IRemotingHelper)remoteActivator.GetObject(typeof(IRemotingHelper));
                var configurationService = (ConfigurationService)remoteActivator.GetObject(typeof(ConfigurationService));

                // Read-modify-write: the full info object is fetched so that its other fields are
                // written back unchanged.
                if (model.SpamRazerServiceConfiguration != null)
                {
                    var spamRazerInfo = remoteObject.GetSpamRazerInfo();
                    if (model.SpamRazerServiceConfiguration.IsEnabled.HasValue)
                        spamRazerInfo.IsEnabled = model.SpamRazerServiceConfiguration.IsEnabled.Value;
                    if (model.SpamRazerServiceConfiguration.IsSPFEnabled.HasValue)
                        spamRazerInfo.IsSPFEnabled = model.SpamRazerServiceConfiguration.IsSPFEnabled.Value;

                    remoteObject.SetSpamRazerInfo(spamRazerInfo);
                }

                if (model.TrojanServiceConfiguration != null)
                {
                    // The Trojan settings are one rule read by its fixed URL, the same one
                    // GetTrojanServiceConfiguration reads. Values are stored as text, so
                    // bool.ToString() writes "True" or "False".
                    var trojanRule = configurationService.Read("Rule://sed/sed");
                    if (model.TrojanServiceConfiguration.IsEnabled.HasValue)
                        trojanRule.SetValue("ENABLERULE", model.TrojanServiceConfiguration.IsEnabled.Value.ToString());
                    if (model.TrojanServiceConfiguration.ScanInbound.HasValue)
                        trojanRule.SetValue("SCANINBOUND", model.TrojanServiceConfiguration.ScanInbound.Value.ToString());
                    if (model.TrojanServiceConfiguration.ScanOubound.HasValue)
                        trojanRule.SetValue("SCANOUTBOUND", model.TrojanServiceConfiguration.ScanOubound.Value.ToString());
                    if (!string.IsNullOrEmpty(model.TrojanServiceConfiguration.SecurityLevel))
                    {
                        // Maps the level text to the stored number: "high" becomes 100, "low"
                        // becomes 2000, and "medium" or any other text becomes 500.
                        // GetTrojanServiceConfiguration performs the reverse mapping, so an
                        // unknown text such as "extreme" reads back as Medium.
                        int securityLevelValue = 500; // Default to Medium

                        switch (model.TrojanServiceConfiguration.SecurityLevel.ToLower())
                        {
                            case "high":
                                securityLevelValue = 100;
                                break;
                            case "low":
                                securityLevelValue = 2000;
                                break;
                            case "medium":
                            default:
                                securityLevelValue = 500;
                                break;
                        }

                        trojanRule.SetValue("SECURITYLEVEL", securityLevelValue.ToString());
                    }
                    configurationService.Write(trojanRule, false);
                }

                if (model.HtmlSanitizerServiceConfiguration != null)
                {
                    // This rule URL must stay identical to the one in
                    // GetHtmlSanitizerConfiguration, or reads and writes will address different
                    // rules.
                    var htmlSanitizerRule = configurationService.Read("Rule://htmscriptremover/<htmscriptremover1>");
                    if (model.HtmlSanitizerServiceConfiguration.IsEnabled.HasValue)
                        htmlSanitizerRule.SetValue("ENABLERULE", model.HtmlSanitizerServiceConfiguration.IsEnabled.Value.ToString());
                    if (model.HtmlSanitizerServiceConfiguration.ScanInbound.HasValue)
                        htmlSanitizerRule.SetValue("SCANINBOUND", model.HtmlSanitizerServiceConfiguration.ScanInbound.Value.ToString());
                    if (model.HtmlSanitizerServiceConfiguration.ScanOutbound.HasValue)
                        htmlSanitizerRule.SetValue("SCANOUTBOUND", model.HtmlSanitizerServiceConfiguration.ScanOutbound.Value.ToString());

                    configurationService.Write(htmlSanitizerRule, false);
                }
                if (model.BayesianServiceConfiguration != null)
                {
                    var bayesianInfo = remoteObject.GetBayesianInfo();
                    if (model.BayesianServiceConfiguration.IsEnabled.HasValue)
                        bayesianInfo.IsEnabled = model.BayesianServiceConfiguration.IsEnabled.Value;
                    if (model.BayesianServiceConfiguration.IsAutoLearn.HasValue)
                        bayesianInfo.IsAutoLearn = model.BayesianServiceConfiguration.IsAutoLearn.Value;

                    remoteObject.SetBayesianInfo(bayesianInfo);
                }

                if (model.DirectoryHarvestingServiceConfiguration != null)
                {
                    var directoryHarvestingInfo = remoteObject.GetDirectoryHarvestingInfo();
                    if (model.DirectoryHarvestingServiceConfiguration.IsEnabled.HasValue)
                        directoryHarvestingInfo.IsEnabled = model.DirectoryHarvestingServiceConfiguration.IsEnabled.Value;

                    remoteObject.SetDirectoryHarvestingInfo(directoryHarvestingInfo);
                }

                if (model.EmailBlocklistServiceConfiguration != null)
                {
                    var emailBlocklistInfo = remoteObject.GetBlocklistInfo();
                    if (model.EmailBlocklistServiceConfiguration.IsEnabled.HasValue)
                        emailBlocklistInfo.IsEnabled = model.EmailBlocklistServiceConfiguration.IsEnabled.Value;

                    remoteObject.SetBlocklistInfo(emailBlocklistInfo);
                }

                if (model.IPBlocklistServiceConfiguration != null)
                {
                    var ipBlocklistInfo = remoteObject.GetIPBlocklistInfo();
                    if (model.IPBlocklistServiceConfiguration.IsEnabled.HasValue)
                        ipBlocklistInfo.IsEnabled = model.IPBlocklistServiceConfiguration.IsEnabled.Value;

                    remoteObject.SetIPBlocklistInfo(ipBlocklistInfo);
                }

                if (model.IPDNSBlocklistServiceConfiguration != null)
                {
                    var ipDNSBlocklistInfo = remoteObject.GetIPDNSBlocklistInfo();
                    if (model.IPDNSBlocklistServiceConfiguration.IsEnabled.HasValue)
                        ipDNSBlocklistInfo.IsEnabled = model.IPDNSBlocklistServiceConfiguration.IsEnabled.Value;

                    remoteObject.SetIPDNSBlocklistInfo(ipDNSBlocklistInfo);
                }

                if (model.URIDNSBlocklistServiceConfiguration != null)
                {
                    var uridnsBlocklistInfo = remoteObject.GetURIDNSBlocklistInfo();
                    if (model.URIDNSBlocklistServiceConfiguration.IsEnabled.HasValue)
                        uridnsBlocklistInfo.IsEnabled = model.URIDNSBlocklistServiceConfiguration.IsEnabled.Value;

                    remoteObject.SetURIDNSBlocklistInfo(uridnsBlocklistInfo);
                }

                if (model.GreylistServiceConfiguration != null)
                {
                    var greylistInfo = remoteObject.GetGreylistInfo();
                    if (model.GreylistServiceConfiguration.IsEnabled.HasValue)
                        greylistInfo.IsEnabled = model.GreylistServiceConfiguration.IsEnabled.Value;

                    remoteObject.SetGreylistInfo(greylistInfo);
                }

                if (model.WhitelistServiceConfiguration != null)
                {
                    // The single IsEnabled flag maps only onto the general (email) whitelist
                    // switch. The IP and keyword whitelist switches are changed through
                    // UpdateWhitelistStatus.
                    var whitelistInfo = remoteObject.GetWhiteListInfo();
                    if (model.WhitelistServiceConfiguration.IsEnabled.HasValue)
                        whitelistInfo.IsGeneralWhitelistEnabled = model.WhitelistServiceConfiguration.IsEnabled.Value;

                    remoteObject.SetWhitelistInfo(whitelistInfo);
                }

                if (model.NewSendersServiceConfiguration != null)
                {
                    var newSendersInfo = remoteObject.GetNewSendersInfo();
                    if (model.NewSendersServiceConfiguration.IsEnabled.HasValue)
                        newSendersInfo.isEnabled = model.NewSendersServiceConfiguration.IsEnabled.Value;

                    remoteObject.SetNewSendersInfo(newSendersInfo);
                }

                if (model.SenderPolicyServiceConfiguration != null)
                {
                    var senderPolicyInfo = remoteObject.GetSenderPolicyInfo();
                    // Sender policy has no boolean field: true stores EFF_Fail and false stores
                    // EFF_Neutral. The read side treats any level other than EFF_Neutral as
                    // enabled, so a level set elsewhere to another value still reports true until
                    // this call overwrites it.
                    if (model.SenderPolicyServiceConfiguration.IsEnabled.HasValue)
                        senderPolicyInfo.SenderPolicyBlockLevel = model.SenderPolicyServiceConfiguration.IsEnabled.Value ? SenderPolicyBlockLevel.EFF_Fail : SenderPolicyBlockLevel.EFF_Neutral;

                    remoteObject.SetSenderPolicyInfo(senderPolicyInfo);
                }

                if (model.AntiSpoofingServiceConfiguration != null)
                {
                    var antiSpoofingInfo = remoteObject.GetAntiSpoofing();
                    if (model.AntiSpoofingServiceConfiguration.IsEnabled.HasValue)
                        antiSpoofingInfo.IsEnabled = model.AntiSpoofingServiceConfiguration.IsEnabled.Value;
                    // Anti-spoofing is persisted through SaveAntiSpoofing, not a Set method like
                    // the other sections.
                    remoteObject.SaveAntiSpoofing(antiSpoofingInfo);
                }

                if (model.SpamKeywordsServiceConfiguration != null)
                {
                    // One flag drives both subject and body blocking. The read side reports
                    // enabled when either is on, so a mixed state set elsewhere reads as true and
                    // is forced to both on or both off by this write.
                    var spamContentCheckingInfo = remoteObject.GetSpamContentCheckingInfo();
                    if (model.SpamKeywordsServiceConfiguration.IsEnabled.HasValue)
                    {
                        spamContentCheckingInfo.IsBlockBody = model.SpamKeywordsServiceConfiguration.IsEnabled.Value;
                        spamContentCheckingInfo.IsBlockSubject = model.SpamKeywordsServiceConfiguration.IsEnabled.Value;
                    }
                    remoteObject.SetSpamContentCheckingInfo(spamContentCheckingInfo);
                }


                return Ok();
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        #endregion

        #region Users

        /// <summary>
        /// Deletes a user by SID through the user-management object, then saves that object back
        /// with synchronizeIfRequired set to false. This method returns Ok without checking whether
        /// the SID existed.
        /// </summary>
        [HttpDelete]
        [Route("users/{sid}")]
        public IHttpActionResult DeleteUserBySid(string sid)
        {
            var remoteActivator = new RemotingActivator();
            var remoteObject = (IRemotingHelper)remoteActivator.GetObject(typeof(IRemotingHelper));

            var userManagementObj = remoteObject.GetUserManagementObject();
            userManagementObj.DeleteUser(sid);
            remoteObject.SaveUserManagementObject(userManagementObj, synchronizeIfRequired: false);

            return Ok();
        }

        /// <summary>
        /// Replaces each listed user's role with the one given. For each entry, a locked existing
        /// user is skipped. Otherwise every Roles value is deleted for that SID, and then RoleName
        /// is added, or the user is deleted when RoleName is null or empty. Example: entries (S1,
        /// "R") and (S2, "") leave S1 with role R only and remove S2. All changes are saved in one
        /// call at the end, so an exception midway saves none of them.
        /// </summary>
        [HttpPost]
        [Route("users")]
        public IHttpActionResult UpdateUsers([FromBody] List<UserRolesModel> userRoles)
        {
            if (userRoles == null) return BadRequest("User roles data is required");

            var remoteActivator = new RemotingActivator();
            var remoteObject = (IRemotingHelper)remoteActivator.GetObject(typeof(IRemotingHelper));
            var userManagementObj = remoteObject.GetUserManagementObject();

            foreach (var user in userRoles)
            {
                var existingUser = userManagementObj.UserList.Find(u => u.Sid == user.Sid);
                // Only an existing user with Locked set is skipped; a SID not yet in UserList goes
                // through the same delete-then-add steps as any other.
                if (existingUser != null && existingUser.Locked) continue;

                // Clearing every role named in the Roles enum first makes the call a replacement
                // rather than an addition.
                foreach (Roles roleName in Enum.GetValues(typeof(Roles)))
                {
                    userManagementObj.DeleteRole(user.Sid, roleName.ToString());
                }

                if (user.RoleName != null && user.RoleName.Length > 0)
                    userManagementObj.AddRole(user.Sid, user.RoleName);
                else
                    userManagementObj.DeleteUser(user.Sid);
            }

            remoteObject.SaveUserManagementObject(userManagementObj, synchronizeIfRequired: false);
            return Ok();
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Copies all fourteen action fields from the request onto the remote Actions object in
        /// place; the caller's info object then carries the change to its Set call. IsLoggingActive
        /// maps back to IsLog. No field is skipped for being null or default, so the request's
        /// values replace the stored ones.
        /// </summary>
        private void UpdateActionsFromConfiguration(GenericActionsObj actions, ActionConfiguration configuration)
        {
            actions.ActionType = configuration.ActionType;
            actions.IsDeliverEmailToMailbox = configuration.IsDeliverEmailToMailbox;
            actions.ActionDeliveryType = configuration.ActionDeliveryType;
            actions.ExchangeMailboxSubfolder = configuration.ExchangeMailboxSubfolder;
            actions.IsSendToEmail = configuration.IsSendToEmail;
            actions.SendToEmail = configuration.SendToEmail;
            actions.IsSaveToSpecifiedFolder = configuration.IsSaveToSpecifiedFolder;
            actions.SaveToSpecifiedFolder = configuration.SaveToSpecifiedFolder;
            actions.IsTagEmailWithText = configuration.IsTagEmailWithText;
            actions.TagEmailWithText = configuration.TagEmailWithText;
            actions.ActionTagType = configuration.ActionTagType;
            actions.IsAppendBlockReasonToSubject = configuration.IsAppendBlockReasonToSubject;
            actions.IsLog = configuration.IsLoggingActive;
            actions.LogPath = configuration.LogPath;
        }

        #region Service Configuration Helpers
        /// <summary>
        /// Exposes only the enabled and SPF switches of the info object; its action settings are
        /// served by GetActionsConfigurations.
        /// </summary>
        private SpamRazerServiceConfiguration GetSpamRazerServiceConfiguration(IRemotingHelper remoteHelper)
        {
            var spamRazerInfo = remoteHelper.GetSpamRazerInfo();
            return new SpamRazerServiceConfiguration
            {
                IsEnabled = spamRazerInfo.IsEnabled,
                IsSPFEnabled = spamRazerInfo.IsSPFEnabled
            };
        }

        /// <summary>
        /// Reads the Trojan rule and converts SECURITYLEVEL back to text: 100 becomes High, 2000
        /// becomes Low, and anything else becomes Medium, including a value that fails to parse and
        /// leaves 0. The three switches go through Convert.ToBoolean, which accepts boolean strings
        /// such as "True" and numbers, where nonzero is true.
        /// </summary>
        private TrojanServiceConfiguration GetTrojanServiceConfiguration(ConfigurationService configurationService)
        {
            var trojanRule = configurationService.Read("Rule://sed/sed");
            int securityLevel = 0;
            // Interpolating the value turns null into an empty string, so TryParse fails and
            // returns false instead of throwing.
            int.TryParse($"{trojanRule.GetValue("SECURITYLEVEL")}", out securityLevel);

            string securityLevelText = "Medium";
            switch (securityLevel)
            {
                case 100:
                    securityLevelText = "High";
                    break;
                case 2000:
                    securityLevelText = "Low";
                    break;
            }

            return new TrojanServiceConfiguration
            {
                IsEnabled = Convert.ToBoolean(trojanRule.GetValue("ENABLERULE")),
                ScanInbound = Convert.ToBoolean(trojanRule.GetValue("SCANINBOUND")),
                ScanOubound = Convert.ToBoolean(trojanRule.GetValue("SCANOUTBOUND")),
                SecurityLevel = securityLevelText
            };
        }

        /// <summary>
        /// Scan flags are compared as text and count as on only for "True" or "-1". This recognises
        /// both the string written by UpdateServiceConfigurations and a numeric -1 turned into
        /// text. A null value throws on ToString and fails the whole services response.
        /// </summary>
        private HtmlSanitizerServiceConfiguration GetHtmlSanitizerConfiguration(ConfigurationService configurationService)
        {
            var htmlSanitizerRule = configurationService.Read("Rule://htmscriptremover/<htmscriptremover1>");

            string scanOutboundValue = htmlSanitizerRule.GetValue("SCANOUTBOUND").ToString();
            string scanInboundValue = htmlSanitizerRule.GetValue("SCANINBOUND").ToString();

            return new HtmlSanitizerServiceConfiguration
            {
                IsEnabled = Convert.ToBoolean(htmlSanitizerRule.GetValue("ENABLERULE")),
                ScanInbound = scanInboundValue == "True" || scanInboundValue == "-1",
                ScanOutbound = scanOutboundValue == "True" || scanOutboundValue == "-1"
            };
        }

        /// <summary>
        /// Exposes the enabled and auto-learn switches, the same two that
        /// UpdateServiceConfigurations writes for this section.
        /// </summary>
        private BayesianServiceConfiguration GetBayesianServiceConfiguration(IRemotingHelper remoteHelper)
        {
            var bayesianInfo = remoteHelper.GetBayesianInfo();
            return new BayesianServiceConfiguration
            {
                IsEnabled = bayesianInfo.IsEnabled,
                IsAutoLearn = bayesianInfo.IsAutoLearn
            };
        }

        private DirectoryHarvestingServiceConfiguration GetDirectoryHarvestingServiceConfiguration(IRemotingHelper remoteHelper)
        {
            var info = remoteHelper.GetDirectoryHarvestingInfo();
            return new DirectoryHarvestingServiceConfiguration
            {
                IsEnabled = info.IsEnabled
            };
        }

        private EmailBlocklistServiceConfiguration GetEmailBlocklistServiceConfiguration(IRemotingHelper remoteHelper)
        {
            var info = remoteHelper.GetBlocklistInfo();
            return new EmailBlocklistServiceConfiguration
            {
                IsEnabled = info.IsEnabled
            };
        }

        private IPBlocklistServiceConfiguration GetIPBlocklistServiceConfiguration(IRemotingHelper remoteHelper)
        {
            var info = remoteHelper.GetIPBlocklistInfo();
            return new IPBlocklistServiceConfiguration
            {
                IsEnabled = info.IsEnabled
            };
        }

        private IPDNSBlocklistServiceConfiguration GetIPDNSBlocklistServiceConfiguration(IRemotingHelper remoteHelper)
        {
            var info = remoteHelper.GetIPDNSBlocklistInfo();
            return new IPDNSBlocklistServiceConfiguration
            {
                IsEnabled = info.IsEnabled
            };
        }

        private URIDNSBlocklistServiceConfiguration GetURIDNSBlocklistServiceConfiguration(IRemotingHelper remoteHelper)
        {
            var info = remoteHelper.GetURIDNSBlocklistInfo();
            return new URIDNSBlocklistServiceConfiguration
            {
                IsEnabled = info.IsEnabled
            };
        }

        /// <summary>
        /// Builds the greylist view from three sources: the remote info object for the enabled flag
        /// and exclusions, five registry timing values, and the antispam configuration database for
        /// the whitelist switches and database path. Email exclusions are split into
        /// EmailExclusions and DomainExclusions by IsDomainPattern, although both come from the
        /// single EmailExclusions list of the info object.
        /// </summary>
        private GreylistServiceConfiguration GetGreylistServiceConfiguration(IRemotingHelper remoteHelper)
        {
            var info = remoteHelper.GetGreylistInfo();

            // Read greylist time settings from registry with error handling
            int blockPeriod = 10;
            int passPeriod = 4;
            int authMaintPeriod = 35;
            int tempMaintInterval = 2;
            int authMaintInterval = 12;

            // Each registry value falls back to its default when it is missing, zero or out of
            // range. BlockPeriod is checked while passPeriod still holds its default of 4, so
            // BlockPeriod must be below 4 × 24 × 60 = 5760; a stored 6000, for example, becomes
            // 10.
            if (!RegistryHelper.TryGetValue(Microsoft.Win32.RegistryHive.LocalMachine, "SOFTWARE\\LANDETRO\\MailEssentials\\Antispam\\Config", "BlockPeriod", out blockPeriod) || blockPeriod == 0 || blockPeriod >= passPeriod * 24 * 60)
            {
                blockPeriod = 10;
            }
            // PassPeriod is then checked against the accepted BlockPeriod. With BlockPeriod 10,
            // any PassPeriod of 1 or more passes because 1 × 24 × 60 = 1440 is above 10; a missing
            // value or zero becomes 4.
            if (!RegistryHelper.TryGetValue(Microsoft.Win32.RegistryHive.LocalMachine, "SOFTWARE\\LANDETRO\\MailEssentials\\Antispam\\Config", "PassPeriod", out passPeriod) || passPeriod == 0 || passPeriod * 24 * 60 <= blockPeriod)
            {
                passPeriod = 4;
            }
            // The last three values are reset only when missing or zero; negative stored numbers
            // are kept as they are.
            if (!RegistryHelper.TryGetValue(Microsoft.Win32.RegistryHive.LocalMachine, "SOFTWARE\\LANDETRO\\MailEssentials\\Antispam\\Config", "AuthMaintPeriod", out authMaintPeriod) || authMaintPeriod == 0)
            {
                authMaintPeriod = 35;
            }
            if (!RegistryHelper.TryGetValue(Microsoft.Win32.RegistryHive.LocalMachine, "SOFTWARE\\LANDETRO\\MailEssentials\\Antispam\\Config", "TempMaintInterval", out tempMaintInterval) || tempMaintInterval == 0)
            {
                tempMaintInterval = 2;
            }
            if (!RegistryHelper.TryGetValue(Microsoft.Win32.RegistryHive.LocalMachine, "SOFTWARE\\LANDETRO\\MailEssentials\\Antispam\\Config", "AuthMaintInterval", out authMaintInterval) || authMaintInterval == 0)
            {
                authMaintInterval = 12;
            }

            // Get additional settings from database
            var dbSettings = _antispamConfigDbHelper.GetGreylistSettings();

            // The direction text is "Sender" for sender exclusions and "Recipient" for every other
            // direction. AddGreylistExclusion and DeleteGreylistExclusion map any text except
            // exactly "Sender" to Receiver, so this value round-trips.
            return new GreylistServiceConfiguration
            {
                IsEnabled = info.IsEnabled,
                BlockPeriod = blockPeriod,
                PassPeriod = passPeriod,
                AuthMaintPeriod = authMaintPeriod,
                TempMaintInterval = tempMaintInterval,
                AuthMaintInterval = authMaintInterval,
                UseIpWhitelist = dbSettings.UseIpWhitelist,
                UseEmailWhitelist = dbSettings.UseEmailWhitelist,
                GreylistDatabasePath = dbSettings.GreylistDatabasePath,
                IpExclusions = info.IpExclusions.Select(e => new GreylistIPExclusionDto
                {
                    Exclusion = e.Exclusion
                }).ToList(),
                EmailExclusions = info.EmailExclusions.Where(e => !IsDomainPattern(e.Exclusion)).Select(e => new GreylistExclusionDto
                {
                    Exclusion = e.Exclusion,
                    Type = e.GreyListExclusionDirection == GreyListExclusionDirection.Sender ? "Sender" : "Recipient"
                }).ToList(),
                DomainExclusions = info.EmailExclusions.Where(e => IsDomainPattern(e.Exclusion)).Select(e => new GreylistExclusionDto
                {
                    Exclusion = e.Exclusion,
                    Type = e.GreyListExclusionDirection == GreyListExclusionDirection.Sender ? "Sender" : "Recipient"
                }).ToList()
            };
        }

        /// <summary>
        /// Reports only the general whitelist switch; the IP and keyword switches are served by
        /// GetWhitelistStatus.
        /// </summary>
        private WhitelistServiceConfiguration GetWhitelistServiceConfiguration(IRemotingHelper remoteHelper)
        {
            var info = remoteHelper.GetWhiteListInfo();
            return new WhitelistServiceConfiguration
            {
                IsEnabled = info.IsGeneralWhitelistEnabled
            };
        }

        private NewSendersServiceConfiguration GetNewSendersServiceConfiguration(IRemotingHelper remoteHelper)
        {
            var info = remoteHelper.GetNewSendersInfo();
            return new NewSendersServiceConfiguration
            {
                IsEnabled = info.isEnabled
            };
        }

        /// <summary>
        /// Enabled means any block level except EFF_Neutral, matching UpdateServiceConfigurations,
        /// which stores EFF_Fail for true.
        /// </summary>
        private SenderPolicyServiceConfiguration GetSenderPolicyServiceConfiguration(IRemotingHelper remoteHelper)
        {
            var info = remoteHelper.GetSenderPolicyInfo();
            return new SenderPolicyServiceConfiguration
            {
                IsEnabled = info.SenderPolicyBlockLevel != SenderPolicyBlockLevel.EFF_Neutral
            };
        }

        private AntiSpoofingServiceConfiguration GetAntiSpoofingServiceConfiguration(IRemotingHelper remoteHelper)
        {
            var info = remoteHelper.GetAntiSpoofing();
            return new AntiSpoofingServiceConfiguration
            {
                IsEnabled = info.IsEnabled
            };
        }

        /// <summary>
        /// Enabled when either body or subject blocking is on; the write side always sets both
        /// together.
        /// </summary>
        private SpamKeywordsServiceConfiguration GetSpamKeywordsServiceConfiguration(IRemotingHelper remoteHelper)
        {
            var info = remoteHelper.GetSpamContentCheckingInfo();
            return new SpamKeywordsServiceConfiguration
            {
                IsEnabled = info.IsBlockBody || info.IsBlockSubject
            };
        }
        #endregion

        #region Whitelist Status Configuration

        /// <summary>
        /// Reports the whitelist switches. The email switch is the general whitelist flag, and the
        /// whole-word setting comes from the body keyword option. IsKeywordWhitelistEnabled is
        /// whatever WhitelistStatusConfiguration derives, since this method assigns it no value.
        /// </summary>
        [HttpGet]
        [Route("whiteliststatus")]
        public IHttpActionResult GetWhitelistStatus()
        {
            try
            {
                var remoteActivator = new RemotingActivator();
                var remoteObject = (IRemotingHelper)remoteActivator.GetObject(typeof(IRemotingHelper));
                var whitelistInfo = remoteObject.GetWhiteListInfo();

                var config = new WhitelistStatusConfiguration
                {
                    IsIPWhitelistEnabled = whitelistInfo.IsIPWhitelistEnabled,
                    IsEmailWhitelistEnabled = whitelistInfo.IsGeneralWhitelistEnabled,
                    IsBodyKeywordWhitelistEnabled = whitelistInfo.IsBodyKeywordWhitelistEnabled,
                    IsSubjectKeywordWhitelistEnabled = whitelistInfo.IsSubjectKeywordWhitelistEnabled,
                    IsKeywordMatchWholeWords = whitelistInfo.IsBodyKeywordMatchWhole
                };

                // The anonymous object fixes the JSON property names sent to the client; these are
                // the names a caller sees, not the info object's own names.
                var response = new
                {
                    config.IsIPWhitelistEnabled,
                    config.IsEmailWhitelistEnabled,
                    config.IsBodyKeywordWhitelistEnabled,
                    config.IsSubjectKeywordWhitelistEnabled,
                    config.IsKeywordMatchWholeWords,
                    config.IsKeywordWhitelistEnabled
                };

                return Json(response);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Changes only the switches whose keys appear in the body. The whole-word setting is read
        /// from IsKeywordMatchWhole, while GetWhitelistStatus reports the same setting as
        /// IsKeywordMatchWholeWords. Convert.ToBoolean accepts JSON booleans and boolean strings;
        /// other text throws and returns 500 before SetWhitelistInfo runs, so nothing from the
        /// request is saved. A null body fails on ContainsKey and also returns 500.
        /// </summary>
        [HttpPost]
        [Route("whiteliststatus")]
        public IHttpActionResult UpdateWhitelistStatus([FromBody] Dictionary<string, object> model)
        {
            try
            {
                var remoteActivator = new RemotingActivator();
                var remoteObject = (IRemotingHelper)remoteActivator.GetObject(typeof(IRemotingHelper));
                var whitelistInfo = remoteObject.GetWhiteListInfo();

                if (model.ContainsKey("IsIPWhitelistEnabled"))
                    whitelistInfo.IsIPWhitelistEnabled = Convert.ToBoolean(model["IsIPWhitelistEnabled"]);

                if (model.ContainsKey("IsEmailWhitelistEnabled"))
                    whitelistInfo.IsGeneralWhitelistEnabled = Convert.ToBoolean(model["IsEmailWhitelistEnabled"]);
                if (model.ContainsKey("IsBodyKeywordWhitelistEnabled"))
                    whitelistInfo.IsBodyKeywordWhitelistEnabled = Convert.ToBoolean(model["IsBodyKeywordWhitelistEnabled"]);

                if (model.ContainsKey("IsSubjectKeywordWhitelistEnabled"))
                    whitelistInfo.IsSubjectKeywordWhitelistEnabled = Convert.ToBoolean(model["IsSubjectKeywordWhitelistEnabled"]);

                if (model.ContainsKey("IsKeywordMatchWhole"))
                    whitelistInfo.IsBodyKeywordMatchWhole = Convert.ToBoolean(model["IsKeywordMatchWhole"]);

                remoteObject.SetWhitelistInfo(whitelistInfo);

                return Ok();
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        #endregion

        #region Service Management

        /// <summary>
        /// Restarts a service named by its API key. ServiceMetrics.GetServiceMapping translates the
        /// key to the actual service name; unknown keys and keys mapped to the literal "unused" get
        /// 400. A failed restart becomes 500 carrying ServiceMetrics' message, and a thrown
        /// exception also becomes 500.
        /// </summary>
        [HttpPost]
        [Route("services/restart/{serviceName}")]
        public IHttpActionResult RestartService(string serviceName)
        {
            try
            {
                var serviceMapping = ServiceMetrics.GetServiceMapping();

                if (!serviceMapping.ContainsKey(serviceName))
                {
                    return BadRequest($"Unknown service: {serviceName}");
                }

                string actualServiceName = serviceMapping[serviceName];

                if (actualServiceName == "unused")
                {
                    return BadRequest($"Service {serviceName} is not available for restart");
                }

                var result = ServiceMetrics.RestartService(actualServiceName);

                if (result.Success)
                {
                    return Ok(new { Success = true, Message = result.Message });
                }
                else
                {
                    return InternalServerError(new Exception(result.Message));
                }
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }
        #endregion

        #region Blocklists & Permitted Senders Unified Endpoints

        /// <summary>
        /// Returns four lists in one dictionary under EmailBlocklist, IPBlocklist, IPDNSBlocklist
        /// and URIDNSBlocklist. Each list is empty when its remote info object is null. Email
        /// entries come from the global blacklist database, not from the remote info object.
        /// </summary>
        [HttpGet]
        [Route("blocklist")]
        public IHttpActionResult GetBlocklist()
        {
            try
            {
                var remoteActivator = new RemotingActivator();
                var remoteObject = (IRemotingHelper)remoteActivator.GetObject(typeof(IRemotingHelper));
                var result = new Dictionary<string, object>();

                var emailBlocklistInfo = remoteObject.GetBlocklistInfo();
                // The email blocklist info object is only checked for null here; its contents are
                // not read.
                if (emailBlocklistInfo != null)
                {
                    var emailCollection = new List<EmailBlocklistItemModel>();
                    try
                    {
                        string productFolder = remoteObject.MEProductFolder;
                        string dataFolder = Path.Combine(productFolder, @"Data\");
                        // The handler is built for a local setup and must be initialised with the
                        // Data folder under the product folder before any query.
                        var handler = new global::MailEssentials.ControlLists.CDBFactory(global::MailEssentials.ControlLists.SetupType.Local).GetGlobalBlacklistDB();
                        handler.Init(dataFolder);

                        int totalRecords;
                        // Page 1 with a page size of int.MaxValue asks for all records in one
                        // call; totalRecords is not used afterwards.
                        var blacklistEntries = handler.GetGlobalBlacklist(string.Empty, 1, int.MaxValue, out totalRecords);
                        foreach (var entry in blacklistEntries)
                        {
                            // Stored type codes 0 to 5 become labels through GetEmailTypeString,
                            // for example 3 becomes "SMTP From"; any other code becomes "Unknown".
                            emailCollection.Add(new EmailBlocklistItemModel
                            {
                                Id = entry.Id,
                                Entry = entry.Email,
                                Type = GetEmailTypeString(entry.Type),
                                Description = entry.Description
                            });
                        }
                    }
                    catch (Exception)
                    {
                        // Rethrowing hands the failure, with its original stack trace, to the
                        // outer catch, which returns 500 for the whole response.
                        throw;
                    }
                    result["EmailBlocklist"] = emailCollection;
                }
                else
                {
                    result["EmailBlocklist"] = new List<EmailBlocklistItemModel>();
                }

                var ipBlocklistInfo = remoteObject.GetIPBlocklistInfo();
                if (ipBlocklistInfo != null)
                {
                    var ipBlocklistCollection = new List<IPBlocklistItemModel>();
                    // Each item keeps its Id so clients can refer to it in the update and delete
                    // calls, which match IP and DNS entries by Id.
                    foreach (var item in ipBlocklistInfo.IPBlocklist)
                    {
                        ipBlocklistCollection.Add(new IPBlocklistItemModel
                        {
                            Id = item.Id,
                            Address = item.Address,
                            Mask = item.Mask,
                            Description = item.Description
                        });
                    }
                    result["IPBlocklist"] = ipBlocklistCollection;
                }
                else
                {
                    result["IPBlocklist"] = new List<IPBlocklistItemModel>();
                }

                var dnsBlocklistInfo = remoteObject.GetIPDNSBlocklistInfo();
                if (dnsBlocklistInfo != null)
                {
                    var dnsBlocklistCollection = new List<DNSBlocklistItemModel>();
                    foreach (var item in dnsBlocklistInfo.IPDNSs)
                    {
                        // Status is sent as its enum name, which CreateBlocklist and
                        // UpdateBlocklist parse back with Enum.Parse.
                        dnsBlocklistCollection.Add(new DNSBlocklistItemModel
                        {
                            Id = item.Id,
                            Name = item.Name,
                            Priority = item.Priority,
                            Status = item.Status.ToString()
                        });
                    }
                    result["IPDNSBlocklist"] = dnsBlocklistCollection;
                }
                else
                {
                    result["IPDNSBlocklist"] = new List<DNSBlocklistItemModel>();
                }

                var uriDnsBlocklistInfo = remoteObject.GetURIDNSBlocklistInfo();
                if (uriDnsBlocklistInfo != null)
                {
                    var dnsBlocklistCollection = new List<DNSBlocklistItemModel>();
                    foreach (var item in uriDnsBlocklistInfo.URIDNSs)
                    {
                        dnsBlocklistCollection.Add(new DNSBlocklistItemModel
                        {
                            Id = item.Id,
                            Name = item.Name,
                            Priority = item.Priority,
                            Status = item.Status.ToString()
                        });
                    }
                    result["URIDNSBlocklist"] = dnsBlocklistCollection;
                }
                else
                {
                    result["URIDNSBlocklist"] = new List<DNSBlocklistItemModel>();
                }

                // The dictionary keys become the JSON property names, and each value is serialised
                // as an array.
                return Json(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Adds at most one entry per list from a body keyed by list name, each value a single JSON
        /// object. The sections run in the order Email, IP, URI DNS, IP DNS, and each saves on its
        /// own, so a failure in a later section leaves earlier additions saved. A missing field
        /// inside an object makes the indexer return null, and the ToString call on it then throws,
        /// giving 500.
        /// </summary>
        [HttpPost]
        [Route("blocklist")]
        public IHttpActionResult CreateBlocklist([FromBody] Dictionary<string, object> model)
        {
            try
            {
                var remoteActivator = new RemotingActivator();
                var remoteObject = (IRemotingHelper)remoteActivator.GetObject(typeof(IRemotingHelper));

                if (model.ContainsKey("EmailBlocklist"))
                {
                    // With the JSON formatter, object values arrive as JObject, so this cast
                    // succeeds only for an object; an array or plain value under this key is
                    // ignored.
                    var emailObj = model["EmailBlocklist"] as JObject;
                    if (emailObj != null)
                    {
                        string entry = emailObj["Entry"].ToString();
                        string description = emailObj["Description"].ToString();
                        string typeString = emailObj["Type"].ToString();

                        // Unknown type text gives -1 and is rejected; the range check accepts
                        // exactly the six codes 0 to 5 that GetEmailTypeInt can return.
                        int type = GetEmailTypeInt(typeString);
                        if (type < 0 || type > 5) return BadRequest("Invalid email type");

                        var handler = new global::MailEssentials.ControlLists.CDBFactory(global::MailEssentials.ControlLists.SetupType.Local).GetGlobalBlacklistDB();
                        string dataFolder = Path.Combine(remoteObject.MEProductFolder, @"Data\");
                        handler.Init(dataFolder);
                        // AddOrUpdate receives a one-item list; whether an existing entry with the
                        // same address and type is replaced or kept alongside is up to the
                        // handler.
                        var globalBlacklist = new MEC.Configuration.Base.ControlLists.GlobalBlacklist(entry, (MEC.Configuration.Base.ControlLists.EmailType)type, description);
                        handler.AddOrUpdate(new List<MEC.Configuration.Base.ControlLists.GlobalBlacklist> { globalBlacklist });
                    }
                }

                if (model.ContainsKey("IPBlocklist"))
                {
                    var info = remoteObject.GetIPBlocklistInfo();
                    if (info != null)
                    {
                        var ipObj = model["IPBlocklist"] as JObject;
                        if (ipObj != null)
                        {
                            // No Id is set on the new item here; Address, Mask and Description are
                            // copied as text with no format checks in this method.
                            var item = new IPBlocklistItemObj
                            {
                                Address = ipObj["Address"].ToString(),
                                Mask = ipObj["Mask"].ToString(),
                                Description = ipObj["Description"].ToString()
                            };
                            info.IPBlocklist.Add(item);
                            remoteObject.SetIPBlocklistInfo(info);
                        }
                    }
                }

                if (model.ContainsKey("URIDNSBlocklist"))
                {
                    var info = remoteObject.GetURIDNSBlocklistInfo();
                    if (info != null)
                    {
                        var dnsObj = model["URIDNSBlocklist"] as JObject;
                        if (dnsObj != null)
                        {
                            // Status must match an enum member name exactly, since Enum.Parse is
                            // called without ignoreCase; the text returned by GetBlocklist fits.
                            // Priority goes through Convert.ToInt32, and bad text throws and
                            // returns 500.
                            var item = new URIDNS
                            {
                                Name = dnsObj["Name"].ToString(),
                                Priority = Convert.ToInt32(dnsObj["Priority"]),
                                Status = (Status)Enum.Parse(typeof(Status), dnsObj["Status"].ToString())
                            };
                            info.URIDNSs.Add(item);
                            remoteObject.SetURIDNSBlocklistInfo(info);
                        }
                    }
                }

                if (model.ContainsKey("IPDNSBlocklist"))
                {
                    var info = remoteObject.GetIPDNSBlocklistInfo();
                    if (info != null)
                    {
                        var dnsObj = model["IPDNSBlocklist"] as JObject;
                        if (dnsObj != null)
                        {
                            var item = new IPDNS
                            {
                                Name = dnsObj["Name"].ToString(),
                                Priority = Convert.ToInt32(dnsObj["Priority"]),
                                Status = (Status)Enum.Parse(typeof(Status), dnsObj["Status"].ToString())
                            };
                            info.IPDNSs.Add(item);
                            remoteObject.SetIPDNSBlocklistInfo(info);
                        }
                    }
                }

                return Ok();
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Replaces entries in any of the four lists from arrays under the list names. Email
        /// entries are matched by address (ignoring case) and type, then written back together with
        /// every existing entry in one AddOrUpdate. IP and DNS entries are matched by Id: the old
        /// item is removed and a new one built from the request is appended at the end of its list,
        /// without an Id set here. Entries with a missing or zero Id are skipped, and a nonzero Id
        /// that matches nothing adds a new entry.
        /// </summary>
        [HttpPost]
        [Route("blocklist/update")]
        public IHttpActionResult UpdateBlocklist([FromBody] Dictionary<string, object> model)
        {
            try
            {
                var remoteActivator = new RemotingActivator();
                var remoteObject = (IRemotingHelper)remoteActivator.GetObject(typeof(IRemotingHelper));

                if (model.ContainsKey("EmailBlocklist"))
                {
                    var emailArray = model["EmailBlocklist"] as JArray;
                    if (emailArray != null)
                    {
                        var handler = new global::MailEssentials.ControlLists.CDBFactory(global::MailEssentials.ControlLists.SetupType.Local).GetGlobalBlacklistDB();
                        string dataFolder = Path.Combine(remoteObject.MEProductFolder, @"Data\");
                        handler.Init(dataFolder);

                        int totalRecords = 0;
                        var existing = handler.GetGlobalBlacklist("", 1, int.MaxValue, out totalRecords);

                        foreach (var emailObj in emailArray)
                        {
                            string entry = emailObj["Entry"].ToString();
                            string description = emailObj["Description"].ToString();
                            string typeString = emailObj["Type"].ToString();
                            int type = GetEmailTypeInt(typeString);

                            // An invalid type returns 400 in the middle of the loop, before
                            // AddOrUpdate runs, so none of this request's email changes are saved;
                            // the later list sections have not run yet either.
                            if (type < 0 || type > 5)
                                return BadRequest("Invalid email type");

                            // The address comparison ignores case; the description is not compared
                            // and is taken from the request.
                            var match = existing.FirstOrDefault(x =>
                                x.Email.Equals(entry, StringComparison.OrdinalIgnoreCase) && x.Type == type);

                            if (match != null)
                            {
                                existing.Remove(match);
                            }

                            var newEntry = new MEC.Configuration.Base.ControlLists.GlobalBlacklist(entry, (MEC.Configuration.Base.ControlLists.EmailType)type, description);
                            existing.Add(newEntry);
                        }

                        // The whole existing list, changed in memory, is passed back, so unchanged
                        // entries are resubmitted along with the new ones.
                        handler.AddOrUpdate(existing);
                    }
                }

                if (model.ContainsKey("IPBlocklist"))
                {
                    var ipArray = model["IPBlocklist"] as JArray;
                    if (ipArray != null)
                    {
                        var info = remoteObject.GetIPBlocklistInfo();
                        foreach (var ipObj in ipArray)
                        {
                            // The ?. and ?? turn a missing Id into 0; ToObject<int> throws for
                            // text that is not a number, which ends in 500.
                            int id = ipObj["Id"]?.ToObject<int>() ?? 0;
                            if (id == 0) continue;

                            var existing = info.IPBlocklist.Find(x => x.Id == id);
                            if (existing != null)
                            {
                                info.IPBlocklist.Remove(existing);
                            }

                            var newEntry = new IPBlocklistItemObj
                            {
                                Address = ipObj["Address"].ToString(),
                                Mask = ipObj["Mask"].ToString(),
                                Description = ipObj["Description"].ToString()
                            };
                            info.IPBlocklist.Add(newEntry);
                        }
                        remoteObject.SetIPBlocklistInfo(info);
                    }
                }

                if (model.ContainsKey("URIDNSBlocklist"))
                {
                    var dnsArray = model["URIDNSBlocklist"] as JArray;
                    if (dnsArray != null)
                    {
                        var info = remoteObject.GetURIDNSBlocklistInfo();
                        foreach (var dnsObj in dnsArray)
                        {
                            int id = dnsObj["Id"]?.ToObject<int>() ?? 0;
                            if (id == 0) continue;

                            var existing = info.URIDNSs.Find(x => x.Id == id);
                            if (existing != null)
                            {
                                info.URIDNSs.Remove(existing);
                            }

                            var newEntry = new URIDNS
                            {
                                Name = dnsObj["Name"].ToString(),
                                Priority = Convert.ToInt32(dnsObj["Priority"]),
                                Status = (Status)Enum.Parse(typeof(Status), dnsObj["Status"].ToString())
                            };
                            info.URIDNSs.Add(newEntry);
                        }
                        remoteObject.SetURIDNSBlocklistInfo(info);
                    }
                }

                if (model.ContainsKey("IPDNSBlocklist"))
                {
                    var dnsArray = model["IPDNSBlocklist"] as JArray;
                    if (dnsArray != null)
                    {
                        var info = remoteObject.GetIPDNSBlocklistInfo();
                        foreach (var dnsObj in dnsArray)
                        {
                            int id = dnsObj["Id"]?.ToObject<int>() ?? 0;
                            if (id == 0) continue;

                            var existing = info.IPDNSs.Find(x => x.Id == id);
                            if (existing != null)
                            {
                                info.IPDNSs.Remove(existing);
                            }

                            var newEntry = new IPDNS
                            {
                                Name = dnsObj["Name"].ToString(),
                                Priority = Convert.ToInt32(dnsObj["Priority"]),
                                Status = (Status)Enum.Parse(typeof(Status), dnsObj["Status"].ToString())
                            };
                            info.IPDNSs.Add(newEntry);
                        }
                        remoteObject.SetIPDNSBlocklistInfo(info);
                    }
                }

                return Ok();
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Deletes entries from arrays under the list names. Email entries are found by address
        /// (ignoring case) and type, and removed in one Delete call only when at least one matched;
        /// unknown type text gives -1 and matches nothing. IP and DNS arrays may hold bare Id
        /// numbers or objects with an Id, so [4, {"Id": 7}] removes items 4 and 7; zero and
        /// unmatched Ids are skipped. Each IP or DNS list present in the body is saved even when
        /// nothing was removed.
        /// </summary>
        [HttpPost]
        [Route("blocklist/delete")]
        public IHttpActionResult DeleteBlocklist([FromBody] Dictionary<string, object> model)
        {
            try
            {
                var remoteActivator = new RemotingActivator();
                var remoteObject = (IRemotingHelper)remoteActivator.GetObject(typeof(IRemotingHelper));

                if (model.ContainsKey("EmailBlocklist"))
                {
                    var emailArray = model["EmailBlocklist"] as JArray;
                    if (emailArray != null)
                    {
                        var handler = new global::MailEssentials.ControlLists.CDBFactory(global::MailEssentials.ControlLists.SetupType.Local).GetGlobalBlacklistDB();
                        string dataFolder = Path.Combine(remoteObject.MEProductFolder, @"Data\");
                        handler.Init(dataFolder);

                        int totalRecords = 0;
                        var existing = handler.GetGlobalBlacklist("", 1, int.MaxValue, out totalRecords);

                        var toDelete = new List<MEC.Configuration.Base.ControlLists.GlobalBlacklist>();

                        foreach (var emailObj in emailArray)
                        {
                            string entry = emailObj["Entry"].ToString();
                            string typeString = emailObj["Type"].ToString();
                            int type = GetEmailTypeInt(typeString);

                            var match = existing.FirstOrDefault(x =>
                                x.Email.Equals(entry, StringComparison.OrdinalIgnoreCase) && x.Type == type);

                            if (match != null)
                            {
                                toDelete.Add(match);
                            }
                        }

                        if (toDelete.Any())
                        {
                            handler.Delete(toDelete);
                        }
                    }
                }

                if (model.ContainsKey("IPBlocklist"))
                {
                    var ipArray = model["IPBlocklist"] as JArray;
                    if (ipArray != null)
                    {
                        var info = remoteObject.GetIPBlocklistInfo();
                        foreach (var ipObj in ipArray)
                        {
                            // A bare integer is used as the Id directly; an object falls back to
                            // its Id property, and a missing Id becomes 0.
                            int id = ipObj.Type == JTokenType.Integer ? ipObj.Value<int>() : (ipObj["Id"]?.ToObject<int>() ?? 0);
                            if (id == 0) continue;

                            var item = info.IPBlocklist.Find(x => x.Id == id);
                            if (item != null)
                            {
                                info.IPBlocklist.Remove(item);
                            }
                        }
                        remoteObject.SetIPBlocklistInfo(info);
                    }
                }

                if (model.ContainsKey("URIDNSBlocklist"))
                {
                    var dnsArray = model["URIDNSBlocklist"] as JArray;
                    if (dnsArray != null)
                    {
                        var info = remoteObject.GetURIDNSBlocklistInfo();
                        foreach (var dnsObj in dnsArray)
                        {
                            int id = dnsObj.Type == JTokenType.Integer ? dnsObj.Value<int>() : (dnsObj["Id"]?.ToObject<int>() ?? 0);
                            if (id == 0) continue;

                            var item = info.URIDNSs.Find(x => x.Id == id);
                            if (item != null)
                            {
                                info.URIDNSs.Remove(item);
                            }
                        }
                        remoteObject.SetURIDNSBlocklistInfo(info);
                    }
                }

                if (model.ContainsKey("IPDNSBlocklist"))
                {
                    var dnsArray = model["IPDNSBlocklist"] as JArray;
                    if (dnsArray != null)
                    {
                        var info = remoteObject.GetIPDNSBlocklistInfo();
                        foreach (var dnsObj in dnsArray)
                        {
                            int id = dnsObj.Type == JTokenType.Integer ? dnsObj.Value<int>() : (dnsObj["Id"]?.ToObject<int>() ?? 0);
                            if (id == 0) continue;

                            var item = info.IPDNSs.Find(x => x.Id == id);
                            if (item != null)
                            {
                                info.IPDNSs.Remove(item);
                            }
                        }
                        remoteObject.SetIPDNSBlocklistInfo(info);
                    }
                }

                return Ok();
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Maps the stored email type code to the label used in API responses. GetEmailTypeInt is
        /// its exact inverse for codes 0 to 5, so 2 and "SMTP To" convert into each other.
        /// </summary>
        private string GetEmailTypeString(int type)
        {
            switch (type)
            {
                case 0: return "MIME To";
                case 1: return "MIME From";
                case 2: return "SMTP To";
                case 3: return "SMTP From";
                case 4: return "To";
                case 5: return "From";
                default: return "Unknown";
            }
        }

        /// <summary>
        /// Parses a label into the type code after trimming and lower-casing, so " Smtp From "
        /// gives 3. Unknown text returns -1, which callers reject with 400 or treat as no match. A
        /// null argument throws on Trim.
        /// </summary>
        private int GetEmailTypeInt(string typeString)
        {
            switch (typeString.Trim().ToLowerInvariant())
            {
                case "mime to": return 0;
                case "mime from": return 1;
                case "smtp to": return 2;
                case "smtp from": return 3;
                case "to": return 4;
                case "from": return 5;
                default: return -1;
            }
        }

        #endregion
        #region Content Filtering Definitions

        /// <summary>
        /// Lists keyword, attachment and advanced filtering rules, each ordered by ascending
        /// PRIORITY. Each rule set is enumerated from ConfigurationService by category name and
        /// recorded as "priority;recordid" strings. These are sorted on the numeric priority, and
        /// each rule is then read again in full by its RECORDID. If enumerating the keyword or
        /// attachment rules throws, the method returns 500 with a message naming that section.
        /// </summary>
        [HttpGet]
        [Route("contentfiltering/definitions")]
        public IHttpActionResult GetContentFilteringDefinitions()
        {
            try
            {
                var remoteActivator = new RemotingActivator();
                var remoteHelper = (IRemotingHelper)remoteActivator.GetObject(typeof(IRemotingHelper));
                var configurationService = (ConfigurationService)remoteActivator.GetObject(typeof(ConfigurationService));

                var keywordFilteringRules = new List<KeywordFilteringRuleModel>();

                var keywordRuleList = (IEnumRules)null;
                try
                {
                    keywordRuleList = configurationService.EnumRules("", "contentchecking");
                }
                catch (Exception ex)
                {
                    return InternalServerError(new Exception("Could not access Configuration Services for keyword filtering: " + ex.Message));
                }

                var keywordRulesWithPriority = new List<string>();
                // The enumerator is closed after the loop; an exception inside the loop skips
                // Close and goes to the outer catch.
                while (keywordRuleList.MoveNext())
                {
                    var rule = keywordRuleList.CurrentRule;
                    keywordRulesWithPriority.Add($"{rule.GetValue("PRIORITY")};{rule.GetValue("RECORDID")}");
                }
                keywordRuleList.Close();

                // The comparer parses the number before the semicolon, so ordering is numeric:
                // "10;b" sorts after "3;a", which plain string ordering would reverse. A
                // non-numeric priority throws here. List.Sort is not stable, so rules with equal
                // priority come out in no fixed order.
                keywordRulesWithPriority.Sort((a, b) => {
                    int priorityA = int.Parse(a.Split(';')[0]);
                    int priorityB = int.Parse(b.Split(';')[0]);
                    return priorityA.CompareTo(priorityB);
                });

                foreach (string ruleInfo in keywordRulesWithPriority)
                {
                    // Split(';')[1] takes the text between the first and second semicolon, and
                    // that text is passed to Read as the rule's address.
                    string ruleUrl = ruleInfo.Split(';')[1];
                    var rule = configurationService.Read(ruleUrl);

                    var model = new KeywordFilteringRuleModel
                    {
                        Id = rule.GetValue("RECORDID").ToString(),
                        DisplayName = rule.GetValue("DISPLAYNAME").ToString(),
                        IsEnabled = Convert.ToBoolean(rule.GetValue("ENABLERULE")),
                        Priority = int.Parse(rule.GetValue("PRIORITY").ToString())
                    };

                    keywordFilteringRules.Add(model);
                }

                var attachmentFilteringRules = new List<AttachmentFilteringRuleModel>();

                var attachmentRuleList = (IEnumRules)null;
                try
                {
                    attachmentRuleList = configurationService.EnumRules("", "attachauth");
                }
                catch (Exception ex)
                {
                    return InternalServerError(new Exception("Could not access Configuration Services for attachment filtering: " + ex.Message));
                }

                var attachmentRulesWithPriority = new List<string>();
                while (attachmentRuleList.MoveNext())
                {
                    var rule = attachmentRuleList.CurrentRule;
                    attachmentRulesWithPriority.Add($"{rule.GetValue("PRIORITY")};{rule.GetValue("RECORDID")}");
                }
                attachmentRuleList.Close();

                attachmentRulesWithPriority.Sort((a, b) => {
                    int priorityA = int.Parse(a.Split(';')[0]);
                    int priorityB = int.Parse(b.Split(';')[0]);
                    return priorityA.CompareTo(priorityB);
                });

                foreach (string ruleInfo in attachmentRulesWithPriority)
                {
                    string ruleUrl = ruleInfo.Split(';')[1];
                    var rule = configurationService.Read(ruleUrl);

                    var model = new AttachmentFilteringRuleModel
                    {
                        Id = rule.GetValue("RECORDID").ToString(),
                        DisplayName = rule.GetValue("DISPLAYNAME").ToString(),
                        IsEnabled = Convert.ToBoolean(rule.GetValue("ENABLERULE")),
                        Priority = int.Parse(rule.GetValue("PRIORITY").ToString())
                    };

                    // ATTACHEX is multi-valued. GetValueEx returns a collection whose items are
                    // joined with semicolons, so ".exe" and ".bat" become ".exe;.bat". With no
                    // values, FileTypes keeps its default.
                    var fileTypes = rule.GetValueEx("ATTACHEX");
                    if (fileTypes != null && fileTypes.Count > 0)
                    {
                        var extensions = new List<string>();
                        for (int i = 0; i < fileTypes.Count; i++)
                        {
                            extensions.Add(fileTypes.GetValue("ATTACHEX", i).ToString());
                        }
                        model.FileTypes = string.Join(";", extensions);
                    }
                    // The value collection is closed whether or not it held items.
                    if (fileTypes != null) fileTypes.Close();

                    // SizeLimit is filled only when CHKATTACHSIZE is true; otherwise it keeps the
                    // model's default.
                    if (Convert.ToBoolean(rule.GetValue("CHKATTACHSIZE")))
                    {
                        model.SizeLimit = Convert.ToInt64(rule.GetValue("BLOCKATTSIZE"));
                    }

                    attachmentFilteringRules.Add(model);
                }

                var advancedFilteringRules = GetAdvancedFilteringRules(configurationService);

                return Json(new
                {
                    KeywordFilteringRules = keywordFilteringRules,
                    AttachmentFilteringRules = attachmentFilteringRules,
                    AdvancedFilteringRules = advancedFilteringRules
                });
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Follows the same enumerate, sort and re-read steps as the keyword and attachment rules.
        /// An enumeration failure is rethrown as a new Exception, which the caller's outer catch
        /// turns into 500. Priority is parsed while enumerating, so a bad value throws before
        /// sorting starts.
        /// </summary>
        private List<AdvancedFilteringRuleModel> GetAdvancedFilteringRules(ConfigurationService configurationService)
        {
            var rules = new List<AdvancedFilteringRuleModel>();

            var ruleList = (IEnumRules)null;
            try
            {
                ruleList = configurationService.EnumRules("", "advancedfiltering");
            }
            catch (Exception ex)
            {
                // The new exception carries only the message text; the original exception is not
                // attached as its inner exception.
                throw new Exception("Could not access Configuration Services for advanced filtering: " + ex.Message);
            }

            // Store rules with their priorities for sorting
            var rulesWithPriority = new List<string>();

            while (ruleList.MoveNext())
            {
                var rule = ruleList.CurrentRule;
                string ruleId = rule.GetValue("RECORDID").ToString();
                int priority = int.Parse(rule.GetValue("PRIORITY").ToString());

                // Create sortable string: "priority;ruleId"
                rulesWithPriority.Add($"{priority};{ruleId}");
            }
            ruleList.Close();

            // Sort by priority
            rulesWithPriority.Sort((a, b) => {
                int priorityA = int.Parse(a.Split(';')[0]);
                int priorityB = int.Parse(b.Split(';')[0]);
                return priorityA.CompareTo(priorityB);
            });

            // Process rules in priority order
            foreach (string ruleInfo in rulesWithPriority)
            {
                string ruleId = ruleInfo.Split(';')[1];
                var rule = configurationService.Read(ruleId);

                // The condition text comes from the rule's flags through
                // GetAdvancedFilteringCondition, while SEARCHSTRING is returned as the raw
                // pattern.
                string condition = GetAdvancedFilteringCondition(rule);
                string pattern = rule.GetValue("SEARCHSTRING").ToString();

                var model = new AdvancedFilteringRuleModel
                {
                    Id = rule.GetValue("RECORDID").ToString(),
                    DisplayName = rule.GetValue("DISPLAYNAME").ToString(),
                    IsEnabled = Convert.ToBoolean(rule.GetValue("ENABLERULE")),
                    Priority = int.Parse(rule.GetValue("PRIORITY").ToString()),
                    Condition = condition,
                    Pattern = pattern
                };

                rules.Add(model);
            }

            return rules;
        }

        /// <summary>
        /// Builds a readable condition from flag values. The checked locations are listed in the
        /// fixed order Headers, Subject, Body, Attachment Name, Attachment Content, joined with ",
        /// ", then a space and the first match type that is set. Example: CHKSUBJECT and CHKBODY
        /// with CONTAINS give "Subject, Body Contains". With no locations the result starts with a
        /// space, and with no match type it ends with one.
        /// </summary>
        private string GetAdvancedFilteringCondition(IRule rule)
        {
            // Check for location flags first
            List<string> locations = new List<string>();

            if (Convert.ToBoolean(rule.GetValue("CHKHEADERS")))
                locations.Add("Headers");

            if (Convert.ToBoolean(rule.GetValue("CHKSUBJECT")))
                locations.Add("Subject");

            if (Convert.ToBoolean(rule.GetValue("CHKBODY")))
                locations.Add("Body");

            if (Convert.ToBoolean(rule.GetValue("CHKATTACHNAME")))
                locations.Add("Attachment Name");

            if (Convert.ToBoolean(rule.GetValue("CHKATTACHCONTENT")))
                locations.Add("Attachment Content");

            // Check for match type
            string matchType = "";
            // Only the first true flag in the order Starts With, Ends With, Contains, Matches
            // Exactly, Matches Regex counts, so a rule with both ENDSWITH and CONTAINS set reports
            // Ends With.
            if (Convert.ToBoolean(rule.GetValue("STARTSWITH")))
                matchType = "Starts With";
            else if (Convert.ToBoolean(rule.GetValue("ENDSWITH")))
                matchType = "Ends With";
            else if (Convert.ToBoolean(rule.GetValue("CONTAINS")))
                matchType = "Contains";
            else if (Convert.ToBoolean(rule.GetValue("MATCHESEXACTLY")))
                matchType = "Matches Exactly";
            else if (Convert.ToBoolean(rule.GetValue("MATCHESREGEX")))
                matchType = "Matches Regex";

            string locationString = string.Join(", ", locations);

            return $"{locationString} {matchType}";
        }
        #endregion

        #region Whitelist Management

        /// <summary>
        /// Returns the whitelist switches, keyword lists and IP list from the remote info object,
        /// plus every global email whitelist entry read from the database with its type code turned
        /// into a label. The email list is not taken from the info object.
        /// </summary>
        [HttpGet]
        [Route("whitelist")]
        public IHttpActionResult GetWhitelist()
        {
            try
            {
                var remoteActivator = new RemotingActivator();
                var remoteObject = (IRemotingHelper)remoteActivator.GetObject(typeof(IRemotingHelper));
                var whitelistInfo = remoteObject.GetWhiteListInfo();
                var productFolder = Path.Combine(remoteObject.MEProductFolder, @"Data\");

                // Get general email whitelist from database
                var handler = new global::MailEssentials.ControlLists.CDBFactory(global::MailEssentials.ControlLists.SetupType.Local).GetGlobalWhitelistDB();
                handler.Init(productFolder);

                var emailWhitelist = handler.GetAllGlobalWhitelist()
                    .Select(e => new
                    {
                        e.Id,
                        e.Email,
                        Type = GetEmailTypeString(e.Type),
                        e.Description
                    })
                    .ToList();

                var response = new
                {
                    // Configuration settings
                    whitelistInfo.IsGeneralWhitelistEnabled,
                    whitelistInfo.IsBodyKeywordWhitelistEnabled,
                    whitelistInfo.BodyKeywords,
                    whitelistInfo.IsBodyKeywordMatchWhole,
                    whitelistInfo.IsSubjectKeywordWhitelistEnabled,
                    whitelistInfo.SubjectKeywords,
                    whitelistInfo.IsIPWhitelistEnabled,
                    whitelistInfo.IPWhiteList,
                    EmailWhitelist = emailWhitelist
                };

                return Json(response);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Reuses GetGreylistServiceConfiguration, so the registry fallbacks and the split into
        /// email and domain exclusions apply here as well.
        /// </summary>
        [HttpGet]
        [Route("greylist")]
        public IHttpActionResult GetGreylist()
        {
            try
            {
                var remoteActivator = new RemotingActivator();
                var remoteHelper = (IRemotingHelper)remoteActivator.GetObject(typeof(IRemotingHelper));

                var config = GetGreylistServiceConfiguration(remoteHelper);
                return Ok(config);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Applies greylist changes to three stores: timing values to the registry, whitelist
        /// switches to the antispam database, and the enabled flag and exclusions to the remote
        /// info object, which SetGreylistInfo saves once. It then stops and restarts two services
        /// so the changes are picked up, and returns success even when that restart fails. Registry
        /// and database writes happen before SetGreylistInfo, so a later failure can leave them
        /// applied while the remote info is unchanged.
        /// </summary>
        [HttpPost]
        [Route("greylist/update")]
        public IHttpActionResult UpdateGreylist([FromBody] Models.Requests.UpdateGreylistRequest model)
        {
            try
            {
                if (model == null)
                {
                    return BadRequest("Request body cannot be empty");
                }

                var remoteActivator = new RemotingActivator();
                var remoteObject = (IRemotingHelper)remoteActivator.GetObject(typeof(IRemotingHelper));
                var greylistInfo = remoteObject.GetGreylistInfo();

                // All five timing values are validated before anything is written, and a value of
                // zero or below returns 400. These checks do not apply the BlockPeriod and
                // PassPeriod relation used on read, so a stored BlockPeriod of 6000 reads back as
                // 10.
                if (model.BlockPeriod.HasValue && model.BlockPeriod.Value <= 0) return BadRequest("Invalid BlockPeriod value");
                if (model.PassPeriod.HasValue && model.PassPeriod.Value <= 0) return BadRequest("Invalid PassPeriod value");
                if (model.AuthMaintPeriod.HasValue && model.AuthMaintPeriod.Value <= 0) return BadRequest("Invalid AuthMaintPeriod value");
                if (model.TempMaintInterval.HasValue && model.TempMaintInterval.Value <= 0) return BadRequest("Invalid TempMaintInterval value");
                if (model.AuthMaintInterval.HasValue && model.AuthMaintInterval.Value <= 0) return BadRequest("Invalid AuthMaintInterval value");

                if (model.IsEnabled.HasValue)
                {
                    greylistInfo.IsEnabled = model.IsEnabled.Value;
                    // Disabling also writes -1 to the registry value named greylist; enabling
                    // writes nothing there.
                    if (!model.IsEnabled.Value)
                    {
                        Helpers.RegistryHelper.SetValue(Microsoft.Win32.RegistryHive.LocalMachine, "SOFTWARE\\LANDETRO\\MailEssentials\\Antispam\\Config", "greylist", -1);
                    }
                }
                if (model.BlockPeriod.HasValue)
                {
                    Helpers.RegistryHelper.SetValue(Microsoft.Win32.RegistryHive.LocalMachine, "SOFTWARE\\LANDETRO\\MailEssentials\\Antispam\\Config", "BlockPeriod", model.BlockPeriod.Value);
                }
                if (model.PassPeriod.HasValue)
                {
                    Helpers.RegistryHelper.SetValue(Microsoft.Win32.RegistryHive.LocalMachine, "SOFTWARE\\LANDETRO\\MailEssentials\\Antispam\\Config", "PassPeriod", model.PassPeriod.Value);
                }
                if (model.AuthMaintPeriod.HasValue)
                {
                    Helpers.RegistryHelper.SetValue(Microsoft.Win32.RegistryHive.LocalMachine, "SOFTWARE\\LANDETRO\\MailEssentials\\Antispam\\Config", "AuthMaintPeriod", model.AuthMaintPeriod.Value);
                }
                if (model.TempMaintInterval.HasValue)
                {
                    Helpers.RegistryHelper.SetValue(Microsoft.Win32.RegistryHive.LocalMachine, "SOFTWARE\\LANDETRO\\MailEssentials\\Antispam\\Config", "TempMaintInterval", model.TempMaintInterval.Value);
                }
                if (model.AuthMaintInterval.HasValue)
                {
                    Helpers.RegistryHelper.SetValue(Microsoft.Win32.RegistryHive.LocalMachine, "SOFTWARE\\LANDETRO\\MailEssentials\\Antispam\\Config", "AuthMaintInterval", model.AuthMaintInterval.Value);
                }
                // Update IP and Email exclusion settings
                if (model.UseIpWhitelist.HasValue || model.UseEmailWhitelist.HasValue)
                {
                    // A switch absent from the request keeps its current database value. The two
                    // maintenance timestamps are passed back unchanged so only the switches
                    // change, and the same two values are copied to the info object's IsIPExlude
                    // and IsEmailExlude flags.
                    var currentSettings = _antispamConfigDbHelper.GetGreylistSettings();
                    bool useIpWhitelist = model.UseIpWhitelist ?? currentSettings.UseIpWhitelist;
                    bool useEmailWhitelist = model.UseEmailWhitelist ?? currentSettings.UseEmailWhitelist;

                    _antispamConfigDbHelper.UpdateGreylistSettings(
                        currentSettings.LastTempMaintenance,
                        currentSettings.LastAuthMaintenance,
                        useIpWhitelist,
                        useEmailWhitelist);
                    greylistInfo.IsIPExlude = useIpWhitelist;
                    greylistInfo.IsEmailExlude = useEmailWhitelist;
                }

                // Update exclusions if provided
                if (model.IpExclusions != null)
                {
                    // The request's IP list replaces the current one whole, so sending an empty
                    // list clears all IP exclusions.
                    greylistInfo.IpExclusions = model.IpExclusions;
                }

                if (model.EmailExclusions != null)
                {
                    // Email and domain exclusions share one list, told apart by IsDomainPattern.
                    // With only EmailExclusions sent, the result is the new email list plus the
                    // existing domain entries. With only DomainExclusions sent, existing domain
                    // entries are dropped and the new ones appended. With both sent, the email
                    // list is followed by the domain list. The request's own list object becomes
                    // the stored list and then receives the appended items.
                    var currentDomainExclusions = greylistInfo.EmailExclusions.Where(e => IsDomainPattern(e.Exclusion)).ToList();
                    greylistInfo.EmailExclusions = model.EmailExclusions;
                    if (model.DomainExclusions == null)
                        greylistInfo.EmailExclusions.AddRange(currentDomainExclusions);
                }

                if (model.DomainExclusions != null)
                {
                    // Without a new email list, current domain-style entries are removed first, so
                    // the request's domains replace them rather than adding to them.
                    if (model.EmailExclusions == null)
                        greylistInfo.EmailExclusions.RemoveAll(e => IsDomainPattern(e.Exclusion));
                    // Combine domain exclusions with email exclusions for saving
                    greylistInfo.EmailExclusions.AddRange(model.DomainExclusions);
                }

                remoteObject.SetGreylistInfo(greylistInfo);

                // Restart the services so that the new settings take effect
                try
                {
                    // Services are stopped in list order and started in reverse order. Each stop
                    // waits up to 30 s and each start up to 60 s, with a 2 s pause in between, so
                    // the request can block for about 2 × 30 + 2 + 2 × 60 = 182 s in the worst
                    // case. A timeout or missing service throws inside its per-service try and is
                    // ignored.
                    var servicesToRestart = new List<string> { "gfimesbackend", "gfiscans" };

                    // Stop specific services in correct order (backend first, then scans)
                    foreach (var serviceName in servicesToRestart)
                    {
                        try
                        {
                            using (var service = new System.ServiceProcess.ServiceController(serviceName))
                            {
                                // Only a running service is stopped, and later only a stopped one
                                // is started, so a service already stopped before this update is
                                // left alone by the first loop and started by the second.
                                if (service.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                                {
                                    service.Stop();
                                    service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Service might not be running or doesn't exist, continue with others
                        }
                    }

                    // Wait a bit after stopping all services
                    System.Threading.Thread.Sleep(2000);

                    // Start specific services in reverse order (scans first, then backend)
                    servicesToRestart.Reverse();

                    foreach (var serviceName in servicesToRestart)
                    {
                        try
                        {
                            using (var service = new System.ServiceProcess.ServiceController(serviceName))
                            {
                                if (service.Status == System.ServiceProcess.ServiceControllerStatus.Stopped)
                                {
                                    service.Start();
                                    service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, TimeSpan.FromSeconds(60));
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Service might not exist or failed to start, continue with others
                        }
                    }
                }
                catch (Exception)
                {
                    // Failed to restart services, but don't fail the update
                }

                return Ok(new { Success = true });
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Adds entries from a body keyed by list name, each value one JSON object. IP entries are
        /// appended to the remote info list, and email entries go to the global whitelist database.
        /// Keywords are first added through the remote helper and copied into the local info only
        /// when it reports Added, so a keyword it reports otherwise is not appended again.
        /// SetWhitelistInfo runs at the end even when only the database changed.
        /// </summary>
        [HttpPost]
        [Route("whitelist")]
        public IHttpActionResult AddWhitelistEntry([FromBody] Dictionary<string, object> model)
        {
            try
            {
                var remoteActivator = new RemotingActivator();
                var remoteObject = (IRemotingHelper)remoteActivator.GetObject(typeof(IRemotingHelper));
                var whitelistInfo = remoteObject.GetWhiteListInfo();

                if (model.ContainsKey("IPWhiteList"))
                {
                    var ipWhitelistObj = model["IPWhiteList"] as JObject;
                    if (ipWhitelistObj != null)
                    {
                        // No Id is set on the new IP entry here, and it is saved only by the
                        // SetWhitelistInfo call at the end of the method.
                        var ipEntry = new IPWhitelistObj
                        {
                            Address = ipWhitelistObj["Address"].ToString(),
                            Mask = ipWhitelistObj["Mask"].ToString(),
                            Description = ipWhitelistObj["Description"].ToString()
                        };
                        whitelistInfo.IPWhiteList.Add(ipEntry);
                    }
                }

                if (model.ContainsKey("EmailWhiteList"))
                {
                    var emailWhitelistObj = model["EmailWhiteList"] as JObject;
                    if (emailWhitelistObj != null)
                    {
                        string email = emailWhitelistObj["Email"].ToString();
                        string typeString = emailWhitelistObj["Type"].ToString();
                        string description = emailWhitelistObj["Description"].ToString();

                        int type = GetEmailTypeInt(typeString);
                        // An invalid type returns 400 before SetWhitelistInfo, so an IP entry
                        // added above in the same request is not saved either.
                        if (type < 0 || type > 5) return BadRequest("Invalid email type");

                        var handler = new global::MailEssentials.ControlLists.CDBFactory(global::MailEssentials.ControlLists.SetupType.Local).GetGlobalWhitelistDB();
                        string productFolder = Path.Combine(remoteObject.MEProductFolder, @"Data\");
                        handler.Init(productFolder);
                        var emailEntry = new MEC.Configuration.Base.ControlLists.GlobalWhitelist(email, (MEC.Configuration.Base.ControlLists.EmailType)type, description);
                        handler.AddOrUpdate(new List<MEC.Configuration.Base.ControlLists.GlobalWhitelist> { emailEntry });
                    }
                }

                if (model.ContainsKey("BodyKeywords"))
                {
                    var bodyKeywordObj = model["BodyKeywords"] as JObject;
                    if (bodyKeywordObj != null)
                    {
                        string keyword = bodyKeywordObj["Keyword"].ToString();
                        if (!string.IsNullOrEmpty(keyword))
                        {
                            // The remote add runs first; the SetWhitelistInfo call at the end then
                            // stores the same keyword through the info object too.
                            var result = remoteObject.AddWhiteListBodyKeyword(keyword);
                            if (result == UpdateResults.Added)
                            {
                                var bodyKeyword = new WhitelistKeywordObj { Keyword = keyword };
                                whitelistInfo.BodyKeywords.Add(bodyKeyword);
                            }
                        }
                    }
                }

                if (model.ContainsKey("SubjectKeywords"))
                {
                    var subjectKeywordObj = model["SubjectKeywords"] as JObject;
                    if (subjectKeywordObj != null)
                    {
                        string keyword = subjectKeywordObj["Keyword"].ToString();
                        if (!string.IsNullOrEmpty(keyword))
                        {
                            var result = remoteObject.AddWhiteListSubjectKeyword(keyword);
                            if (result == UpdateResults.Added)
                            {
                                var subjectKeyword = new WhitelistKeywordObj { Keyword = keyword };
                                whitelistInfo.SubjectKeywords.Add(subjectKeyword);
                            }
                        }
                    }
                }

                remoteObject.SetWhitelistInfo(whitelistInfo);
                return Ok();
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Edits one IP entry by Id in place. For the email whitelist it picks one of three
        /// outcomes: an exact match on address, type and description changes nothing; a match on
        /// address and type only gets the new description; otherwise a new entry is added. Address
        /// and description comparisons ignore case. Sending a known address and type with a new
        /// description therefore updates that entry rather than adding a second one.
        /// </summary>
        [HttpPost]
        [Route("whitelist/update")]
        public IHttpActionResult UpdateWhitelistEntry([FromBody] Dictionary<string, object> model)
        {
            try
            {
                var remoteActivator = new RemotingActivator();
                var remoteObject = (IRemotingHelper)remoteActivator.GetObject(typeof(IRemotingHelper));
                var whitelistInfo = remoteObject.GetWhiteListInfo();

                if (model.ContainsKey("IPWhiteList"))
                {
                    var descriptionObj = model["IPWhiteList"] as JObject;
                    if (descriptionObj != null)
                    {
                        // A missing, zero or negative Id skips the IP edit, and an Id with no
                        // matching entry is ignored without error.
                        int id = descriptionObj["Id"]?.ToObject<int>() ?? 0;
                        if (id > 0)
                        {
                            var existingEntry = whitelistInfo.IPWhiteList.Find(x => x.Id == id);
                            if (existingEntry != null)
                            {
                                existingEntry.Address = descriptionObj["Address"].ToString();
                                existingEntry.Mask = descriptionObj["Mask"].ToString();
                                existingEntry.Description = descriptionObj["Description"].ToString();
                            }
                        }
                    }
                }

                if (model.ContainsKey("EmailWhiteList"))
                {
                    var descriptionObj = model["EmailWhiteList"] as JObject;
                    if (descriptionObj != null)
                    {
                        string email = descriptionObj["Email"].ToString();
                        string typeString = descriptionObj["Type"].ToString();
                        string description = descriptionObj["Description"].ToString();

                        int type = GetEmailTypeInt(typeString);
                        if (type < 0 || type > 5) return BadRequest("Invalid email type");

                        var handler = new global::MailEssentials.ControlLists.CDBFactory(global::MailEssentials.ControlLists.SetupType.Local).GetGlobalWhitelistDB();
                        string productFolder = Path.Combine(remoteObject.MEProductFolder, @"Data\");
                        handler.Init(productFolder);

                        var existingEmails = handler.GetAllGlobalWhitelist();
                        var fullExactMatch = existingEmails.FirstOrDefault(e =>
                            e.Email.Equals(email, StringComparison.OrdinalIgnoreCase) &&
                            e.Type == type &&
                            e.Description.Equals(description, StringComparison.OrdinalIgnoreCase));

                        if (fullExactMatch != null)
                        {
                            // The no-change path still saves the info object, which carries any IP
                            // edit made above in the same request.
                            remoteObject.SetWhitelistInfo(whitelistInfo);
                            return Ok();
                        }

                        var partialMatch = existingEmails.FirstOrDefault(e =>
                            e.Email.Equals(email, StringComparison.OrdinalIgnoreCase) &&
                            e.Type == type);

                        if (partialMatch != null)
                        {
                            partialMatch.Description = description;
                            // The matched record object itself is changed and passed to
                            // AddOrUpdate, so the existing entry is updated rather than a new one
                            // built.
                            handler.AddOrUpdate(new List<MEC.Configuration.Base.ControlLists.GlobalWhitelist> { partialMatch });
                            remoteObject.SetWhitelistInfo(whitelistInfo);
                            return Ok();
                        }

                        var emailEntry = new MEC.Configuration.Base.ControlLists.GlobalWhitelist(email, (MEC.Configuration.Base.ControlLists.EmailType)type, description);
                        handler.AddOrUpdate(new List<MEC.Configuration.Base.ControlLists.GlobalWhitelist> { emailEntry });
                    }
                }

                remoteObject.SetWhitelistInfo(whitelistInfo);
                return Ok();
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Removes at most one entry per list. IP entries are found by a positive Id. Email entries
        /// need an exact match on address, type and description, so a stale description deletes
        /// nothing. Keywords are matched ignoring case and removed both from the info list and
        /// through the remote helper.
        /// </summary>
        [HttpPost]
        [Route("whitelist/delete")]
        public IHttpActionResult DeleteWhitelistEntry([FromBody] Dictionary<string, object> model)
        {
            try
            {
                var remoteActivator = new RemotingActivator();
                var remoteObject = (IRemotingHelper)remoteActivator.GetObject(typeof(IRemotingHelper));
                var whitelistInfo = remoteObject.GetWhiteListInfo();

                if (model.ContainsKey("IPWhiteList"))
                {
                    var ipEntryObj = model["IPWhiteList"] as JObject;
                    if (ipEntryObj != null)
                    {
                        int id = ipEntryObj["Id"]?.ToObject<int>() ?? 0;
                        if (id > 0)
                        {
                            var existingIpEntry = whitelistInfo.IPWhiteList.Find(x => x.Id == id);
                            if (existingIpEntry != null)
                            {
                                whitelistInfo.IPWhiteList.Remove(existingIpEntry);
                            }
                        }
                    }
                }

                if (model.ContainsKey("EmailWhiteList"))
                {
                    var emailEntryObj = model["EmailWhiteList"] as JObject;
                    if (emailEntryObj != null)
                    {
                        string email = emailEntryObj["Email"].ToString();
                        string typeString = emailEntryObj["Type"].ToString();
                        string description = emailEntryObj["Description"].ToString();

                        int type = GetEmailTypeInt(typeString);
                        if (type < 0 || type > 5) return BadRequest("Invalid email type");

                        var handler = new global::MailEssentials.ControlLists.CDBFactory(global::MailEssentials.ControlLists.SetupType.Local).GetGlobalWhitelistDB();
                        string productFolder = Path.Combine(remoteObject.MEProductFolder, @"Data\");
                        handler.Init(productFolder);

                        var existingEmails = handler.GetAllGlobalWhitelist();
                        var exactMatch = existingEmails.FirstOrDefault(e =>
                            e.Email.Equals(email, StringComparison.OrdinalIgnoreCase) &&
                            e.Type == type &&
                            e.Description.Equals(description, StringComparison.OrdinalIgnoreCase));

                        if (exactMatch != null)
                        {
                            handler.Delete(new List<MEC.Configuration.Base.ControlLists.GlobalWhitelist> { exactMatch });
                        }
                    }
                }

                if (model.ContainsKey("BodyKeywords"))
                {
                    var bodyKeywordObj = model["BodyKeywords"] as JObject;
                    if (bodyKeywordObj != null)
                    {
                        string keyword = bodyKeywordObj["Keyword"].ToString();
                        if (!string.IsNullOrEmpty(keyword))
                        {
                            var existing = whitelistInfo.BodyKeywords.Find(k => k.Keyword.Equals(keyword, StringComparison.OrdinalIgnoreCase));
                            if (existing != null)
                            {
                                whitelistInfo.BodyKeywords.Remove(existing);
                                // The remote delete receives the text from the request, whose case
                                // may differ from the stored keyword that was matched.
                                remoteObject.DeleteWhiteListBodyKeyword(keyword);
                            }
                        }
                    }
                }

                if (model.ContainsKey("SubjectKeywords"))
                {
                    var subjectKeywordObj = model["SubjectKeywords"] as JObject;
                    if (subjectKeywordObj != null)
                    {
                        string keyword = subjectKeywordObj["Keyword"].ToString();
                        if (!string.IsNullOrEmpty(keyword))
                        {
                            var existing = whitelistInfo.SubjectKeywords.Find(k => k.Keyword.Equals(keyword, StringComparison.OrdinalIgnoreCase));
                            if (existing != null)
                            {
                                whitelistInfo.SubjectKeywords.Remove(existing);
                                remoteObject.DeleteWhiteListSubjectKeyword(keyword);
                            }
                        }
                    }
                }

                remoteObject.SetWhitelistInfo(whitelistInfo);
                return Ok();
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Appends one exclusion per key. EmailExclusions and DomainExclusions both land in the
        /// single EmailExclusions list, so where an entry shows up on read depends only on
        /// IsDomainPattern, not on which key was used. Duplicates are not checked here.
        /// </summary>
        [HttpPost]
        [Route("greylist")]
        public IHttpActionResult AddGreylistExclusion([FromBody] Dictionary<string, object> model)
        {
            try
            {
                if (model == null)
                {
                    return BadRequest("Request body cannot be empty");
                }

                var remoteActivator = new RemotingActivator();
                var remoteObject = (IRemotingHelper)remoteActivator.GetObject(typeof(IRemotingHelper));
                var greylistInfo = remoteObject.GetGreylistInfo();

                // Handle IP Exclusion
                if (model.ContainsKey("IpExclusions"))
                {
                    var ipExclusionObj = model["IpExclusions"] as JObject;
                    if (ipExclusionObj != null)
                    {
                        string exclusion = ipExclusionObj["Exclusion"].ToString();
                        if (!string.IsNullOrEmpty(exclusion))
                        {
                            var ipExclusion = new GreyListExclusion(exclusion);
                            greylistInfo.IpExclusions.Add(ipExclusion);
                        }
                    }
                }

                // Handle Email Exclusion
                if (model.ContainsKey("EmailExclusions"))
                {
                    var emailExclusionObj = model["EmailExclusions"] as JObject;
                    if (emailExclusionObj != null)
                    {
                        string exclusion = emailExclusionObj["Exclusion"].ToString();
                        string type = emailExclusionObj["Type"]?.ToString() ?? "Sender"; // Default to Sender if not specified

                        if (!string.IsNullOrEmpty(exclusion))
                        {
                            // Only the exact text "Sender" gives a sender exclusion; any other
                            // text, including "sender" or the "Recipient" label returned on read,
                            // gives Receiver.
                            var direction = type == "Sender" ? GreyListExclusionDirection.Sender : GreyListExclusionDirection.Receiver;
                            var emailExclusion = new GreyListExclusion(exclusion, direction);
                            greylistInfo.EmailExclusions.Add(emailExclusion);
                        }
                    }
                }

                // Handle Domain Exclusion
                if (model.ContainsKey("DomainExclusions"))
                {
                    var domainExclusionObj = model["DomainExclusions"] as JObject;
                    if (domainExclusionObj != null)
                    {
                        string exclusion = domainExclusionObj["Exclusion"].ToString();
                        string type = domainExclusionObj["Type"]?.ToString() ?? "Sender"; // Default to Sender if not specified

                        if (!string.IsNullOrEmpty(exclusion))
                        {
                            var direction = type == "Sender" ? GreyListExclusionDirection.Sender : GreyListExclusionDirection.Receiver;
                            var domainExclusion = new GreyListExclusion(exclusion, direction);
                            greylistInfo.EmailExclusions.Add(domainExclusion);
                        }
                    }
                }

                remoteObject.SetGreylistInfo(greylistInfo);
                return Ok(new { Success = true });
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Removes the first exclusion per key that matches ignoring case; email and domain
        /// removals also require the same direction. Because both kinds share one list, a domain
        /// removal can delete an entry that was added under EmailExclusions, and the reverse.
        /// </summary>
        [HttpPost]
        [Route("greylist/delete")]
        public IHttpActionResult DeleteGreylistExclusion([FromBody] Dictionary<string, object> model)
        {
            try
            {
                if (model == null)
                {
                    return BadRequest("Request body cannot be empty");
                }

                var remoteActivator = new RemotingActivator();
                var remoteObject = (IRemotingHelper)remoteActivator.GetObject(typeof(IRemotingHelper));
                var greylistInfo = remoteObject.GetGreylistInfo();

                // Handle IP Exclusion Removal
                if (model.ContainsKey("IpExclusions"))
                {
                    var ipExclusionObj = model["IpExclusions"] as JObject;
                    if (ipExclusionObj != null)
                    {
                        string exclusion = ipExclusionObj["Exclusion"].ToString();
                        if (!string.IsNullOrEmpty(exclusion))
                        {
                            // IP exclusions carry no direction, so only the exclusion text is
                            // compared.
                            var existingIpExclusion = greylistInfo.IpExclusions.Find(e => e.Exclusion.Equals(exclusion, StringComparison.OrdinalIgnoreCase));
                            if (existingIpExclusion != null)
                            {
                                greylistInfo.IpExclusions.Remove(existingIpExclusion);
                            }
                        }
                    }
                }

                // Handle Email Exclusion Removal
                if (model.ContainsKey("EmailExclusions"))
                {
                    var emailExclusionObj = model["EmailExclusions"] as JObject;
                    if (emailExclusionObj != null)
                    {
                        string exclusion = emailExclusionObj["Exclusion"].ToString();
                        string type = emailExclusionObj["Type"]?.ToString() ?? "Sender"; // Default to Sender if not specified

                        if (!string.IsNullOrEmpty(exclusion))
                        {
                            var direction = type == "Sender" ? GreyListExclusionDirection.Sender : GreyListExclusionDirection.Receiver;
                            var existingEmailExclusion = greylistInfo.EmailExclusions.Find(e =>
                                e.Exclusion.Equals(exclusion, StringComparison.OrdinalIgnoreCase) &&
                                e.GreyListExclusionDirection == direction);
                            if (existingEmailExclusion != null)
                            {
                                greylistInfo.EmailExclusions.Remove(existingEmailExclusion);
                            }
                        }
                    }
                }

                // Handle Domain Exclusion Removal
                if (model.ContainsKey("DomainExclusions"))
                {
                    var domainExclusionObj = model["DomainExclusions"] as JObject;
                    if (domainExclusionObj != null)
                    {
                        string exclusion = domainExclusionObj["Exclusion"].ToString();
                        string type = domainExclusionObj["Type"]?.ToString() ?? "Sender"; // Default to Sender if not specified

                        if (!string.IsNullOrEmpty(exclusion))
                        {
                            var direction = type == "Sender" ? GreyListExclusionDirection.Sender : GreyListExclusionDirection.Receiver;
                            var existingDomainExclusion = greylistInfo.EmailExclusions.Find(e =>
                                e.Exclusion.Equals(exclusion, StringComparison.OrdinalIgnoreCase) &&
                                e.GreyListExclusionDirection == direction);
                            if (existingDomainExclusion != null)
                            {
                                greylistInfo.EmailExclusions.Remove(existingDomainExclusion);
                            }
                        }
                    }
                }

                remoteObject.SetGreylistInfo(greylistInfo);
                return Ok(new { Success = true });
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Treats a value as a domain when it starts with "*@", or when it has no @ but contains a
        /// dot. So a wildcard-domain entry or a bare dotted name counts as a domain, a value with @
        /// elsewhere counts as an email, and a dotted IPv4 string would also count as a domain.
        /// Blank input is never a domain.
        /// </summary>
        private bool IsDomainPattern(string exclusion)
        {
            if (string.IsNullOrWhiteSpace(exclusion)) return false;

            // Domain patterns: *@domain.com or domain.com
            return exclusion.StartsWith("*@") ||
                   (!exclusion.Contains("@") && exclusion.Contains("."));
        }
        #endregion

        #region Anti-Spoofing Action Methods

        /// <summary>
        /// Writes the anti-spoofing settings and then its actions row straight into the
        /// configuration database. The catch only rethrows, so any failure reaches
        /// UpdateActionsConfiguration's catch and returns 500. The actions row is identified by the
        /// string id "antispoofing".
        /// </summary>
        private void UpdateAntiSpoofingActionsDirect(AntiSpoofingObj antiSpoofingInfo)
        {
            try
            {
                UpdateAntiSpoofingGeneralSettingsDirectly(antiSpoofingInfo);
                UpdateActionsFlagDirectly("antispoofing", antiSpoofingInfo.Actions);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Opens one OLE DB connection and runs three groups of statements: the enabled flag, the
        /// IP allow list, and two extra switches. OLE DB binds ? placeholders by position, so the
        /// order of AddWithValue calls must match the order of the ? marks; the parameter names
        /// play no part in matching.
        /// </summary>
        private void UpdateAntiSpoofingGeneralSettingsDirectly(AntiSpoofingObj antiSpoofingInfo)
        {
            try
            {
                string connectionString = GetMEConfigConnString();

                using (var connection = new OleDbConnection(connectionString))
                {
                    connection.Open();

                    // Update main anti-spoofing settings in antispoof_settings table
                    using (var command = connection.CreateCommand())
                    {
                        // The enabled flag goes to row id 1 of antispoof_settings. If that
                        // statement throws, the same value is written to general_settings instead,
                        // and if that also fails the exception propagates. An update that matches
                        // no rows does not throw, so the fallback does not run in that case.
                        command.CommandText = @"UPDATE [antispoof_settings] SET [enabled] = ? WHERE [id] = 1";
                        command.Parameters.AddWithValue("@enabled", antiSpoofingInfo.IsEnabled ? 1 : 0);

                        try
                        {
                            int rowsAffected = command.ExecuteNonQuery();
                        }
                        catch (Exception)
                        {
                            // Fall back to the general settings table
                            try
                            {
                                command.CommandText = @"UPDATE [general_settings] SET [antispoofing_enabled] = ? WHERE [setting_name] = 'antispoofing'";
                                command.Parameters.Clear();
                                command.Parameters.AddWithValue("@enabled", antiSpoofingInfo.IsEnabled ? 1 : 0);
                                command.ExecuteNonQuery();
                            }
                            catch (Exception)
                            {
                                // Both attempts failed
                                throw;
                            }
                        }
                    }

                    // Also save IP allow list if it exists
                    if (antiSpoofingInfo.Ips != null && antiSpoofingInfo.Ips.Count > 0)
                    {
                        // The IP table is replaced only when the info holds at least one IP; an
                        // empty or null list leaves the stored rows untouched. Otherwise all rows
                        // are deleted and each IP is inserted, with a null address or description
                        // stored as empty text.
                        try
                        {
                            // First clear existing IPs
                            using (var clearCommand = connection.CreateCommand())
                            {
                                clearCommand.CommandText = "DELETE FROM [antispoof_ips]";
                                clearCommand.ExecuteNonQuery();
                            }

                            // Add new IPs
                            foreach (var ip in antiSpoofingInfo.Ips)
                            {
                                using (var insertCommand = connection.CreateCommand())
                                {
                                    insertCommand.CommandText = "INSERT INTO [antispoof_ips] ([ip_address], [description]) VALUES (?, ?)";
                                    insertCommand.Parameters.AddWithValue("@ip", ip.IpAddress ?? "");
                                    insertCommand.Parameters.AddWithValue("@desc", ip.Description ?? "");
                                    insertCommand.ExecuteNonQuery();
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Failed to save IP whitelist directly
                            throw;
                        }
                    }

                    // Also update any other anti-spoofing settings that might exist
                    try
                    {
                        // Errors from this last update are swallowed, so absent columns do not
                        // fail the save; the two switches are stored as 1 or 0.
                        using (var command = connection.CreateCommand())
                        {
                            command.CommandText = @"UPDATE [antispoof_settings] SET 
                                [perm_server_enabled] = ?,
                                [allow_authenticated] = ?
                                WHERE [id] = 1";
                            command.Parameters.AddWithValue("@perm_server", antiSpoofingInfo.IsPermServerEnabled ? 1 : 0);
                            command.Parameters.AddWithValue("@allow_auth", antiSpoofingInfo.IsAllowAuthenticatedConnections ? 1 : 0);
                            command.ExecuteNonQuery();
                        }
                    }
                    catch (Exception)
                    {
                        // Extra fields might not exist, that's ok
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Computes the numeric flag from the action properties and writes it to the actions row
        /// whose stringid matches. It then writes the text properties through
        /// UpdateActionPropertiesDirectly on a second connection. A stringid that matches no row
        /// updates nothing and raises no error.
        /// </summary>
        private void UpdateActionsFlagDirectly(string stringId, GenericActionsObj actions)
        {
            try
            {
                int actionsFlag = CalculateActionsFlagFromProperties(actions);

                string connectionString = GetMEConfigConnString();

                using (var connection = new OleDbConnection(connectionString))
                {
                    connection.Open();

                    using (var updateCommand = connection.CreateCommand())
                    {
                        updateCommand.CommandText = "UPDATE [actions] SET [actionsflag] = ? WHERE [stringid] = ?";
                        updateCommand.Parameters.AddWithValue("@actionsflag", actionsFlag);
                        updateCommand.Parameters.AddWithValue("@stringid", stringId);

                        int rowsAffected = updateCommand.ExecuteNonQuery();

                    }
                }

                UpdateActionPropertiesDirectly(stringId, actions);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the forward address, mailbox subfolder, tag text, tag position, log file and save
        /// folder of one actions row, storing null strings as empty text. Parameters are added in
        /// the same order as the ? marks, with stringid last for the WHERE clause.
        /// </summary>
        private void UpdateActionPropertiesDirectly(string stringId, GenericActionsObj actions)
        {
            try
            {
                string connectionString = GetMEConfigConnString();

                using (var connection = new OleDbConnection(connectionString))
                {
                    connection.Open();

                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = @"UPDATE [actions] SET 
                            [forwardtoemail] = ?, 
                            [movetoexchangefolder] = ?, 
                            [tagtext] = ?, 
                            [tagpos] = ?, 
                            [logfile] = ?, 
                            [movetofolder] = ? 
                            WHERE [stringid] = ?";

                        command.Parameters.AddWithValue("@forwardtoemail", actions.SendToEmail ?? "");
                        command.Parameters.AddWithValue("@movetoexchangefolder", actions.ExchangeMailboxSubfolder ?? "");
                        command.Parameters.AddWithValue("@tagtext", actions.TagEmailWithText ?? "");
                        // Tag position: SubjectStart becomes 0, SubjectEnd becomes 2, and any
                        // other tag type becomes 1.
                        int tagPos = 1;
                        if (actions.ActionTagType == MEC.Configuration.Base.ActionTagType.SubjectStart) tagPos = 0;
                        else if (actions.ActionTagType == MEC.Configuration.Base.ActionTagType.SubjectEnd) tagPos = 2;
                        command.Parameters.AddWithValue("@tagpos", tagPos);
                        command.Parameters.AddWithValue("@logfile", actions.LogPath ?? "");
                        command.Parameters.AddWithValue("@movetofolder", actions.SaveToSpecifiedFolder ?? "");
                        command.Parameters.AddWithValue("@stringid", stringId);

                        int rowsAffected = command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Packs the action settings into a bit mask. Quarantine sets 0x800 and Delete sets 1. The
        /// delivery bits 0x200, 16 and 4 apply only when IsDeliverEmailToMailbox is on, and 8, 2,
        /// 32, 0x400 and 64 follow their own flags. Example: Quarantine, delivery to JunkEmail,
        /// tagging and logging give 0x800 | 4 | 32 | 64 = 2148. Other action or delivery types add
        /// no bits.
        /// </summary>
        private int CalculateActionsFlagFromProperties(GenericActionsObj actions)
        {
            int flags = 0;

            if (actions.ActionType == MEC.Configuration.Base.ActionType.Quarantine)
                flags |= 0x800;

            if (actions.ActionType == MEC.Configuration.Base.ActionType.Delete)
                flags |= 1;

            if (actions.IsDeliverEmailToMailbox)
            {
                if (actions.ActionDeliveryType == MEC.Configuration.Base.ActionDeliveryType.Inbox)
                    flags |= 0x200;
                if (actions.ActionDeliveryType == MEC.Configuration.Base.ActionDeliveryType.Subfolder)
                    flags |= 16;
                if (actions.ActionDeliveryType == MEC.Configuration.Base.ActionDeliveryType.JunkEmail)
                    flags |= 4;
            }

            if (actions.IsSendToEmail)
                flags |= 8;

            if (actions.IsSaveToSpecifiedFolder)
                flags |= 2;

            if (actions.IsTagEmailWithText)
                flags |= 32;

            if (actions.IsAppendBlockReasonToSubject)
                flags |= 0x400;

            if (actions.IsLog)
                flags |= 64;

            return flags;
        }
        #endregion

        #endregion
    }
}

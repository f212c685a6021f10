/*
 * Defines the request and response shapes for per-filter action settings.
 * ActionsConfigurationModel holds one ActionConfiguration for each of fourteen filters.
 * ActionsConfigurationUpdateModel carries a single ActionConfiguration together with a string that
 * names its target. ActionConfiguration is a flat record in which most optional actions are a
 * boolean switch paired with the value it uses.
 */
using LANDETRO.MailEssentials.RestApi;
using System.Net.Http;
using System.Web.Http;
using MEC.Configuration.Base;

namespace LANDETRO.MailEssentials.RestApi
{
    /// <summary>
    /// Holds one independent ActionConfiguration per filter. The properties share no instances, so
    /// changing one filter's settings never affects another's.
    /// </summary>
    public class ActionsConfigurationModel
    {
        public ActionConfiguration SpamRazerConfiguration { get; set; }
        public ActionConfiguration DirectoryHarvestingConfiguration { get; set; }
        public ActionConfiguration PhishingConfiguration { get; set; }
        public ActionConfiguration EmailBlocklistConfiguration { get; set; }
        public ActionConfiguration IPBlocklistConfiguration { get; set; }
        public ActionConfiguration GreylistConfiguration { get; set; }
        public ActionConfiguration IPDNSBlocklistConfiguration { get; set; }
        public ActionConfiguration URIDNSBlocklistConfiguration { get; set; }
        public ActionConfiguration SenderPolicyConfiguration { get; set; }
        public ActionConfiguration AntiSpoofingConfiguration { get; set; }
        public ActionConfiguration LanguageDetectionConfiguration { get; set; }
        public ActionConfiguration HeaderCheckingConfiguration { get; set; }
        public ActionConfiguration SpamContentCheckingConfiguration { get; set; }
        public ActionConfiguration BayesianConfiguration { get; set; }

        /// <summary>
        /// Every property gets its own instance here, so a newly built model has no null filter
        /// entries. Each entry starts with the type defaults: false flags, null strings and
        /// zero-valued enums.
        /// </summary>
        public ActionsConfigurationModel()
        {
            // Initialize all configurations with new instances of ActionConfiguration
            SpamRazerConfiguration = new ActionConfiguration();
            DirectoryHarvestingConfiguration = new ActionConfiguration();
            PhishingConfiguration = new ActionConfiguration();
            EmailBlocklistConfiguration = new ActionConfiguration();
            IPBlocklistConfiguration = new ActionConfiguration();
            GreylistConfiguration = new ActionConfiguration();
            IPDNSBlocklistConfiguration = new ActionConfiguration();
            URIDNSBlocklistConfiguration = new ActionConfiguration();
            SenderPolicyConfiguration = new ActionConfiguration();
            AntiSpoofingConfiguration = new ActionConfiguration();
            LanguageDetectionConfiguration = new ActionConfiguration();
            HeaderCheckingConfiguration = new ActionConfiguration();
            SpamContentCheckingConfiguration = new ActionConfiguration();
            BayesianConfiguration = new ActionConfiguration();
            
        }
    }

    /// <summary>
    /// Carries an update for a single filter rather than the whole set held by
    /// ActionsConfigurationModel.
    /// </summary>
    public class ActionsConfigurationUpdateModel
    {
        /// <summary>
        /// This is a free-form string. Nothing in this type checks it against the property names of
        /// ActionsConfigurationModel.
        /// </summary>
        public string ConfigurationType { get; set; }
        public ActionConfiguration Configuration { get; set; }
    }

    /// <summary>
    /// Most optional actions come as a flag plus its value, such as IsSendToEmail with SendToEmail,
    /// IsSaveToSpecifiedFolder with SaveToSpecifiedFolder, IsTagEmailWithText with
    /// TagEmailWithText, and IsLoggingActive with LogPath. The type does not require the value to
    /// be set when its flag is true.
    /// </summary>
    public class ActionConfiguration
    {
        public ActionType ActionType { get; set; }
        public bool IsDeliverEmailToMailbox { get; set; }
        public ActionDeliveryType ActionDeliveryType { get; set; }
        public string ExchangeMailboxSubfolder { get; set; }
        public bool IsSendToEmail { get; set; }
        public string SendToEmail { get; set; }
        public bool IsSaveToSpecifiedFolder { get; set; }
        public string SaveToSpecifiedFolder { get; set; }
        public bool IsTagEmailWithText { get; set; }
        public string TagEmailWithText { get; set; }
        public ActionTagType ActionTagType { get; set; }
        public bool IsAppendBlockReasonToSubject { get; set; }
        public bool IsLoggingActive { get; set; }
        public string LogPath { get; set; }
    }
}

/*
 * Declares the per-engine on/off settings returned by the API and the matching shapes used to
 * change them. ServiceConfigurationModel groups fifteen read sections and creates each one in its
 * constructor. ServiceConfigurationUpdateModel mirrors those sections with nullable fields, so an
 * update can leave out any section or field. WhitelistStatusConfiguration and its update type sit
 * outside both aggregates. The greylist and Trojan sections carry more detail on the read side
 * than on the update side.
 */
using System;
using System.Collections.Generic;

namespace LANDETRO.MailEssentials.RestApi
{
    /// <summary>
    /// Property names match the section names in ServiceConfigurationUpdateModel, so the same JSON
    /// keys appear in reads and updates.
    /// </summary>
    public class ServiceConfigurationModel
    {
        public SpamRazerServiceConfiguration SpamRazerServiceConfiguration { get; set; }
        public TrojanServiceConfiguration TrojanServiceConfiguration { get; set; }
        public HtmlSanitizerServiceConfiguration HtmlSanitizerServiceConfiguration { get; set; }
        public BayesianServiceConfiguration BayesianServiceConfiguration { get; set; }
        public DirectoryHarvestingServiceConfiguration DirectoryHarvestingServiceConfiguration { get; set; }
        public EmailBlocklistServiceConfiguration EmailBlocklistServiceConfiguration { get; set; }
        public IPBlocklistServiceConfiguration IPBlocklistServiceConfiguration { get; set; }
        public IPDNSBlocklistServiceConfiguration IPDNSBlocklistServiceConfiguration { get; set; }
        public URIDNSBlocklistServiceConfiguration URIDNSBlocklistServiceConfiguration { get; set; }
        public GreylistServiceConfiguration GreylistServiceConfiguration { get; set; }
        public WhitelistServiceConfiguration WhitelistServiceConfiguration { get; set; }
        public NewSendersServiceConfiguration NewSendersServiceConfiguration { get; set; }
        public SenderPolicyServiceConfiguration SenderPolicyServiceConfiguration { get; set; }
        public AntiSpoofingServiceConfiguration AntiSpoofingServiceConfiguration { get; set; }
        public SpamKeywordsServiceConfiguration SpamKeywordsServiceConfiguration { get; set; }

        /// <summary>
        /// Creating every section here means a new model never has a null section. Each flag starts
        /// as false, and the Trojan section starts with null object values.
        /// </summary>
        public ServiceConfigurationModel()
        {
            SpamRazerServiceConfiguration = new SpamRazerServiceConfiguration();
            TrojanServiceConfiguration = new TrojanServiceConfiguration();
            HtmlSanitizerServiceConfiguration = new HtmlSanitizerServiceConfiguration();
            BayesianServiceConfiguration = new BayesianServiceConfiguration();
            DirectoryHarvestingServiceConfiguration = new DirectoryHarvestingServiceConfiguration();
            EmailBlocklistServiceConfiguration = new EmailBlocklistServiceConfiguration();
            IPBlocklistServiceConfiguration = new IPBlocklistServiceConfiguration();
            IPDNSBlocklistServiceConfiguration = new IPDNSBlocklistServiceConfiguration();
            URIDNSBlocklistServiceConfiguration = new URIDNSBlocklistServiceConfiguration();
            GreylistServiceConfiguration = new GreylistServiceConfiguration();
            WhitelistServiceConfiguration = new WhitelistServiceConfiguration();
            NewSendersServiceConfiguration = new NewSendersServiceConfiguration();
            SenderPolicyServiceConfiguration = new SenderPolicyServiceConfiguration();
            AntiSpoofingServiceConfiguration = new AntiSpoofingServiceConfiguration();
            SpamKeywordsServiceConfiguration = new SpamKeywordsServiceConfiguration();
        }
    }

    /// <summary>
    /// Besides the enable switch, this carries separate switches for inbound and outbound scanning.
    /// </summary>
    public class HtmlSanitizerServiceConfiguration
    {
        public bool IsEnabled { get; set; }
        public bool ScanInbound { get; set; }
        public bool ScanOutbound { get; set; }
    }

    public class SpamRazerServiceConfiguration
    {
        public bool IsEnabled { get; set; }
        public bool IsSPFEnabled { get; set; }
    }

    /// <summary>
    /// Unlike the other sections, three of these properties are typed object. They serialize as
    /// whatever value is assigned, so a caller may see booleans, strings or null depending on how
    /// they were filled. The name ScanOubound matches TrojanServiceConfigurationUpdate exactly,
    /// which keeps the JSON key the same in both directions.
    /// </summary>
    public class TrojanServiceConfiguration
    {
        public object IsEnabled { get; set; }
        public object ScanInbound { get; set; }
        public object ScanOubound { get; set; }
        /// <summary>
        /// A free-form string; no set of allowed levels is enforced here.
        /// </summary>
        public string SecurityLevel { get; set; }
    }

    public class BayesianServiceConfiguration
    {
        public bool IsEnabled { get; set; }
        public bool IsAutoLearn { get; set; }
    }

    public class DirectoryHarvestingServiceConfiguration
    {
        public bool IsEnabled { get; set; }
    }

    public class EmailBlocklistServiceConfiguration
    {
        public bool IsEnabled { get; set; }
    }

    public class IPBlocklistServiceConfiguration
    {
        public bool IsEnabled { get; set; }
    }

    public class IPDNSBlocklistServiceConfiguration
    {
        public bool IsEnabled { get; set; }
    }

    public class URIDNSBlocklistServiceConfiguration
    {
        public bool IsEnabled { get; set; }
    }

    /// <summary>
    /// This one type is used for both email and domain exclusions, and Type carries a per-entry
    /// classification string.
    /// </summary>
    public class GreylistExclusionDto
    {
        public string Exclusion { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// IP exclusions have no Type field, unlike email and domain exclusions.
    /// </summary>
    public class GreylistIPExclusionDto
    {
        public string Exclusion { get; set; }
    }

    /// <summary>
    /// The richest read section. It holds integer period and interval values, two whitelist
    /// switches, a database path and three exclusion lists. The constructor does not create the
    /// lists, so they are null until filled.
    /// </summary>
    public class GreylistServiceConfiguration
    {
        public bool IsEnabled { get; set; }
        public int BlockPeriod { get; set; }
        public int PassPeriod { get; set; }
        public int AuthMaintPeriod { get; set; }
        public int TempMaintInterval { get; set; }
        public int AuthMaintInterval { get; set; }
        public bool UseIpWhitelist { get; set; }
        public bool UseEmailWhitelist { get; set; }
        public string GreylistDatabasePath { get; set; }
        /// <summary>
        /// IP exclusions use a different element type from the email and domain lists below.
        /// </summary>
        public List<GreylistIPExclusionDto> IpExclusions { get; set; }
        public List<GreylistExclusionDto> EmailExclusions { get; set; }
        public List<GreylistExclusionDto> DomainExclusions { get; set; }
    }

    public class WhitelistServiceConfiguration
    {
        public bool IsEnabled { get; set; }
    }

    /// <summary>
    /// Not part of ServiceConfigurationModel, so it is read and written separately from the
    /// aggregate.
    /// </summary>
    public class WhitelistStatusConfiguration
    {
        public bool IsIPWhitelistEnabled { get; set; }
        public bool IsEmailWhitelistEnabled { get; set; }
        public bool IsBodyKeywordWhitelistEnabled { get; set; }
        public bool IsSubjectKeywordWhitelistEnabled { get; set; }
        public bool IsKeywordMatchWholeWords { get; set; }

        /// <summary>
        /// Derived and read-only. For example, body false and subject true gives true, and it is
        /// false only when both are off. Json.NET writes it on output but has no setter to bind on
        /// input, so only the two underlying flags can change it.
        /// </summary>
        public bool IsKeywordWhitelistEnabled
        {
            get { return IsBodyKeywordWhitelistEnabled || IsSubjectKeywordWhitelistEnabled; }
        }
    }

    public class NewSendersServiceConfiguration
    {
        public bool IsEnabled { get; set; }
    }

    public class SenderPolicyServiceConfiguration
    {
        public bool IsEnabled { get; set; }
    }

    public class AntiSpoofingServiceConfiguration
    {
        public bool IsEnabled { get; set; }
    }

    public class SpamKeywordsServiceConfiguration
    {
        public bool IsEnabled { get; set; }
    }

    /// <summary>
    /// Sections are not created here. A section left out of the request stays null, which lets a
    /// caller tell "section not sent" apart from "section sent with values".
    /// </summary>
    public class ServiceConfigurationUpdateModel
    {
        public SpamRazerServiceConfigurationUpdate SpamRazerServiceConfiguration { get; set; }
        public TrojanServiceConfigurationUpdate TrojanServiceConfiguration { get; set; }
        public HtmlSanitizerServiceConfigurationUpdate HtmlSanitizerServiceConfiguration { get; set; }
        public BayesianServiceConfigurationUpdate BayesianServiceConfiguration { get; set; }
        public DirectoryHarvestingServiceConfigurationUpdate DirectoryHarvestingServiceConfiguration { get; set; }
        public EmailBlocklistServiceConfigurationUpdate EmailBlocklistServiceConfiguration { get; set; }
        public IPBlocklistServiceConfigurationUpdate IPBlocklistServiceConfiguration { get; set; }
        public IPDNSBlocklistServiceConfigurationUpdate IPDNSBlocklistServiceConfiguration { get; set; }
        public URIDNSBlocklistServiceConfigurationUpdate URIDNSBlocklistServiceConfiguration { get; set; }
        public GreylistServiceConfigurationUpdate GreylistServiceConfiguration { get; set; }
        public WhitelistServiceConfigurationUpdate WhitelistServiceConfiguration { get; set; }
        public NewSendersServiceConfigurationUpdate NewSendersServiceConfiguration { get; set; }
        public SenderPolicyServiceConfigurationUpdate SenderPolicyServiceConfiguration { get; set; }
        public AntiSpoofingServiceConfigurationUpdate AntiSpoofingServiceConfiguration { get; set; }
        public SpamKeywordsServiceConfigurationUpdate SpamKeywordsServiceConfiguration { get; set; }
    }

    public class SpamRazerServiceConfigurationUpdate
    {
        /// <summary>
        /// A bool? field that is absent from JSON deserializes to null rather than false, so an
        /// update can carry only the fields it means to change.
        /// </summary>
        public bool? IsEnabled { get; set; }
        public bool? IsSPFEnabled { get; set; }
    }

    /// <summary>
    /// Uses bool? where the read model uses object, so updates accept only JSON booleans or null
    /// for these three fields.
    /// </summary>
    public class TrojanServiceConfigurationUpdate
    {
        public bool? IsEnabled { get; set; }
        public bool? ScanInbound { get; set; }
        public bool? ScanOubound { get; set; }
        public string SecurityLevel { get; set; }
    }

    public class HtmlSanitizerServiceConfigurationUpdate
    {
        public bool? IsEnabled { get; set; }
        public bool? ScanInbound { get; set; }
        public bool? ScanOutbound { get; set; }
    }

    public class BayesianServiceConfigurationUpdate
    {
        public bool? IsEnabled { get; set; }
        public bool? IsAutoLearn { get; set; }
    }

    public class DirectoryHarvestingServiceConfigurationUpdate
    {
        public bool? IsEnabled { get; set; }
    }

    public class EmailBlocklistServiceConfigurationUpdate
    {
        public bool? IsEnabled { get; set; }
    }

    public class IPBlocklistServiceConfigurationUpdate
    {
        public bool? IsEnabled { get; set; }
    }

    public class IPDNSBlocklistServiceConfigurationUpdate
    {
        public bool? IsEnabled { get; set; }
    }

    public class URIDNSBlocklistServiceConfigurationUpdate
    {
        public bool? IsEnabled { get; set; }
    }

    /// <summary>
    /// Only the enable switch can be updated through this shape. Periods, paths and exclusion lists
    /// from GreylistServiceConfiguration have no counterpart here.
    /// </summary>
    public class GreylistServiceConfigurationUpdate
    {
        public bool? IsEnabled { get; set; }
    }

    public class WhitelistServiceConfigurationUpdate
    {
        public bool? IsEnabled { get; set; }
    }

    /// <summary>
    /// There is no field for IsKeywordWhitelistEnabled, because that value is always computed from
    /// the body and subject flags.
    /// </summary>
    public class WhitelistStatusConfigurationUpdate
    {
        public bool? IsIPWhitelistEnabled { get; set; }
        public bool? IsEmailWhitelistEnabled { get; set; }
        public bool? IsBodyKeywordWhitelistEnabled { get; set; }
        public bool? IsSubjectKeywordWhitelistEnabled { get; set; }
        public bool? IsKeywordMatchWholeWords { get; set; }
    }

    public class NewSendersServiceConfigurationUpdate
    {
        public bool? IsEnabled { get; set; }
    }

    public class SenderPolicyServiceConfigurationUpdate
    {
        public bool? IsEnabled { get; set; }
    }

    public class AntiSpoofingServiceConfigurationUpdate
    {
        public bool? IsEnabled { get; set; }
    }

    public class SpamKeywordsServiceConfigurationUpdate
    {
        public bool? IsEnabled { get; set; }
    }
}

using System.Linq;
using MEC.Configuration.Base;
using Xunit;

namespace BackEnd.Tests.MECConfigurationBase
{
    public class SmtpRelayScopeHelperTests
    {
        private const string Ini =
            "; relay settings\r\n" +
            "listen = 0.0.0.0:25\r\n" +
            "remotes = starttls://contoso-com.mail.protection.outlook.com:25?recipient=%5E.*%40contoso%5C.com%24 smtp://10.0.0.5:25\r\n" +
            "#remotes = smtp://commented.mail.protection.outlook.com:25?recipient=x\n" +
            "REMOTES = http://not-smtp.example.com\n" +
            "remotes = smtps://fabrikam.mail.protection.outlook.com:465?recipient=fabrikam.org\\.\n";

        [Fact]
        public void ParseRemotesFromIni_ReadsSmtpRemotesAndTheirRecipientPatterns()
        {
            var remotes = SmtpRelayScopeHelper.ParseRemotesFromIni(Ini);

            Assert.Equal(new[] { "starttls", "smtp", "smtps" }, remotes.Select(r => r.Scheme));
            Assert.Equal(@"^.*@contoso\.com$", remotes[0].RecipientPattern);
            Assert.True(remotes[0].IsMs365Remote);
            Assert.False(remotes[1].IsMs365Remote);
            Assert.Null(remotes[1].RecipientPattern);
        }

        [Fact]
        public void ParseRemotesFromIni_ReadsRemotesOnIndentedContinuationLines()
        {
            var remotes = SmtpRelayScopeHelper.ParseRemotesFromIni(
                "remotes = smtp://10.0.0.5:25\n  smtps://fabrikam.mail.protection.outlook.com:465?recipient=fabrikam.org\nlisten = 0.0.0.0:25\n  smtp://ignored:25\n");

            Assert.Equal(new[] { "10.0.0.5", "fabrikam.mail.protection.outlook.com" }, remotes.Select(r => r.Hostname));
            Assert.Equal("fabrikam.org", remotes[1].RecipientPattern);
        }

        [Fact]
        public void ComputeMs365EffectiveDomainsFromIni_KeepsGraphDomainsThatAMs365RecipientPatternMatches()
        {
            var effective = SmtpRelayScopeHelper.ComputeMs365EffectiveDomainsFromIni(
                Ini, new[] { "Contoso.com", "fabrikam.org.", "tailspin.net" });

            Assert.Equal(new[] { "contoso.com", "fabrikam.org" }, effective);
        }

        [Fact]
        public void ComputeMs365EffectiveDomainsFromIni_WithoutPatternsAllGraphDomainsCount()
        {
            var effective = SmtpRelayScopeHelper.ComputeMs365EffectiveDomainsFromIni(
                "remotes = smtp://x.mail.protection.outlook.com:25", new[] { "b.com", "a.com" });

            Assert.Equal(new[] { "a.com", "b.com" }, effective);
            Assert.Empty(SmtpRelayScopeHelper.ComputeMs365EffectiveDomainsFromIni(Ini, new string[0]));
        }

        [Fact]
        public void IsAnyRecipientInDomains_ComparesTheDomainAfterTheLastAt()
        {
            Assert.True(SmtpRelayScopeHelper.IsAnyRecipientInDomains(new[] { "bad@", "\"a@b\"@Contoso.COM" }, new[] { ".contoso.com." }));
            Assert.False(SmtpRelayScopeHelper.IsAnyRecipientInDomains(new[] { "user@sub.contoso.com" }, new[] { "contoso.com" }));
        }
    }
}

using System.Collections;
using System.Collections.Generic;
using System.IO;
using BackEnd.Tests.RemotingHost;
using MailEssentials.Configuration;
using MailEssentials.Configuration.Sections;
using Xunit;

namespace BackEnd.Tests.MailEssentialsConfiguration
{
    [Collection("Remoting host")]
    public class SmtpRelayConfigTests
    {
        readonly RemotingHostFixture fx;

        public SmtpRelayConfigTests(RemotingHostFixture fx)
        {
            this.fx = fx;
        }

        [Fact]
        public void GeneratedIniIsReadBackByTheImportParser()
        {
            // The settings are written into the anti-spam database that the fixture lays (smtp_config); the generator
            // loads them from there.
            string ini;
            using (IConfiguration configuration = ConfigurationFactory.Open(fx.Dir))
            {
                SmtpServerSettings settings = new SmtpServerSettings(configuration);
                settings.Hostname = "mx.example.com";
                settings.Listen = "starttls://0.0.0.0:587\n127.0.0.1:25";
                settings.AllowedNets = "";
                settings.Remotes = "smtp://relay.example.com:25";
                settings.MaxConnections = 100;
                settings.WebhookUrl = "http://127.0.0.1:8090/api/email/scan";
                settings.MailPath = "mail";
                ini = new SmtpIniFileGenerator(configuration.GetAntispamConfDb()).GenerateIniContent();
            }

            Hashtable parsed = SmtpIniParser.ParseString(ini);

            Assert.Equal("mx.example.com", parsed["hostname"]);
            Assert.Equal("starttls://0.0.0.0:587 127.0.0.1:25", parsed["listen"]);
            Assert.Equal("", parsed["allowed_nets"]);                 // explicit empty value, not commented out
            Assert.Equal("smtp://relay.example.com:25", parsed["remotes"]);
            Assert.Equal("http://127.0.0.1:8090/api/email/scan", parsed["webhook_url"]); // the relay hands each message to the web hook
            Assert.Equal("mail", parsed["mail_path"]);
            Assert.False(parsed.ContainsKey("max_connections"));       // equal to the relay default: commented out
            Assert.Contains(";max_connections = 100", ini);
            Assert.Empty(SmtpIniParser.ValidateRequiredKeys(parsed));
        }

        [Fact]
        public void ParserDropsCommentsButKeepsUrlsAndPaths()
        {
            Hashtable parsed = SmtpIniParser.ParseString(
                "; comment\n# other\nhostname = relay ; inline\nremotes = smtp://a.b:25#x\nlogfile = C:\\logs\\a;b.log\nwelcome_msg = \"\"\n");

            Assert.Equal("relay", parsed["hostname"]);
            Assert.Equal("smtp://a.b:25#x", parsed["remotes"]);
            Assert.Equal("C:\\logs\\a;b.log", parsed["logfile"]);
            Assert.Equal("", parsed["welcome_msg"]);
            Assert.Equal(new List<string> { "listen" }, SmtpIniParser.ValidateRequiredKeys(parsed));
        }

        [Fact]
        public void ImportNormalizesListenAndTlsFlag()
        {
            Hashtable ini = SmtpIniParser.ParseString("LISTEN = smtp://0.0.0.0:25  smtps://[::]:465\nlocal_forcetls = TRUE\n");
            Hashtable normalized = SmtpIniParser.NormalizeForDatabase(ini);

            Assert.Equal("0.0.0.0:25\ntls://[::]:465", normalized["listen"]);
            Assert.Equal("true", normalized["local_forcetls"]);
        }

        [Fact]
        public void ImportUnquotesValuesAndDropsCommentsAfterNetworks()
        {
            Hashtable parsed = SmtpIniParser.NormalizeForDatabase(SmtpIniParser.ParseString(
                "welcome_msg = \"Relay ready\"\nallowed_nets = 10.0.0.0/8 ; office\nlocal_forcetls = 1\n"));

            Assert.Equal("Relay ready", parsed["welcome_msg"]);
            Assert.Equal("10.0.0.0/8", parsed["allowed_nets"]);
            Assert.Equal("true", parsed["local_forcetls"]);
        }

        [Fact]
        public void ReplaceAllPreviewMatchesTheImport()
        {
            string ini = Path.GetTempFileName();
            File.WriteAllText(ini, "hostname = mx.example.com\nwelcome_msg = \"\"\n");
            Hashtable current = new Hashtable { { "hostname", "old" }, { "remotes", "smtp://relay.example.com:25" }, { "welcome_msg", "hi" } };
            List<ConfigComparisonItem> preview = SmtpConfigImportService.PreviewImport(ini, current, ImportStrategy.ReplaceAll);
            Hashtable imported = SmtpConfigImportService.ImportFromIniFile(ini, current, ImportStrategy.ReplaceAll).ImportedConfig;
            File.Delete(ini);

            Assert.False(imported.ContainsKey("remotes"));            // the import drops what the INI lacks
            ConfigComparisonItem remotes = preview.Find(i => i.Key == "remotes");
            Assert.Equal("Delete", remotes.Action);
            Assert.Null(remotes.FinalValue);
            Assert.Equal(imported["welcome_msg"], preview.Find(i => i.Key == "welcome_msg").FinalValue);   // an empty INI value is imported
        }

        [Fact]
        public void DatabasePriorityPreviewKeepsAnEmptyCurrentValue()
        {
            string ini = Path.GetTempFileName();
            File.WriteAllText(ini, "allowed_nets = 10.0.0.0/8\n");
            Hashtable current = new Hashtable { { "allowed_nets", "" } };
            ConfigComparisonItem nets = SmtpConfigImportService.PreviewImport(ini, current, ImportStrategy.MergeDatabasePriority)[0];
            Hashtable imported = SmtpConfigImportService.ImportFromIniFile(ini, current, ImportStrategy.MergeDatabasePriority).ImportedConfig;
            File.Delete(ini);

            Assert.Equal("", imported["allowed_nets"]);
            Assert.Equal("Keep Current", nets.Action);
            Assert.Equal("", nets.FinalValue);
        }

        [Fact]
        public void ListenStringRoundTripsThroughEntries()
        {
            List<SmtpListenAddressHelper.ListenEntry> entries = SmtpListenAddressHelper.ParseListenString("starttls://0.0.0.0:587\n[::1]:25, tls://10.0.0.1:465 bogus");

            Assert.Equal(3, entries.Count);
            Assert.Equal("starttls", entries[0].Protocol);
            Assert.Equal("::1", entries[1].Address);
            Assert.Equal("smtps", entries[2].Protocol);
            Assert.Equal("starttls://0.0.0.0:587\n[::1]:25\ntls://10.0.0.1:465", SmtpListenAddressHelper.BuildListenString(entries));
        }

        [Fact]
        public void EmptyListenFallsBackToSubmissionPort()
        {
            List<SmtpListenAddressHelper.ListenEntry> entries = SmtpListenAddressHelper.ParseListenString("nonsense");
            Assert.Single(entries);
            Assert.Equal("587", entries[0].Port);
            Assert.Equal("0.0.0.0:587", SmtpListenAddressHelper.BuildListenString(new SmtpListenAddressHelper.ListenEntry[0]));
        }
    }
}

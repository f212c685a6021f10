using System.Linq;
using BackEnd.Tests.RemotingHost;
using MailEssentials.Configuration;
using MailEssentials.Configuration.Sections;
using Xunit;

namespace BackEnd.Tests.MailEssentialsConfiguration
{
	/// <summary>
	/// The configuration over the databases that setup.sh lays under the host's SuitePath (the checkout root), read
	/// and written through the Jet stand-in.
	/// </summary>
	public class JetConfigurationTests
	{
		[Fact]
		public void ReportingSectionSavedIsReadBackOnReopen()
		{
			string old;
			using (IConfiguration configuration = ConfigurationFactory.Open(RemotingHostFixture.Root))
			{
				old = configuration.Reporting.Path;
				configuration.Reporting.Path = "Data/TEST.FDB";
			}
			try
			{
				using (IConfiguration configuration = ConfigurationFactory.Open(RemotingHostFixture.Root))
					Assert.Equal("Data/TEST.FDB", configuration.Reporting.Path);
			}
			finally
			{
				using (IConfiguration configuration = ConfigurationFactory.Open(RemotingHostFixture.Root))
					configuration.Reporting.Path = old;
			}
		}

		[Fact]
		public void SmtpRelaySettingChangedIsInItsHistory()
		{
			using (IConfiguration configuration = ConfigurationFactory.Open(RemotingHostFixture.Root))
			{
				SmtpConfigRepository repository = new SmtpConfigRepository(configuration.GetAntispamConfDb());
				string old = repository.GetConfig("welcome_msg");
				try
				{
					repository.SetConfig("welcome_msg", "jet test", "string", "tester");
					Assert.Equal("jet test", repository.GetConfig("welcome_msg"));
					SmtpConfigHistoryEntry last = new SmtpConfigHistoryService(configuration.GetAntispamConfDb()).GetHistory("welcome_msg", 1).Single();
					Assert.Equal("jet test", last.NewValue);
					Assert.Equal("tester", last.ChangedBy);
				}
				finally
				{
					if (old == null)
						repository.DeleteConfig("welcome_msg", "tester");
					else
						repository.SetConfig("welcome_msg", old, "string", "tester");
				}
			}
		}

		[Fact]
		public void RollingBackAnAddedSmtpSettingDeletesIt()
		{
			using (IConfiguration configuration = ConfigurationFactory.Open(RemotingHostFixture.Root))
			{
				SmtpConfigRepository repository = new SmtpConfigRepository(configuration.GetAntispamConfDb());
				repository.DeleteConfig("rollback_test", "tester");
				repository.SetConfig("rollback_test", "x", "string", "tester");
				SmtpConfigHistoryService history = new SmtpConfigHistoryService(configuration.GetAntispamConfDb());
				int id = history.GetHistory("rollback_test").Max(e => e.ChangeId);
				Assert.True(new SmtpConfigRollbackService(configuration.GetAntispamConfDb()).RollbackSingleField(id, "tester", "test").Success);
				Assert.Null(repository.GetConfig("rollback_test"));
				Assert.Single(history.GetHistory("rollback_test"), e => e.ChangeId > id);   // the delete, recorded once
			}
		}
	}
}

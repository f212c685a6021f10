using MEC.RemoteMonitor;
using Xunit;

namespace BackEnd.Tests.RemotingHost
{
	[Collection("Remoting host")]
	public class RemotingHostTests
	{
		readonly RemotingHostFixture fx;

		public RemotingHostTests(RemotingHostFixture fx)
		{
			this.fx = fx;
		}

		[Fact]
		public void ConsoleProgramPublishesTheListedComponentsOnLoopback()
		{
			string output = fx.Output;
			Assert.Contains("Binded to URLs: tcp://127.0.0.1:" + fx.Port + "/;", output);
			Assert.Contains("PublishComponents. Published:PWLBL_DBHandler", output);
			Assert.Contains("PublishComponents. Published:RemoteMonitor", output);
			Assert.Contains("Init component [MEC.RemoteMonitor.RemotingMonitor]", output);

			RemotingMonitor monitor = fx.Get<RemotingMonitor>("RemoteMonitor");
			Assert.Equal(10, monitor.getCount());
			// also under the ApplicationName of RSettings.xml, as RemotingActivator builds the address
			Assert.Equal(10, fx.Get<RemotingMonitor>("ML/RemoteMonitor").getCount());
		}

		[Fact]
		public void RowsThatCannotBeLoadedAreReportedAndSkipped()
		{
			string output = fx.Output;
			Assert.Contains("Assembly not found: " + RemotingHostFixture.Root + "/bin/NoSuchComponent.dll", output);
			Assert.Contains("Type not found: MEC.RemoteMonitor.NoSuchType", output);
			Assert.Contains("Type not supported: ML.Remoting.Host", output);
			Assert.DoesNotContain("Publish:Missing", output);
			Assert.DoesNotContain("Publish:NoType", output);
			Assert.DoesNotContain("Publish:NotAComponent", output);
			Assert.DoesNotContain("Publish:DisabledMonitor", output);
		}

		[Fact]
		public void ARowThatIsNotAnAssemblyIsReportedAndSkipped()
		{
			Assert.Contains("Assembly not found: " + RemotingHostFixture.Root + "/bin/RSettings.xml", fx.Output);
			Assert.DoesNotContain("Publish:NotManaged", fx.Output);
		}
	}
}

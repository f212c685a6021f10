using System;
using System.IO;
using System.Runtime.Remoting;
using BackEnd.Tests.RemotingHost;
using MEC;
using MEC.RemoteMonitor;
using MEC.TicketManager.Base;
using Xunit;

namespace BackEnd.Tests.RemotingActivatorPart
{
	/// <summary>
	/// The remoting client helper as a client process uses it: the shipped client settings
	/// (data/rclientsettings.xml) registered with RemotingConfigurationHelper, then RemotingActivator
	/// resolves a type to its URL and returns a proxy to the component the remoting host publishes there.
	/// The client runs in an AppDomain of its own, so its registrations stay out of the other tests.
	/// </summary>
	[Collection("Remoting host")]
	public class RemotingActivatorTests : IDisposable
	{
		readonly RemotingHostFixture fx;
		readonly AppDomain domain;
		readonly ActivatorClient client;

		public RemotingActivatorTests(RemotingHostFixture fx)
		{
			this.fx = fx;
			domain = AppDomain.CreateDomain("Remoting client", null, AppDomain.CurrentDomain.SetupInformation);
			client = (ActivatorClient)domain.CreateInstanceAndUnwrap(typeof(ActivatorClient).Assembly.FullName, typeof(ActivatorClient).FullName);
		}

		[Fact]
		public void ActivatorResolvesATypeToTheUrlOfTheClientSettingsAndCallsTheHost()
		{
			// The shipped file points at the host's port 8013; the test host listens on a free port.
			string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "rclientsettings.xml");
			string file = Path.Combine(fx.Dir, "rclientsettings.xml");
			File.WriteAllText(file, File.ReadAllText(shipped).Replace("tcp://127.0.0.1:8013/", "tcp://127.0.0.1:" + fx.Port + "/"));
			string logs = Path.Combine(fx.Dir, "activatorlogs");
			Directory.CreateDirectory(logs);
			File.WriteAllText(Path.Combine(logs, "counters.txt"), "Quarantined=3\nProcessed=11\n");

			Assert.Equal("tcp://127.0.0.1:" + fx.Port + "/TicketManager", client.Load(file));
			Assert.Equal("3/11", client.MonitorCounters(logs));
		}

		[Fact]
		public void UnregisteredTypeThrowsAndTryGetObjectReportsFalse()
		{
			Assert.Equal("RemotingException, TryGetObject=False", client.Unregistered());
		}

		public void Dispose()
		{
			AppDomain.Unload(domain);
		}
	}

	/// <summary>The client process: registers the client settings and asks RemotingActivator.</summary>
	public class ActivatorClient : MarshalByRefObject
	{
		public string Load(string file)
		{
			RemotingConfigurationHelper.LoadRemotingClientMetadata(file);
			return RemotingConfiguration.IsWellKnownClientType(typeof(ITicketManager)).ObjectUrl;
		}

		public string MonitorCounters(string logs)
		{
			RemotingMonitor monitor = new RemotingActivator().GetObject<RemotingMonitor>();
			if (!RemotingServices.IsTransparentProxy(monitor))
				return "not a proxy";
			string quarantined, processed;
			monitor.getUICounters(logs, out quarantined, out processed);
			return quarantined + "/" + processed;
		}

		public string Unregistered()
		{
			string thrown = "nothing";
			try
			{
				new RemotingActivator().GetObject(typeof(IUnpublished));
			}
			catch (RemotingException)
			{
				thrown = "RemotingException";
			}
			IUnpublished instance;
			bool found = new RemotingActivator().TryGetObject<IUnpublished>(out instance);
			return thrown + ", TryGetObject=" + found + (instance == null ? "" : " with an instance");
		}

		public interface IUnpublished
		{
		}
	}
}

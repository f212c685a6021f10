using System;
using System.IO;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using BackEnd.Tests.RemotingHost;
using LANDETRO.Directory.WCF;
using Xunit;

namespace BackEnd.Tests.DirectoryWCF
{
	[ServiceContract]
	public interface IExampleDirectory : IServiceBaseCommon
	{
		[OperationContract]
		string Echo(string text);

		[OperationContract]
		int Add(int a, int b);
	}

	public class ExampleDirectory : IExampleDirectory
	{
		public string Echo(string text) { return "echo: " + text; }
		public int Add(int a, int b) { return a + b; }
		public void Alive() { }
	}

	/// <summary>
	/// The directory client (101) as a program uses it: WCFClientSettings.xml in ClientSettingsPath
	/// names the contract's address, and WCFClient picks the binding from its prefix. The service is
	/// hosted with the net.tcp binding of the directory publisher (090); Mono cannot run the
	/// publisher itself (no ServiceAuthenticationManager), nor 101's http (WSHttpBinding) and
	/// net.pipe bindings, so the address is net.tcp. The clients are not disposed: under Mono,
	/// closing a channel also closes the channel factory that all clients of the contract share.
	/// </summary>
	/// <summary>A second contract whose address no service listens on: a stopped service.</summary>
	[ServiceContract]
	public interface IStoppedDirectory : IServiceBaseCommon
	{
	}

	public class WCFClientTests
	{
		static readonly string Address = "net.tcp://127.0.0.1:" + RemotingHostFixture.FreePort() + "/Example";
		static readonly string StoppedAddress = "net.tcp://127.0.0.1:" + RemotingHostFixture.FreePort() + "/Stopped";
		static readonly string Dir = Path.Combine(Path.GetTempPath(), "wcfclient" + Guid.NewGuid().ToString("N"));
		// Opened once and never closed: under Mono, closing a net.tcp listener while it waits for a
		// connection throws "Not listening" on a pool thread, which ends the test process.
		static readonly ServiceHost host;

		static WCFClientTests()
		{
			Directory.CreateDirectory(Dir);
			File.WriteAllText(Path.Combine(Dir, "WCFClientSettings.xml"),
				"<WCFClientSettings><OperationTimeoutMinutes>1</OperationTimeoutMinutes><CheckIfServiceAliveSeconds>1</CheckIfServiceAliveSeconds>" +
				"<WCFServices><WCFServiceEndPoint ContractName=\"" + typeof(IExampleDirectory).FullName + "\" EndPoint=\"" + Address + "\" />" +
				"<WCFServiceEndPoint ContractName=\"" + typeof(IStoppedDirectory).FullName + "\" EndPoint=\"" + StoppedAddress + "\" /></WCFServices></WCFClientSettings>");
			WCFEnvironment.ClientSettingsPath = Dir;
			host = new ServiceHost(typeof(ExampleDirectory));
			NetTcpBinding binding = new NetTcpBinding();
			binding.MaxReceivedMessageSize = int.MaxValue;
			host.AddServiceEndpoint(typeof(IExampleDirectory), binding, Address);
			host.Open();
		}

		[Fact]
		public void ClientCallsTheServiceOperations()
		{
			WCFClient<IExampleDirectory> client = new WCFClient<IExampleDirectory>(AuthenticationType.SendUserIdentity);
			Assert.Equal("echo: hello", client.Client.Echo("hello"));
			Assert.Equal(5, client.Client.Add(2, 3));
		}

		[Fact]
		public void AliveCheckFailsWhileTheServiceIsStopped()
		{
			// a client sends Alive on its new channel, which fails with no service
			Exception ex = Record.Exception(() => { new WCFClient<IStoppedDirectory>(); new WCFClient<IStoppedDirectory>(); });
			// (Mono gives the socket's refusal as it is, .NET an EndpointNotFoundException)
			Assert.True(ex is SocketException || ex is CommunicationException, "" + ex);
		}
	}
}

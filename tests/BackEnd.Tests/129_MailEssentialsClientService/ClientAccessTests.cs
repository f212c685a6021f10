using System;
using System.IO;
using System.Runtime.Remoting;
using System.ServiceModel;
using BackEnd.Tests.RemotingHost;
using MailEssentialsClientService;
using MEC.Configuration.Base;
using Xunit;

namespace BackEnd.Tests.FEViews
{
	/// <summary>
	/// The client access services (129) as the admin site serves them (ClientService/*.svc through the Cassini plug-in,
	/// basic HTTP), over the site tests' remoting host. Mono's WCF names no caller (ServiceSecurityContext.Current stays
	/// null), so the calls for a user are made on the code the services hand them to (MasterClass, the forms services'
	/// validator), in a domain whose remoting clients reach the same back end. The personal lists are not called.
	/// </summary>
	public partial class SiteTests
	{
		[Fact]
		public void ClientAccessServicesReachTheBackEnd()
		{
			string svc = "http://127.0.0.1:" + Start() + "/Configuration/ClientService/";
			IRemotingHelper helper = backEnd.Get<IRemotingHelper>("RemotingHelper");
			var multiNode = new ChannelFactory<IMultiNodeConfigurationService>(new BasicHttpBinding(), svc + "MultiNodeConfigurationService.svc");
			Assert.Equal(helper.GetInstallTypeEnum(), multiNode.CreateChannel().GetMasterInstallType());
			var version = new ChannelFactory<MEC.Configuration.Base.IClientAccessVersionService>(new BasicHttpBinding(), svc + "ClientAccessVersionService.svc");
			Assert.Equal(1.2, version.CreateChannel().GetServiceVersion());

			string config = backEnd.Dir + "clientservice.config";
			File.WriteAllText(config, "<configuration><system.runtime.remoting><application name=\"ClientService\"><client>" +
				"<wellknown type=\"MEC.Configuration.Base.IRemotingHelper, MEC.Configuration.Base\" url=\"tcp://127.0.0.1:" + backEnd.Port + "/RemotingHelper\" />" +
				"</client><channels><channel ref=\"tcp\" port=\"0\" /></channels></application></system.runtime.remoting></configuration>");
			AppDomainSetup info = new AppDomainSetup();
			info.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			info.ConfigurationFile = config;
			AppDomain service = AppDomain.CreateDomain("client service", null, info);
			try
			{
				var user = (UserCalls)service.CreateInstanceAndUnwrap(typeof(UserCalls).Assembly.FullName, typeof(UserCalls).FullName);
				string root = Environment.MachineName + "\\root";
				var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
				listener.Start();
				int taken = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
				Assert.False(user.TestPort(root, taken));
				listener.Stop();
				Assert.True(user.TestPort(root, taken));
				Assert.Equal("ok", user.LogIn("root", "secret"));
				Assert.Equal("WrongUserNameOrPassword", user.LogIn("root", "wrong"));
			}
			finally
			{
				AppDomain.Unload(service);
			}
		}

		/// <summary>The services' calls for a user, run in the domain of the client service.</summary>
		public class UserCalls : MarshalByRefObject
		{
			public UserCalls()
			{
				RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
			}

			public bool TestPort(string user, int port)
			{
				return MasterClass.MultiNodeService.TestPort(port, user);
			}

			/// <summary>The forms services' log-in check.</summary>
			public string LogIn(string user, string password)
			{
				try
				{
					new CustomUserNameValidator().Validate(user, password);
					return "ok";
				}
				catch (FaultException ex)
				{
					return ex.Code.Name;
				}
			}
		}
	}
}

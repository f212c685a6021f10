using System;
using System.IO;
using System.Runtime.Remoting;
using BackEnd.Tests.RemotingHost;
using MEC.Configuration.Base;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Routing;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Xunit;

namespace BackEnd.Tests.ZalmeZa
{
	/// <summary>
	/// The outbound agent (095) in a domain of its own whose client row of the configuration back end points at
	/// the remoting host: it signs the mail of a local domain that has a DKIM key in the anti-spam configuration
	/// database, where the general settings and DKIM pages put them through the back end.
	/// </summary>
	[Collection("Remoting host")]
	public class DkimSigningTests
	{
		readonly RemotingHostFixture fx;

		public DkimSigningTests(RemotingHostFixture fx)
		{
			this.fx = fx;
		}

		[Fact]
		public void MailOfALocalDomainWithAKeyIsSignedAndMailOfAnotherDomainIsNot()
		{
			IRemotingHelper helper = fx.Get<IRemotingHelper>("RemotingHelper");
			string pem = fx.Dir + "dkim.pem";
			RsaKeyPairGenerator generator = new RsaKeyPairGenerator();
			generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
			using (StreamWriter writer = new StreamWriter(pem))
				new PemWriter(writer).WriteObject(generator.GenerateKeyPair().Private);
			// the general settings as setup lays them (GetSharedSettingsInfo reads the IIS SMTP servers, which Mono's
			// directory services cannot reach), with the domain added
			SharedSettingsObj settings = new SharedSettingsObj { AdministratorEmail = "administrator@contoso.example", ProxyServer = "", ProxyPort = 8080,
				ProxyUsername = "", LocalDomains = helper.GetSharedSettingsDomainList() };
			settings.LocalDomains.Add(new SharedSettingsDomainsObj("signed.example", "DKIM"));
			helper.SetSharedSettingsInfo(settings);
			AppDomain domain = AppDomain.CreateDomain("zalmeza", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				MELocalDomain signed = helper.GetDomainDKIMSettings().Find(d => d.Entry == "signed.example");
				signed.DkimEnabled = true;
				signed.DkimPrivateKeyStore = "localFolder";
				signed.DkimPrivateKeyInfo = pem;
				signed.DkimHeadersFrom = signed.DkimHeadersSubject = true;
				helper.SetDomainDKIMSetting(signed);

				Runner runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
				runner.Connect(fx.Port);
				Assert.Contains("DKIM-Signature: v=1; a=rsa-sha256; d=signed.example; s=default;", runner.Route("ann@signed.example"));
				Assert.DoesNotContain("DKIM-Signature", runner.Route("ann@unsigned.example"));
			}
			finally
			{
				AppDomain.Unload(domain);
				settings.LocalDomains.RemoveAll(d => d.Domain == "signed.example");
				helper.SetSharedSettingsInfo(settings);
			}
		}

		public class Runner : MarshalByRefObject
		{
			/// <summary>The client row the agent's settings would otherwise take from the product's data/rclientsettings.xml.</summary>
			public void Connect(int port)
			{
				RemotingConfiguration.RegisterWellKnownClientType(typeof(IRemotingHelper), "tcp://127.0.0.1:" + port + "/RemotingHelper");
			}

			/// <summary>An outbound message from the sender through the agent's routed event; the message as it leaves.</summary>
			public string Route(string from)
			{
				RoutingAgent agent = ExchangeAgents.ExchangeAgentTests.Agent<RoutingAgent>("SelraNix.ExchangeAgents.zalmeza.dll");
				MailItem item = ExchangeAgents.ExchangeAgentTests.Item("From: " + from + "\r\nTo: dave@partner.example\r\nSubject: figures\r\nMessage-ID: <" +
					Guid.NewGuid().ToString("N") + "@x>\r\n\r\nThe figures.\r\n", "dave@partner.example", DeliveryMethod.Smtp, from);
				Assert.False(agent.RaiseRoutedMessage(item).Deleted);
				return new StreamReader(item.GetMimeReadStream()).ReadToEnd();
			}
		}
	}
}

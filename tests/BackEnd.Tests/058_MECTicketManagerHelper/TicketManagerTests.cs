using System;
using System.Collections.Generic;
using System.IO;
using BackEnd.Tests.RemotingHost;
using MailEssentials.TicketManager.Proxy;
using MEC.TicketManager.Base;
using MEC.TicketManager.Core;
using Microsoft.Win32;
using Xunit;

namespace BackEnd.Tests.TicketManager
{
	/// <summary>
	/// The ticket manager (058) as the remoting host publishes it, reached the way the agents reach it:
	/// through the COM-visible proxy (075), which reads the manager's URL from the registry.
	/// </summary>
	[Collection("Remoting host")]
	public class TicketManagerTests
	{
		readonly TicketManagerProxy proxy = new TicketManagerProxy();

		public TicketManagerTests(RemotingHostFixture fx)
		{
			using (RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
			using (RegistryKey gk = rk.CreateSubKey(@"SOFTWARE\LANDETRO\MailEssentials\Antispam\Config"))
				gk.SetValue("tickmanurl", "tcp://127.0.0.1:" + fx.Port + "/TicketManager");
			proxy.Init();
		}

		[Fact]
		public void TicketFromTheManagerVerifiesAndAChangedOneDoesNot()
		{
			string signee, signature;
			proxy.GetTicket("  Release invoice 4711 ", out signee, out signature);

			Assert.True(proxy.VerifyTicket("Release invoice 4711", signee, signature));
			Assert.False(proxy.VerifyTicket("Release invoice 4712", signee, signature));

			// the signed text (ticks|hash) swapped for another subject's, the RSA signature kept
			string[] parts = signature.Split('.');
			string other = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(new TMSignature(DateTime.Now, "Other subject").Signature));
			Assert.False(proxy.VerifyTicket("Other subject", signee, other + "." + parts[1]));
			Assert.False(proxy.VerifyTicket("Release invoice 4711", "0000", signature));
		}

		[Fact]
		public void SubjectsAreComparedOnTheirFirstThirtyCharacters()
		{
			string signee, signature;
			proxy.GetTicket("A subject that is longer than thirty characters", out signee, out signature);
			Assert.True(proxy.VerifyTicket("A subject that is longer than thirty - changed after", signee, signature));
			Assert.False(proxy.VerifyTicket("A subject that is longer than", signee, signature));
		}
	}

	/// <summary>The key store itself: tickets survive a restart, and a second server trusts them only after the synch.</summary>
	public class TicketKeyStoreTests : IDisposable
	{
		readonly string dirA = Path.Combine(Path.GetTempPath(), "tickets" + Guid.NewGuid().ToString("N"));
		readonly string dirB = Path.Combine(Path.GetTempPath(), "tickets" + Guid.NewGuid().ToString("N"));

		public TicketKeyStoreTests()
		{
			Directory.CreateDirectory(dirA);
			Directory.CreateDirectory(dirB);
		}

		public void Dispose()
		{
			Directory.Delete(dirA, true);
			Directory.Delete(dirB, true);
		}

		[Fact]
		public void KeysAreKeptInTheStoreAcrossRestarts()
		{
			Factory first = new Factory(dirA);
			first.ValidateCertificates();
			TMPayload ticket = first.Encrypt(new TMSignature(DateTime.Now, "Weekly report").Signature);

			Factory restarted = new Factory(dirA);
			restarted.ValidateCertificates();
			Assert.True(restarted.Verify(new TMSignature(DateTime.Now, "Weekly report"), ticket));
			Assert.Equal(ticket.Signee, restarted.Encrypt("1|1").Signee);
			Assert.Single(Directory.GetFiles(dirA));
		}

		[Fact]
		public void AnotherServerVerifiesOnlyAfterTheCertificatesAreSynched()
		{
			Factory a = new Factory(dirA);
			a.ValidateCertificates();
			Factory b = new Factory(dirB);
			b.ValidateCertificates();
			TMPayload ticket = a.Encrypt(new TMSignature(DateTime.Now, "Digest").Signature);
			TMSignature check = new TMSignature(DateTime.Now, "Digest");

			Assert.False(b.Verify(check, ticket));

			List<string> certs = a.GetCertificatesForSynch();
			Assert.Single(certs);
			Assert.DoesNotContain("<D>", certs[0]);
			Assert.True(b.SetCertificatesSynched(certs));
			Assert.True(a.SetCertificatesSynched(certs));

			Assert.True(b.Verify(check, ticket));
			Assert.Empty(a.GetCertificatesForSynch());
			Assert.Single(a.GetAllCertificatesForSynch());
			// b signs with its own key, not with the one it received
			Assert.NotEqual(ticket.Signee, b.Encrypt(check.Signature).Signee);
		}
	}
}

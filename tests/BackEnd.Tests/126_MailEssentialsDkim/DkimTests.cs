using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MailEssentials.Dkim;
using MEC.Configuration.Base;
using MimeKit;
using MimeKit.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Xunit;

namespace BackEnd.Tests.MailEssentialsDkim
{
	/// <summary>Outgoing DKIM signing (126) with a key kept as a PEM file, checked by MimeKit's verifier.</summary>
	public class DkimTests
	{
		/// <summary>Answers the verifier's DNS question with the public key, as the domain's TXT record would.</summary>
		class OneKeyLocator : DkimPublicKeyLocatorBase
		{
			readonly AsymmetricKeyParameter key;
			public OneKeyLocator(AsymmetricKeyParameter key) { this.key = key; }
			public override AsymmetricKeyParameter LocatePublicKey(string methods, string domain, string selector, CancellationToken cancellationToken = default(CancellationToken))
			{
				Assert.Equal("example.test", domain);
				Assert.Equal("mail2026", selector);
				return key;
			}
			public override Task<AsymmetricKeyParameter> LocatePublicKeyAsync(string methods, string domain, string selector, CancellationToken cancellationToken = default(CancellationToken))
			{
				return Task.FromResult(LocatePublicKey(methods, domain, selector, cancellationToken));
			}
		}

		[Fact]
		public void Sign_WithThePemKeyOfTheLocalDomain_GivesASignatureTheVerifierAccepts()
		{
			RsaKeyPairGenerator generator = new RsaKeyPairGenerator();
			generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
			AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();
			string pem = Path.Combine(Path.GetTempPath(), "dkim-" + Guid.NewGuid().ToString("N") + ".pem");
			using (StreamWriter writer = new StreamWriter(pem))
				new PemWriter(writer).WriteObject(pair.Private);
			try
			{
				MELocalDomain domain = new MELocalDomain
				{
					Entry = "example.test", DkimEnabled = true, DkimSelector = "mail2026",
					DkimPrivateKeyStore = "localFolder", DkimPrivateKeyInfo = pem,
					DkimHeadersFrom = true, DkimHeadersTo = true, DkimHeadersSubject = true
				};
				string mail = "From: Ann <ann@example.test>\r\nTo: bob@other.test\r\nSubject: Quarterly figures\r\n" +
					"Date: Fri, 18 Dec 2026 10:00:00 +0000\r\nMessage-ID: <1@example.test>\r\n\r\nThe figures are attached.\r\n";

				Stream signed = new MimeKitDkimSigner().Sign(new MemoryStream(Encoding.ASCII.GetBytes(mail)), DkimSigningOptions.FromMELocalDomain(domain));

				MimeMessage message = MimeMessage.Load(signed);
				Header signature = message.Headers[message.Headers.IndexOf(HeaderId.DkimSignature)];
				Assert.Contains("d=example.test", signature.Value);
				Assert.Contains("c=relaxed/relaxed", signature.Value);
				Assert.True(new DkimVerifier(new OneKeyLocator(pair.Public)).Verify(message, signature));
				// Another key does not verify it.
				generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
				Assert.False(new DkimVerifier(new OneKeyLocator(generator.GenerateKeyPair().Public)).Verify(message, signature));
			}
			finally
			{
				File.Delete(pem);
			}
		}

		[Fact]
		public void IsValidRsaKey_RefusesKeysOutside2048To4096Bits()
		{
			using (DkimKeyManager keys = new DkimKeyManager())
			{
				Assert.False(keys.IsValidRsaKey(new RSACryptoServiceProvider(1024)));
				Assert.True(keys.IsValidRsaKey(new RSACryptoServiceProvider(2048)));
				Assert.False(keys.IsValidRsaKey(null));
			}
		}
	}
}

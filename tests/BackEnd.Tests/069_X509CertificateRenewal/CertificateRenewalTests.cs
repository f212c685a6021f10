using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using BackEnd.Tests.RemotingHost;
using Xunit;

namespace BackEnd.Tests.X509CertificateRenewal
{
	/// <summary>
	/// Runs X509CertificateRenewal.exe /renew as its own process against the configuration back end
	/// of the remoting host program, with the exe.config it ships pointed at the host's port: the
	/// product's certificate in the machine's personal store (Mono's X509 stores) is renewed.
	/// </summary>
	[Collection("Remoting host")]
	public class CertificateRenewalTests : IDisposable
	{
		const string Subject = "LANDETROMailEssentials";
		readonly RemotingHostFixture fx;
		readonly string dir = Path.Combine(Path.GetTempPath(), "renewal" + Guid.NewGuid().ToString("N"));

		public CertificateRenewalTests(RemotingHostFixture fx)
		{
			this.fx = fx;
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "X509CertificateRenewal.exe.config"),
				File.ReadAllText(Path.Combine(RemotingHostFixture.Root, "bin", "X509CertificateRenewal.exe.config")).Replace(":8013/", ":" + fx.Port + "/"));
		}

		public void Dispose()
		{
			foreach (StoreName name in new[] { StoreName.My, StoreName.TrustedPeople })
				Change(name, store => store.RemoveRange(store.Certificates.Find(X509FindType.FindBySubjectName, Subject, false)));
			Directory.Delete(dir, true);
		}

		static void Change(StoreName name, Action<X509Store> change)
		{
			X509Store store = new X509Store(name, StoreLocation.LocalMachine);
			store.Open(OpenFlags.ReadWrite);
			try { change(store); } finally { store.Close(); }
		}

		static X509Certificate2[] InMy()
		{
			X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
			store.Open(OpenFlags.ReadOnly);
			try { return store.Certificates.Find(X509FindType.FindBySubjectName, Subject, false).Cast<X509Certificate2>().ToArray(); }
			finally { store.Close(); }
		}

		static X509Certificate2 NearExpiry()
		{
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
			{
				Mono.Security.X509.X509CertificateBuilder builder = new Mono.Security.X509.X509CertificateBuilder(3);
				builder.SerialNumber = new byte[] { 1, 2, 3, 4 };
				builder.IssuerName = builder.SubjectName = "CN=" + Subject;
				builder.NotBefore = DateTime.UtcNow.AddDays(-300);
				builder.NotAfter = DateTime.UtcNow.AddDays(2);
				builder.SubjectPublicKey = rsa;
				builder.Hash = "SHA256";
				return new X509Certificate2(builder.Sign(rsa));
			}
		}

		string Run(string args)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(RemotingHostFixture.Root, "bin", "X509CertificateRenewal.exe") + "\" " + args);
			info.WorkingDirectory = dir;
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			using (Process p = Process.Start(info))
			{
				p.StandardInput.WriteLine();
				p.StandardInput.Close();
				string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
				Assert.True(p.WaitForExit(60000));
				return output;
			}
		}

		[Fact]
		public void RenewReplacesTheCertificateThatIsAboutToExpire()
		{
			X509Certificate2 old = NearExpiry();
			Change(StoreName.My, store => store.Add(old));

			string output = Run("/renew");

			Assert.Contains("Removing Certificates...Success", output);
			X509Certificate2[] now = InMy();
			Assert.NotEmpty(now);
			Assert.DoesNotContain(now, c => c.Thumbprint == old.Thumbprint);
			Assert.All(now, c => Assert.True(c.NotAfter > DateTime.Now.AddYears(10), output));
		}
	}
}

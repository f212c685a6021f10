using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using MEC.Configuration.Base;
using MEC.Outlook.Core;
using Xunit;

namespace BackEnd.Tests.OutlookCore
{
	/// <summary>The Outlook add-in core (087) over a mailbox folder (Redemption stand-in).</summary>
	public class OutlookCoreTests
	{
		[Fact]
		public void MoveToJunkCreatesTheJunkFolderAndMovesTheMessage()
		{
			string root = Path.Combine(Path.GetTempPath(), "i27mbx" + Path.GetRandomFileName());
			Directory.CreateDirectory(Path.Combine(root, "Inbox"));
			string mail = Path.Combine(root, "Inbox", "1.eml");
			File.WriteAllText(mail, "From: Spammer <s@bad.test>\r\nTo: ann@example.test\r\nSubject: offer\r\n\r\nbuy\r\n");
			try
			{
				Manager manager = new Manager(1033, root);
				MessageItem done = null;
				manager.TaskCompleted += (s, m) => done = m;
				manager.Dispatch(new MessageItem { EntryID = mail, StoreID = root, Action = AntiSpamAction.MoveToJunk });
				Assert.NotNull(done);
				Assert.False(File.Exists(mail));
				Assert.True(File.Exists(Path.Combine(root, "Junk E-mail", "1.eml")));
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}

		// The client's "ignore SSL errors" setting is for its own calls to the server: another HTTPS
		// request of the process to a server with a self-signed certificate is still refused.
		[Fact]
		public void IgnoreSslErrorsLeavesOtherHttpsRequestsChecked()
		{
			X509Certificate2 certificate;
			// Mono's TLS cannot load a key whose private parameters, as exported here, start with a zero byte: the
			// server's handshake then fails before it shows its certificate. Such keys are drawn again.
			RSACryptoServiceProvider key = null;
			RSAParameters parameters;
			do
			{
				if (key != null)
					key.Dispose();
				key = new RSACryptoServiceProvider(2048);
				parameters = key.ExportParameters(true);
			}
			while (parameters.D[0] == 0 || parameters.DP[0] == 0 || parameters.DQ[0] == 0 || parameters.InverseQ[0] == 0);
			using (RSACryptoServiceProvider rsa = key)
			{
				Mono.Security.X509.X509CertificateBuilder builder = new Mono.Security.X509.X509CertificateBuilder(3);
				builder.SerialNumber = new byte[] { 8, 7, 1, 2 };
				builder.IssuerName = builder.SubjectName = "CN=127.0.0.1";
				builder.NotBefore = DateTime.UtcNow.AddDays(-1);
				builder.NotAfter = DateTime.UtcNow.AddDays(1);
				builder.SubjectPublicKey = rsa;
				builder.Hash = "SHA256";
				Mono.Security.X509.PKCS12 pfx = new Mono.Security.X509.PKCS12();
				pfx.Password = "test";
				pfx.AddCertificate(new Mono.Security.X509.X509Certificate(builder.Sign(rsa)));
				pfx.AddPkcs8ShroudedKeyBag(rsa);
				certificate = new X509Certificate2(pfx.GetBytes(), "test");
			}
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Task.Run(() =>
			{
				using (TcpClient connection = listener.AcceptTcpClient())
				using (SslStream ssl = new SslStream(connection.GetStream()))
				{
					ssl.AuthenticateAsServer(certificate);
					ssl.Read(new byte[4096], 0, 4096);
					byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
					ssl.Write(response, 0, response.Length);
				}
			});
			try
			{
				new WCFClient(true);
				WebRequest request = WebRequest.Create("https://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/");
				request.Timeout = 20000;
				WebException refused = Assert.Throws<WebException>(() => request.GetResponse().Close());
				Assert.Equal(WebExceptionStatus.TrustFailure, refused.Status);
			}
			finally
			{
				listener.Stop();
				ServicePointManager.ServerCertificateValidationCallback = null;
			}
		}
	}
}

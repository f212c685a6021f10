using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace BackEnd.Tests.ExInfoStore
{
	/// <summary>
	/// The store scan's mailbox sync (Sync.TraverseMailBox, what each scan task runs per mailbox) over the
	/// EWS stand-in's store: two mailboxes, an infected, a clean and an unreadable message.
	/// </summary>
	public class StoreScanTests : IDisposable
	{
		const string Eicar = @"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";
		readonly string dir = Path.Combine(Path.GetTempPath(), "ews" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		internal static string Message(string subject, string attachment)
		{
			return "From: eve@out.example\r\nTo: alice@corp.example\r\nSubject: " + subject + "\r\nMessage-ID: <" + subject + "@out.example>\r\n" +
				"MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=b\r\n\r\n--b\r\nContent-Type: text/plain\r\n\r\nsee attached\r\n" +
				"--b\r\nContent-Type: application/octet-stream\r\nContent-Disposition: attachment; filename=file.com\r\n\r\n" + attachment + "\r\n--b--\r\n";
		}

		[Fact]
		public void ScanQuarantinesTheInfectedAttachmentLeavesTheCleanMessageAndLogsTheUnreadableOne()
		{
			string store = Path.Combine(dir, "store"), alice = Path.Combine(store, "alice@corp.example", "Inbox"), bob = Path.Combine(store, "bob@corp.example", "Inbox");
			Directory.CreateDirectory(alice);
			Directory.CreateDirectory(bob);
			Directory.CreateDirectory(Path.Combine(dir, "Temp"));
			File.WriteAllText(Path.Combine(alice, "1.eml"), Message("infected", Eicar));
			File.WriteAllText(Path.Combine(alice, "2.eml"), "\u0001garbage\r\nContent-Type: multipart/mixed; boundary=b\r\n\r\n--b\r\n");
			File.WriteAllText(Path.Combine(bob, "1.eml"), Message("clean", "harmless"));
			string config = Path.Combine(dir, "scan.config");
			File.WriteAllText(config, "<configuration><appSettings><add key=\"EWSStoreFolder\" value=\"" + store + "\"/>" +
				"<add key=\"MalwareMiddleQueuePath\" value=\"" + Path.Combine(dir, "queue") + "\"/></appSettings></configuration>");
			AppDomainSetup setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config };
			AppDomain domain = AppDomain.CreateDomain("Store scan", null, setup);
			string log;
			try
			{
				var runner = (Runner)domain.CreateInstanceFromAndUnwrap(typeof(Runner).Assembly.Location, typeof(Runner).FullName);
				log = runner.Run(Path.Combine(AttendantService.AttendantServiceTests.Root, "bin"), dir, "alice@corp.example", "bob@corp.example");
			}
			finally
			{
				AppDomain.Unload(domain);
			}

			string infected = File.ReadAllText(Path.Combine(alice, "1.eml"));
			Assert.DoesNotContain("EICAR", infected);
			Assert.Contains("SecurityReport.html", infected);
			// the queued item keeps the message's subject (the engine scans only the attachment)
			Assert.Contains("item/subject\" t=\"String\">infected<", File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(dir, "queue", "midlayerqueue")))));
			Assert.Equal(Message("clean", "harmless"), File.ReadAllText(Path.Combine(bob, "1.eml")));
			Assert.True(File.Exists(Path.Combine(alice, "2.eml")));
			Assert.Contains("Failure when getting item props for item", log);
		}

		// The threat report cannot be written (no Temp folder): the infected attachment is still removed from the item.
		[Fact]
		public void ScanRemovesTheInfectedAttachmentWhenTheThreatReportCannotBeWritten()
		{
			string store = Path.Combine(dir, "store"), alice = Path.Combine(store, "alice@corp.example", "Inbox");
			Directory.CreateDirectory(alice);
			File.WriteAllText(Path.Combine(alice, "1.eml"), Message("infected", Eicar));
			string config = Path.Combine(dir, "scan.config");
			File.WriteAllText(config, "<configuration><appSettings><add key=\"EWSStoreFolder\" value=\"" + store + "\"/>" +
				"<add key=\"MalwareMiddleQueuePath\" value=\"" + Path.Combine(dir, "queue") + "\"/></appSettings></configuration>");
			AppDomain domain = AppDomain.CreateDomain("Store scan", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
			try
			{
				var runner = (Runner)domain.CreateInstanceFromAndUnwrap(typeof(Runner).Assembly.Location, typeof(Runner).FullName);
				runner.Run(Path.Combine(AttendantService.AttendantServiceTests.Root, "bin"), dir, "alice@corp.example");
			}
			finally
			{
				AppDomain.Unload(domain);
			}
			Assert.DoesNotContain("EICAR", File.ReadAllText(Path.Combine(alice, "1.eml")));
		}

		/// <summary>Runs in the scan's own domain (its settings file): the plug-in's sync for each mailbox, with its trace.</summary>
		public class Runner : MarshalByRefObject
		{
			public string Run(string bin, string productDir, params string[] mailboxes)
			{
				StringWriter text = new StringWriter();
				Trace.Listeners.Add(new TextWriterTraceListener(text));
				Assembly scan = Assembly.LoadFrom(Path.Combine(bin, "MEC.ExInfoStore.Scan.dll"));
				Func<string, Type> type = n => scan.GetType("MEC.ExInfoStore." + n, true);
				BindingFlags all = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
				object controller = Activator.CreateInstance(type("ItemSourceController"), true);
				controller.GetType().GetMethod("Init", all).Invoke(controller, null);
				object context = controller.GetType().GetProperty("ISCtxAttachments", all).GetValue(controller);
				object configuration = Activator.CreateInstance(type("ScanConfiguration"), true);
				configuration.GetType().GetProperty("ItemChangeCount").SetValue(configuration, 5);
				object mode = Enum.Parse(type("SCAN_MODE"), "AttachmentsOnly"), location = Enum.Parse(type("SCAN_LOCATION"), "Mailbox");
				string cookies = Path.Combine(productDir, "Cookies");
				Directory.CreateDirectory(cookies);
				foreach (string mailbox in mailboxes)
				{
					object sync = Activator.CreateInstance(type("Sync"), all, null,
						new[] { productDir, cookies, mode, context, configuration, Activator.CreateInstance(type("SyncUtilities"), true), location }, null);
					ExchangeService service = new ExchangeService(ExchangeVersion.Exchange2007_SP1) { ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, mailbox) };
					type("Sync").GetMethod("TraverseMailBox", all).Invoke(sync, new object[] { service, CancellationToken.None });
				}
				Trace.Flush();
				return text.ToString();
			}
		}
	}
}

using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Threading;
using LANDETRO.Common.Win.Localization;
using MEC.NotificationServices;
using MEC.NotificationServicesHelper;
using MimeKit;
using Xunit;

namespace BackEnd.Tests.Notifications
{
	/// <summary>
	/// Notification services (044) in an AppDomain of their own whose app settings name the product,
	/// template, temp and SMTP pickup folders, as in the product's hosts. Notifications come from the
	/// template folders and arrive as .eml files in the pickup folder (stubs/PickupSMLib).
	/// </summary>
	public class NotificationServicesTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "notify" + Guid.NewGuid().ToString("N")) + "/";
		readonly AppDomain domain;
		readonly Runner runner;

		public NotificationServicesTests()
		{
			string template = dir + "Templates/LowDiskSpace/";
			Directory.CreateDirectory(template + "img");
			Directory.CreateDirectory(template + "Attachments");
			Directory.CreateDirectory(dir + "temp");
			File.WriteAllText(template + "subject.txt", "[HOSTNAME] Low disk space on [DRIVE]");
			File.WriteAllText(template + "text.txt", "Drive [DRIVE] has only [FREESPACE] free.\r\n.Check the quarantine store.");
			File.WriteAllText(template + "html.txt", "<html><body><p>Drive <b>[DRIVE]</b> has only [FREESPACE] free.</p><img src=\"cid:logo.png\"></body></html>");
			File.WriteAllBytes(template + "img/logo.png", new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 });
			File.WriteAllText(template + "Attachments/howto.txt", "Free some space.");

			string xslt = dir + "Templates/Digest/";
			Directory.CreateDirectory(xslt);
			File.WriteAllText(xslt + "subject.txt", Xsl("Quarantine digest for <xsl:value-of select=\"/digest/user\"/> on <xsl:value-of select=\"/digest/hostname\"/>"));
			File.WriteAllText(xslt + "text.txt", Xsl("<xsl:value-of select=\"count(/digest/mail)\"/> mails held"));

			File.WriteAllText(dir + "app.config",
				"<configuration><appSettings>" +
				"<add key=\"ProductPath\" value=\"" + dir + "\"/>" +
				"<add key=\"SettingsDir\" value=\"" + dir + "\"/>" +
				"<add key=\"TemplatePath\" value=\"" + dir + "Templates\"/>" +
				"<add key=\"TempPath\" value=\"" + dir + "temp\"/>" +
				"<add key=\"PickupDirectoryPath\" value=\"" + dir + "pickup\"/>" +
				"<add key=\"ModExch\" value=\"3\"/>" +
				"</appSettings><system.runtime.remoting><application><channels>" +
				"<channel ref=\"tcp\" name=\"notify-server\" port=\"" + FreePort() + "\" bindTo=\"127.0.0.1\"/>" +
				"</channels></application></system.runtime.remoting></configuration>");

			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			setup.ConfigurationFile = dir + "app.config";
			domain = AppDomain.CreateDomain("notifications", null, setup);
			runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
		}

		internal static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		static string Xsl(string body)
		{
			return "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:output method=\"text\"/>" +
				"<xsl:template match=\"/\">" + body + "</xsl:template></xsl:stylesheet>";
		}

		public void Dispose()
		{
			AppDomain.Unload(domain);
			Directory.Delete(dir, true);
		}

		string[] Pickup()
		{
			return Directory.Exists(dir + "pickup") ? Directory.GetFiles(dir + "pickup") : new string[0];
		}

		static MimeMessage Load(string eml, out string[] envelope)
		{
			string[] lines = File.ReadAllLines(eml);
			envelope = lines.TakeWhile(l => l.StartsWith("X-Sender:") || l.StartsWith("X-Receiver:")).ToArray();
			using (FileStream fs = File.OpenRead(eml))
				return MimeMessage.Load(fs);
		}

		[Fact]
		public void NotificationSentThroughTheHelperArrivesInThePickupFolderWithTheValues()
		{
			Assert.True(runner.SendThroughHelper("LowDiskSpace", "Admin <admin@example.com>", new[] { "it@example.com", "boss@example.com" },
				new[] { "[Drive]", "D:", "[FREESPACE]", "120 MB" }));

			string[] files = Pickup();
			Assert.Single(files);
			Assert.EndsWith(".eml", files[0]);
			string[] envelope;
			MimeMessage msg = Load(files[0], out envelope);

			Assert.Equal(new[] { "X-Sender: Admin <admin@example.com>", "X-Receiver: it@example.com", "X-Receiver: boss@example.com" }, envelope);
			Assert.Equal(runner.MachineName + " Low disk space on D:", msg.Subject);
			Assert.Equal("admin@example.com", msg.From.Mailboxes.Single().Address);
			Assert.Equal("it@example.com;boss@example.com", msg.Headers["To"]);   // the product joins them with ';'; delivery goes by the envelope
			Assert.Equal("Drive D: has only 120 MB free.\n.Check the quarantine store.", msg.TextBody.Replace("\r\n", "\n"));
			Assert.Contains("Drive <b>D:</b> has only 120 MB free.", msg.HtmlBody);

			// related: alternative (text, html), the image the html refers to, the static attachment
			Multipart related = (Multipart)msg.Body;
			Assert.Equal("multipart/related", related.ContentType.MimeType);
			MimePart logo = related.OfType<MimePart>().Single(p => p.ContentType.MimeType == "image/png");
			Assert.Equal("logo.png", logo.ContentId);
			using (MemoryStream ms = new MemoryStream())
			{
				logo.Content.DecodeTo(ms);
				Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 }, ms.ToArray());
			}
			Assert.Equal("howto.txt", msg.Attachments.OfType<MimePart>().Single().FileName);
		}

		[Fact]
		public void XmlDataIsAppliedToXsltTemplates()
		{
			runner.SendWithXml("Digest", "<digest><user>jane</user><mail/><mail/><mail/></digest>", "digest@example.com", "jane@example.com");

			string[] envelope;
			MimeMessage msg = Load(Pickup().Single(), out envelope);
			Assert.Equal("Quarantine digest for jane on " + runner.MachineName, msg.Subject);
			Assert.Equal("3 mails held", msg.TextBody);
			Assert.Null(msg.HtmlBody);
		}

		[Fact]
		public void UnknownTemplateCreatesNoNotificationAndNothingIsSent()
		{
			Assert.False(runner.SendThroughHelper("NoSuchTemplate", "a@example.com", new[] { "b@example.com" }, new string[0]));
			Assert.Contains("was not found", runner.CreateInProcess("NoSuchTemplate"));
			Assert.Contains("Invalid template url", runner.CreateInProcess(null));
			Assert.Empty(Pickup());
		}

		[Fact]
		public void NotificationWithoutRecipientsIsRefusedByThePickup()
		{
			Assert.Contains("no recipients", runner.SendWithXml("Digest", "<digest><user>x</user></digest>", "digest@example.com", null));
			Assert.Empty(Pickup());
		}

		[Fact]
		public void EventLogConfigCanTurnATemplatesMailOff()
		{
			File.WriteAllText(dir + "EventLogConfig.xml",
				"<ArrayOfEventLogConfig>" +
				"<EventLogConfig><EventID>7</EventID><TemplateID>lowdiskspace</TemplateID><EntryType>Warning</EntryType>" +
				"<IsLoggingEnabled>false</IsLoggingEnabled><IsNotificationEnabled>false</IsNotificationEnabled></EventLogConfig>" +
				"<EventLogConfig><EventID>8</EventID><TemplateID>Digest</TemplateID><EntryType>Information</EntryType>" +
				"<IsLoggingEnabled>false</IsLoggingEnabled><IsNotificationEnabled>true</IsNotificationEnabled></EventLogConfig>" +
				"</ArrayOfEventLogConfig>");

			Assert.Null(runner.SendWithTags("LowDiskSpace", "[DRIVE]", "C:"));
			Assert.Empty(Pickup());
			Assert.Null(runner.SendWithXml("Digest", "<digest><user>jane</user></digest>", "digest@example.com", "jane@example.com"));
			Assert.Single(Pickup());
		}

		[Fact]
		public void LoggedSubmitLetsANewNotificationInWhileTheNewEventSourceSettles()
		{
			File.WriteAllText(dir + "EventLogConfig.xml",
				"<ArrayOfEventLogConfig>" +
				"<EventLogConfig><EventID>7</EventID><TemplateID>lowdiskspace</TemplateID><EntryType>Warning</EntryType>" +
				"<IsLoggingEnabled>true</IsLoggingEnabled><IsNotificationEnabled>true</IsNotificationEnabled></EventLogConfig>" +
				"</ArrayOfEventLogConfig>");

			Assert.True(runner.CreateWhileSubmitLogs("LowDiskSpace", dir + "pickup", 30));
			Assert.Single(Pickup());
		}

		[Fact]
		public void EachTemplateTheBuiltCodeNamesShipsInBin()
		{
			string[] ids = { "notifymanager", "notifyuser", "QuarDigest", "quaractionform", "failedmails", "ReportingNotWorking", "scheduledreport", "patchsvcnewpatch",
				"EWSInfoStoreScanMailboxFail", "EWSInfoStoreScanItemFail", "LowDiskSpace_ME", "outofspace_ME", "LowDiskSpace_MSEC", "outofspace_MSEC", "LowDiskSpace", "outofspace",
				"auerrordownload", "auerrorupdate", "auerrorupdateerp", "auupdated", "auupdatederp", "aunewfilesavail",
				"licevalexpired", "licevalexpirednfr", "licevalwillexpire", "licevalwillexpirenfr", "licavevalexpired", "licavevalexpirednfr",
				"licavevalwillexpire", "licavevalwillexpirenfr", "licasevalexpired", "licasevalexpirednfr", "licasevalwillexpire", "licasevalwillexpirenfr",
				"licgpstarted", "licgpexpired", "SubscriptionPreExpired", "SubscriptionExpired", "SubscriptionNoFiltering" };
			string templates = Path.Combine(AttendantService.AttendantServiceTests.Root, "bin", "Templates");
			Assert.Empty(ids.Where(id => !File.Exists(Path.Combine(templates, id, "subject.txt")) || !File.Exists(Path.Combine(templates, id, "text.txt"))));
		}

		/// <summary>Runs in the notifications AppDomain.</summary>
		public class Runner : MarshalByRefObject
		{
			string url;

			public string MachineName
			{
				get { return Environment.MachineName; }
			}

			/// <summary>Publishes the service as the remoting host does (Marshal at its RSettings URI, then Init) and sends through the COM helper (061).</summary>
			public bool SendThroughHelper(string template, string sender, string[] recipients, string[] tags)
			{
				if (url == null)
				{
					string config = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
					RemotingConfiguration.Configure(config, false);
					MEC.NotificationServices.NotificationServices service = new MEC.NotificationServices.NotificationServices();
					RemotingServices.Marshal(service, "notificationservices");
					if (!service.Init(Path.GetDirectoryName(config)))
						throw new InvalidOperationException("Init failed");
					IChannelReceiver channel = (IChannelReceiver)ChannelServices.GetChannel("notify-server");
					url = channel.GetUrlsForUri("notificationservices")[0];
				}

				NSHelper helper = new NSHelper();
				helper.Init(url);
				if (!helper.CreateNotification(template))
					return false;
				helper.SetSender(sender);
				foreach (string r in recipients)
					helper.AddRecipient(r);
				for (int i = 0; i < tags.Length; i += 2)
					helper.AddTag(tags[i], tags[i + 1]);
				helper.Submit();
				return true;
			}

			/// <summary>In process, as the product's plug-ins use it. Returns the error, if any.</summary>
			public string SendWithXml(string template, string xml, string sender, string recipient)
			{
				try
				{
					using (NotificationObject n = new NotificationObject(LocalizationProvider.GetLocalizedTemplateName("MEComplete") + template))
					{
						n.ResolveTemplates(xml);
						MessageEnvelope env = new MessageEnvelope();
						env.Sender = sender;
						if (recipient != null)
							env.AddRecipient(recipient);
						n.Submit(env);
					}
					return null;
				}
				catch (Exception ex)
				{
					return ex.Message;
				}
			}

			public string SendWithTags(string template, string tag, string value)
			{
				try
				{
					using (NotificationObject n = new NotificationObject(LocalizationProvider.GetLocalizedTemplateName("MEComplete") + template))
					{
						Hashtable tags = new Hashtable();
						tags[tag] = value;
						n.ResolveTemplates(tags);
						MessageEnvelope env = new MessageEnvelope();
						env.Sender = "admin@example.com";
						env.AddRecipient("admin@example.com");
						n.Submit(env);
					}
					return null;
				}
				catch (Exception ex)
				{
					return ex.Message;
				}
			}

			/// <summary>
			/// Submits on a thread of its own; once its mail is in the pickup folder, that is while Submit holds the
			/// subsystem's lock, answers whether another notification is created within the given seconds.
			/// </summary>
			public bool CreateWhileSubmitLogs(string template, string pickup, int seconds)
			{
				MEC.NotificationServices.NotificationServices service = new MEC.NotificationServices.NotificationServices();
				if (!service.Init(Path.GetDirectoryName(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)))
					throw new InvalidOperationException("Init failed");
				NotificationSubsystem notifications = service.GetNotifications();
				string templateUrl = LocalizationProvider.GetLocalizedTemplateName("MEComplete") + template;
				int id = notifications.CreateNotification(templateUrl);
				notifications.ResolveTemplates(id, new Hashtable());
				MessageEnvelope env = new MessageEnvelope();
				env.Sender = "admin@example.com";
				env.AddRecipient("admin@example.com");
				Thread submit = new Thread(() => notifications.Submit(id, env));
				submit.Start();

				for (DateTime until = DateTime.UtcNow.AddSeconds(seconds); (!Directory.Exists(pickup) || Directory.GetFiles(pickup).Length == 0) && DateTime.UtcNow < until; )
					Thread.Sleep(100);
				Thread create = new Thread(() => notifications.CreateNotification(templateUrl));
				create.Start();
				bool created = create.Join(TimeSpan.FromSeconds(seconds));
				// Ends the ten-minute wait for the event source, so that no thread outlives the test.
				submit.Interrupt();
				submit.Join();
				create.Join();
				return created;
			}

			public string CreateInProcess(string template)
			{
				try
				{
					using (new NotificationObject(template == null ? "file:///templates/x" : LocalizationProvider.GetLocalizedTemplateName("MEComplete") + template))
						return null;
				}
				catch (Exception ex)
				{
					return ex.Message;
				}
			}
		}
	}
}

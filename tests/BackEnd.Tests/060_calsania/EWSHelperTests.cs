using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using calsania;
using Xunit;

namespace BackEnd.Tests.Calsania
{
	/// <summary>
	/// The COM helper's browse of a mailbox (folders, their items, an item's MIME stream) as a native caller
	/// drives it through IEWSHelper, over the EWS stand-in's store: alice's Inbox with two messages.
	/// </summary>
	public class EWSHelperTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "calsania" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		[Fact]
		public void BrowsesTheMailboxFoldersItemsAndAnItemsMime()
		{
			string inbox = Path.Combine(dir, "alice@corp.example", "Inbox"), config = Path.Combine(dir, "helper.config");
			Directory.CreateDirectory(inbox);
			foreach (string n in new[] { "1", "2" })
				File.WriteAllText(Path.Combine(inbox, n + ".eml"), "From: eve@out.example\r\nTo: alice@corp.example\r\nSubject: mail " + n + "\r\n\r\nbody " + n + "\r\n");
			File.WriteAllText(config, "<configuration><appSettings><add key=\"EWSStoreFolder\" value=\"" + dir + "\"/></appSettings></configuration>");
			AppDomain domain = AppDomain.CreateDomain("EWS helper", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
			try
			{
				var runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
				Assert.Equal(new[] { "Inbox 2 False alice@corp.example/Inbox", "mail 1|mail 2", "body 2" }, runner.Run());
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		/// <summary>Runs in a domain whose settings name the store.</summary>
		public class Runner : MarshalByRefObject
		{
			public string[] Run()
			{
				IEWSHelper helper = new EWSHelper();
				// The binding is made, then looking up the user's address in the directory fails: Mono has no Domain.GetDomain.
				Assert.Throws<NotImplementedException>(() => helper.init("https://mail.corp.example/EWS/Exchange.asmx", "alice@corp.example", "alice@corp.example", "secret", "CORP"));
				string[] folders, ids, subjects;
				int[] counts;
				bool[] subs;
				Assert.Equal(0u, helper.getFolders(null, out folders, out counts, out subs, out ids));
				string folder = folders[0] + " " + counts[0] + " " + subs[0] + " " + ids[0];
				Assert.Equal(0u, helper.getFolderContents(ids[0], out ids, out subjects));
				IStream stream;
				Assert.Equal(0u, helper.getEmailStream(ids[1], out stream));
				STATSTG stat;
				stream.Stat(out stat, 0);
				byte[] mime = new byte[stat.cbSize];
				stream.Read(mime, mime.Length, IntPtr.Zero);
				Assert.Equal(0u, helper.closeEmailStream(stream));
				string text = System.Text.Encoding.ASCII.GetString(mime);
				return new[] { folder, string.Join("|", subjects), text.Substring(text.IndexOf("body")).Trim() };
			}
		}
	}
}

using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using MEC;
using MEC.QAS;
using Quar.QA;
using Xunit;

namespace BackEnd.Tests.Quar
{
	/// <summary>
	/// The quarantine action QAS plug-in (108) in an AppDomain of its own whose app settings name the
	/// middle queue and the pre-quarantine setting (QuarPre = 1: save mail for the listed recipients
	/// to QuarPreDir instead of the store), as the QAS coordinator loads it from qasc.xml.
	/// The quarantine store (IQuar) is reached through RemotingActivator with its client settings row, the
	/// remoting host's (073), whose store is the store server's (121).
	/// </summary>
	[Collection("Remoting host")]
	public class QuarantineActionTests : IDisposable
	{
		readonly RemotingHost.RemotingHostFixture fx;
		const int MoveToQuarantine = 0x800;
		readonly string dir = Path.Combine(Path.GetTempPath(), "quar" + Guid.NewGuid().ToString("N")) + "/";
		readonly AppDomain domain;
		readonly Runner runner;
		readonly int port = FreePort();

		public QuarantineActionTests(RemotingHost.RemotingHostFixture fx)
		{
			this.fx = fx;
			Directory.CreateDirectory(dir + "MiddleQueue");
			File.WriteAllText(dir + "MiddleQueue/mail1.eml", "Subject: win\r\n\r\n" + new string('x', 1000) + "\r\n");
			File.WriteAllText(dir + "app.config",
				"<configuration><appSettings>" +
				"<add key=\"ProductPath\" value=\"" + dir + "\"/>" +
				"<add key=\"AntispamMiddleQueuePath\" value=\"" + dir + "MiddleQueue\"/>" +
				"<add key=\"QASubmissionMinutes\" value=\"600\"/>" +
				"<add key=\"QuarPre\" value=\"1\"/>" +
				"<add key=\"QuarPreDir\" value=\"" + dir + "QuarPre\"/>" +
				"<add key=\"QuarPreEmails\" value=\"Boss@Corp.com; audit@corp.com\"/>" +
				"</appSettings><system.runtime.remoting><application><channels>" +
				"<channel ref=\"tcp\" name=\"quar\" port=\"" + port + "\" bindTo=\"127.0.0.1\"/>" +
				"</channels></application></system.runtime.remoting></configuration>");

			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			setup.ConfigurationFile = dir + "app.config";
			domain = AppDomain.CreateDomain("quar", null, setup);
			runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
		}

		public void Dispose()
		{
			AppDomain.Unload(domain);
			Directory.Delete(dir, true);
		}

		static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		string[] PreQuarantined()
		{
			return Directory.GetFiles(dir + "QuarPre");
		}

		// A listed recipient's mail goes to the pre-quarantine folder whole, and the quarantine
		// action is done.
		[Fact]
		public void MailForListedRecipientIsSavedToPreQuarantine()
		{
			int action;
			Assert.True(runner.Process(MoveToQuarantine | 0x1, "boss@corp.com", false, out action));

			Assert.Equal(0x1, action);
			string[] saved = PreQuarantined();
			Assert.Single(saved);
			Assert.Equal(File.ReadAllText(dir + "MiddleQueue/mail1.eml"), File.ReadAllText(saved[0]));
		}

		// Mail for others goes to the quarantine store, the store server's, under the e-mail id, for its recipient;
		// the store's figures (the dashboard's "quarinfo") count it.
		[Fact]
		public void MailForOthersIsStoredInTheQuarantineStore()
		{
			runner.UseStore(fx.Port, dir);
			SelraNix.ML.Quar.IQuar quar = fx.Get<SelraNix.ML.Quar.IQuar>("Quar");
			object before, after;
			quar.ExecCommand("quarinfo", null, null, out before);
			int action;
			Assert.True(runner.Process(MoveToQuarantine, "Someone@corp.com", false, out action));

			Assert.Equal(0, action);
			Assert.Empty(PreQuarantined());
			Stream data = null;
			quar.GetItemData(runner.LastEmailId, ref data);
			Assert.Equal(File.ReadAllText(dir + "MiddleQueue/mail1.eml"), new StreamReader(data).ReadToEnd());
			Assert.Equal(new[] { "someone@corp.com" }, runner.StoredUsers(runner.LastEmailId));
			quar.ExecCommand("quarinfo", null, null, out after);
			Assert.Equal(((SelraNix.ML.Quar.IQuarInfo)before).GetNumberItems() + 1, ((SelraNix.ML.Quar.IQuarInfo)after).GetNumberItems());
		}

		// When the store cannot be reached the item keeps its quarantine action and nothing is
		// saved aside.
		[Fact]
		public void MailForOthersKeepsActionWhenStoreIsUnreachable()
		{
			int action;
			Assert.False(runner.Process(MoveToQuarantine, "someone@corp.com", false, out action));

			Assert.Equal(MoveToQuarantine, action);
			Assert.Empty(PreQuarantined());
		}

		// MS365 pass-through: the quarantine action is dropped and nothing is stored.
		[Fact]
		public void Ms365PassThroughSkipsQuarantine()
		{
			int action;
			Assert.True(runner.Process(MoveToQuarantine, "boss@corp.com", true, out action));

			Assert.Equal(0, action);
			Assert.Empty(PreQuarantined());
		}

		public class Runner : MarshalByRefObject
		{
			readonly QuarantineAction plugin = new QuarantineAction();

			public Runner()
			{
				if (!plugin.Init(null))
					throw new InvalidOperationException("Init failed");
			}

			public string LastEmailId;

			// Opens the channel of the app config and registers the client settings row for IQuar (the row
			// 117_MEC/rclientsettings.xml gets, with the remoting host's port).
			public void UseStore(int port, string dir)
			{
				RemotingConfigurationHelper.AutoSetupRemotingFromConfigFile();
				File.WriteAllText(dir + "rclientsettings.xml",
					"<RemotingClientSettings><Component><RemotableObject>SelraNix.ML.Quar.IQuar</RemotableObject>" +
					"<Assembly>SelraNix.ML.Quar</Assembly><URL>tcp://127.0.0.1:" + port + "/Quar</URL></Component></RemotingClientSettings>");
				RemotingConfigurationHelper.LoadRemotingClientMetadata(dir + "rclientsettings.xml");
			}

			public string[] StoredUsers(string id)
			{
				return QuarantineAction.GetQuarInstance().GetQuarItemUsers(id);
			}

			public bool Process(int currentAction, string recipient, bool passThrough, out int actionAfter)
			{
				Item item = new Item();
				string ns = ItemSchema.MES_ACTIONS_DEFINITIONS_NAMESPACE;
				item.Properties[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION] = currentAction;
				item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_SENDER] = new[] { "spammer@bad.example" };
				item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_RECIPIENT_LIST] = new[] { "1", recipient };
				item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_SUBJECT] = "win";
				item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_MESSAGE_ID] = "<m1@bad.example>";
				item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_BLOCK_REPORT] = "Keyword filter";
				item.Properties[ItemSchema.PROPID_ItemRawDataFile] = "mail1.eml";
				item.Properties[ns + "quarantine/pluginid"] = 7;
				item.Properties[ns + "quarantine/processtime"] = DateTime.Now;
				LastEmailId = Guid.NewGuid().ToString();
				item.Properties[ns + "quarantine/emailid"] = "{" + LastEmailId + "}";
				if (passThrough)
					item.Properties[ItemSchema.PROPID_ItemPassThroughQuarantine] = true;

				PluginFlags flags = PluginFlags.NONE;
				bool result = plugin.ProcessItem(item, new Hashtable(), ref flags);
				actionAfter = Convert.ToInt32(item.Properties[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION]);
				return result;
			}
		}
	}
}

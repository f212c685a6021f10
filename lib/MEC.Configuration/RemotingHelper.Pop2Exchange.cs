using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using FenvoDex;
using MEC.Configuration.Base;

namespace MEC.Configuration
{
	/// <summary>
	/// POP2Exchange: its settings file pop2exchange.xml (passwords kept encrypted, as the installer
	/// migrates them), its service and the dial-up connections it can use.
	/// </summary>
	public partial class RemotingHelper
	{
		private const string Pop2ExchangeFile = "pop2exchange.xml";
		private const string Pop2ExchangeService = "gfipop2exch";
		/// <summary>Key of the settings' password encryption (the installer's migration uses the same).</summary>
		private const string Pop2ExchangeCryptoKey = "<crypto-key>";
		private static readonly TimeSpan ServiceTimeout = TimeSpan.FromSeconds(60);

		public POP2ExchangeObj GetPOP2ExchangeInfo()
		{
			string path = Path.Combine(ConfigDir, Pop2ExchangeFile);
			if (!File.Exists(path))
			{
				Log.Info("GetPOP2ExchangeInfo: {0} not found, default values", path);
				return new POP2ExchangeObj();
			}
			POP2ExchangeObj info;
			using (FileStream fs = File.OpenRead(path))
				info = (POP2ExchangeObj)new XmlSerializer(typeof(POP2ExchangeObj)).Deserialize(fs);
			if (!string.IsNullOrEmpty(info.Dialup.Password))
				info.Dialup.Password = LANDETROCrypto.SimpleDecrypt(Pop2ExchangeCryptoKey, info.Dialup.Password);
			foreach (POP2ExchangeMailbox mailbox in info.POP.Mailboxes)
			{
				if (!string.IsNullOrEmpty(mailbox.Password))
					mailbox.Password = LANDETROCrypto.SimpleDecrypt(Pop2ExchangeCryptoKey, mailbox.Password);
			}
			return info;
		}

		public void SetPOP2ExchangeInfo(POP2ExchangeObj pop2ExchangeInfo, bool isRestartService)
		{
			if (pop2ExchangeInfo == null)
				throw new ArgumentNullException("pop2ExchangeInfo");
			// encrypt a copy: the caller's object keeps its clear passwords
			XmlSerializer serializer = new XmlSerializer(typeof(POP2ExchangeObj));
			POP2ExchangeObj stored;
			using (MemoryStream ms = new MemoryStream())
			{
				serializer.Serialize(ms, pop2ExchangeInfo);
				ms.Position = 0;
				stored = (POP2ExchangeObj)serializer.Deserialize(ms);
			}
			if (!string.IsNullOrEmpty(stored.Dialup.Password))
				stored.Dialup.Password = LANDETROCrypto.SimpleEncrypt(Pop2ExchangeCryptoKey, stored.Dialup.Password);
			foreach (POP2ExchangeMailbox mailbox in stored.POP.Mailboxes)
			{
				if (!string.IsNullOrEmpty(mailbox.Password))
					mailbox.Password = LANDETROCrypto.SimpleEncrypt(Pop2ExchangeCryptoKey, mailbox.Password);
			}
			string path = Path.Combine(ConfigDir, Pop2ExchangeFile);
			lock (_stateLock)
			{
				using (FileStream fs = File.Create(path))
					serializer.Serialize(fs, stored);
			}
			if (isRestartService)
			{
				try
				{
					RestartService(Pop2ExchangeService);
				}
				catch (Exception ex)
				{
					Log.Error("SetPOP2ExchangeInfo: restarting {0}: {1}", Pop2ExchangeService, ex.Message);
				}
			}
		}

		/// <summary>Makes POP2Exchange download now: the service downloads the mailboxes when it starts.</summary>
		public void DownloadPOP()
		{
			RestartService(Pop2ExchangeService);
		}

		/// <summary>The dial-up (RAS) connections of the machine, from the phone books of all users.</summary>
		public List<string> GetDialupList()
		{
			List<string> entries = new List<string>();
			string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			string pbk = Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.Combine(common, "Microsoft"), "Network"), "Connections"), "Pbk"), "rasphone.pbk");
			if (!File.Exists(pbk))
				return entries;
			Regex section = new Regex(@"^\s*\[(.+)\]\s*$");
			foreach (string line in File.ReadAllLines(pbk))
			{
				Match m = section.Match(line);
				if (m.Success && !entries.Contains(m.Groups[1].Value))
					entries.Add(m.Groups[1].Value);
			}
			return entries;
		}

		private static void RestartService(string serviceName)
		{
			using (ServiceController sc = new ServiceController(serviceName))
			{
				if (sc.Status != ServiceControllerStatus.Stopped)
				{
					sc.Stop();
					sc.WaitForStatus(ServiceControllerStatus.Stopped, ServiceTimeout);
				}
				sc.Start();
				sc.WaitForStatus(ServiceControllerStatus.Running, ServiceTimeout);
			}
		}
	}
}

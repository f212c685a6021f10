using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using MEC.Configuration.Base;

namespace MEC.Configuration
{
	/// <summary>
	/// Anti-spam filter settings written and read here: each kept as one XML file in the settings
	/// folder (the same files and format as the other anti-spam members, through LoadSettings/SaveSettings),
	/// plus the DNS server test, the anti-spam log files and the lists drawn from these settings.
	/// </summary>
	public partial class RemotingHelper
	{
		private const string WhitelistFile = "Whitelist.xml";
		private const string NewSendersFile = "NewSenders.xml";
		private const string PhishingFile = "Phishing.xml";
		private const string SpamRazerFile = "SpamRazer.xml";
		private const string PublicFolderScanningFile = "PublicFolderScanning.xml";
		private const string GeneralFile = "General.xml";
		private const string RemoteCommandsFile = "RemoteCommands.xml";
		private const string LoggingFile = "AntiSpamLogging.xml";
		private const string PerimeterSettingsFile = "PerimeterSMTPSettings.xml";
		private const int DnsPort = 53;
		private const int DnsTimeoutMs = 5000;

		#region whitelist, new senders, phishing, SpamRazer

		public WhitelistObj GetWhiteListInfo()
		{
			return LoadSettings<WhitelistObj>(WhitelistFile) ?? new WhitelistObj();
		}

		public void SetWhitelistInfo(WhitelistObj whitelist)
		{
			SaveSettings(WhitelistFile, whitelist);
		}

		public bool GetWhiteListEnabledInfo()
		{
			return GetWhiteListInfo().IsGeneralWhitelistEnabled;
		}

		/// <summary>New senders are told apart by the automatic whitelist, so the filter can be switched on only while that is on.</summary>
		public NewSendersObj GetNewSendersInfo()
		{
			NewSendersObj info = LoadSettings<NewSendersObj>(NewSendersFile) ?? new NewSendersObj();
			info.CanBeEnabled = GetWhiteListInfo().IsAutoWhitelistEnabled;
			return info;
		}

		public void SetNewSendersInfo(NewSendersObj newSender)
		{
			SaveSettings(NewSendersFile, newSender);
		}

		/// <summary>The anti-phishing settings with the licence state of the product.</summary>
		public PhishingObj GetPhishingInfo()
		{
			PhishingObj info = LoadSettings<PhishingObj>(PhishingFile) ?? new PhishingObj();
			info.LicenseStatus = B_LicensingStatus();
			return info;
		}

		public void SetPhishingInfo(PhishingObj phishing)
		{
			SaveSettings(PhishingFile, phishing);
		}

		/// <summary>The SpamRazer settings with the licence state of the product.</summary>
		public SpamRazerObj GetSpamRazerInfo()
		{
			SpamRazerObj info = LoadSettings<SpamRazerObj>(SpamRazerFile) ?? new SpamRazerObj();
			info.LicenseStatus = B_LicensingStatus();
			return info;
		}

		public void SetSpamRazerInfo(SpamRazerObj spamRazer)
		{
			SaveSettings(SpamRazerFile, spamRazer);
		}

		#endregion

		#region filters whose settings are read by other members

		public void SetDirectoryHarvestingInfo(DirectoryHarvestingObj directoryHarvesting)
		{
			SaveSettings(DirectoryHarvestingFile, directoryHarvesting);
		}

		public void SetDNSInfo(DNSServerObj dnsServer)
		{
			SaveSettings(DnsServerFile, dnsServer);
		}

		public void SetGlobalActionsInfo(GenericActionsObj actions)
		{
			SaveSettings(GlobalActionsFile, actions);
		}

		public void SetGreylistInfo(GreylistObj greylist)
		{
			SaveSettings(GreylistFile, greylist);
		}

		public void SetHeaderCheckingInfo(HeaderCheckingObj headerChecking)
		{
			SaveSettings(HeaderCheckingFile, headerChecking);
		}

		public void SetIPDNSBlocklistInfo(IPDNSBlocklistObj ipDNSBlocklist)
		{
			SaveSettings(IPDNSBlocklistFile, ipDNSBlocklist);
		}

		public URIDNSBlocklistObj GetURIDNSBlocklistInfo()
		{
			return LoadSettings<URIDNSBlocklistObj>(URIDNSBlocklistFile) ?? new URIDNSBlocklistObj();
		}

		public void SetURIDNSBlocklistInfo(URIDNSBlocklistObj uriDnsBlocklistObj)
		{
			SaveSettings(URIDNSBlocklistFile, uriDnsBlocklistObj);
		}

		public List<IPDNS> LoadIPDNSBlockList()
		{
			return GetIPDNSBlocklistInfo().IPDNSs.OrderBy(d => d.Priority).ToList();
		}

		public List<URIDNS> LoadURIDNSBlockList()
		{
			return GetURIDNSBlocklistInfo().URIDNSs.OrderBy(d => d.Priority).ToList();
		}

		#endregion

		#region perimeter SMTP servers

		/// <summary>
		/// The perimeter servers (the list AddPerimeterSMTP/DeletePerimeterSMTP keep) with the
		/// receive mode and the filter switch.
		/// </summary>
		public PerimeterSMTPServersObj GetPerimeterSMTPInfo()
		{
			PerimeterSMTPServersObj info = LoadSettings<PerimeterSMTPServersObj>(PerimeterSettingsFile) ?? new PerimeterSMTPServersObj();
			info.PerimeterSMTPServers = LoadPerimeterSMTPList();
			return info;
		}

		public void SetPerimeterSMTPInfo(PerimeterSMTPServersObj perimeterSmtp)
		{
			if (perimeterSmtp == null)
				throw new ArgumentNullException("perimeterSmtp");
			List<PerimeterSmtpServer> servers = new List<PerimeterSmtpServer>();
			foreach (PerimeterSMTPServer server in perimeterSmtp.PerimeterSMTPServers ?? new List<PerimeterSMTPServer>())
			{
				if (string.IsNullOrWhiteSpace(server.Server))
					continue;
				int id = server.Id > 0 && servers.All(s => s.ID != server.Id) ? server.Id : (servers.Count == 0 ? 1 : servers.Max(s => s.ID) + 1);
				servers.Add(new PerimeterSmtpServer { ID = id, IP = server.Server.Trim(), Description = server.Description ?? string.Empty });
			}
			PerimeterSMTPServersObj settings = new PerimeterSMTPServersObj();
			settings.PerimeterSMTPRecieveType = perimeterSmtp.PerimeterSMTPRecieveType;
			settings.IsFilteredByMax = perimeterSmtp.IsFilteredByMax;
			SaveSettings(PerimeterSettingsFile, settings);
			SaveSettings(PerimeterSmtpFile, servers);
		}

		public List<PerimeterSMTPServer> LoadPerimeterSMTPList()
		{
			List<PerimeterSMTPServer> list = new List<PerimeterSMTPServer>();
			foreach (PerimeterSmtpServer server in LoadSettings<List<PerimeterSmtpServer>>(PerimeterSmtpFile) ?? new List<PerimeterSmtpServer>())
				list.Add(new PerimeterSMTPServer { Id = server.ID, Server = server.IP, Description = server.Description });
			return list;
		}

		/// <summary>IP addresses of the perimeter servers: addresses as given, host names resolved.</summary>
		public List<string> LoadIpsFromDomainList()
		{
			List<string> ips = new List<string>();
			foreach (PerimeterSMTPServer server in LoadPerimeterSMTPList())
			{
				IPAddress address;
				if (IPAddress.TryParse(server.Server, out address))
				{
					if (!ips.Contains(address.ToString()))
						ips.Add(address.ToString());
					continue;
				}
				try
				{
					foreach (IPAddress resolved in Dns.GetHostAddresses(server.Server))
						if (!ips.Contains(resolved.ToString()))
							ips.Add(resolved.ToString());
				}
				catch (SocketException ex)
				{
					Log.Error("LoadIpsFromDomainList: {0} - {1}", server.Server, ex.Message);
				}
			}
			return ips;
		}

		#endregion

		#region general anti-spam settings

		public PublicFolderScanningObj GetPublicFolderScanningInfo()
		{
			PublicFolderScanningObj info = LoadSettings<PublicFolderScanningObj>(PublicFolderScanningFile) ?? new PublicFolderScanningObj();
			if (info.PublicFolderIMAP == null)
				info.PublicFolderIMAP = new PublicFolderIMAP();
			if (info.PublicFolderWebDAV == null)
				info.PublicFolderWebDAV = new PublicFolderWebDAV();
			if (info.PublicFolderWebServices == null)
				info.PublicFolderWebServices = new PublicFolderWebServices();
			return info;
		}

		public void SetPublicFolderScanningInfo(PublicFolderScanningObj publicFolderScanning)
		{
			SaveSettings(PublicFolderScanningFile, publicFolderScanning);
		}

		public GeneralObj GetGeneralInfo()
		{
			return LoadSettings<GeneralObj>(GeneralFile) ?? new GeneralObj();
		}

		public void SetGeneralInfo(GeneralObj general)
		{
			SaveSettings(GeneralFile, general);
		}

		public RemoteCommandsObj GetRemoteCommandsInfo()
		{
			return LoadSettings<RemoteCommandsObj>(RemoteCommandsFile) ?? new RemoteCommandsObj();
		}

		public void SetRemoteCommandsInfo(RemoteCommandsObj remoteCommands)
		{
			SaveSettings(RemoteCommandsFile, remoteCommands);
		}

		public AntiSpamLoggingObj GetLoggingInfo()
		{
			return LoadSettings<AntiSpamLoggingObj>(LoggingFile) ?? new AntiSpamLoggingObj();
		}

		public void SetLoggingInfo(AntiSpamLoggingObj logging)
		{
			SaveSettings(LoggingFile, logging);
		}

		/// <summary>Full paths of the log files in the product's Logs folder (where CreateNewLogFile makes them).</summary>
		public string[] GetLogsListing()
		{
			string folder = Path.Combine(ProductPath, "Logs");
			if (!Directory.Exists(folder))
				return new string[0];
			string[] files = Directory.GetFiles(folder);
			Array.Sort(files, StringComparer.OrdinalIgnoreCase);
			return files;
		}

		#endregion

		#region DNS server test

		/// <summary>
		/// Asks a DNS server (the given one, or the first of this machine's DNS servers when
		/// isDefaultDns) for the root name servers; true when it answers the question.
		/// </summary>
		public bool IsDNSTestSuccessful(string dnsAddress, bool isDefaultDns)
		{
			IPAddress server = null;
			if (isDefaultDns)
			{
				foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
				{
					if (nic.OperationalStatus != OperationalStatus.Up)
						continue;
					server = nic.GetIPProperties().DnsAddresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
					if (server != null)
						break;
				}
			}
			else if (!string.IsNullOrWhiteSpace(dnsAddress) && !IPAddress.TryParse(dnsAddress.Trim(), out server))
			{
				try
				{
					server = Dns.GetHostAddresses(dnsAddress.Trim()).FirstOrDefault();
				}
				catch (SocketException)
				{
					server = null;
				}
			}
			if (server == null)
			{
				Log.Info("IsDNSTestSuccessful: no DNS server to test ({0})", dnsAddress);
				return false;
			}
			return QueryRootServers(server);
		}

		private static bool QueryRootServers(IPAddress server)
		{
			ushort id = (ushort)new Random().Next(1, ushort.MaxValue);
			// header: id, flags (recursion desired), 1 question; question: root name, type NS (2), class IN (1)
			byte[] query = { (byte)(id >> 8), (byte)id, 0x01, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x02, 0x00, 0x01 };
			try
			{
				using (UdpClient udp = new UdpClient(server.AddressFamily))
				{
					udp.Client.ReceiveTimeout = DnsTimeoutMs;
					IPEndPoint endPoint = new IPEndPoint(server, DnsPort);
					udp.Send(query, query.Length, endPoint);
					IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
					byte[] answer = udp.Receive(ref from);
					// a response to this query that resolved it (no error) or found no such name
					int rcode = answer.Length >= 12 ? answer[3] & 0x0F : -1;
					bool ok = answer.Length >= 12 && answer[0] == query[0] && answer[1] == query[1]
						&& (answer[2] & 0x80) != 0 && (rcode == 0 || rcode == 3);
					Log.Info("IsDNSTestSuccessful: {0} answered, {1}", server, ok ? "no error" : "error");
					return ok;
				}
			}
			catch (SocketException ex)
			{
				Log.Info("IsDNSTestSuccessful: {0} - {1}", server, ex.Message);
				return false;
			}
		}

		#endregion
	}
}

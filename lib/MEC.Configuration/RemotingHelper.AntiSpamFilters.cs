using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MailEssentials.Configuration;
using MailEssentials.Configuration.Sections;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;

namespace MEC.Configuration
{
	/// <summary>
	/// Anti-spam filter settings (blocklist, Bayesian analysis, directory harvesting, DNS server,
	/// global actions, greylist, header checking, sender policy, DNS blocklists, spam keywords, spam
	/// digest, filter priority): each kept as one XML file in the settings folder, named after the
	/// filter, and read back by the Get…Info members. The keyword conditions that the imports write
	/// are those of MailEssentials.Configuration.
	/// </summary>
	public partial class RemotingHelper
	{
		private const string BlocklistFile = "Blocklist.xml";
		private const string BayesianFile = "Bayesian.xml";
		private const string DirectoryHarvestingFile = "DirectoryHarvesting.xml";
		private const string DnsServerFile = "DNSServer.xml";
		private const string GlobalActionsFile = "GlobalActions.xml";
		private const string GreylistFile = "Greylist.xml";
		private const string HeaderCheckingFile = "HeaderChecking.xml";
		private const string SenderPolicyFile = "SenderPolicy.xml";
		private const string IPDNSBlocklistFile = "IPDNSBlocklist.xml";
		private const string URIDNSBlocklistFile = "URIDNSBlocklist.xml";
		private const string PerimeterSmtpFile = "PerimeterSMTP.xml";
		private const string SpamContentCheckingFile = "SpamContentChecking.xml";
		private const string SpamDigestFile = "SpamDigest.xml";
		private const string FilterPriorityFile = "FilterPriority.xml";

		public BlocklistObj GetBlocklistInfo()
		{
			return LoadSettings<BlocklistObj>(BlocklistFile) ?? new BlocklistObj();
		}

		public void SetBlocklistInfo(BlocklistObj blocklist)
		{
			SaveSettings(BlocklistFile, blocklist);
		}

		public BayesianAnalysisObj GetBayesianInfo()
		{
			return LoadSettings<BayesianAnalysisObj>(BayesianFile) ?? new BayesianAnalysisObj();
		}

		public void SetBayesianInfo(BayesianAnalysisObj bayesian)
		{
			SaveSettings(BayesianFile, bayesian);
		}

		public DirectoryHarvestingObj GetDirectoryHarvestingInfo()
		{
			DirectoryHarvestingObj info = LoadSettings<DirectoryHarvestingObj>(DirectoryHarvestingFile) ?? new DirectoryHarvestingObj();
			if (info.AvailableVersion == null || info.AvailableVersion.Count == 0)
				info.AvailableVersion = new List<int> { 2, 3 };
			return info;
		}

		public DNSServerObj GetDNSInfo()
		{
			return LoadSettings<DNSServerObj>(DnsServerFile) ?? new DNSServerObj { DNSType = DNSType.Default, SpecifiedDNS = string.Empty };
		}

		public GenericActionsObj GetGlobalActionsInfo()
		{
			return LoadSettings<GenericActionsObj>(GlobalActionsFile) ?? new GenericActionsObj();
		}

		public GreylistObj GetGreylistInfo()
		{
			return LoadSettings<GreylistObj>(GreylistFile) ?? new GreylistObj();
		}

		public HeaderCheckingObj GetHeaderCheckingInfo()
		{
			return LoadSettings<HeaderCheckingObj>(HeaderCheckingFile) ?? new HeaderCheckingObj();
		}

		#region sender policy

		public SenderPolicyFrameworkObj GetSenderPolicyInfo()
		{
			return LoadSettings<SenderPolicyFrameworkObj>(SenderPolicyFile)
				?? new SenderPolicyFrameworkObj { SenderPolicyBlockLevel = SenderPolicyBlockLevel.DEFAULT };
		}

		/// <summary>Stores the sender policy; new exceptions (Id 0) get the next free id of their list.</summary>
		public void SetSenderPolicyInfo(SenderPolicyFrameworkObj senderPolicy)
		{
			if (senderPolicy == null)
				throw new ArgumentNullException("senderPolicy");
			NumberExceptions(senderPolicy.IPExceptions);
			NumberExceptions(senderPolicy.EmailExceptions);
			SaveSettings(SenderPolicyFile, senderPolicy);
		}

		private static void NumberExceptions(List<SenderPolicyExceptionObj> list)
		{
			if (list == null)
				return;
			int maxId = list.Count == 0 ? 0 : list.Max(e => e.Id);
			foreach (SenderPolicyExceptionObj item in list)
			{
				if (item.Id <= 0)
					item.Id = ++maxId;
			}
		}

		public List<SenderPolicyExceptionObj> LoadSenderPolicyIPExceptionList()
		{
			return GetSenderPolicyInfo().IPExceptions ?? new List<SenderPolicyExceptionObj>();
		}

		public List<SenderPolicyExceptionObj> LoadSenderPolicyEmailExceptionList()
		{
			return GetSenderPolicyInfo().EmailExceptions ?? new List<SenderPolicyExceptionObj>();
		}

		#endregion

		#region DNS blocklists and perimeter servers

		public IPDNSBlocklistObj GetIPDNSBlocklistInfo()
		{
			return LoadSettings<IPDNSBlocklistObj>(IPDNSBlocklistFile) ?? new IPDNSBlocklistObj();
		}

		/// <summary>Removes the IP DNS blocklist server with the given id; the others keep their order.</summary>
		public void DeleteIPDNS(int id)
		{
			IPDNSBlocklistObj info = GetIPDNSBlocklistInfo();
			if (info.IPDNSs.RemoveAll(d => d.Id == id) == 0)
			{
				Log.Info("DeleteIPDNS: no server {0}", id);
				return;
			}
			Renumber(info.IPDNSs.Cast<DNS>());
			SaveSettings(IPDNSBlocklistFile, info);
		}

		/// <summary>Removes the URI DNS blocklist server with the given id; the others keep their order.</summary>
		public void DeleteURIDNS(int id)
		{
			URIDNSBlocklistObj info = LoadSettings<URIDNSBlocklistObj>(URIDNSBlocklistFile) ?? new URIDNSBlocklistObj();
			if (info.URIDNSs.RemoveAll(d => d.Id == id) == 0)
			{
				Log.Info("DeleteURIDNS: no server {0}", id);
				return;
			}
			Renumber(info.URIDNSs.Cast<DNS>());
			SaveSettings(URIDNSBlocklistFile, info);
		}

		/// <summary>Gives the remaining servers the priorities 1..n in their present order.</summary>
		private static void Renumber(IEnumerable<DNS> servers)
		{
			int priority = 0;
			foreach (DNS dns in servers.OrderBy(d => d.Priority).ToList())
				dns.Priority = ++priority;
		}

		/// <summary>Adds a perimeter SMTP server (IP address or host name) unless it is listed already.</summary>
		public void AddPerimeterSMTP(string server, string description)
		{
			if (string.IsNullOrWhiteSpace(server))
				throw new ArgumentException("The server must be given", "server");
			List<PerimeterSmtpServer> servers = LoadSettings<List<PerimeterSmtpServer>>(PerimeterSmtpFile) ?? new List<PerimeterSmtpServer>();
			server = server.Trim();
			if (servers.Any(s => string.Equals(s.IP, server, StringComparison.OrdinalIgnoreCase)))
				return;
			int id = servers.Count == 0 ? 1 : servers.Max(s => s.ID) + 1;
			servers.Add(new PerimeterSmtpServer { ID = id, IP = server, Description = description ?? string.Empty });
			SaveSettings(PerimeterSmtpFile, servers);
		}

		/// <summary>Removes the perimeter SMTP server with the id, or (id below 1) with the given address.</summary>
		public void DeletePerimeterSMTP(int id, string server)
		{
			List<PerimeterSmtpServer> servers = LoadSettings<List<PerimeterSmtpServer>>(PerimeterSmtpFile);
			if (servers == null)
				return;
			int removed = servers.RemoveAll(s => id > 0 ? s.ID == id : string.Equals(s.IP, server, StringComparison.OrdinalIgnoreCase));
			if (removed > 0)
				SaveSettings(PerimeterSmtpFile, servers);
		}

		#endregion

		#region spam keywords

		public SpamContentCheckingObj GetSpamContentCheckingInfo()
		{
			return LoadSettings<SpamContentCheckingObj>(SpamContentCheckingFile) ?? new SpamContentCheckingObj();
		}

		public void SetSpamContentCheckingInfo(SpamContentCheckingObj sccInfo)
		{
			SaveSettings(SpamContentCheckingFile, sccInfo);
		}

		/// <summary>
		/// The spam keyword conditions of the "body" or "subject" list as the anti-spam
		/// configuration holds them (imports write there), each one selected.
		/// </summary>
		public List<SpamContentCheckingConditionObj> GetSpamContentConditions(string category)
		{
			bool body = "body".Equals(category, StringComparison.OrdinalIgnoreCase);
			if (!body && !"subject".Equals(category, StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("Unknown keyword list: " + category, "category");
			List<SpamContentCheckingConditionObj> result = new List<SpamContentCheckingConditionObj>();
			using (IConfiguration cfg = OpenConfiguration())
			{
				SpamKeyCheckSettings settings = cfg.SpamKeywordChecking;
				foreach (KeyCheckCondition condition in body ? settings.BodyConditions : settings.SubjectConditions)
					result.Add(new SpamContentCheckingConditionObj(true, condition.ToString()));
			}
			return result;
		}

		#endregion

		public SpamDigestObj GetSpamDigestInfo()
		{
			return LoadSettings<SpamDigestObj>(SpamDigestFile) ?? new SpamDigestObj();
		}

		public void SetSpamDigestInfo(SpamDigestObj spamDigestInfo)
		{
			SaveSettings(SpamDigestFile, spamDigestInfo);
		}

		#region filter priority

		/// <summary>The anti-spam filters in their order; filters not stored yet come with their default place.</summary>
		public FilterPriorityObj GetFilterPriorityInfo()
		{
			FilterPriorityObj info = LoadSettings<FilterPriorityObj>(FilterPriorityFile) ?? new FilterPriorityObj();
			FilterPriorityObj all = new FilterPriorityObj();
			foreach (FilterTypeEnum type in Enum.GetValues(typeof(FilterTypeEnum)))
				all.Filters.Add(new FilterObj { Id = (int)type, Name = type.ToString() });
			foreach (FilterObj def in all.DefaultFilters)
			{
				if (!info.Filters.Any(f => f.Id == def.Id))
					info.Filters.Add(def);
			}
			info.Filters.Sort(FilterPriorityObj.CompareFiltersByPriority);
			return info;
		}

		public void SetFilterPriorityInfo(FilterPriorityObj filterPriority)
		{
			if (filterPriority == null)
				throw new ArgumentNullException("filterPriority");
			SaveSettings(FilterPriorityFile, filterPriority);
		}

		#endregion

		/// <summary>The e-mail exploits switched off in the exploit engine's rule (Rule://emailexploit/default, DISABLEDEXPLOITLIST).</summary>
		public ArrayList GetEmailExploits()
		{
			ArrayList list = new ArrayList();
			ConfigurationService rules = Rules;
			IRule rule = rules.Read(RULETYPES.URLPREFIX + RULETYPES.EMAILEXPLOIT + RULETYPES.SEP + RULEID.EMAILEXPLOIT);
			try
			{
				IRuleValueList values = rule.GetValueEx(EMAILEXPLOIT.DISABLEDEXPLOITLIST);
				for (int i = 0; i < values.Count; i++)
					list.Add(values.GetValue(EMAILEXPLOIT.DISABLEDEXPLOITLIST_DISABLEDEXPLOITLIST, i));
			}
			finally
			{
				rule.Close();
			}
			return list;
		}
	}
}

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
		private const string B_BlocklistFile = "Blocklist.xml";
		private const string B_BayesianFile = "Bayesian.xml";
		private const string B_DirectoryHarvestingFile = "DirectoryHarvesting.xml";
		private const string B_DnsServerFile = "DNSServer.xml";
		private const string B_GlobalActionsFile = "GlobalActions.xml";
		private const string B_GreylistFile = "Greylist.xml";
		private const string B_HeaderCheckingFile = "HeaderChecking.xml";
		private const string B_SenderPolicyFile = "SenderPolicy.xml";
		private const string B_IPDNSBlocklistFile = "IPDNSBlocklist.xml";
		private const string B_URIDNSBlocklistFile = "URIDNSBlocklist.xml";
		private const string B_PerimeterSmtpFile = "PerimeterSMTP.xml";
		private const string B_SpamContentCheckingFile = "SpamContentChecking.xml";
		private const string B_SpamDigestFile = "SpamDigest.xml";
		private const string B_FilterPriorityFile = "FilterPriority.xml";

		public BlocklistObj GetBlocklistInfo()
		{
			return LoadSettings<BlocklistObj>(B_BlocklistFile) ?? new BlocklistObj();
		}

		public void SetBlocklistInfo(BlocklistObj blocklist)
		{
			SaveSettings(B_BlocklistFile, blocklist);
		}

		public BayesianAnalysisObj GetBayesianInfo()
		{
			return LoadSettings<BayesianAnalysisObj>(B_BayesianFile) ?? new BayesianAnalysisObj();
		}

		public void SetBayesianInfo(BayesianAnalysisObj bayesian)
		{
			SaveSettings(B_BayesianFile, bayesian);
		}

		public DirectoryHarvestingObj GetDirectoryHarvestingInfo()
		{
			DirectoryHarvestingObj info = LoadSettings<DirectoryHarvestingObj>(B_DirectoryHarvestingFile) ?? new DirectoryHarvestingObj();
			if (info.AvailableVersion == null || info.AvailableVersion.Count == 0)
				info.AvailableVersion = new List<int> { 2, 3 };
			return info;
		}

		public DNSServerObj GetDNSInfo()
		{
			return LoadSettings<DNSServerObj>(B_DnsServerFile) ?? new DNSServerObj { DNSType = DNSType.Default, SpecifiedDNS = string.Empty };
		}

		public GenericActionsObj GetGlobalActionsInfo()
		{
			return LoadSettings<GenericActionsObj>(B_GlobalActionsFile) ?? new GenericActionsObj();
		}

		public GreylistObj GetGreylistInfo()
		{
			return LoadSettings<GreylistObj>(B_GreylistFile) ?? new GreylistObj();
		}

		public HeaderCheckingObj GetHeaderCheckingInfo()
		{
			return LoadSettings<HeaderCheckingObj>(B_HeaderCheckingFile) ?? new HeaderCheckingObj();
		}

		#region sender policy

		public SenderPolicyFrameworkObj GetSenderPolicyInfo()
		{
			return LoadSettings<SenderPolicyFrameworkObj>(B_SenderPolicyFile)
				?? new SenderPolicyFrameworkObj { SenderPolicyBlockLevel = SenderPolicyBlockLevel.DEFAULT };
		}

		/// <summary>Stores the sender policy; new exceptions (Id 0) get the next free id of their list.</summary>
		public void SetSenderPolicyInfo(SenderPolicyFrameworkObj senderPolicy)
		{
			if (senderPolicy == null)
				throw new ArgumentNullException("senderPolicy");
			B_NumberExceptions(senderPolicy.IPExceptions);
			B_NumberExceptions(senderPolicy.EmailExceptions);
			SaveSettings(B_SenderPolicyFile, senderPolicy);
		}

		private static void B_NumberExceptions(List<SenderPolicyExceptionObj> list)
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
			return LoadSettings<IPDNSBlocklistObj>(B_IPDNSBlocklistFile) ?? new IPDNSBlocklistObj();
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
			B_Renumber(info.IPDNSs.Cast<DNS>());
			SaveSettings(B_IPDNSBlocklistFile, info);
		}

		/// <summary>Removes the URI DNS blocklist server with the given id; the others keep their order.</summary>
		public void DeleteURIDNS(int id)
		{
			URIDNSBlocklistObj info = LoadSettings<URIDNSBlocklistObj>(B_URIDNSBlocklistFile) ?? new URIDNSBlocklistObj();
			if (info.URIDNSs.RemoveAll(d => d.Id == id) == 0)
			{
				Log.Info("DeleteURIDNS: no server {0}", id);
				return;
			}
			B_Renumber(info.URIDNSs.Cast<DNS>());
			SaveSettings(B_URIDNSBlocklistFile, info);
		}

		/// <summary>Gives the remaining servers the priorities 1..n in their present order.</summary>
		private static void B_Renumber(IEnumerable<DNS> servers)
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
			List<PerimeterSmtpServer> servers = LoadSettings<List<PerimeterSmtpServer>>(B_PerimeterSmtpFile) ?? new List<PerimeterSmtpServer>();
			server = server.Trim();
			if (servers.Any(s => string.Equals(s.IP, server, StringComparison.OrdinalIgnoreCase)))
				return;
			int id = servers.Count == 0 ? 1 : servers.Max(s => s.ID) + 1;
			servers.Add(new PerimeterSmtpServer { ID = id, IP = server, Description = description ?? string.Empty });
			SaveSettings(B_PerimeterSmtpFile, servers);
		}

		/// <summary>Removes the perimeter SMTP server with the id, or (id below 1) with the given address.</summary>
		public void DeletePerimeterSMTP(int id, string server)
		{
			List<PerimeterSmtpServer> servers = LoadSettings<List<PerimeterSmtpServer>>(B_PerimeterSmtpFile);
			if (servers == null)
				return;
			int removed = servers.RemoveAll(s => id > 0 ? s.ID == id : string.Equals(s.IP, server, StringComparison.OrdinalIgnoreCase));
			if (removed > 0)
				SaveSettings(B_PerimeterSmtpFile, servers);
		}

		#endregion

		#region spam keywords

		public SpamContentCheckingObj GetSpamContentCheckingInfo()
		{
			return LoadSettings<SpamContentCheckingObj>(B_SpamContentCheckingFile) ?? new SpamContentCheckingObj();
		}

		public void SetSpamContentCheckingInfo(SpamContentCheckingObj sccInfo)
		{
			SaveSettings(B_SpamContentCheckingFile, sccInfo);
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
			using (IConfiguration cfg = D_OpenConfiguration())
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
			return LoadSettings<SpamDigestObj>(B_SpamDigestFile) ?? new SpamDigestObj();
		}

		public void SetSpamDigestInfo(SpamDigestObj spamDigestInfo)
		{
			SaveSettings(B_SpamDigestFile, spamDigestInfo);
		}

		#region filter priority

		/// <summary>The anti-spam filters in their order; filters not stored yet come with their default place.</summary>
		public FilterPriorityObj GetFilterPriorityInfo()
		{
			FilterPriorityObj info = LoadSettings<FilterPriorityObj>(B_FilterPriorityFile) ?? new FilterPriorityObj();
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
			SaveSettings(B_FilterPriorityFile, filterPriority);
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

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

		private static readonly object B_lock = new object();

		#region settings files

		/// <summary>Reads a settings object kept as XML in the settings folder; null when there is none.</summary>
		private static T B_Load<T>(string fileName) where T : class
		{
			string path = Path.Combine(ConfigDir, fileName);
			lock (B_lock)
			{
				if (!File.Exists(path))
					return null;
				using (FileStream fs = File.OpenRead(path))
					return (T)B_Serializer(typeof(T)).ReadObject(fs);
			}
		}

		/// <summary>Writes a settings object as XML into the settings folder.</summary>
		private static void B_Save<T>(string fileName, T value) where T : class
		{
			if (value == null)
				throw new ArgumentNullException("value");
			string path = Path.Combine(ConfigDir, fileName);
			lock (B_lock)
			{
				string tmp = path + ".tmp";
				using (FileStream fs = File.Create(tmp))
					B_Serializer(typeof(T)).WriteObject(fs, value);
				if (File.Exists(path))
					File.Delete(path);
				File.Move(tmp, path);
			}
		}

		/// <summary>
		/// Serializer of the settings files. Enum values are written as numbers: the settings
		/// objects start with enum fields at 0 where their enums begin at 1.
		/// </summary>
		private static DataContractSerializer B_Serializer(Type type)
		{
			return new DataContractSerializer(type, null, int.MaxValue, false, false, new B_EnumAsNumber());
		}

		private sealed class B_EnumAsNumber : IDataContractSurrogate
		{
			public Type GetDataContractType(Type type)
			{
				return type.IsEnum ? Enum.GetUnderlyingType(type) : type;
			}

			public object GetObjectToSerialize(object obj, Type targetType)
			{
				return obj is Enum ? Convert.ChangeType(obj, Enum.GetUnderlyingType(obj.GetType())) : obj;
			}

			public object GetDeserializedObject(object obj, Type targetType)
			{
				return targetType.IsEnum && obj != null && !(obj is Enum) ? Enum.ToObject(targetType, obj) : obj;
			}

			public object GetCustomDataToExport(System.Reflection.MemberInfo memberInfo, Type dataContractType) { return null; }
			public object GetCustomDataToExport(Type clrType, Type dataContractType) { return null; }
			public void GetKnownCustomDataTypes(System.Collections.ObjectModel.Collection<Type> customDataTypes) { }
			public Type GetReferencedTypeOnImport(string typeName, string typeNamespace, object customData) { return null; }
			public System.CodeDom.CodeTypeDeclaration ProcessImportedType(System.CodeDom.CodeTypeDeclaration typeDeclaration, System.CodeDom.CodeCompileUnit compileUnit) { return typeDeclaration; }
		}

		/// <summary>The product's configuration (anti-spam and malware settings databases of the suite folder).</summary>
		private static IConfiguration B_OpenConfiguration()
		{
			return ConfigurationFactory.Open(System.Configuration.ConfigurationManager.AppSettings["SuitePath"] ?? ProductPath);
		}

		#endregion

		public BlocklistObj GetBlocklistInfo()
		{
			return B_Load<BlocklistObj>(B_BlocklistFile) ?? new BlocklistObj();
		}

		public void SetBlocklistInfo(BlocklistObj blocklist)
		{
			B_Save(B_BlocklistFile, blocklist);
		}

		public BayesianAnalysisObj GetBayesianInfo()
		{
			return B_Load<BayesianAnalysisObj>(B_BayesianFile) ?? new BayesianAnalysisObj();
		}

		public void SetBayesianInfo(BayesianAnalysisObj bayesian)
		{
			B_Save(B_BayesianFile, bayesian);
		}

		public DirectoryHarvestingObj GetDirectoryHarvestingInfo()
		{
			DirectoryHarvestingObj info = B_Load<DirectoryHarvestingObj>(B_DirectoryHarvestingFile) ?? new DirectoryHarvestingObj();
			if (info.AvailableVersion == null || info.AvailableVersion.Count == 0)
				info.AvailableVersion = new List<int> { 2, 3 };
			return info;
		}

		public DNSServerObj GetDNSInfo()
		{
			return B_Load<DNSServerObj>(B_DnsServerFile) ?? new DNSServerObj { DNSType = DNSType.Default, SpecifiedDNS = string.Empty };
		}

		public GenericActionsObj GetGlobalActionsInfo()
		{
			return B_Load<GenericActionsObj>(B_GlobalActionsFile) ?? new GenericActionsObj();
		}

		public GreylistObj GetGreylistInfo()
		{
			return B_Load<GreylistObj>(B_GreylistFile) ?? new GreylistObj();
		}

		public HeaderCheckingObj GetHeaderCheckingInfo()
		{
			return B_Load<HeaderCheckingObj>(B_HeaderCheckingFile) ?? new HeaderCheckingObj();
		}

		#region sender policy

		public SenderPolicyFrameworkObj GetSenderPolicyInfo()
		{
			return B_Load<SenderPolicyFrameworkObj>(B_SenderPolicyFile)
				?? new SenderPolicyFrameworkObj { SenderPolicyBlockLevel = SenderPolicyBlockLevel.DEFAULT };
		}

		/// <summary>Stores the sender policy; new exceptions (Id 0) get the next free id of their list.</summary>
		public void SetSenderPolicyInfo(SenderPolicyFrameworkObj senderPolicy)
		{
			if (senderPolicy == null)
				throw new ArgumentNullException("senderPolicy");
			B_NumberExceptions(senderPolicy.IPExceptions);
			B_NumberExceptions(senderPolicy.EmailExceptions);
			B_Save(B_SenderPolicyFile, senderPolicy);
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
			return B_Load<IPDNSBlocklistObj>(B_IPDNSBlocklistFile) ?? new IPDNSBlocklistObj();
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
			B_Save(B_IPDNSBlocklistFile, info);
		}

		/// <summary>Removes the URI DNS blocklist server with the given id; the others keep their order.</summary>
		public void DeleteURIDNS(int id)
		{
			URIDNSBlocklistObj info = B_Load<URIDNSBlocklistObj>(B_URIDNSBlocklistFile) ?? new URIDNSBlocklistObj();
			if (info.URIDNSs.RemoveAll(d => d.Id == id) == 0)
			{
				Log.Info("DeleteURIDNS: no server {0}", id);
				return;
			}
			B_Renumber(info.URIDNSs.Cast<DNS>());
			B_Save(B_URIDNSBlocklistFile, info);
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
			List<PerimeterSmtpServer> servers = B_Load<List<PerimeterSmtpServer>>(B_PerimeterSmtpFile) ?? new List<PerimeterSmtpServer>();
			server = server.Trim();
			if (servers.Any(s => string.Equals(s.IP, server, StringComparison.OrdinalIgnoreCase)))
				return;
			int id = servers.Count == 0 ? 1 : servers.Max(s => s.ID) + 1;
			servers.Add(new PerimeterSmtpServer { ID = id, IP = server, Description = description ?? string.Empty });
			B_Save(B_PerimeterSmtpFile, servers);
		}

		/// <summary>Removes the perimeter SMTP server with the id, or (id below 1) with the given address.</summary>
		public void DeletePerimeterSMTP(int id, string server)
		{
			List<PerimeterSmtpServer> servers = B_Load<List<PerimeterSmtpServer>>(B_PerimeterSmtpFile);
			if (servers == null)
				return;
			int removed = servers.RemoveAll(s => id > 0 ? s.ID == id : string.Equals(s.IP, server, StringComparison.OrdinalIgnoreCase));
			if (removed > 0)
				B_Save(B_PerimeterSmtpFile, servers);
		}

		#endregion

		#region spam keywords

		public SpamContentCheckingObj GetSpamContentCheckingInfo()
		{
			return B_Load<SpamContentCheckingObj>(B_SpamContentCheckingFile) ?? new SpamContentCheckingObj();
		}

		public void SetSpamContentCheckingInfo(SpamContentCheckingObj sccInfo)
		{
			B_Save(B_SpamContentCheckingFile, sccInfo);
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
			using (IConfiguration cfg = B_OpenConfiguration())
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
			return B_Load<SpamDigestObj>(B_SpamDigestFile) ?? new SpamDigestObj();
		}

		public void SetSpamDigestInfo(SpamDigestObj spamDigestInfo)
		{
			B_Save(B_SpamDigestFile, spamDigestInfo);
		}

		#region filter priority

		/// <summary>The anti-spam filters in their order; filters not stored yet come with their default place.</summary>
		public FilterPriorityObj GetFilterPriorityInfo()
		{
			FilterPriorityObj info = B_Load<FilterPriorityObj>(B_FilterPriorityFile) ?? new FilterPriorityObj();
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
			B_Save(B_FilterPriorityFile, filterPriority);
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

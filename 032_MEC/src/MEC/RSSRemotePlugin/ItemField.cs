using System;
using MEC.Configuration.Base;
using strings = RSSRemotePlugin.strings;

namespace MEC.RSSRemotePlugin
{
	/// <summary>
	/// One quarantined e-mail as shown in a feed: a malware item (filled field by field from the
	/// quarantine store's snapshot) or a spam item (from the spam quarantine's record).
	/// </summary>
	public class ItemField
	{
		public string ItemId = "";
		public string ShortId = "";
		public DateTime ItemDate;
		public string ItemSubject = "";
		public string ItemSender = "";
		public string ItemRecipient = "";
		public string ItemPlugin = "";
		public string TopReason = "";
		private bool _spam;

		public ItemField()
		{
		}

		public ItemField(string id, DateTime? received, string threatreport, string subject, string sender, int? module, string recipients, string shortId)
		{
			_spam = true;
			ItemId = id;
			ItemDate = received ?? new DateTime(1, 1, 1);
			TopReason = threatreport ?? "";
			ItemSubject = subject;
			ItemSender = sender ?? "";
			ItemRecipient = recipients ?? "";
			ItemPlugin = module.HasValue ? GetSpamPluginName(module.Value) : "";
			ShortId = shortId;
		}

		/// <summary>
		/// Query of the item's page in the web console (Pages/Default.aspx): spam items open by
		/// emailID, malware items by shortID and longID.
		/// </summary>
		public string GetUrl
		{
			get
			{
				if (_spam)
					return "emailID=" + ItemId;
				return "shortID=" + ShortId + "&amp;longID=" + ItemId;
			}
		}

		private static string GetSpamPluginName(int module)
		{
			switch ((ReportingAntispamPluginId)module)
			{
				case ReportingAntispamPluginId.Blacklist: return strings.PlugEB;
				case ReportingAntispamPluginId.KeywordChecking: return strings.PlugSKC;
				case ReportingAntispamPluginId.Bayesian: return strings.PlugBA;
				case ReportingAntispamPluginId.Dnsbl: return strings.PlugIpDnsBloc;
				case ReportingAntispamPluginId.Spf: return strings.PlugSPF;
				case ReportingAntispamPluginId.DirectoryHarvesting: return strings.PlugDH;
				case ReportingAntispamPluginId.Surbl: return strings.PlugUriDnsBlock;
				case ReportingAntispamPluginId.NewSenders: return strings.PlugNS;
				case ReportingAntispamPluginId.Purbl: return strings.PlugPhiUrlBlock;
				case ReportingAntispamPluginId.Spamrazer: return strings.PlugSpamRazer;
				case ReportingAntispamPluginId.PersonalBlocklist: return strings.PlugPersonalBlocklist;
				case ReportingAntispamPluginId.LanguageDetection: return strings.PlugLD;
			}
			return ((ReportingAntispamPluginId)module).ToString();
		}
	}
}

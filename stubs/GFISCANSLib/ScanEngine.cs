// Stand-in for the product's native scan engine (ScanEngineClass, a host of its own): the engine
// itself (anti-virus, anti-spam and content rules) is not rebuilt. What it really does here: it
// reads the item's properties (the persisted property bag) and the raw message, and looks for the
// EICAR anti-virus test string (in the raw data and in each decoded MIME part). An infected message
// is handed into the product's quarantine queue through the MiddleMan Tx stand-in (queue
// midlayerqueue in the MiddleQueue folder: app setting MalwareMiddleQueuePath, else <folder above
// this assembly>/MiddleQueue), where the QAS coordinator takes it: the raw file is written beside
// the queue, and the item carries the agent's properties (its subject, else the raw data's Subject header), a threat report naming the virus scanning
// rule (Rule://virusscan/virusscan), on the MIME part that carries the virus (else on the item), and the quarantine action; the result flags say Quarantine
// (0x10); the SMTP receive agent's item source (sourceid 5) gets the block verdict (0x100) instead and
// nothing is quarantined; for the information-store scan (item source 4) it writes a security notice over the raw
// data, which the scan attaches in place of the part. A clean message, or an item with no raw data (an SMTP command, before the message
// arrives), gets no flags and is not queued. Each message with raw data from a transport agent (not the store scan's item
// source 4) also goes into the reporting activity's queue landetromereportq (same folder) as a report entry: the agent's
// unique e-mail id (else a new one), message id (else the header), sender and recipients (addrto), the Subject header, the
// size of the raw data, the scan time, the scan direction (from the local domains of the configuration under SuitePath, else
// the folder above this assembly: inbound from outside; from a local sender internal, outbound or mixed by its recipients),
// and for an infected one the threat report. Each scanned message is counted (Processed, and Quarantined when queued) in
// logs/counters.txt of that folder, which the monitor interface (vsmonint) reads, and gets a line (date, time, what was done,
// sender, recipients, subject) in logs/monitor.log, the realtime monitor's log.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Text.RegularExpressions;
using LANDETRO.ML.MiddleMan;
using MailEssentials.Configuration;
using MEC;
using MEC.Configuration.Base;

namespace GFISCANSLib
{
	public class ScanEngineClass : IScanEngine
	{
		public const uint FlagQuarantine = 0x10;
		/// <summary>The SMTP-level block verdict (service denied) that the SMTP receive agent acts on.</summary>
		public const uint FlagBlock = 0x100;
		const string Eicar = @"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";
		static uint nextContext;
		readonly Dictionary<uint, object> contexts = new Dictionary<uint, object>();

		/// <summary>Starts a context for the item source the bag names (sourceid).</summary>
		public void Init(IPropertyBag pBag, ref uint pContext)
		{
			object source = null;
			try { pBag.Read(ItemSchema.PROPID_ItemSourceId, ref source, null); } catch (COMException) { }
			lock (contexts)
			{
				pContext = ++nextContext;
				contexts[pContext] = source;
			}
		}

		public void Uninit(IPropertyBag pBag, uint ulContext)
		{
			lock (contexts)
				contexts.Remove(ulContext);
		}

		public void Scan(IStream pProperties, IStream pRawData, uint ulContext, ref uint pFlags)
		{
			lock (contexts)
				if (!contexts.ContainsKey(ulContext))
					throw new COMException("The scan context is not initialized", unchecked((int)0x8000FFFF));
			PropertyHolder props = new PropertyHolder();
			props.Load(pProperties);
			byte[] raw;
			using (MemoryStream ms = new MemoryStream())
			{
				new IStreamReader(pRawData).CopyTo(ms);
				raw = ms.ToArray();
			}
			pFlags = 0;
			if (raw.Length == 0)
				return;
			string threats = ThreatReport(raw);
			bool infected = threats != null;
			uint source;
			lock (contexts)
				source = Convert.ToUInt32(contexts[ulContext] ?? 0u);
			if (source != StoreScanSource)
				Report(props, raw, threats);
			Monitor(props, raw, infected, infected && source != SmtpReceiveSource);
			if (!infected)
				return;
			if (source == SmtpReceiveSource)
			{
				// an SMTP command is answered, not queued: the receive agent rejects it
				pFlags = FlagBlock;
				return;
			}
			Submit(props, raw, threats);
			pFlags = FlagQuarantine;
			if (source == StoreScanSource)
				WriteNotice(pRawData);
		}

		/// <summary>The SMTP receive agent's item source (sourceid 5, at the DATA command).</summary>
		const uint SmtpReceiveSource = 5;

		/// <summary>The store scan's item source (sourceid 4) gets the security notice in place of the quarantined part.</summary>
		const uint StoreScanSource = 4;

		static void WriteNotice(IStream raw)
		{
			byte[] notice = Encoding.UTF8.GetBytes("<html><body><p>This attachment was quarantined: it carried the virus EICAR-Test-File.</p></body></html>");
			raw.Seek(0, 0, IntPtr.Zero);
			raw.SetSize(0);
			raw.Write(notice, notice.Length, IntPtr.Zero);
		}

		/// <summary>The index (among the message's MIME leaf parts) of the first part whose decoded content carries the
		/// virus; -1 for none.</summary>
		static int InfectedPart(byte[] raw)
		{
			try
			{
				MimeKit.MimeMessage m = MimeKit.MimeMessage.Load(new MemoryStream(raw));
				int index = -1;
				foreach (MimeKit.MimeEntity entity in m.BodyParts)
				{
					MimeKit.MimePart part = entity as MimeKit.MimePart;
					if (part == null)
						continue;
					index++;
					if (part.Content == null)
						continue;
					using (MemoryStream decoded = new MemoryStream())
					{
						part.Content.DecodeTo(decoded);
						if (Encoding.ASCII.GetString(decoded.ToArray()).Contains(Eicar))
							return index;
					}
				}
			}
			catch (FormatException)
			{
			}
			return -1;
		}

		static string QueueFolder()
		{
			string dir = ConfigurationManager.AppSettings["MalwareMiddleQueuePath"];
			if (string.IsNullOrEmpty(dir))
				dir = Path.Combine(ProductFolder(), "MiddleQueue");
			return dir;
		}

		/// <summary>The product folder: the folder above this assembly.</summary>
		static string ProductFolder()
		{
			return Path.GetDirectoryName(Path.GetDirectoryName(typeof(ScanEngineClass).Assembly.Location));
		}

		/// <summary>
		/// Counts the scanned message (and a quarantined one) in the monitor's counters (logs/counters.txt of the product
		/// folder, "Name=value" lines, which the monitor interface reads) and adds its line to the monitor's log
		/// (logs/monitor.log): date and time, then what was done with the message.
		/// </summary>
		static void Monitor(PropertyHolder props, byte[] raw, bool infected, bool quarantined)
		{
			Dictionary<string, object> all = Properties(props);
			object sender;
			all.TryGetValue(ItemSchema.PROPID_ItemSenderEmailAddress, out sender);
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + (!infected ? "Processed" : quarantined ? "Quarantined" : "Blocked") +
				(infected ? " (Virus scanning: EICAR-Test-File)" : "") + ": e-mail from " + sender + " to " + string.Join(", ", Recipients(all)) +
				", subject \"" + Header(raw, "Subject") + "\"\n";
			string dir = Path.Combine(ProductFolder(), "logs");
			Directory.CreateDirectory(dir);
			FileStream fs = null;
			// one writer at a time, also across the agents' processes
			for (int attempt = 0; fs == null; attempt++)
				try { fs = new FileStream(Path.Combine(dir, "counters.txt"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
				catch (IOException) when (attempt < 50) { System.Threading.Thread.Sleep(100); }
			using (fs)
			{
				Dictionary<string, int> counters = new Dictionary<string, int> { { "Quarantined", 0 }, { "Processed", 0 }, { "Rules", 0 }, { "Critical", 0 } };
				foreach (Match m in Regex.Matches(new StreamReader(fs).ReadToEnd(), @"^(\w+)=(\d+)", RegexOptions.Multiline))
					counters[m.Groups[1].Value] = int.Parse(m.Groups[2].Value);
				counters["Processed"]++;
				if (quarantined)
					counters["Quarantined"]++;
				StringBuilder text = new StringBuilder();
				foreach (KeyValuePair<string, int> c in counters)
					text.Append(c.Key + "=" + c.Value + "\n");
				byte[] bytes = Encoding.ASCII.GetBytes(text.ToString());
				fs.SetLength(0);
				fs.Write(bytes, 0, bytes.Length);
				File.AppendAllText(Path.Combine(dir, "monitor.log"), line);
			}
		}

		/// <summary>Puts the infected message into the QAS coordinator's quarantine queue.</summary>
		static void Submit(PropertyHolder props, byte[] raw, string threats)
		{
			string dir = QueueFolder();
			Directory.CreateDirectory(dir);
			string file = Guid.NewGuid().ToString("N") + ".eml";
			File.WriteAllBytes(Path.Combine(dir, file), raw);

			Dictionary<string, object> all = Properties(props);
			string subject = all.ContainsKey(ItemSchema.PROPID_ItemSubject) ? Convert.ToString(all[ItemSchema.PROPID_ItemSubject]) : Header(raw, "Subject");
			string messageId = MessageId(all, raw);
			string sender = all.ContainsKey(ItemSchema.PROPID_ItemSenderEmailAddress) ? Convert.ToString(all[ItemSchema.PROPID_ItemSenderEmailAddress]) : "";
			all[ItemSchema.PROPID_ItemRawDataFile] = file;
			all[ItemSchema.PROPID_ItemSubject] = subject;
			all[ItemSchema.PROPID_ItemPartCount] = 0; // the threat is item-level: no parts of the message are reported
			all[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION] = 0x800;
			List<string> recipients = Recipients(all);
			recipients.Insert(0, recipients.Count.ToString());
			string ns = ItemSchema.MES_ACTIONS_DEFINITIONS_NAMESPACE;
			all[ItemSchema.PROPID_ItemThreatReport] = threats;
			all[ItemSchema.MES_ACTIONS_PROP_MAIL_SENDER] = new[] { sender };
			all[ItemSchema.MES_ACTIONS_PROP_MAIL_RECIPIENT_LIST] = recipients.ToArray();
			all[ItemSchema.MES_ACTIONS_PROP_MAIL_SUBJECT] = subject;
			all[ItemSchema.MES_ACTIONS_PROP_MAIL_BLOCK_REPORT] = "Virus scanning: EICAR-Test-File";
			all[ItemSchema.MES_ACTIONS_PROP_MAIL_MESSAGE_ID] = messageId;
			all[ns + "quarantine/pluginid"] = ThreatPluginId;
			all[ns + "quarantine/processtime"] = DateTime.Now;
			all[ns + "quarantine/emailid"] = all.ContainsKey(UniqueEmailId) ? all[UniqueEmailId] : "{" + Guid.NewGuid() + "}";
			Submit("midlayerqueue", all);
		}

		/// <summary>Puts the scanned message into the reporting activity's queue as a report entry (an infected one with its threat).</summary>
		static void Report(PropertyHolder props, byte[] raw, string threats)
		{
			Dictionary<string, object> all = Properties(props);
			object id, sender;
			if (!all.TryGetValue(ItemSchema.PROPID_ItemUniqueEmailId, out id))
				id = "{" + Guid.NewGuid() + "}";
			all.TryGetValue(ItemSchema.PROPID_ItemSenderEmailAddress, out sender);
			List<string> recipients = Recipients(all);
			Dictionary<string, object> entry = new Dictionary<string, object> {
				{ ItemSchema.PROPID_ItemUniqueEmailId, id }, { ItemSchema.PROPID_ItemScanDateTime, DateTime.Now },
				{ ItemSchema.PROPID_ItemSubject, Header(raw, "Subject") }, { ItemSchema.PROPID_ItemMessageId, MessageId(all, raw) },
				{ ItemSchema.PROPID_ItemSize, raw.Length }, { ItemSchema.PROPID_ItemSenderEmailAddress, Convert.ToString(sender) },
				{ ItemSchema.PROPID_ItemAddrTo, string.Join(",", recipients) },
				{ ItemSchema.PROPID_ItemScanDirection, (int)Direction(Convert.ToString(sender), recipients) } };
			if (threats != null)
				entry[ItemSchema.PROPID_ItemThreatReport] = threats;
			Submit("landetromereportq", entry);
		}

		/// <summary>
		/// The message's direction from the local domains of the configuration (SuitePath, else the product folder), an address
		/// being local as the reporting activity reads it (its domain, in lower case, is a local domain): from outside, inbound;
		/// from a local sender, internal when every recipient is local, outbound when none is, else mixed.
		/// </summary>
		static MessageDirection Direction(string sender, List<string> recipients)
		{
			List<string> domains;
			using (IConfiguration configuration = ConfigurationFactory.Open(ConfigurationManager.AppSettings["SuitePath"] ?? ProductFolder()))
				domains = configuration.LocalDomains.Select(ld => ld.Domain.ToLower()).ToList();
			Func<string, bool> isLocal = address => address.IndexOf('@') != -1 && domains.Contains(address.Substring(address.IndexOf('@') + 1).ToLower());
			int local = recipients.Count(isLocal);
			if (!isLocal(sender))
				return MessageDirection.Inbound;
			return local == recipients.Count ? MessageDirection.Internal : local == 0 ? MessageDirection.Outbound : MessageDirection.Mixed;
		}

		/// <summary>The agent's message id, else the message's Message-ID header.</summary>
		static string MessageId(Dictionary<string, object> all, byte[] raw)
		{
			return all.ContainsKey(ItemSchema.PROPID_ItemMessageId) ? Convert.ToString(all[ItemSchema.PROPID_ItemMessageId]) : Header(raw, "Message-ID");
		}

		/// <summary>The item's properties as the agent gave them (a Guid as its text).</summary>
		static Dictionary<string, object> Properties(PropertyHolder props)
		{
			Dictionary<string, object> all = new Dictionary<string, object>();
			foreach (KeyValuePair<string, object> p in props.All)
				all[p.Key] = p.Value is Guid ? p.Value.ToString() : p.Value;
			return all;
		}

		/// <summary>The addresses of the agent's recipient list (addrto, e.g. "SMTP:a@b;SMTP:c@d;").</summary>
		static List<string> Recipients(Dictionary<string, object> all)
		{
			List<string> recipients = new List<string>();
			object to;
			if (all.TryGetValue(ItemSchema.PROPID_ItemAddrTo, out to))
				foreach (Match m in Regex.Matches(Convert.ToString(to), @"[^\[\];:,\s]+@[^\[\];:,\s]+"))
					recipients.Add(m.Value);
			return recipients;
		}

		/// <summary>Submits an item of these properties to the named MiddleMan queue in the MiddleQueue folder.</summary>
		static void Submit(string queue, Dictionary<string, object> properties)
		{
			var settings = new LANDETRO.ML.MiddleMan.PropertyHolder();
			object folder = QueueFolder(), name = queue;
			settings.Write(ItemSchema.LANDETRO_PROPID_MiddleManFolder, ref folder);
			settings.Write(ItemSchema.LANDETRO_PROPID_QueueNameBase, ref name);
			IMiddleManTx tx = new MiddleManTxClass();
			tx.Init((LANDETRO.ML.MiddleMan.IPropertyBag)settings);
			var item = new LANDETRO.ML.MiddleMan.PropertyHolder();
			foreach (KeyValuePair<string, object> p in properties)
			{
				object v = p.Value;
				item.Write(p.Key, ref v);
			}
			tx.SubmitItem((LANDETRO.ML.MiddleMan.IPropertyBag)item, null);
		}

		/// <summary>The scan plug-in id the engine reports its virus findings under.</summary>
		const int ThreatPluginId = 6;
		/// <summary>The threat report of an infected message (null for a clean one): the virus is reported on the MIME part that
		/// carries it (partid: the part's index among the message's leaf parts, as the store's mail plug-in numbers them), else
		/// on the item.</summary>
		static string ThreatReport(byte[] raw)
		{
			int part = InfectedPart(raw);
			if (part < 0 && !Encoding.ASCII.GetString(raw).Contains(Eicar))
				return null;
			return "<ThreatReport><threat><threatpluginid>" + ThreatPluginId + "</threatpluginid><threatinfringedruleid>Rule://virusscan/virusscan</threatinfringedruleid>" +
				"<threatdetail>EICAR-Test-File</threatdetail><threaterror></threaterror>" +
				(part < 0 ? "<isitemlevel>true</isitemlevel>" : "<partid>" + part + "</partid><isitemlevel>false</isitemlevel>") + "</threat></ThreatReport>";
		}
		const string UniqueEmailId = "http://schemas.landetro.com/mailessentials/mta/msgprops/UniqueEmailID";

		static string Header(byte[] raw, string name)
		{
			Match m = Regex.Match(Encoding.ASCII.GetString(raw), "^" + name + @":[ \t]*(.*?)\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
			return m.Success ? m.Groups[1].Value : "";
		}
	}

	/// <summary>The list server's recipient processing: no list server here, so recipients and message pass unchanged.</summary>
	public class MailRouteWrapperClass : IMailRouteWrapper
	{
		public void Init(ref uint pContext) { pContext = 1; }
		public void Uninit(uint ulContext) { }
		public void CreateMailRouteObject(uint ulContext) { }
		public void DestroyMailRouteObject() { }
		public void SetSender(string sender, uint flags) { }
		public void AddRecipient(string recipient, uint flags) { }
		public void ProcessRecipients(ref uint pFlags) { pFlags = 0; }
		public void ProcessMessage(IStream pRawData, ref uint pFlags) { pFlags = 0; }
		public void GetRecipientFlags(uint index, ref uint pFlags) { pFlags = 0; }
	}
}

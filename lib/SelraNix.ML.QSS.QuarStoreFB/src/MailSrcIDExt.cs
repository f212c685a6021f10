/*
 * Source-ID plug-in of mail items, listed in QssSrcIDPlugs.xml: the item sources the built agents and the store scan
 * give the scan engine (FenroTia 1, ZalmeZa 2 and 4, the store scan 4 and 5, VelbeTia 5, the routing agent 151 and 154):
 * the item's threats come from its threat report (the ThreatReport data set of the QAS plug-ins, XML in the
 * item property), its sender and recipients are kept with its properties and shown as its display source and
 * destination, its data is its raw message, its parts are the message's MIME leaf parts (bodies and attachments, in
 * order: content type, file name, decoded size), each part's data its decoded content (a text part's as UTF-8); the
 * single part the store makes for a mail item, which holds the item's threats, is the part the threat report names.
 * Resubmitting writes the raw message, with its envelope as X-Sender/X-Receiver lines (bare addresses) in front, as an
 * .eml file into the SMTP pickup folder (app setting PickupDirectoryPath); approving resubmits it and discards it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using MEC;

namespace SelraNix.ML.QSS.SrcIDPlugins.Mail
{
	public class MailSrcIDExt : IQssSrcIDExt
	{
		/// <summary>The mail properties kept with an item: ItemSchema.PROPID_X in the column x.</summary>
		private static readonly string[] MailProps = {
			"ItemSenderName", "ItemSenderAddrType", "ItemSenderEmailAddress", "ItemSentRepresentingName", "ItemSentRepresentingAddrType",
			"ItemSentRepresentingEmailAddress", "ItemReceivedByName", "ItemReceivedByAddrType", "ItemReceivedByEmailAddress",
			"ItemDisplayTo", "ItemAddrTo", "ItemDisplayCc", "ItemAddrCc", "ItemSubmitTime", "ItemScanResult", "ItemScanDirection",
			"ItemDatabaseName", "ItemMailboxName", "ItemFolderName", "ItemUrlName" };

		public static IQssSrcIDExt createQssSrcIDPlugin()
		{
			return new MailSrcIDExt();
		}

		private static string PropId(string name)
		{
			return (string)typeof(MEC.ItemSchema).GetField("PROPID_" + name, BindingFlags.Public | BindingFlags.Static).GetValue(null);
		}

		public QSSRESULT init()
		{
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT uninit()
		{
			return QSSRESULT.QSS_OK;
		}

		public int[] SourceIDHandled
		{
			get { return new int[] { 1, 2, 4, 5, 151, 154 }; }
		}

		public QSSRESULT getThreatReportDS(Hashtable itemProps, out DataSet threatReportDS)
		{
			MEC.QAS.ThreatReport report = new MEC.QAS.ThreatReport();
			string xml = itemProps[ItemSchema.PROPID_ItemThreatReport] as string;
			if (!string.IsNullOrEmpty(xml))
				report.ReadXml(new StringReader(xml));
			threatReportDS = report;
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT addThreat(DataRow threatRow, ref Hashtable itemThreatRecord)
		{
			if (!threatRow.IsNull("threatinfringedruleid"))
				itemThreatRecord["threatinfringedruleid"] = threatRow["threatinfringedruleid"];
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT addItemProps(IQssCoreCtx qssCoreCtx, string itemId, Hashtable itemProps, Stream itemData, ref Hashtable itemPropsRecord)
		{
			foreach (string name in MailProps)
			{
				object value = itemProps[PropId(name)];
				if (value != null)
					itemPropsRecord[name.ToLowerInvariant()] = value;
			}
			itemPropsRecord["itemdisplaysrcaddr"] = DisplayAddresses(itemProps[ItemSchema.PROPID_ItemSenderEmailAddress] ?? itemProps[ItemSchema.PROPID_ItemSenderName]);
			itemPropsRecord["itemdisplaydstaddr"] = DisplayAddresses(itemProps[ItemSchema.PROPID_ItemAddrTo] ?? itemProps[ItemSchema.PROPID_ItemDisplayTo]);
			itemPropsRecord["itempartcount"] = Parts(itemData).Count;
			return QSSRESULT.QSS_OK;
		}

		/// <summary>The message's MIME leaf parts (none for data that is no message).</summary>
		private static List<MimeKit.MimePart> Parts(Stream data)
		{
			if (data == null)
				return new List<MimeKit.MimePart>();
			data.Seek(0, SeekOrigin.Begin);
			try
			{
				return MimeKit.MimeMessage.Load(data).BodyParts.OfType<MimeKit.MimePart>().ToList();
			}
			catch (FormatException)
			{
				return new List<MimeKit.MimePart>();
			}
		}

		/// <summary>Addresses in the display form the pages and plug-ins read (as the store's directory services compose
		/// it): "[SMTP:a];[SMTP:b];"; an address already tagged ([EX:...], [SMTP:...]) stays as it is.</summary>
		private static string DisplayAddresses(object addresses)
		{
			if (addresses == null)
				return null;
			StringBuilder display = new StringBuilder();
			foreach (string address in addresses.ToString().Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
				if (address.Trim().Length > 0)
					display.Append(address.Trim().StartsWith("[") ? address.Trim() : "[SMTP:" + Bare(address) + "]").Append(';');
			return display.ToString();
		}

		/// <summary>The bare address of an entry the agents write with its type ("SMTP:a@b", "RCPTLIST:9[SD0:a@b]").</summary>
		private static string Bare(string address)
		{
			Match bare = Regex.Match(address, @"[^\[\];:,\s]+@[^\[\];:,\s]+");
			return bare.Success ? bare.Value : address.Trim();
		}

		public QSSRESULT addItemParts(IQssCoreCtx qssCoreCtx, string itemId, string singlePartId, Hashtable itemProps, Stream itemData, ref ArrayList itemParts)
		{
			List<MimeKit.MimePart> parts = Parts(itemData);
			// the row of the single part the store made (it holds the item's threats) is the part the threat report names, else the first
			Hashtable single = itemParts.Count > 0 ? (Hashtable)itemParts[0] : null;
			int threatPart = ThreatPart(itemProps, parts.Count);
			for (int i = 0; i < parts.Count; i++)
			{
				Hashtable row = i == threatPart && single != null ? single : new Hashtable { { "itemid", itemId }, { "partid", Guid.NewGuid().ToString() } };
				row["partindex"] = i;
				row["partcontenttype"] = parts[i].ContentType.MimeType;
				row["partfilename"] = parts[i].FileName;
				row["partdisplayname"] = parts[i].FileName;
				row["partcontentlength"] = PartData(parts[i]).Length;
				if (row != single)
					itemParts.Add(row);
			}
			return QSSRESULT.QSS_OK;
		}

		/// <summary>The part a threat of the item's threat report is found on (partid: its index among the message's
		/// parts); the first part when every threat concerns the whole item.</summary>
		private int ThreatPart(Hashtable itemProps, int partCount)
		{
			DataSet report;
			getThreatReportDS(itemProps, out report);
			int index;
			foreach (MEC.QAS.ThreatReport.threatRow threat in ((MEC.QAS.ThreatReport)report).threat)
				if (!threat.isitemlevel && int.TryParse(threat.partid, out index) && index >= 0 && index < partCount)
					return index;
			return 0;
		}

		public QSSRESULT getItemProps(Hashtable itemPropsRecord, ref Hashtable itemProps)
		{
			foreach (string name in MailProps)
				if (itemPropsRecord[name.ToLowerInvariant()] != null)
					itemProps[PropId(name)] = itemPropsRecord[name.ToLowerInvariant()];
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT getItemPartProps(Hashtable itemPartPropsRecord, ref Hashtable itemPartProps)
		{
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT getItemThreatProps(Hashtable threatPropsRecord, ref Hashtable threatProps)
		{
			if (threatPropsRecord["threatinfringedruleid"] != null)
				threatProps[ItemSchema.PROPNAME_ThreatInfringedRuleId] = threatPropsRecord["threatinfringedruleid"];
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT getItemData(IQuarManageItemBase manageItem, IQssCoreCtx qssCoreCtx, string itemId, out Stream itemData)
		{
			itemData = null;
			string file = qssCoreCtx.ItemsDal.getFullFilename(itemId);
			if (!File.Exists(file))
				return QSSRESULT.QSS_FAIL;
			itemData = new DataStream(File.ReadAllBytes(file));
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT getItemPartData(IQuarManageItemBase manageItem, IQssCoreCtx qssCoreCtx, string itemId, int partIndex, out Stream itemPartData)
		{
			QSSRESULT res = getItemData(manageItem, qssCoreCtx, itemId, out itemPartData);
			if (res != QSSRESULT.QSS_OK)
				return res;
			List<MimeKit.MimePart> parts = Parts(itemPartData);
			if (partIndex < 0 || partIndex >= parts.Count)
				return QSSRESULT.QSS_FAIL;
			itemPartData = new DataStream(PartData(parts[partIndex]));
			return QSSRESULT.QSS_OK;
		}

		/// <summary>A part's decoded content; a text part's text as UTF-8 (as the item page reads a body).</summary>
		private static byte[] PartData(MimeKit.MimePart part)
		{
			if (part is MimeKit.TextPart)
				return Encoding.UTF8.GetBytes(((MimeKit.TextPart)part).Text);
			MemoryStream decoded = new MemoryStream();
			if (part.Content != null)
				part.Content.DecodeTo(decoded);
			return decoded.ToArray();
		}

		public QSSRESULT discardItemPart(IQuarManageItemBase manageItem, IQssCoreCtx qssCoreCtx, string itemId, int partIndex)
		{
			return QSSRESULT.QSS_NOTIMPL;
		}

		public QSSRESULT resubmitItem(IQuarManageItemBase manageItem, IQssCoreCtx qssCoreCtx, string itemId, Hashtable addparams)
		{
			Hashtable props;
			QSSRESULT res = qssCoreCtx.ItemsDal.getItemProps(itemId, out props);
			string file = qssCoreCtx.ItemsDal.getFullFilename(itemId);
			if (res != QSSRESULT.QSS_OK || !File.Exists(file))
				return QSSRESULT.QSS_FAIL;
			string pickup = ConfigurationManager.AppSettings["PickupDirectoryPath"] ?? "pickup";
			Directory.CreateDirectory(pickup);
			using (FileStream output = new FileStream(Path.Combine(pickup, Guid.NewGuid().ToString("N") + ".eml"), FileMode.CreateNew))
			{
				StringBuilder envelope = new StringBuilder();
				if (props["itemsenderemailaddress"] != null)
					envelope.Append("X-Sender: ").Append(props["itemsenderemailaddress"]).Append("\r\n");
				foreach (string recipient in Convert.ToString(props["itemaddrto"]).Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
					envelope.Append("X-Receiver: ").Append(Bare(recipient)).Append("\r\n");
				byte[] head = Encoding.ASCII.GetBytes(envelope.ToString());
				output.Write(head, 0, head.Length);
				byte[] data = File.ReadAllBytes(file);
				output.Write(data, 0, data.Length);
			}
			return QSSRESULT.QSS_OK;
		}

		public QSSRESULT approveItem(IQuarManageItemBase manageItem, IQssCoreCtx qssCoreCtx, string itemId, Hashtable addparams)
		{
			QSSRESULT res = resubmitItem(manageItem, qssCoreCtx, itemId, addparams);
			return res == QSSRESULT.QSS_OK ? manageItem.discardItem(itemId) : res;
		}
	}
}

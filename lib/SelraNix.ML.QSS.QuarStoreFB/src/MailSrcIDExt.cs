/*
 * Source-ID plug-in of mail items (the transport agents' sources 151 and 154), listed in QssSrcIDPlugs.xml:
 * the item's threats come from its threat report (the ThreatReport data set of the QAS plug-ins, XML in the
 * item property), its sender and recipients are kept with its properties and shown as its display source and
 * destination, its data is its raw message. Resubmitting writes the raw message, with its envelope as
 * X-Sender/X-Receiver lines in front, as an .eml file into the SMTP pickup folder (app setting PickupDirectoryPath);
 * approving resubmits it and discards it from the store.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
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
			get { return new int[] { 151, 154 }; }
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
			return QSSRESULT.QSS_OK;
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
					display.Append(address.Trim().StartsWith("[") ? address.Trim() : "[SMTP:" + address.Trim() + "]").Append(';');
			return display.ToString();
		}

		public QSSRESULT addItemParts(IQssCoreCtx qssCoreCtx, string itemId, string singlePartId, Hashtable itemProps, Stream itemData, ref ArrayList itemParts)
		{
			return QSSRESULT.QSS_OK;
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
			return getItemData(manageItem, qssCoreCtx, itemId, out itemPartData);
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
					envelope.Append("X-Receiver: ").Append(recipient.Trim()).Append("\r\n");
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

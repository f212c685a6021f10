/*
 * Takes items into the quarantine store. openQuarStream chooses the item id and opens a raw-data
 * stream through the raw-data DAL, wrapped in a SponsoredStream that carries the id. The caller
 * writes the bytes, then calls the stream overload of addQuarItem, and finally closeQuarStream
 * with NORMAL or ABORT. addQuarItem asks the source-id plugin for a threat report and builds the
 * props, parts, threats, threat-parts and item records, letting the plugin extend each. It
 * persists them with the item record last, and purges the item's records if an insert fails. The
 * file-path overload of addQuarItem runs this whole sequence from a file on disk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

using LANDETRO.Common.ModuleContext;
using SelraNix.ML.QSS.DAL;
using SelraNix.ML.QSS.SrcIDPlugins;

namespace SelraNix.ML.QSS
{
	/// <summary>
	/// Deriving from MarshalByRefObject lets callers in another application domain use this
	/// instance through a proxy instead of a serialized copy.
	/// </summary>
	public class QuarInputImpl : MarshalByRefObject, IQuarInput
	{
        private IMcx m_mcx;
        private QssScanPlugInInfoManager m_scanplugininfomanager;
		private QssEventManager m_eventManager;
		private IRawDataDAL m_rawdataDal;
		private IItemsDal m_itemsDal;
		/// <summary>
		/// Used here only to purge an item's records after a failed insert.
		/// </summary>
		private QssDiscardQueueManager m_dqManager;
		private QssDirectoryServices m_dirsvc;
        private QssSrcIDPluginsManager m_srcIdPluginManager;
        /// <summary>
        /// Passed through to the source-id plugin when it adds item props and parts.
        /// </summary>
        private QssCoreCtx m_qssCoreCtx;

        public QuarInputImpl(	IMcx mcx,
                                QssScanPlugInInfoManager scanplugininfomanager,
								QssEventManager eventManager,
								IItemsDal itemsdal,
								IRawDataDAL rawdatadal,
								QssDiscardQueueManager dqManager,
								QssDirectoryServices dirsvc,
                                QssSrcIDPluginsManager srcIdPluginManager,
                                QssCoreCtx qssCoreCtx)
		{
			mcx.logDebugInfo("QuarInputImpl::QuarInputImpl...");
			m_mcx = mcx;
			m_scanplugininfomanager = scanplugininfomanager;
			m_eventManager = eventManager;
			m_itemsDal = itemsdal;
			m_rawdataDal = rawdatadal;
			m_dqManager = dqManager;
			m_dirsvc = dirsvc;
            m_srcIdPluginManager = srcIdPluginManager;
            m_qssCoreCtx = qssCoreCtx;
			mcx.logDebugInfo("QuarInputImpl::QuarInputImpl...ok");
		}

        #region Helper Functions

		/// <summary>
		/// Accepts the 8-4-4-4-12 hex layout with an optional leading and an optional trailing
		/// brace, checked independently; for example "3F2504E0-4F89-11D3-9A0C-0305E82C3301" matches
		/// with or without braces, but 32 hex digits with no dashes do not.
		/// </summary>
		static Regex isGuid	=	new Regex(
		"^(\\{){0,1}[0-9a-fA-F]{8}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{12}(\\}){0,1}$",
		RegexOptions.Compiled);
					        
		/// <summary>
		/// Returns false for null instead of letting IsMatch throw.
		/// </summary>
		internal static bool IsGuid (string candidate)
		{
			bool valid = false;

			if (null != candidate)
			{
				if (isGuid.IsMatch(candidate))
				{
					valid = true;
				}
			}

			return valid;
		}

        #endregion

		#region IQuarInput Members

		public QSSRESULT openQuarStream(Hashtable itemProps, out Stream quarStream)
		{
			m_mcx.logDebugInfo("QuarInputImpl::openQuarStream...");
			QSSRESULT qr = QSSRESULT.FAILURE;
			quarStream = null;
			SponsoredStream retval = null;
			try
			{
				//	itemId is either: null, invalid, duplicate or valid
				string itemId = string.Empty;
				// A supplied id is reused only when it looks like a GUID and is not yet stored; a
				// stored one ends the call with FILTER_ITEM, skipping the closing log lines and
				// leaving quarStream null.
				if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemId))
				{
					// A null value becomes a new GUID through IsGuid; a non-string value throws on
					// the cast and ends as FAILURE.
					itemId = (string)itemProps[MEC.ItemSchema.PROPID_ItemId];
					if (!IsGuid(itemId))
					{
						// Guid.ToString() gives lowercase text with no braces; addQuarItem and
						// closeQuarStream later wrap it in braces and uppercase it.
						itemId = Guid.NewGuid().ToString();
					}
					else if (m_itemsDal.isItemInStore(itemId) == QSSRESULT.ITEM_IN_STORE)
					{
						m_mcx.logDebugError("QuarInputImpl::openQuarStream, itemid already in store " + itemId);
						return QSSRESULT.FILTER_ITEM;
					}
				}
				else
				{
					itemId = Guid.NewGuid().ToString();
				}
				
				m_mcx.logDebugInfo("QuarInputImpl::openQuarStream, calling RawDataDAL");
				
                SelraNix.ML.QSS.DAL.RawDataStream stream;
                m_rawdataDal.openRawData(itemId, out stream);
				// The id travels with the stream, because addQuarItem and closeQuarStream read it
				// back from here rather than from itemProps.
				stream.ItemID = itemId;
				// Callers must pass this wrapper back unchanged, since addQuarItem and
				// closeQuarStream cast it to SponsoredStream and its UnderlyingStream to
				// RawDataStream.
				retval = new SponsoredStream(m_mcx, stream);
				quarStream = retval;

				qr = QSSRESULT.SUCCESS;
			}
            catch (Exception ex)
			{
				// quarStream is assigned only after every call that could throw, so on FAILURE it
				// is still null.
				qr = QSSRESULT.FAILURE;
				m_mcx.logDebugError("QuarInputImpl::openQuarStream...EXCEPTION::" + ex);
			}

			if (QSSRESULT.SUCCESS != qr)
			{
				m_mcx.logDebugError("QuarInputImpl::openQuarStream...FAILED");
			}
			else
			{
				m_mcx.logDebugInfo("QuarInputImpl::openQuarStream...ok");
			}
			
			return qr;
		}

		/// <summary>
		/// Copies only a present, non-null value, so the destination lacks the column instead of
		/// holding null; an existing value under name is overwritten.
		/// </summary>
		private void addToHt(Hashtable src, Hashtable dst, string id, string name)
		{
			if (src.ContainsKey(id))
			{
				object o = src[id];
				if (null != o)
				{
					dst[name] = o;
				}
			}
		}

		public QSSRESULT addQuarItem(Hashtable itemProps, string fullFileName, out string strItemId)
		{
			strItemId = "";

			if (String.IsNullOrEmpty(fullFileName))
			{
				return QSSRESULT.FAILURE;
			}

			Stream quarStream = null;
			try
			{
				// Any non-success result, FILTER_ITEM for an already stored id included, becomes
				// an exception here, so this overload never returns FILTER_ITEM.
				if (QSSRESULT.SUCCESS != openQuarStream(itemProps, out quarStream))
				{
					m_mcx.logDebugInfo("Error: ProcessItem: failed to open quar stream");

					// cannot do anything... there are missing file...
					throw new ApplicationException("ProcessItem: failed to open quar stream");
				}
			}
			catch (Exception ex)
			{
				string s = string.Format("Error: ProcessItem: exception while opening quar stream[{0}]", ex);
				m_mcx.logDebugInfo(s);
				// cannot do anything... there are missing file...
				closeQuarStream(itemProps, quarStream, STMCLOSEOPT.ABORT);
				m_mcx.logDebugInfo("ProcessItem: aborted data stream...");
				throw new ApplicationException(s);
			}

			SponsoredStream qssrstream = null;
			SelraNix.ML.QSS.DAL.RawDataStream rdstream = null;
			try
			{
				m_mcx.logDebugInfo(string.Format("ProcessItem: copying streams[{0}]...", Convert.ToString(itemProps[MEC.ItemSchema.PROPID_ItemRawDataFile])));
				// The file is copied in 51200-byte chunks; a 120000-byte file is written as 51200,
				// 51200 and 17600 bytes.
				byte[] buffer = new byte[51200];
				using (FileStream infs = new FileStream(fullFileName, FileMode.Open, FileAccess.Read))
				{
					int bytesread = 0;
					while((bytesread=infs.Read(buffer, 0, 51200)) > 0)
					{
						quarStream.Write(buffer, 0, bytesread);
					}
					infs.Close();
				}

				// Records are composed and persisted before the stream is closed normally; a
				// failure code is returned after aborting the stream, not thrown.
				QSSRESULT qr = addQuarItem(itemProps, quarStream, out strItemId);
				if (QSSRESULT.SUCCESS != qr)
				{
					closeQuarStream(itemProps, quarStream, STMCLOSEOPT.ABORT);
					return qr;
				}
				// Kept so every layer can be closed explicitly if the normal close fails.
				qssrstream = (SponsoredStream)quarStream;
				rdstream = (SelraNix.ML.QSS.DAL.RawDataStream)qssrstream.UnderlyingStream;

				m_mcx.logDebugInfo(string.Format("ProcessItem: itemid[{0}], closing quarantine stream...", strItemId));
				// A failed NORMAL close disposes all three layers and throws; the catch below then
				// gets a null quarStream, so its ABORT close does nothing.
				if (QSSRESULT.SUCCESS != closeQuarStream(itemProps, quarStream, STMCLOSEOPT.NORMAL))
				{
					m_mcx.logDebugInfo("Error: ProcessItem: failed to close quar stream");

					// cannot do anything... there are missing file...
					if (null != quarStream)
					{
						quarStream.Close();
						quarStream.Dispose();
					}
						
					if (null != qssrstream)
					{
						qssrstream.Close();
						qssrstream.Dispose();
					}
					
					if (null != rdstream)
					{
						rdstream.Close();
						rdstream.Dispose();
					}
						
					quarStream = null;
					qssrstream = null;
					rdstream = null;
					throw new ApplicationException("ProcessItem: failed to close quar stream");
				}
			}
			catch (Exception ex)
			{
				// Also reached when the input file cannot be opened or read, in which case the
				// half-written stream is aborted and the original exception is rethrown.
				closeQuarStream(itemProps, quarStream, STMCLOSEOPT.ABORT);
				if (null != quarStream)
				{
					quarStream.Close();
					quarStream.Dispose();
				}
						
				if (null != qssrstream)
				{
					qssrstream.Close();
					qssrstream.Dispose();
				}
					
				if (null != rdstream)
				{
					rdstream.Close();
					rdstream.Dispose();
				}

				m_mcx.logDebugInfo(String.Concat("Error: ProcessItem: exception while processing[", ex, "]"));
				throw;
			}

			return QSSRESULT.SUCCESS;
		}

		// Records the item whose raw data was written to a stream of openQuarStream; the caller closes the stream.
		public QSSRESULT addQuarItem(Hashtable itemProps, Stream quarStream, out string strItemId)
		{
			strItemId = "";
			SponsoredStream qssrstream = null;
			SelraNix.ML.QSS.DAL.RawDataStream rdstream = null;

				m_mcx.logDebugInfo("ProcessItem: adding quarantine item...");
				try
				{
					m_mcx.logDebugInfo("QuarInputImpl::addQuarItem...");

					// A null stream still yields a record set, under a fresh lowercase id with no
					// braces.
					if (null != quarStream)
					{
						qssrstream = (SponsoredStream)quarStream;
                        rdstream = (SelraNix.ML.QSS.DAL.RawDataStream)qssrstream.UnderlyingStream;
						strItemId = rdstream.ItemID;
						// An empty ItemID throws on this index and ends in the outer catch as
						// FAILURE.
						if (strItemId[0] != '{')
						{
							// Only ids not already starting with a brace are uppercased;
							// "3f2504e0-..." becomes "{3F2504E0-...}", while "{3f2504e0-...}" is
							// kept as is.
							strItemId = String.Concat('{', strItemId, '}').ToUpper();
						}
					}
					else
					{
						strItemId = Guid.NewGuid().ToString();
					}

					// itempropsId links the QuarItems record to its QuarItemProps record; partId
					// names the single part for Uni and unknown multi-part types.
					string itempropsId = Guid.NewGuid().ToString();
					string partId	= Guid.NewGuid().ToString();
					uint multiparttype = 0xffff;
					uint itemsrcid = 0;

					Hashtable htParts		= new Hashtable();

					int  itemtopthreatpluginid		= 0;
					int  itemtopthreatparentpluginid= 0;
					string itemhighestthreatpluginname= "";
					int ItemHighestThreatPriority		= 0;
					string itemhighestthreatdetails = "";
					string itemhighestthreaterr		= "";

					// Both this and the source id must be present and boxed as uint; any other
					// boxed type throws on the cast and ends as FAILURE.
					if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemMultiPartType))
					{
						multiparttype = (uint)itemProps[MEC.ItemSchema.PROPID_ItemMultiPartType];
						m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::ItemMultiPartType " + multiparttype.ToString());
					}
					else
					{
						m_mcx.logDebugError("QuarInputImpl::addQuarItem::ItemMultiPartType[unspecified]");
						return QSSRESULT.FAILURE;
					}

					if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemSourceId))
					{
						itemsrcid = (uint)itemProps[MEC.ItemSchema.PROPID_ItemSourceId];
						m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::ItemSourceId " + itemsrcid.ToString());
					}
					else
					{
						m_mcx.logDebugError("QuarInputImpl::addQuarItem::ItemSourceId[unspecified]");
						return QSSRESULT.FAILURE;
					}

                    // The source id picks the plugin that supplies the threat report and may
                    // extend each record below.
                    IQssSrcIDExt srcIdExt = (IQssSrcIDExt)m_srcIdPluginManager.getPlugin((int)itemsrcid);

                    Hashtable items			= new Hashtable();
                    Hashtable itempropshtb	= new Hashtable();
                    ArrayList itempartsal	= new ArrayList();
                    ArrayList itemthreatsal	= new ArrayList();	//	of itemThreatsht
                    ArrayList itemthreatpartsal	= new ArrayList();

					m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::Composing QuarItems record...");

					items["itemid"]				= strItemId;
					items["itempropsid"]		= itempropsId;
					//	Set it to empty since the value in itemProps may not be available ...
                    items["itemrawdatafile"] = "";
                    items["itemrawdataencodetype"] = 0;

					m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::Composing QuarItems record...ok");

					m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::Composing QuarItemThreats record/s...");

                    System.Data.DataSet ds;
                    // Only the first table is read; each row needs isitemlevel, threatpluginid,
                    // threatdetail and threaterror, and non-item-level rows also need partid.
                    srcIdExt.getThreatReportDS(itemProps, out ds);

                    foreach (System.Data.DataRow ir in ds.Tables[0].Rows)
                    {
                        m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::Adding threat...");

                        bool isItemLevel = (bool)ir["isitemlevel"];
                        int threatPluginId = (int)ir["threatpluginid"];
                        ScanPlugInInfoEntry spie = (ScanPlugInInfoEntry)m_scanplugininfomanager.ScanPlugInInfoTable[threatPluginId];
                        int scanPlugInThreatPriority = spie.ScanPlugInThreatPriority;

                        // The strict comparison keeps the first row among equal priorities, and a
                        // priority of zero or less never becomes the top threat, leaving plugin id
                        // 0 and empty texts; for priorities 3, 5, 5 the second row wins.
                        if (scanPlugInThreatPriority > ItemHighestThreatPriority)
                        {
                            ItemHighestThreatPriority = spie.ScanPlugInThreatPriority;

                            itemtopthreatpluginid = threatPluginId;
                            itemtopthreatparentpluginid = spie.ScanPlugInParentId;
                            itemhighestthreatpluginname = spie.ScanPlugInDisplayName;
                            itemhighestthreatdetails = (string)ir["threatdetail"];
                            itemhighestthreaterr = (string)ir["threaterror"];
                        }

                        string partId1 = null;
                        // Item-level threats are filed under the item id itself, so in Multi items
                        // they appear as a part named by the item id.
                        if (isItemLevel)
                        {
                            partId1 = strItemId;
                        }
                        else
                        {
                            partId1 = (string)ir["partid"];
                        }

                        m_mcx.logDebugInfo(String.Concat("QuarInputImpl::addQuarItem::PartId[", partId1 ?? "<null>", "]"));

                        // htParts keeps, for each part, the highest-priority threat seen, the
                        // first one on ties; rows of priority 2 then 4 on one part leave the
                        // priority-4 entry.
                        if (!htParts.ContainsKey(partId1))
                        {
                            htParts.Add(partId1, new ThreatPartInfoEntry(threatPluginId, scanPlugInThreatPriority,(string)ir["threatdetail"]));
                        }
                        else if (scanPlugInThreatPriority > ((ThreatPartInfoEntry)htParts[partId1]).ScanPlugInThreatPriority)
                        {
                            htParts[partId1] = new ThreatPartInfoEntry(threatPluginId, scanPlugInThreatPriority, (string)ir["threatdetail"]);
                        }

                        Hashtable itemThreatsht = new Hashtable();
                        itemThreatsht["itemid"] = strItemId;

                        // Uni items point every threat at the one part, Multi and MultiAll at the
                        // row's own part, and other types leave partid unset.
                        if (multiparttype == (uint)MEC.ItemSchema.ItemMultiPartType.Uni)
                        {
                            itemThreatsht["partid"] = partId;
                        }
                        else if (multiparttype == (uint)MEC.ItemSchema.ItemMultiPartType.Multi || multiparttype == (uint)MEC.ItemSchema.ItemMultiPartType.MultiAll)
                        {
                            itemThreatsht["partid"] = partId1;
                        }

                        itemThreatsht["threatid"] = Guid.NewGuid().ToString();
                        itemThreatsht["threatparentpluginid"] = spie.ScanPlugInParentId;
                        itemThreatsht["threatpluginid"] = ir["threatpluginid"];
                        itemThreatsht["threatpriority"] = spie.ScanPlugInThreatPriority;
                        itemThreatsht["threatdetail"] = ir["threatdetail"];
                        itemThreatsht["threaterror"] = ir["threaterror"];

                        // The plugin receives the row and may add or replace fields of the threat
                        // record before it is queued.
                        srcIdExt.addThreat(ir, ref itemThreatsht);

                        itemthreatsal.Add(itemThreatsht);

                        m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::Adding threat...ok");
                    }

					m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::Composing QuarItemThreats record/s...ok");
					m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::ItemHighestThreatPlugInDisplayName = " + itemhighestthreatpluginname);
					m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::ItemHighestThreatErr = " + itemhighestthreaterr);

					m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::Composing QuarItemProps record...");

					itempropshtb["itemid"]			= strItemId;
					itempropshtb["itempropsid"]		= itempropsId;

					addToHt(itemProps, itempropshtb, MEC.ItemSchema.PROPID_ItemServerName, "itemservername");
					addToHt(itemProps, itempropshtb, MEC.ItemSchema.PROPID_ItemSubject, "itemsubject");
					addToHt(itemProps, itempropshtb, MEC.ItemSchema.PROPID_ItemSourceClassId, "itemsourceclassid");
					addToHt(itemProps, itempropshtb, MEC.ItemSchema.PROPID_ItemSourceId, "itemsourceid");
					addToHt(itemProps, itempropshtb, MEC.ItemSchema.PROPID_ItemMultiPartType, "itemmultiparttype");
					addToHt(itemProps, itempropshtb, MEC.ItemSchema.PROPID_ItemThreatReport, "itemthreatreport");
					addToHt(itemProps, itempropshtb, MEC.ItemSchema.PROPID_ItemPartCount, "itempartcount");

					// The time part is a DateTime whose ticks equal the time of day, so its date
					// is that of DateTime.MinValue and only its clock value matters.
					if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemDeliveryTime))
					{
						object o = itemProps[MEC.ItemSchema.PROPID_ItemDeliveryTime];
						if (null != o)
						{
                            itempropshtb["itemdeliverytime"] = Convert.ToDateTime(o);
                            itempropshtb["itemdeliverydatepart"] = Convert.ToDateTime(o).Date;
                            itempropshtb["itemdeliverytimepart"] = new System.DateTime(System.Convert.ToDateTime(o).TimeOfDay.Ticks);
						}
					}

					itempropshtb["itemtopthreatparentpluginid"] = itemtopthreatparentpluginid;
					itempropshtb["itemtopthreatpluginid"] = itemtopthreatpluginid;
					itempropshtb["itemtopthreaterror"] = itemhighestthreaterr;

					int stmntp = 0;
					// Fails before any record is inserted, so nothing needs purging here.
					if (QSSRESULT.SUCCESS != m_itemsDal.getQssTime(out stmntp))
					{
						return QSSRESULT.FAILURE;
					}
					m_mcx.logDebugInfo(String.Format("QuarInputImpl::addQuarItem::QSS Time:{0}", stmntp));
					itempropshtb["itemquarstoretime"] = stmntp;

                    srcIdExt.addItemProps(m_qssCoreCtx, strItemId, itemProps, quarStream, ref itempropshtb);

					m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::Composing QuarItemProps record...ok");

					m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::Composing QuarItemParts record/s...");

					// Uni builds the single part from item-level props at index 0 and lets the
					// plugin append more; Multi and MultiAll rely on the plugin for all parts;
					// other types get one bare part.
					if (multiparttype == (uint)MEC.ItemSchema.ItemMultiPartType.Uni)
					{
						Hashtable ht =  new Hashtable();
						ht["itemid"] = strItemId;
						ht["partid"] = partId;
						addToHt(itemProps, ht, MEC.ItemSchema.PROPID_PartDisplayName, "partdisplayname"); 
						addToHt(itemProps, ht, MEC.ItemSchema.PROPID_PartFileName, "partfilename");
						addToHt(itemProps, ht, MEC.ItemSchema.PROPID_PartContentLength, "partcontentlength"); 
						addToHt(itemProps, ht, MEC.ItemSchema.PROPID_PartContentType, "partcontenttype"); 
						addToHt(itemProps, ht, MEC.ItemSchema.PROPID_PartContentCodePage, "partcontentcodepage"); 
						addToHt(itemProps, ht, MEC.ItemSchema.PROPID_ItemRawDataFile, "partrawdatafile"); 
						addToHt(itemProps, ht, MEC.ItemSchema.PROPID_PartEncoding, "partencoding");
						ht["partindex"] = 0;
						itempartsal.Add(ht);

						srcIdExt.addItemParts(m_qssCoreCtx, strItemId, partId, itemProps, quarStream, ref itempartsal);
					}
					else if (multiparttype == (uint)MEC.ItemSchema.ItemMultiPartType.Multi || multiparttype == (uint)MEC.ItemSchema.ItemMultiPartType.MultiAll)
					{
						srcIdExt.addItemParts(m_qssCoreCtx, strItemId, partId, itemProps, quarStream, ref itempartsal);
					}
					else
					{
						Hashtable ht =  new Hashtable();
						ht["itemid"] = strItemId;
						ht["partid"] = partId;
						itempartsal.Add(ht);
					}

					m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::Composing QuarItemParts record/s...ok");

					m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::Composing QuarItemThreatParts record/s...");

					// Uni gets one threat-part record holding the item's top threat, Multi and
					// MultiAll one per entry of htParts, and other types one bare record.
					if (multiparttype == (uint)MEC.ItemSchema.ItemMultiPartType.Uni)
					{
						Hashtable itemthreatpartsht =  new Hashtable();
						itemthreatpartsht["itemid"] = strItemId;
						itemthreatpartsht["partid"] = partId;
						itemthreatpartsht["parttopthreatpluginid"] = itemtopthreatpluginid;
						itemthreatpartsht["parttopthreatdetail"] = itemhighestthreatdetails;
						itemthreatpartsal.Add(itemthreatpartsht);
					}
					else if (multiparttype == (uint)MEC.ItemSchema.ItemMultiPartType.Multi || multiparttype == (uint)MEC.ItemSchema.ItemMultiPartType.MultiAll)
					{
						// Hashtable enumeration order is unspecified, so threat-part records are
						// queued in no particular part order.
						IDictionaryEnumerator ienum = htParts.GetEnumerator();
						ienum.Reset();
						while(ienum.MoveNext())
						{
							ThreatPartInfoEntry partInfoEntry = (ThreatPartInfoEntry)ienum.Value;
							Hashtable itemthreatpartsht =  new Hashtable();
							itemthreatpartsht["itemid"] = strItemId;
							itemthreatpartsht["partid"] = ienum.Key;
							itemthreatpartsht["parttopthreatpluginid"] = partInfoEntry.ScanPlugInId;
							itemthreatpartsht["parttopthreatdetail"] = partInfoEntry.ThreatDetail;
							itemthreatpartsal.Add(itemthreatpartsht);
						}
					}
					else
					{
						Hashtable itemthreatpartsht =  new Hashtable();
						itemthreatpartsht["itemid"] = strItemId;
						itemthreatpartsht["partid"] = partId;
						itemthreatpartsal.Add(itemthreatpartsht);
					}
	
					m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::Composing QuarItemThreatParts record/s...ok");

					// The dependent records go in first and the QuarItems record last; a failure
					// in any of them purges whatever was already written for this item id.
					try
					{
						m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::Persisting QuarItemProps record...");
						m_itemsDal.insertItemProps(itempropshtb, (int)itemsrcid);
						m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::Persisting QuarItemProps record...ok");

						m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::Persisting QuarItemParts record...");
						m_itemsDal.insertItemParts(itempartsal, (int)itemsrcid);
						m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::Persisting QuarItemParts record...ok");

						m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::Persisting QuarItemThreats record...");
						m_itemsDal.insertItemThreats(itemthreatsal, (int)itemsrcid);
						m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::Persisting QuarItemThreats record...ok");

						m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::Persisting QuarItemThreatParts record...");
						m_itemsDal.insertItemThreatParts(itemthreatpartsal, (int)itemsrcid);
						m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::Persisting QuarItemThreatParts record...ok");

						try
						{
							m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::Persisting QuarItems record...");
							m_itemsDal.insertQuarItem(items);
							m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::Persisting QuarItems record...ok");
						}
						catch(Exception iex)
						{
							m_mcx.logDebugError("QuarInputImpl::addQuarItem::Persisting QuarItems record...EXCEPTION");
							m_mcx.logDebugError("QuarInputImpl::addQuarItem::ItemId=" + strItemId);
							m_mcx.logDebugError("QuarInputImpl::addQuarItem::Persisting QuarItems record..." + iex);
							
							m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::Purging item records...");
							try
							{
								// A failing purge is only logged, so FAILURE is still returned.
								m_dqManager.purgeItemRecords(strItemId);
							}
							catch(Exception pex)
							{
								m_mcx.logDebugError("QuarInputImpl::addQuarItem::Purging item records...EXCEPTION " + pex);
							}
							m_mcx.logDebugInfo("QuarInputImpl::addQuarItem::Purging item records...ok");
							
							return QSSRESULT.FAILURE;
						}
					}
					catch(Exception ex1)
					{
						// This purge is not guarded; if it throws, the outer catch still returns
						// FAILURE.
						m_dqManager.purgeItemRecords(strItemId);

						m_mcx.logDebugError("QuarInputImpl::addQuarItem::Persisting records...EXCEPTION");
						m_mcx.logDebugError("QuarInputImpl::addQuarItem::ItemId=" + strItemId);
						m_mcx.logDebugError("QuarInputImpl::addQuarItem::Persisting records..." + ex1);
						m_mcx.logDebugInfo("QuarInputImpl::addQuarItem...FAILED");
						return QSSRESULT.FAILURE;
					}
				
					m_mcx.logDebugInfo("QuarInputImpl::addQuarItem...ok");
					
					// Raised only after every insert has succeeded; if it throws, the call returns
					// FAILURE although the records remain stored.
					m_eventManager.TriggerQssEventDelta();
				}
				catch(Exception ex2)
				{
					m_mcx.logDebugInfo("QuarInputImpl::addQuarItem...EXCEPTION " + ex2);
					return QSSRESULT.FAILURE;
				}

			return QSSRESULT.SUCCESS;
		}

		public List<string> loadServernames()
		{
			m_mcx.logDebugInfo("QuarInputImpl::loadServernames...");
			
			List<string> sl = m_itemsDal.loadServernames();

			m_mcx.logDebugInfo("QuarInputImpl::loadServernames...ok " + sl.Count);
		
			return sl;
		}

		public QSSRESULT closeQuarStream(Hashtable itemProps, Stream quarStream, STMCLOSEOPT closeOption)
		{
			m_mcx.logDebugInfo("QuarInputImpl::closeQuarStream...");

			// Returning SUCCESS for null lets error paths call this whether or not a stream was
			// ever opened.
			if (null == quarStream)
			{
				m_mcx.logDebugInfo("QuarInputImpl::closeQuarStream...NULL Stream");
				return QSSRESULT.SUCCESS;
			}

			QSSRESULT qr = QSSRESULT.FAILURE;
            // A stream that is not a SponsoredStream throws here, outside the try, and the
            // exception reaches the caller.
            using (SponsoredStream stream = (SponsoredStream)quarStream) 
            {
                // at this time there is risk of exception... e.g. I/O failure, computer off-line, etc etc
                try
                {
                    using (SelraNix.ML.QSS.DAL.RawDataStream rdstream = (SelraNix.ML.QSS.DAL.RawDataStream)stream.UnderlyingStream)
                    {
                        string itemId = rdstream.ItemID;
                        // Unlike addQuarItem, an already braced id is uppercased too; a null id
                        // throws on ToUpper, is caught below, and leaves the result FAILURE.
                        if (!String.IsNullOrEmpty(itemId) && itemId[0] != '{')
                        {
                            itemId = String.Concat('{', itemId, '}');
                        }
                        itemId = itemId.ToUpper();

                        // The close option passed to the DAL decides between the normal and the
                        // abort outcome; its result is what this method returns.
                        qr = m_rawdataDal.closeRawData(itemId, rdstream, closeOption);
                        rdstream.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed, so a failed close shows only as a
                    // FAILURE result.
                    m_mcx.logDebugError("QuarInputImpl::closeQuarStream:: Exception " + ex);
                }

                if (QSSRESULT.SUCCESS != qr)
                {
                    m_mcx.logDebugError("QuarInputImpl::closeQuarStream...FAILED");
                }
                else
                {
                    m_mcx.logDebugInfo("QuarInputImpl::closeQuarStream...ok");
                }

                // Closed explicitly and then disposed by the using block; the raw stream has
                // already been disposed by the inner using.
                stream.Close();
            }
			
			return qr;
		}

		#endregion
	}
}

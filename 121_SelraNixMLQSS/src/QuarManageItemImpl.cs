/*
 * Exposes quarantined items to remote callers. It reads item, part and threat rows from the items
 * data layer, reshapes them into hashtables keyed by schema property names, and hands content,
 * approval, resubmission and part discard to the source-specific plugin chosen by the item's
 * source id. Most read methods follow one pattern: check the item, map maintenance and resynch
 * status codes, copy the row's columns, resolve the plugin display name from the shared scan
 * plugin table, then let the source plugin adjust the result. Out parameters stay null on any
 * early return and are set only on success. Whole-item discard is queued on the discard queue
 * manager and a delta event is fired. Because the class derives from MarshalByRefObject, remote
 * clients call it by reference rather than receiving a copy.
 */
using System;
using System.Collections;
using System.IO;
using SelraNix.ML.QSS.SrcIDPlugins;
using SelraNix.ML.QSS.DAL;
using LANDETRO.Common.ModuleContext;
using MEC;
using MEC.TicketManager.Base;
using SelraNix.ML.QSS;

namespace SelraNix.ML.QSS
{
    /// <summary>
    /// Implementation class of the quarantine item management interface
    /// </summary>
    public class QuarManageItemImpl : MarshalByRefObject, IQuarManageItem, IQuarManageItemBase
    {
        /// <summary>
        /// Keys for the display source and destination addresses, used in the returned property
        /// table next to the ItemSchema keys. getItemProps fills them from the row's columns, or
        /// composes them through directory services when the column is empty.
        /// </summary>
        private const string ItemDisplaySrcAddrProp = "http://schemas.landetro.com/selranix/item/deliverytimepart/itemdisplaysrcaddr";
        private const string ItemDisplayDstAddrProp = "http://schemas.landetro.com/selranix/item/deliverytimepart/itemdisplaydstaddr";

        /// <summary>
        /// Member variables
        /// </summary>
        private IMcx m_mcx;
        /// <summary>
        /// These collaborators are only stored by the constructor. No method replaces them, so
        /// every call on one instance shares the same managers and data layers.
        /// </summary>
        private QssContextManager m_contextmanager;
        /// <summary>
        /// Holds ScanPlugInInfoTable, which is indexed by plugin info id to turn threat plugin ids
        /// into display names, priorities and parent links.
        /// </summary>
        private QssScanPlugInInfoManager m_scanplugininfomanager;
        private QssEventManager m_eventManager;
        /// <summary>
        /// Main data access object for item existence, source ids, property rows and threat lists.
        /// getMsecItemData reads through qssCoreCtx.ItemsDal instead.
        /// </summary>
        private IItemsDal m_itemsDal;
        private IRawDataDAL m_rawdataDal;
        private QssDiscardQueueManager m_dqmanager;
        private QssDirectoryServices m_dirsvc;
        /// <summary>
        /// Maps an item's source id to its IQssSrcIDExt plugin, which receives the source-specific
        /// work.
        /// </summary>
        private QssSrcIDPluginsManager m_srcIdPluginsManager;
        /// <summary>
        /// Passed to the source plugins together with this instance, so a plugin can reach both the
        /// core context and this object's own methods.
        /// </summary>
        private QssCoreCtx qssCoreCtx;

        //ticket manager
        private ITicketManager m_quarTicketManager;
        /// <summary>
        /// Lazily creates the ticket manager proxy on first access and caches it in
        /// m_quarTicketManager, so later reads reuse the same object. No lock guards the creation.
        /// </summary>
        private ITicketManager m_tickmanager
        {
            get
            {
                if (m_quarTicketManager == null)
                {
                    // The activator is created per first access and discarded; only the proxy
                    // object it returns is kept.
                    RemotingActivator m_activator = new RemotingActivator();
                    m_quarTicketManager = (ITicketManager)m_activator.GetObject(typeof(ITicketManager));
                }

                return m_quarTicketManager;
            }
        }
        /// <summary>
        /// Initialize m_mcx
        /// </summary>
        /// <param name="mcx"></param>
        public QuarManageItemImpl(
            IMcx mcx,
            QssContextManager contextmanager,
            QssScanPlugInInfoManager scanplugininfomanager,
            QssEventManager eventManager,
            IItemsDal itemsDal,
            IRawDataDAL rawdataDal,
            QssDiscardQueueManager dqmanager,
            QssDirectoryServices dirsvc,
            QssCoreCtx qssCoreCtx,
            QssSrcIDPluginsManager srcIDPluginManager)
        {
            // Stores the injected dependencies as they are, with no null checks. A null argument
            // only surfaces when a method first uses it.
            m_mcx = mcx;
            m_contextmanager = contextmanager;
            m_scanplugininfomanager = scanplugininfomanager;
            m_eventManager = eventManager;
            m_itemsDal = itemsDal;
            m_rawdataDal = rawdataDal;
            m_dqmanager = dqmanager;
            m_dirsvc = dirsvc;
            m_srcIdPluginsManager = srcIDPluginManager;
            this.qssCoreCtx = qssCoreCtx;
        }
        /// <summary>
        /// Copies one column from a data row into the result table under a schema property name.
        /// The target key is written on both branches, so it exists afterwards even when its value
        /// is null.
        /// </summary>
        private void addToHt(Hashtable pageRow, string fieldName, Hashtable itemProps, string propertyName)
        {
            object obj = pageRow[fieldName];
            // Database nulls come back as DBNull.Value. Here they are turned into plain null, so
            // callers never see DBNull in the values this helper copies.
            if (obj != null && obj != DBNull.Value)
            {
                itemProps[propertyName] = obj;
            }
            else
            {
                itemProps[propertyName] = null;
            }
        }
        /// <summary>
        /// Retrieves the properties of an Item
        /// </summary>
        /// <param name="itemid"></param>
        /// <param name="itemProps"></param>
        /// <returns></returns>
        public QSSRESULT getItemProps(string itemId, out Hashtable itemProps)
        {
            // Returns the item's property table. It runs the existence check, then the row read,
            // then copies the columns, resolves the top threat plugin, fills the display addresses
            // and lets the source plugin make its changes.
            m_mcx.logDebugInfo("QuarManageItemImpl::getItemProps...");
            QSSRESULT res = QSSRESULT.QSSRESULT_FAILED;
            itemProps = null;
            Hashtable newProps = new Hashtable();
            int scanplugininfoid = 0;
            ScanPlugInInfoEntry pieItem = null;
            object objPieID = null;
            // isItemInStore reports through status codes: TRUE means present, WARNING is turned
            // into RESYNCH for the client, MAINTENANCE passes through unchanged, and any other
            // code is logged and returned as is.
            res = m_itemsDal.isItemInStore(itemId);
            if (QSSRESULT.QSSRESULT_MAINTENANCE == res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::getItemProps,Maintenance in progress.");
                return res;
            }
            else
            if (QSSRESULT.QSSRESULT_WARNING == res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::getItemProps,Client resynch required.");
                return QSSRESULT.QSSRESULT_RESYNCH;
            }
            if (QSSRESULT.QSSRESULT_TRUE != res)
            {
                m_mcx.logDebugError("QuarManageItemImpl::getItemProps,isItemInStore FAILED,QSSRESULT[" + res + "]");
                return res;
            }

            Hashtable oneRow = null;
            // getItemProps must return OK here. Any other status except maintenance is logged as
            // an error and returned.
            res = m_itemsDal.getItemProps(itemId, out oneRow);
            if (QSSRESULT.QSSRESULT_MAINTENANCE == res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::getItemProps,Maintenance in progress.");
                return res;
            }
            else
            if (QSSRESULT.QSSRESULT_OK != res)
            {
                m_mcx.logDebugError("QuarManageItemImpl::getItemProps,getDataSetFromQuery FAILED,QSSRESULT[" + res + "]");
                return res;
            }

            m_mcx.logDebugInfo("QuarManageItemImpl::getItemProps,Transferring properties...");
            // Each call maps a lowercase column name to its ItemSchema key. Columns missing from
            // the row end up as null entries through addToHt.
            addToHt(oneRow, "itemid", newProps, ItemSchema.PROPID_ItemId);
            addToHt(oneRow, "itemidshort", newProps, ItemSchema.PROPID_ItemIdShort);
            addToHt(oneRow, "itemservername", newProps, ItemSchema.PROPID_ItemServerName);
            addToHt(oneRow, "itemsubject", newProps, ItemSchema.PROPID_ItemSubject);
            addToHt(oneRow, "itemdeliverytime", newProps, ItemSchema.PROPID_ItemDeliveryTime);
            addToHt(oneRow, "itemsourceclassid", newProps, ItemSchema.PROPID_ItemSourceClassId);
            addToHt(oneRow, "itemsourceid", newProps, ItemSchema.PROPID_ItemSourceId);
            addToHt(oneRow, "itemmultiparttype", newProps, ItemSchema.PROPID_ItemMultiPartType);
            addToHt(oneRow, "itemthreatreport", newProps, ItemSchema.PROPID_ItemThreatReport);
            addToHt(oneRow, "itempartcount", newProps, ItemSchema.PROPID_ItemPartCount);
            addToHt(oneRow, "itemtopthreaterror", newProps, ItemSchema.PROPID_ItemTopThreatError);

            //compose new props..
            addToHt(oneRow, "itemdisplaysrcaddr", newProps, ItemDisplaySrcAddrProp);
            addToHt(oneRow, "itemdisplaydstaddr", newProps, ItemDisplayDstAddrProp);

            // Resolves the top threat plugin. Example: if the id is 12 and entry 12 has the parent
            // flag set with parent id 3, the name and id reported come from entry 3. Without the
            // flag they come from entry 12 itself.
            objPieID = oneRow["itemtopthreatpluginid"];
            if (objPieID != null)
            {
                scanplugininfoid = (int)objPieID;
                pieItem = (ScanPlugInInfoEntry)m_scanplugininfomanager.ScanPlugInInfoTable[scanplugininfoid];
                if (pieItem != null)
                {
                    // Some plugins show their parent's name. The entry for the parent id is looked
                    // up in the same table and read without a null test.
                    if (pieItem.ScanPlugInUseParentPlugInDisplayName == true)
                    {
                        int parentid = pieItem.ScanPlugInParentId;
                        ScanPlugInInfoEntry pieParent = (ScanPlugInInfoEntry)m_scanplugininfomanager.ScanPlugInInfoTable[parentid];
                        newProps[ItemSchema.PROPID_ItemTopThreatPlugInDisplayName] = pieParent.ScanPlugInDisplayName;
                        newProps[ItemSchema.PROPID_ItemTopThreatPlugInId] = parentid;
                    }
                    else
                    {
                        newProps[ItemSchema.PROPID_ItemTopThreatPlugInDisplayName] = pieItem.ScanPlugInDisplayName;
                        newProps[ItemSchema.PROPID_ItemTopThreatPlugInId] = pieItem.ScanPlugInId;
                    }
                }
                else
                {
                    // The id is present but not in the plugin table, so placeholder values "N/A"
                    // and -1 are reported instead.
                    newProps[ItemSchema.PROPID_ItemTopThreatPlugInDisplayName] = "N/A";
                    newProps[ItemSchema.PROPID_ItemTopThreatPlugInId] = -1;
                }
            }

            //for legacy quarstore we need to compose these.
            m_mcx.logDebugInfo("QuarManageitemImpl::getItemProps,Checking...");
            // Composes the source address when the stored value is absent, null or only
            // whitespace. TrimStart and TrimEnd with an empty char array trim whitespace.
            // Directory services receives the whole table gathered so far, so this runs after the
            // column copy.
            if (!newProps.ContainsKey(ItemDisplaySrcAddrProp) ||
                newProps[ItemDisplaySrcAddrProp] == null ||
                newProps[ItemDisplaySrcAddrProp] == DBNull.Value ||
                ((String)newProps[ItemDisplaySrcAddrProp]).TrimStart(new char[] { }).TrimEnd(new char[] { }).Length == 0)
            {
                m_mcx.logDebugInfo("QuarManageitemImpl::getItemProps,Composing ItemDisplaySrcAddr...");
                newProps[ItemDisplaySrcAddrProp] = m_dirsvc.composedisplaysrc(newProps);
                m_mcx.logDebugInfo("QuarManageitemImpl::getItemProps,Composing ItemDisplaySrcAddr...ok");
            }
            // Runs after the source address block, so composedisplaydst already sees any composed
            // source address in newProps.
            if (!newProps.ContainsKey(ItemDisplayDstAddrProp) ||
                newProps[ItemDisplayDstAddrProp] == null ||
                newProps[ItemDisplayDstAddrProp] == DBNull.Value ||
                ((String)newProps[ItemDisplayDstAddrProp]).TrimStart(new char[] { }).TrimEnd(new char[] { }).Length == 0)
            {
                m_mcx.logDebugInfo("QuarManageitemImpl::getItemProps,Composing ItemDisplayDstAddr...");
                newProps[ItemDisplayDstAddrProp] = m_dirsvc.composedisplaydst(newProps);
                m_mcx.logDebugInfo("QuarManageitemImpl::getItemProps,Composing ItemDisplayDstAddr...ok");
            }

            //upcall to the source specific plugin to extract other stuff from the item.
            int sourceid = (int)oneRow["itemsourceid"];
            // The plugin hook runs last and gets newProps by reference, so it can add, change or
            // replace any value set above before it is returned.
            IQssSrcIDExt srcidext = (IQssSrcIDExt)m_srcIdPluginsManager.getPlugin(sourceid);
            srcidext.getItemProps(oneRow, ref newProps);
            m_mcx.logDebugInfo("QuarManageItemImpl::getItemProps,Transferring properties...ok");
            // itemProps is assigned only here. Every earlier return leaves the caller with null.
            itemProps = newProps;
            m_mcx.logDebugInfo("QuarManageItemImpl::getItemProps...ok");
            return QSSRESULT.QSSRESULT_OK;
        }
        /// <summary>
        /// Retrieves the full threat list
        /// </summary>
        /// <param name="itemid"></param>
        /// <param name="itemThreats"></param>
        /// <returns></returns>
        public QSSRESULT getItemFullThreatList(string itemId, out ArrayList itemThreats)
        {
            // Builds a list with one property table per threat of the item. The source id lookup
            // is also the existence check.
            m_mcx.logDebugInfo("QuarManageItemImpl::getItemFullThreatList...");
            itemThreats = null;
            QSSRESULT res = QSSRESULT.QSSRESULT_FAILED;
            ArrayList threats = new ArrayList();
            int mSourceID;

            // Unlike isItemInStore, this lookup reports a missing item as FAILED. That code is
            // turned into RESYNCH, so ordinary failures of this call also reach the client as
            // RESYNCH.
            res = m_itemsDal.getItemSourceID 
                (itemId, out mSourceID);
            if (QSSRESULT.QSSRESULT_MAINTENANCE == res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::getItemFullThreatList,Maintenance in progress.");
                return res;
            }
            else
            if (QSSRESULT.QSSRESULT_FAILED == res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::getItemFullThreatList,Client resynch required.");
                return QSSRESULT.QSSRESULT_RESYNCH;
            }
            if (QSSRESULT.QSSRESULT_OK != res)
            {
                m_mcx.logDebugError("QuarManageItemImpl::getItemFullThreatList,isItemInStore FAILED,QSSRESULT[" + res + "]");
                return res;
            }

            ArrayList tableThreats = null;
            // The data layer returns the rows as hashtables keyed by lowercase column name. Any
            // status other than OK or maintenance stops the method.
            res = m_itemsDal.getItemFullThreatList(itemId, out tableThreats);
            if (QSSRESULT.QSSRESULT_MAINTENANCE == res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::getItemFullThreatList,Maintenance in progress.");
                return res;
            }
            else
            if (QSSRESULT.QSSRESULT_OK != res)
            {
                m_mcx.logDebugError("QuarManageItemImpl::getItemFullThreatList,getDataSetFromQuery FAILED,QSSRESULT[" + res + "]");
                return res;
            }

            //begin source plugin specific extension
            IQssSrcIDExt sourceExt = (IQssSrcIDExt)m_srcIdPluginsManager.getPlugin(mSourceID);

            // The source plugin is fetched once, before the loop, and the same instance handles
            // every threat row.
            m_mcx.logDebugInfo("QuarManageItemImpl::getItemFullThreatList,Transferring threat list...");
            // An empty row list still succeeds, and itemThreats is then an empty, non-null
            // ArrayList.
            foreach (Hashtable pageRow in tableThreats)
            {
                Hashtable newProps = new Hashtable();
                int scanplugininfoid = 0;
                ScanPlugInInfoEntry pieItem = null;
                object objPieID = null;
                addToHt(pageRow, "threatpluginid", newProps, ItemSchema.PROPNAME_ThreatPlugInId);
                addToHt(pageRow, "threatdetail", newProps, ItemSchema.PROPNAME_ThreatDetail);
                addToHt(pageRow, "threaterror", newProps, ItemSchema.PROPNAME_ThreatError);

                // With a known plugin, the display name and priority come from the shared scan
                // plugin table, not from the threat row.
                objPieID = pageRow["threatpluginid"];
                if (objPieID != null)
                {
                    scanplugininfoid = (int)objPieID;
                    pieItem = (ScanPlugInInfoEntry)m_scanplugininfomanager.ScanPlugInInfoTable[scanplugininfoid];
                    if (pieItem != null)
                    {
                        newProps[ItemSchema.PROPNAME_ThreatPlugInDisplayName] = pieItem.ScanPlugInDisplayName;
                        newProps[ItemSchema.PROPNAME_ThreatPriority] = pieItem.ScanPlugInThreatPriority;
                    }
                    else
                    {
                        // For an id not in the table the name is "N/A". Since the threat row's own
                        // priority column is not copied into newProps here, the priority check
                        // finds null and sets 0.
                        newProps[ItemSchema.PROPNAME_ThreatPlugInDisplayName] = "N/A";
                        if (newProps[ItemSchema.PROPNAME_ThreatPriority] == null)
                            newProps[ItemSchema.PROPNAME_ThreatPriority] = 0;
                    }
                }

                //calls the sourceplugin the chance to modify the threat props
                sourceExt.getItemThreatProps(pageRow, ref newProps);
                // Each table is added after the plugin hook has run, so the list holds the
                // plugin's changes.
                threats.Add(newProps);
            }
            m_mcx.logDebugInfo("QuarManageItemImpl::getItemFullThreatList,Transferring threat list...ok");
            itemThreats = threats;
            m_mcx.logDebugInfo("QuarManageItemImpl::getItemFullThreatList...ok");
            return QSSRESULT.QSSRESULT_OK;
        }
        /// <summary>
        /// Retrieves the root threat list 
        /// </summary>
        /// <param name="itemid"></param>
        /// <param name="itemThreats"></param>
        /// <returns></returns>
        public QSSRESULT getItemRootThreatList(string itemId, out ArrayList itemThreats)
        {
            // Same status mapping as getItemProps. The row shape differs from the full list: the
            // infringed rule id and the row's own priority are copied, and no source plugin hook
            // runs.
            m_mcx.logDebugInfo("QuarManageItemImpl::getItemRootThreatList...");
            QSSRESULT res = QSSRESULT.QSSRESULT_FAILED;
            itemThreats = null;
            ArrayList threats = new ArrayList();
            res = m_itemsDal.isItemInStore(itemId);
            if (QSSRESULT.QSSRESULT_MAINTENANCE == res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::getItemRootThreatList,Maintenance in progress.");
                return res;
            }
            if (QSSRESULT.QSSRESULT_WARNING == res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::getItemRootThreatList,Client resynch required.");
                return QSSRESULT.QSSRESULT_RESYNCH;
            }
            if (QSSRESULT.QSSRESULT_TRUE != res)
            {
                m_mcx.logDebugError("QuarManageItemImpl::getItemRootThreatList,isItemInStore FAILED,QSSRESULT[" + res + "]");
                return res;
            }

            ArrayList tableThreats = null;
            res = m_itemsDal.getItemRootThreatList(itemId, out tableThreats);
            if (QSSRESULT.QSSRESULT_MAINTENANCE == res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::getItemRootThreatList,Maintenance in progress.");
                return res;
            }
            else
            if (QSSRESULT.QSSRESULT_OK != res)
            {
                m_mcx.logDebugError("QuarManageItemImpl::getItemRootThreatList,getDataSetFromQuery FAILED,QSSRESULT[" + res + "]");
                return res;
            }

            m_mcx.logDebugInfo("QuarManageItemImpl::getItemRootThreatList,Transferring threat list...");
            // Each threat row gets a new table, so the entries in the returned list share no
            // references.
            foreach (Hashtable pageRow in tableThreats)
            {
                Hashtable newProps = new Hashtable();
                int scanplugininfoid = 0;
                ScanPlugInInfoEntry pieItem = null;
                object objPieID = null;
                addToHt(pageRow, "threatinfringedruleid", newProps, ItemSchema.PROPNAME_ThreatInfringedRuleId);
                addToHt(pageRow, "threatdetail", newProps, ItemSchema.PROPNAME_ThreatDetail);
                addToHt(pageRow, "threaterror", newProps, ItemSchema.PROPNAME_ThreatError);
                addToHt(pageRow, "threatpriority", newProps, ItemSchema.PROPNAME_ThreatPriority);
                
                objPieID = pageRow["threatpluginid"];
                if (objPieID != null)
                {
                    // The plugin id is written back from the row even when it is not in the table,
                    // with "N/A" as the name, so callers keep the raw id.
                    scanplugininfoid = (int)pageRow["threatpluginid"];
                    pieItem = (ScanPlugInInfoEntry)m_scanplugininfomanager.ScanPlugInInfoTable[scanplugininfoid];
                    if (pieItem != null)
                    {
                        newProps[ItemSchema.PROPNAME_ThreatPlugInDisplayName] = pieItem.ScanPlugInDisplayName;
                    }
                    else
                    {
                        newProps[ItemSchema.PROPNAME_ThreatPlugInDisplayName] = "N/A";
                    }
                    newProps[ItemSchema.PROPNAME_ThreatPlugInId] = scanplugininfoid;
                }

                threats.Add(newProps);
            }
            m_mcx.logDebugInfo("QuarManageItemImpl::getItemRootThreatList,Transferring threat list...");

            // The out list is set only after all rows have been converted. An exception while
            // converting leaves it null.
            itemThreats = threats;
            m_mcx.logDebugInfo("QuarManageItemImpl::getItemRootThreatList...ok");
            return QSSRESULT.QSSRESULT_OK;
        }
        /// <summary>
        /// Retrieves the actual content of an Item
        /// </summary>
        /// <param name="itemid"></param>
        /// <param name="itemData"></param>
        /// <returns></returns>
        public QSSRESULT getItemData(string itemId, out Stream itemData)
        {
            // Content retrieval is handed entirely to the source plugin. This object and the core
            // context are passed in so the plugin can call back. A failed source id lookup returns
            // its status unchanged, without the resynch mapping.
            itemData = null;
            m_mcx.logDebugInfo("QuarManageItemImpl::getItemData.");
            int sourceid = 0;
            QSSRESULT res = m_itemsDal.getItemSourceID(itemId, out sourceid);
            if (QSSRESULT.QSSRESULT_OK != res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::getItemData...source id not found");
                return res;
            }
            m_mcx.logDebugInfo(String.Format("QuarManageItemImpl::getItemData [sourceid: {0}]", sourceid));
            IQssSrcIDExt srcidext = (IQssSrcIDExt)m_srcIdPluginsManager.getPlugin(sourceid);
            return srcidext.getItemData(this, qssCoreCtx, itemId, out itemData);
        }
        public QSSRESULT getMsecItemData(string itemId, out Hashtable itemProps)
        {
            // Unlike the other readers, itemProps starts as an empty table, not null, so an early
            // return still gives the caller a non-null table.
            itemProps = new Hashtable();
            m_mcx.logDebugInfo("QuarManageItemImpl::getMsecItemData.");
            int sourceid = 0;
            // The source id is only used here to check that the item exists and for logging. The
            // extended properties are read through the core context's data layer, not m_itemsDal.
            QSSRESULT res = m_itemsDal.getItemSourceID(itemId, out sourceid);
            if (QSSRESULT.QSSRESULT_OK != res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::getMsecItemData...source id not found");
                return res;
            }
            m_mcx.logDebugInfo(String.Format("QuarManageItemImpl::getMsecItemData [sourceid: {0}]", sourceid));
            return qssCoreCtx.ItemsDal.getItemExtProps(itemId, out itemProps);
        }
        /// <summary>
        /// Requests for the removal of an Item from the quarstore
        /// </summary>
        /// <param name="itemid"></param>
        /// <returns></returns>
        public QSSRESULT discardItem(string itemId)
        {
            // Removal is not done here: after the existence checks a delta event is fired and a
            // discard request is queued. Only the queue call's status is returned.
            m_mcx.logDebugInfo("QuarManageItemImpl::discardItem...");
            QSSRESULT res = QSSRESULT.QSSRESULT_FAILED;
           
            res = m_itemsDal.isItemInStore(itemId);
            if (QSSRESULT.QSSRESULT_MAINTENANCE == res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::discardItem,Maintenance in progress.");
                return res;
            }
            if (QSSRESULT.QSSRESULT_WARNING == res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::discardItem,Client resynch required.");
                return QSSRESULT.QSSRESULT_RESYNCH;
            }
            if (QSSRESULT.QSSRESULT_TRUE != res)
            {
                m_mcx.logDebugError("QuarManageItemImpl::discardItem,isItemInStore FAILED,QSSRESULT[" + res + "]");
                return res;
            }
            // The event fires before the request is queued, so it is raised even when queueing
            // fails.
            m_eventManager.TriggerQssEventDelta();

            // Queueing returns OK without having removed the item. Actual removal is left to the
            // discard queue manager.
            res = m_dqmanager.queueDiscardItemRequest(itemId);
            if (QSSRESULT.QSSRESULT_OK == res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::discardItem...ok");
            }
            else
            {
                m_mcx.logDebugError("QuarManageItemImpl::discardItem...FAILED,QSSRESULT[" + res + "]");
            }
            return res;
        }
        /// <summary>
        /// Requests for the resubmit of a quarantined item
        /// </summary>
        /// <param name="itemid"></param>
        /// <returns></returns>
        public QSSRESULT resubmitItem(string itemId, Hashtable addparams)
        {
            // The source plugin does all the resubmit work. addparams is passed through unchanged
            // and may be null.
            m_mcx.logDebugInfo("QuarManageItemImpl::resubmitItem.");
            int sourceid = 0;
            QSSRESULT res = m_itemsDal.getItemSourceID(itemId, out sourceid);
            if (QSSRESULT.QSSRESULT_OK != res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::resubmitItem...source id not found");
                return res;
            }
            IQssSrcIDExt srcidext = (IQssSrcIDExt)m_srcIdPluginsManager.getPlugin(sourceid);
            return srcidext.resubmitItem(this, qssCoreCtx, itemId, addparams);
        }
        /// <summary>
        /// Same as the full overload with null additional parameters.
        /// </summary>
        public QSSRESULT resubmitItem(string itemId)
        {
            return resubmitItem(itemId, null);
        }
        /// <summary>
        /// Requests for the approval of a quarantined item
        /// </summary>
        /// <param name="itemid"></param>
        /// <returns></returns>
        public QSSRESULT approveItem(string itemId, Hashtable addparams)
        {
            // The source plugin does all the approve work, with the same lookup and pass-through
            // as resubmitItem. A lookup failure is returned as is.
            m_mcx.logDebugInfo("QuarManageItemImpl::approveItem.");
            int sourceid = 0;
            QSSRESULT res = m_itemsDal.getItemSourceID(itemId, out sourceid);
            if (QSSRESULT.QSSRESULT_OK != res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::approveItem...source id not found");
                return res;
            }
            IQssSrcIDExt srcidext = (IQssSrcIDExt)m_srcIdPluginsManager.getPlugin(sourceid);
            return srcidext.approveItem(this, qssCoreCtx, itemId, addparams);
        }
        /// <summary>
        /// Same as the full overload with null additional parameters.
        /// </summary>
        public QSSRESULT approveItem(string itemId)
        {
            return approveItem(itemId, null);
        }

        /// <summary>
        /// Retrieves the properties of an Item Part
        /// </summary>
        /// <param name="itemid"></param>
        /// <param name="partindex"></param>
        /// <param name="partProps"></param>
        /// <returns></returns>
        public QSSRESULT getItemPartProps(string itemId, int partIndex, out Hashtable partProps)
        {
            // Builds the properties of one part in three steps: the part row, the part's top
            // threat, and the source plugin hook. Any step that returns a non-OK status ends the
            // method, and partProps stays null.
            m_mcx.logDebugInfo("QuarManageItemImpl::getItemPartProps...");
            QSSRESULT res = QSSRESULT.QSSRESULT_FAILED;
            partProps = null;
            Hashtable newProps = new Hashtable();
            int scanplugininfoid = 0;
            ScanPlugInInfoEntry pieItem = null;
            object objPieID = null;

            int sourceID;
            // As in getItemFullThreatList, FAILED from the source id lookup is reported to the
            // client as RESYNCH.
            res = m_itemsDal.getItemSourceID(itemId, out sourceID);
            if (QSSRESULT.QSSRESULT_MAINTENANCE == res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::getItemPartProps,Maintenance in progress.");
                return res;
            }
            if (QSSRESULT.QSSRESULT_FAILED == res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::getItemPartProps,Client resynch required.");
                return QSSRESULT.QSSRESULT_RESYNCH;
            }
            if (QSSRESULT.QSSRESULT_OK != res)
            {
                m_mcx.logDebugError("QuarManageItemImpl::getItemPartProps,isItemInStore FAILED,QSSRESULT[" + res + "]");
                return res;
            }

            Hashtable tablePartProps;
            // partIndex goes straight to the data layer, which decides what an unknown index
            // returns.
            res = m_itemsDal.getItemPartProps(itemId, partIndex, out tablePartProps);
            if (QSSRESULT.QSSRESULT_MAINTENANCE == res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::getItemPartProps,Maintenance in progress.");
                return res;
            }
            else
            if (QSSRESULT.QSSRESULT_OK != res)
            {
                m_mcx.logDebugError("QuarManageItemImpl::getItemPartProps,getDataSetFromQuery FAILED,QSSRESULT[" + res + "]");
                return res;
            }

            m_mcx.logDebugInfo("QuarManageItemImpl::getItemPartProps,Transferring properties...");
            addToHt(tablePartProps, "partdisplayname", newProps, ItemSchema.PROPNAME_PartDisplayName);
            addToHt(tablePartProps, "partfilename", newProps, ItemSchema.PROPNAME_PartFileName);
            addToHt(tablePartProps, "partcontentlength", newProps, ItemSchema.PROPNAME_PartContentLength);
            addToHt(tablePartProps, "partcontenttype", newProps, ItemSchema.PROPNAME_PartContentType);
            addToHt(tablePartProps, "partcontentcodepage", newProps, ItemSchema.PROPNAME_PartContentCodePage);
            addToHt(tablePartProps, "partencoding", newProps, ItemSchema.PROPNAME_PartEncoding);
            addToHt(tablePartProps, "partrawdatafile", newProps, ItemSchema.PROPNAME_PartRawDataFile);
            addToHt(tablePartProps, "partindex", newProps, ItemSchema.PROPNAME_PartIndex);
            // These two keys are literal column names, not schema constants, so they appear under
            // the same names the row uses.
            addToHt(tablePartProps, "itemid", newProps, "itemid");
            addToHt(tablePartProps, "partid", newProps, "partid");
            m_mcx.logDebugInfo("QuarManageItemImpl::getItemPartProps,Transferring properties...ok");

            //start getting the top threat of the part
            Hashtable tableTopThreat;
            // A second query fetches the part's top threat. Its log messages say getItemProps, but
            // they come from this method.
            res = m_itemsDal.getItemPartTopThreat(itemId, partIndex, out tableTopThreat);
            if (QSSRESULT.QSSRESULT_MAINTENANCE == res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::getItemProps,Querying part top threat...Maintenance in progress.");
                return res;
            }
            else
            if (QSSRESULT.QSSRESULT_OK != res)
            {
                m_mcx.logDebugError("QuarManageItemImpl::getItemProps,getDataSetFromQuery FAILED,QSSRESULT[" + res + "]");
                return res;
            }
            m_mcx.logDebugInfo("QuarManageItemImpl::getItemPartProps,Querying part top threat...ok");

            //transfer
            m_mcx.logDebugInfo("QuarManageItemImpl::getItemPartProps,Getting top threat data...");
            // An empty result means the part has no top threat. Then no top threat keys are added,
            // not even null ones.
            if (tableTopThreat.Count > 0)
            {
                addToHt(tableTopThreat, "threaterror", newProps, ItemSchema.PROPNAME_PartTopThreatError);
                // The top threat's priority goes under the general ThreatPriority key. No plugin
                // id key is added, only the display name.
                addToHt(tableTopThreat, "threatpriority", newProps, ItemSchema.PROPNAME_ThreatPriority);
                objPieID = tableTopThreat["threatpluginid"];
                if (objPieID != null)
                {
                    scanplugininfoid = (int)tableTopThreat["threatpluginid"];
                    pieItem = (ScanPlugInInfoEntry)m_scanplugininfomanager.ScanPlugInInfoTable[scanplugininfoid];
                    if (pieItem != null)
                    {
                        newProps[ItemSchema.PROPNAME_PartTopThreatPlugInDisplayName] = pieItem.ScanPlugInDisplayName;
                    }
                    else
                    {
                        newProps[ItemSchema.PROPNAME_PartTopThreatPlugInDisplayName] = "N/A";
                    }
                }
            }

            //begin source plugin specific extension
            IQssSrcIDExt sourceExt = (IQssSrcIDExt)m_srcIdPluginsManager.getPlugin(sourceID);

            //calls the sourceplugin the chance to modify the itempartprops
            sourceExt.getItemPartProps(tablePartProps, ref newProps);
            // The hook runs after the top threat data has been copied. It gets the raw part row,
            // not the top threat row, and may change any value in newProps.
            m_mcx.logDebugInfo("QuarManageItemImpl::getItemPartProps,Getting top threat data...ok");
            partProps = newProps;
            m_mcx.logDebugInfo("QuarManageItemImpl::getItemPartProps...ok");
            return QSSRESULT.QSSRESULT_OK;
        }
        /// <summary>
        /// Retrieves the threat list of an Item Part
        /// </summary>
        /// <param name="itemid"></param>
        /// <param name="partindex"></param>
        /// <param name="itemPartThreats"></param>
        /// <returns></returns>
        public QSSRESULT getItemPartThreatList(string itemId, int partIndex, out ArrayList itemPartThreats)
        {
            // Same checks and row handling as getItemRootThreatList, limited to the threats of one
            // part.
            m_mcx.logDebugInfo("QuarManageItemImpl::getItemPartThreatList...");
            QSSRESULT res = QSSRESULT.QSSRESULT_FAILED;
            itemPartThreats = null;
            ArrayList threats = new ArrayList();

            res = m_itemsDal.isItemInStore(itemId);
            if (QSSRESULT.QSSRESULT_MAINTENANCE == res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::getItemPartThreatList,Maintenance in progress.");
                return res;
            }
            if (QSSRESULT.QSSRESULT_WARNING == res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::getItemPartThreatList,Client resynch required.");
                return QSSRESULT.QSSRESULT_RESYNCH;
            }
            if (QSSRESULT.QSSRESULT_TRUE != res)
            {
                m_mcx.logDebugError("QuarManageItemImpl::getItemPartThreatList,isItemInStore FAILED,QSSRESULT[" + res + "]");
                return res;
            }

            ArrayList tableThreats = null;
            // The part's threats are read as a list of rows. Maintenance and other failures end
            // the method before any conversion.
            res = m_itemsDal.getItemPartThreatList(itemId, partIndex, out tableThreats);
            if (QSSRESULT.QSSRESULT_MAINTENANCE == res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::getItemPartThreatList,Maintenance in progress.");
                return res;
            }
            if (QSSRESULT.QSSRESULT_OK != res)
            {
                m_mcx.logDebugError("QuarManageItemImpl::getItemPartThreatList,getDataSetFromQuery FAILED,QSSRESULT[" + res + "]");
                return res;
            }

            m_mcx.logDebugInfo("QuarManageItemImpl::getItemPartThreatList,Transferring threat list...");
            // Each row gets its infringed rule id, priority and, when a plugin id is present, the
            // raw id and its resolved name. "N/A" is used for ids not in the table.
            foreach (Hashtable pageRow in tableThreats)
            {
                Hashtable newProps = new Hashtable();
                int scanplugininfoid = 0;
                ScanPlugInInfoEntry pieItem = null;
                object objPieID = null;
                addToHt(pageRow, "threatinfringedruleid", newProps, ItemSchema.PROPNAME_ThreatInfringedRuleId);
                addToHt(pageRow, "threatdetail", newProps, ItemSchema.PROPNAME_ThreatDetail);
                addToHt(pageRow, "threaterror", newProps, ItemSchema.PROPNAME_ThreatError);
                addToHt(pageRow, "threatpriority", newProps, ItemSchema.PROPNAME_ThreatPriority);

                objPieID = pageRow["threatpluginid"];
                if (objPieID != null)
                {
                    scanplugininfoid = (int)pageRow["threatpluginid"];
                    pieItem = (ScanPlugInInfoEntry)m_scanplugininfomanager.ScanPlugInInfoTable[scanplugininfoid];
                    if (pieItem != null)
                    {
                        newProps[ItemSchema.PROPNAME_ThreatPlugInDisplayName] = pieItem.ScanPlugInDisplayName;
                    }
                    else
                    {
                        newProps[ItemSchema.PROPNAME_ThreatPlugInDisplayName] = "N/A";
                    }
                    newProps[ItemSchema.PROPNAME_ThreatPlugInId] = scanplugininfoid;
                }

                threats.Add(newProps);
            }
            m_mcx.logDebugInfo("QuarManageItemImpl::getItemPartThreatList,Transferring threat list...");
            
            // An item whose part has no threats yields an empty list with status OK.
            itemPartThreats = threats;
            m_mcx.logDebugInfo("QuarManageItemImpl::getItemPartThreatList...ok");
            return QSSRESULT.QSSRESULT_OK;
        }
        /// <summary>
        /// Retrieves the actual content of an Item Part
        /// </summary>
        /// <param name="itemid"></param>
        /// <param name="partindex"></param>
        /// <param name="partData"></param>
        /// <returns></returns>
        public QSSRESULT getItemPartData(string itemId, int partIndex, out Stream partData)
        {
            // Part content is read by the source plugin, like getItemData. The out stream stays
            // null if the source id lookup fails.
            partData = null;
            m_mcx.logDebugInfo("QuarManageItemImpl::getItemPartData.");
            int sourceid = 0;
            QSSRESULT res = m_itemsDal.getItemSourceID(itemId, out sourceid);
            if (QSSRESULT.QSSRESULT_OK != res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::getItemPartData...source id not found");
                return res;
            }
            IQssSrcIDExt srcidext = (IQssSrcIDExt)m_srcIdPluginsManager.getPlugin(sourceid);
            return srcidext.getItemPartData(this, qssCoreCtx, itemId, partIndex, out partData);
        }
        /// <summary>
        /// Attempts to discard an Item Part
        /// </summary>
        /// <param name="itemid"></param>
        /// <param name="partindex"></param>
        /// <returns></returns>
        public QSSRESULT discardItemPart(string itemId, int partIndex)
        {
            // Unlike discardItem, discarding a part is left entirely to the source plugin. No
            // delta event is fired and nothing goes on the discard queue.
            m_mcx.logDebugInfo("QuarManageItemImpl::discardItemPart.");
            int sourceid = 0;
            QSSRESULT res = m_itemsDal.getItemSourceID(itemId, out sourceid);
            if (QSSRESULT.QSSRESULT_OK != res)
            {
                m_mcx.logDebugInfo("QuarManageItemImpl::discardItemPart...source id not found");
                return res;
            }
            IQssSrcIDExt srcidext = (IQssSrcIDExt)m_srcIdPluginsManager.getPlugin(sourceid);
            return srcidext.discardItemPart(this, qssCoreCtx, itemId, partIndex);
        }

        /// <summary>
        /// Returns the data layer's file name as is. There is no existence check and no status
        /// code, so failure handling depends on getFullFilename in the data layer.
        /// </summary>
        public string getFullFilename(string itemid)
        {
            m_mcx.logDebugInfo("QuarManageItemImpl::getFilename.");
            return m_itemsDal.getFullFilename(itemid);
        }
    }
}

/*
 * Manages quarantine filter definitions through a filters data layer that initQuarFilterManager
 * loads by reflection. Most public methods forward to that layer, so they work only after init has
 * set m_dal. Init also starts a timer whose handler runs the purge chain onFilterPurgeInterval,
 * doFilterListPurge, doFilterPurge. That chain discards, through m_manageitem, every quarantined
 * item that matches a filter and is older than the filter's purge interval. Two events coordinate
 * this work: m_evtFilterPurgeInProgress lets only one purge run at a time and lets
 * uninitQuarFilterManager wait for it, and m_evtShutdown makes running purge loops stop early.
 */
namespace SelraNix.ML.QSS
{
    using SelraNix.ML.QSS.DAL;
    using SelraNix.ML.QSS.DAL.QuarFilters;
    using LANDETRO.Common.ModuleContext;
    using MEC;
    using MEC.Configuration.Base;
    using System;
    using System.Collections;
    using System.Configuration;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Timers;

    public class QuarFilterManagerImpl : MarshalByRefObject, IQuarFilterManager
    {
        /// <summary>
        /// The purge event starts signaled, meaning no purge is running, and shutdown starts
        /// unsignaled. The timer is created here but gets no handler or interval until
        /// initQuarFilterManager.
        /// </summary>
        public QuarFilterManagerImpl(LANDETRO.Common.ModuleContext.IMcx mcx, QssScanPlugInInfoManager scanplugininfomanager, IItemsDal itemsDal, QuarManageItemImpl manageitem, QssDirectoryServices dirsvc)
        {
            this.m_mcx = mcx;
            this.m_scanplugininfomanager = scanplugininfomanager;
            this.m_itemsDal = itemsDal;
            this.m_manageitem = manageitem;
            this.m_dirsvc = dirsvc;
            this.m_evtShutdown = new ManualResetEvent(false);
            this.m_timerFilterPurge = new System.Timers.Timer();
            this.m_evtFilterPurgeInProgress = new ManualResetEvent(true);
        }



        public QSSRESULT createFilterDef(out IQuarFilterDef filterDef)
        {
            // The out value must be assigned before it can be passed by ref; the data layer then
            // fills it in.
            filterDef = null;

            return this.m_dal.createFilterDef(ref filterDef);
        }

        public QSSRESULT createFilterDef(out IQuarFilterDef filterDef, string filterId)
        {
            filterDef = null;

            return this.m_dal.createFilterDef(ref filterDef, filterId);
        }

        public QSSRESULT createFilterDefForMEC(out IQuarFilterDef filterDef, string filterID)
        {
            filterDef = null;
            return this.m_dal.createFilterDefForMEC(ref filterDef, filterID);
        }

        /// <summary>
        /// Loads the filter definition and returns a snapshot of the quarantined items matching it.
        /// </summary>
        /// <returns>The quar snap shot from filter.</returns>
        /// <param name="filterId">Filter identifier.</param>
        /// <param name="sortPropsOverride">Sort properties override.</param>
        /// <param name="itemsPerPage">Items per page.</param>

        public IQuarSnapShotFromFilter getQuarSnapShotFromFilter(string filterId, QuarSortPropsCollection sortPropsOverride, int itemsPerPage)
        {
            IQuarFilterDef filterDef = null;

            // filterDef is whatever the data layer filled in for this id, and it is passed on
            // unchanged to build the snapshot.
            this.loadFilterDef(filterId, out filterDef);
            return getQuarSnapShotFromFilter(filterDef, sortPropsOverride, itemsPerPage);

        }

        public IQuarSnapShotFromFilter getQuarSnapShotFromFilter(IQuarFilterDef filterDef, QuarSortPropsCollection sortPropsOverride, int itemsPerPage)
        {
            // The items data layer applies the filter and uses the plug-in info and directory
            // services to build a paged snapshot of matching items.
            return this.m_itemsDal.getSnapShotFromFilter(this.m_scanplugininfomanager, this.m_dirsvc, filterDef, sortPropsOverride, itemsPerPage);
        }

        /// <summary>
        /// purge the quar items that are satisfying with the filter condition.
        /// </summary>
        /// <param name="strFilterId">quarantined filter Id</param>
        private void doFilterPurge(string strFilterId)
        {
            IQuarFilterDef filterDef = null;
            IQuarFilterBase filter = null;
            QuarComplexFilter filterPurge = null;
            QuarSimpleFilter filterItemQuarStoreInterval = null;
            int qssTime = 0;
            int nTimeLimit = 0;

            // Nothing is purged when the loaded definition has an empty filter string.
            this.m_dal.loadFilterDef(strFilterId, ref filterDef);

            if (!string.IsNullOrEmpty(filterDef.FilterDefString))
            {
                filter = QuarFilterCoDec.GetFilterFromDefString(filterDef.FilterDefString);

                //Obtain the current time.
                if (QSSRESULT.SUCCESS != this.m_itemsDal.getQssTime(out qssTime))
                {
                    return;
                }

                //Obtain the items which should be removed.
                nTimeLimit = qssTime - (filterDef.AutoPurgeInterval * 24); //subtract the hours
                this.m_mcx.logDebugInfo("doFilterPurge::" + filterDef.FilterDisplayName);
                this.m_mcx.logDebugInfo("doFilterPurge::Checking for items which have expired...");
                //Apply the following logic:
                // Filter && ItemQuarStoreTime < nTimeLimit

                filterPurge = new QuarComplexFilter(EXPRESSIONOPERATORS.EXPRESSION_AND);
                this.m_mcx.logDebugInfo("doFilterPurge::1...");
                filterItemQuarStoreInterval = new QuarSimpleFilter("ItemQuarStoreTime", FILTEROPERATORS.FILTER_LESSEQUAL, nTimeLimit.ToString());
                this.m_mcx.logDebugInfo("doFilterPurge::2...");
                filterPurge.addCondition(filter);
                this.m_mcx.logDebugInfo("doFilterPurge::3...");
                filterPurge.addCondition(filterItemQuarStoreInterval);
                this.m_mcx.logDebugInfo("doFilterPurge::4...");

                // A definition with an empty id that exists only in memory, used solely to carry
                // the combined filter to the snapshot query.
                QuarFilterDef newFilterDef = new QuarFilterDef("");
                this.m_mcx.logDebugInfo("doFilterPurge::5...");
                filterPurge.SaveToFilterDef(newFilterDef);
                this.m_mcx.logDebugInfo("doFilterPurge::6...");

                //Ok, filter is complete, ready to get a snapshot.
                this.m_mcx.logDebugInfo("doFilterPurge::Getting snapshot...");
                QuarSortPropsCollection sortProps = new QuarSortPropsCollection();
                QuarSortProp sortProp = new QuarSortProp("itemid", SORTDIRECTION.SORT_ASCEND);
                // Snapshot pages hold 50 items each, and pages are numbered from 1.
                IQuarSnapShotFromFilter snapShotFromFilter = this.getQuarSnapShotFromFilter(newFilterDef, sortProps, 50);

                this.m_mcx.logDebugInfo("doFilterPurge::Getting snapshot...ok");
                int numPages = 0;
                int pageNumCounter = 0;
                ArrayList page = null;

                snapShotFromFilter.getNumPages(out numPages);
                if (numPages > 0)
                {
                    pageNumCounter = 1;
                    for (; pageNumCounter <= numPages; pageNumCounter++)
                    {
                        // Shutdown is polled with a zero timeout between pages and between items,
                        // so uninitQuarFilterManager does not have to wait for a whole purge to
                        // finish.
                        if (this.m_evtShutdown.WaitOne(0, false))
                            break;

                        this.m_mcx.logDebugInfo("doFilterPurge::Purging page " + pageNumCounter);
                        snapShotFromFilter.getPage(pageNumCounter, out page);

                        foreach (Hashtable item in page)
                        {
                            if (this.m_evtShutdown.WaitOne(0, false)) break;

                            string strItemId = null;
                            // Rows without an item id are skipped; each id found is discarded
                            // through the item manager.
                            if (item.Contains(ItemSchema.PROPNAME_ItemId))
                            {
                                strItemId = (string)item[ItemSchema.PROPNAME_ItemId];
                                this.m_manageitem.discardItem(strItemId);
                            }
                        }

                        this.m_mcx.logDebugInfo("doFilterPurge::Purging page OK " + pageNumCounter);
                    }
                }
                else
                {
                    this.m_mcx.logDebugInfo("doFilterPurge::No expired items.");
                }

                this.m_mcx.logDebugInfo("doFilterPurge::Checking for items which have expired...ok");
            }
        }

        /// <summary>
        /// Iterates through the system filters and
        /// discards the associated quarantined items which
        /// have a timestamp outside of the filter's purge interval.
        /// </summary>
        private void doFilterListPurge()
        {
            ArrayList filterIdList = null;

            // The filters selected by mask 4 are purged one after another.
            this.m_dal.getFilterIdListByMask(4UL, ref filterIdList);
            foreach (string filterId in filterIdList)
            {
                if (m_evtShutdown.WaitOne(0, false))
                    break;

                // Each filter gets its own try block so that one failing filter does not stop the
                // purge of the rest.
                try
                {
                    this.doFilterPurge(filterId);
                }
                catch (System.Exception ex)
                {
                    this.m_mcx.logDebugError("doFilterListPurge::" + ex);
                }
            }
        }

        /// <summary>
        /// This function will get called when ever the timer interval has elapsed.
        /// Unless quarantine is centralized, iterate filters to remove the expired items.
        /// </summary>     
        private void onFilterPurgeInterval(Object source, System.Timers.ElapsedEventArgs args)
        {
            // Centralization settings are fetched on every tick; when quarantine is centralized,
            // the tick does nothing.
            IRemotingHelper remotingHelper = new RemotingActivator().GetObject<IRemotingHelper>();
            CentralizationObj centralizationSettings = remotingHelper.GetCentralizationSettings();
            bool mutexHeld = false, lockTaken = false;

            if (centralizationSettings.QuarantineSettings.Status != CentralizationStatus.Centralized)
            {
                try
                {
                    // Timer ticks run on pool threads and can overlap. The lock makes the test and
                    // the reset a single step, so two ticks cannot both see the event signaled and
                    // purge at the same time.
                    Monitor.Enter(this.m_evtFilterPurgeInProgress, ref lockTaken);
                    // Another thread is currently releasing items.
                    if (!this.m_evtFilterPurgeInProgress.WaitOne(0, false))
                    {
                        this.m_mcx.logDebugInfo("Filter purge already in progress.");
                        return;
                    }
                    else
                    {
                        // Unsignaled from here on marks a purge as running, and
                        // uninitQuarFilterManager blocks on this until the purge ends.
                        this.m_evtFilterPurgeInProgress.Reset();
                    }

                }
                finally
                {
                    if (lockTaken) Monitor.Exit(this.m_evtFilterPurgeInProgress);
                }

                try
                {
                    doFilterListPurge();
                }
                catch (System.Exception ex)
                {
                    this.m_mcx.logDebugError("Exception thrown during filter purge: " + ex);
                }
                finally
                {
                    try
                    {
                        Monitor.Enter(this.m_evtFilterPurgeInProgress, ref mutexHeld);
                        // Set in finally so the event is signaled again even after an exception,
                        // otherwise uninitQuarFilterManager would wait forever.
                        this.m_evtFilterPurgeInProgress.Set();
                    }
                    finally
                    {
                        if (mutexHeld) Monitor.Exit(this.m_evtFilterPurgeInProgress);
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the filters data access layer
        /// and starts the filter purge timer.
        /// </summary>
        /// <returns>The status code.</returns>
        public QSSRESULT initQuarFilterManager()
        {
            this.m_mcx.logDebugInfo("QuarFilterManagerImpl::initQuarFilterManager...");
            QSSRESULT eRes = QSSRESULT.QSSERR;
            System.Collections.Hashtable data = new System.Collections.Hashtable();
            int nBackupRate = 1;
            const int DEFAULT_BACKUP_MULTIPLIER = 3600000;
            int nBackupMultiplier = DEFAULT_BACKUP_MULTIPLIER;

            //Initialize the data access layer.
            this.m_mcx.logDebugInfo("QuarFilterManagerImpl::initQuarFilterManager::Initializing Data Access Layer...");
            string productPath = ConfigurationSettings.AppSettings["ProductPath"];
            string itemsDalPath = ConfigurationSettings.AppSettings["FiltersDalAssemblyPath"];
            string itemsDalClass = ConfigurationSettings.AppSettings["FiltersDalClass"];
            Assembly asb = null;

            try
            {
                // A path without ':' counts as relative and is joined to ProductPath, for example
                // "Dal\Filters.dll" becomes ProductPath\Dal\Filters.dll; a path with a drive
                // letter is used as it is.
                if (itemsDalPath.IndexOf(':') == -1)
                {
                    itemsDalPath = Path.Combine(productPath, itemsDalPath);
                }
                this.m_mcx.logDebugInfo("QuarFilterManagerImpl::Init::Loading assembly..." + itemsDalPath);
                asb = Assembly.LoadFrom(itemsDalPath);
            }
            catch (System.Exception ex)
            {
                this.m_mcx.logDebugError("QuarFilterManagerImpl::Init::FiltersDal EXCEPTION " + ex);
            }

            try
            {
                // If loading the assembly failed, asb is null and this throws; the catch logs it
                // and m_dal stays null.
                Type Instance = asb.GetType(itemsDalClass);
                MethodInfo method = Instance.GetMethod("createDalFiltersInstance");
                // The data layer comes from a static, parameterless factory method named
                // createDalFiltersInstance on the configured class.
                this.m_dal = (IQssDalQuarFilters)method.Invoke(null, null);
                this.m_mcx.logDebugInfo("QuarantineStoreServices::Init::FiltersDal invoked");
            }
            catch (System.Exception ex)
            {
                this.m_mcx.logDebugError("QuarFilterManagerImpl::Init::FiltersDal EXCEPTION " + ex);
            }

            if (this.m_dal == null)
            {
                return eRes;
            }

            this.m_mcx.logDebugInfo("QuarFilterManagerImpl::Init::FiltersDal...ok");

            eRes = this.m_dal.initDalQuarFilters(data);
            this.m_mcx.logDebugInfo("QuarFilterManagerImpl::initQuarFilterManager::Initializing Data Access Layer...ok");

            //Initialize the quarantine item filter purger.
            try
            {
                // A missing or unparsable setting falls back to the default.
                nBackupMultiplier = int.Parse(ConfigurationSettings.AppSettings["DalOleDbPurgeIntervalMultiplier"]);
            }
            catch (System.Exception)
            {
                nBackupMultiplier = DEFAULT_BACKUP_MULTIPLIER;
            }

            try
            {
                nBackupRate = int.Parse(ConfigurationSettings.AppSettings["DalOleDbPurgeInterval"]);
            }
            catch (System.Exception)
            {
                nBackupRate = 1;
            }
            // Both values are clamped before use. With the defaults, a rate of 1 is raised to 10
            // and the multiplier of 3600000 ms is kept, giving 36000000 ms, or 10 hours. The
            // shortest possible interval is 10 × 60000 = 600000 ms, or 10 minutes.
            if (nBackupRate < 10) nBackupRate = 10;
            if (nBackupMultiplier < 60000) nBackupMultiplier = 60000;

            this.m_mcx.logDebugInfo(string.Format("QuarFilterManagerImpl::initQuarFilterManager::Purge Interval::{0}", nBackupRate));
            this.m_mcx.logDebugInfo(string.Format("QuarFilterManagerImpl::initQuarFilterManager::Purge Interval Multiplier::{0}", nBackupMultiplier));

            this.m_timerFilterPurge.Elapsed += new System.Timers.ElapsedEventHandler(this.onFilterPurgeInterval);
            // The interval is in milliseconds, the rate times the multiplier.
            this.m_timerFilterPurge.Interval = nBackupRate * nBackupMultiplier;   //3600000 = 1 hr //15000 = 15 seconds
            this.m_timerFilterPurge.Enabled = true;
            this.m_timerFilterPurge.Start();
            this.m_mcx.logDebugInfo("QuarFilterManagerImpl::initQuarFilterManager...ok");
            return eRes;
        }

        public QSSRESULT loadFilterDef(string filterId, out IQuarFilterDef filterDef)
        {
            filterDef = null;
            return this.m_dal.loadFilterDef(filterId, ref filterDef);
        }

        /// <summary>
        /// Get the filter ids
        /// </summary>
        /// <param name="filterIdList">List of filterIdList.</param>
        public QSSRESULT getFilterIdList(out ArrayList filterIdList)
        {
            filterIdList = null;
            return this.m_dal.getFilterIdList(ref filterIdList);
        }

        public QSSRESULT getFilterIdListByMask(ulong mask, out ArrayList filterIdList)
        {
            filterIdList = null;
            return this.m_dal.getFilterIdListByMask(mask, ref filterIdList);
        }

        public QSSRESULT getFilterDefList(out System.Collections.Hashtable filterDefList)
        {
            filterDefList = null;
            return this.m_dal.getFilterDefList(ref filterDefList);
        }

        public QSSRESULT getFilterDefListByMask(ulong mask, out System.Collections.Hashtable filterDefList)
        {
            filterDefList = null;
            return this.m_dal.getFilterDefListByMask(mask, ref filterDefList);
        }

        /// <summary>
        /// Release all the resources used by this class.
        /// </summary>
        /// <returns>The status code</returns>
        public QSSRESULT uninitQuarFilterManager()
        {
            this.m_mcx.logDebugInfo("QuarFilterManagerImpl::uninitQuarFilterManager...");

            QSSRESULT eRes = QSSRESULT.QSSERR;

            // Order matters here: stop new ticks, signal shutdown so a running purge breaks out at
            // its next check, wait for it to finish, and only then shut down the data layer it
            // uses.
            this.m_timerFilterPurge.Stop();
            this.m_timerFilterPurge.Enabled = false;
            this.m_evtShutdown.Set();

            this.m_mcx.logDebugInfo("QuarFilterManagerImpl::uninitQuarFilterManager,Waiting on any pending filter purge...");
            // No timeout: this blocks until any running purge sets the event in its finally block.
            this.m_evtFilterPurgeInProgress.WaitOne();
            this.m_mcx.logDebugInfo("QuarFilterManagerImpl::uninitQuarFilterManager,Waiting on any pending filter purge...ok");

            // When init never created the data layer, this returns the error code.
            if (this.m_dal != null)
            {
                eRes = this.m_dal.uninitDalQuarFilters();
            }

            this.m_mcx.logDebugInfo("QuarFilterManagerImpl::uninitQuarFilterManager...ok");

            return eRes;
        }

        public QSSRESULT saveFilterDef(IQuarFilterDef filterDef)
        {
            return this.m_dal.saveFilterDef(filterDef);
        }

        public QSSRESULT purgeFilterDef(string filterId)
        {
            return this.m_dal.purgeFilterDef(filterId);
        }

        /// <summary>
        /// The filters of one context by context name: every filter, the predefined and the saved ones ("RSS": the feeds page lists
        /// them all, and switches each one's feed on or off).
        /// </summary>
        public System.Collections.Generic.IDictionary<string, Hashtable> getListDefinedFilterByContext(string context)
        {
            Hashtable filterDefList = null;
            // The data layer's status is ignored. The context string is used only as the single
            // key of the result, and a null list becomes an empty table.
            this.m_dal.getFilterDefList(ref filterDefList);
            System.Collections.Generic.Dictionary<string, Hashtable> result = new System.Collections.Generic.Dictionary<string, Hashtable>();
            result[context] = filterDefList ?? new Hashtable();
            return result;
        }

        private QuarManageItemImpl m_manageitem;
        private IItemsDal m_itemsDal;
        private QssDirectoryServices m_dirsvc;
        /// <summary>
        /// Null until initQuarFilterManager loads it, so the forwarding methods need init first.
        /// </summary>
        private IQssDalQuarFilters m_dal;
        private System.Timers.Timer m_timerFilterPurge;
        private ManualResetEvent m_evtFilterPurgeInProgress;  // event signaled when no filter purge is in progress
        private ManualResetEvent m_evtShutdown = null;  //event to signal a shutdown (thread and timer related)
        private QssScanPlugInInfoManager m_scanplugininfomanager;
        private LANDETRO.Common.ModuleContext.IMcx m_mcx;
    }
}

/*
 * Builds RSS 2.0 feeds of quarantined items, one XML file per quarantine filter, plus an OPML
 * index that lists the enabled feeds. It also serves those files back to callers that present the
 * matching privacy GUID. Init gets the configuration helper, quarantine store and rule database
 * through remoting, builds a sender/recipient regex and, when RSS is enabled, schedules one
 * UpdateFilterTimers pass after a minute. UpdateFilterTimers rewrites the OPML file and keeps one
 * threading timer per enabled filter; each timer runs generateFilterFeed, which reloads the
 * filter, calls CreateFeed to merge malware and spam items newest first, and writes the result
 * under the product's RSS folder. The filterTimers table is shared by the timer-managing methods,
 * which lock it while changing it.
 */
using System;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

// ML
using SelraNix.ML.Quar;
using SelraNix.ML.QSS;
using SelraNix.ML.Quar.Base;
using ML.Remoting;
using MEC.Configuration.Base;
using System.Collections.Generic;
using System.Web;
using System.Text.RegularExpressions;
using System.Globalization;
using strings = RSSRemotePlugin.strings;

namespace MEC.RSSRemotePlugin
{
	/// <summary>
	/// As a MarshalByRefObject, this component is reached through remoting proxies, so calls
	/// through IRemotingComponent and the public feed methods act on this one hosted instance.
	/// </summary>
	public class RSSRemotePlugin : MarshalByRefObject, IRemotingComponent
	{
		/// <summary>
		/// Base URL of the web console. Channel and item links are built as this plus
		/// /Pages/Default.aspx?query. Set in Init.
		/// </summary>
		private string _webAddress = "";
		/// <summary>
		/// Base URL for feed requests. OPML outline entries point to this plus
		/// /Default.aspx?feedName=&lt;key&gt;.xml&amp;uniqueid=&lt;guid&gt;, which is the form
		/// getFeed expects.
		/// </summary>
		private string _webFeedAddress = "";
		private const string LogFileName = "RSSPlugins";
        /// <summary>
        /// Thirty-second System.Timers timer whose Elapsed handler re-runs UpdateFilterTimers. It
        /// is created in Init but only started by StartRSS.
        /// </summary>
        private System.Timers.Timer _feedTimer = null;
        /// <summary>
        /// Callback shared by every per-filter threading timer. Init points it at
        /// generateFilterFeed, and it must be set before UpdateFilterTimers creates any timer.
        /// </summary>
        private TimerCallback _timerDelegate = null;

        /// <summary>
        /// Filter definitions as of the previous UpdateFilterTimers pass, keyed like filterTimers.
        /// Used to detect a changed update interval.
        /// </summary>
        private Hashtable _lastFilterDefs = new Hashtable();
        /// <summary>
        /// Maps each enabled filter id to its System.Threading.Timer. It is also the lock object
        /// for every method that changes the table.
        /// </summary>
        private Hashtable filterTimers = new Hashtable();
		
        private IQuarFilterManager _filterManager = null;
        /// <summary>
        /// Fetched lazily from the quarantine store on first read. getFeed also refreshes it
        /// explicitly through GetFilterManager.
        /// </summary>
        public IQuarFilterManager FilterManager
        {
            get
            {
                if (_filterManager == null)
                    GetFilterManager();
                return _filterManager;
            }
        }

        private IQuarantineStore _qsSserverClass = null;
        private IRemotingHelper _remotingConfiguration = null;
        private MEC.ConfigurationServices.IRuleDb _csClass = null;
        /// <summary>
        /// Extracts a bare address from display strings. Built in Init and applied by CreateFeed to
        /// each malware item's sender and recipient.
        /// </summary>
        private Regex _r = null;
		
        #region Feed Generation

        /// <summary>
        /// State object passed to a per-filter timer. generateFilterFeed overwrites filterDef on
        /// each tick with a freshly loaded definition, so the state carries the last loaded copy.
        /// </summary>
        private class FilterState
		{
			public string filterid = "";
			public SelraNix.ML.QSS.IQuarFilterDef filterDef = null;
			public FilterState(string id, SelraNix.ML.QSS.IQuarFilterDef fDef)
			{
				filterid = id;
				filterDef = fDef;
			}
		}

        /// <summary>
        /// Reconciles the timer table with the current filter list. It writes the OPML index, adds
        /// a timer for each newly enabled filter, retimes filters whose interval changed, and
        /// disposes timers of filters that vanished or were disabled. Called from the feed timer,
        /// the delayed first-run thread and RefreshOPML.
        /// </summary>
        private void UpdateFilterTimers()
		{
            // If the list cannot be read, GetFilterDefList returns an empty table. That produces
            // an OPML with no feeds, and the removal step below then drops every timer.
            Hashtable currentFilterDefs = GetFilterDefList();
            GenerateOPMLFeed(currentFilterDefs);
            lock (filterTimers)
            {
                foreach (string key in currentFilterDefs.Keys)
                {
                    IQuarFilterDef filterdef = (IQuarFilterDef)currentFilterDefs[key];

                    // A timer is created only once per key. An existing key falls to the else
                    // branch, and so does a disabled filter that has no timer.
                    if (!filterTimers.ContainsKey(key) && filterdef.RssFeedEnabled)
                    {
                        // The timer first fires after 2000 ms, then every RssFeedUpdateInterval
                        // minutes. For example, an interval of 15 gives a period of 15*60*1000 =
                        // 900000 ms.
                        Timer tmrFilterFeed = new Timer(_timerDelegate, new FilterState(key, filterdef), 2000, filterdef.RssFeedUpdateInterval * 60 * 1000);
                        filterTimers.Add(key, tmrFilterFeed);
                    }
                    else
                    {
                        // Compares the interval with the previous pass; if it differs, the timer
                        // restarts two seconds from now with the new period. A key absent from
                        // _lastFilterDefs, such as a filter added since the last pass, makes the
                        // cast or property read throw, and the catch then applies the current
                        // interval unconditionally.
                        try
                        {
                            Trace.WriteLine(filterdef.RssFeedUpdateInterval + "-" + ((IQuarFilterDef)_lastFilterDefs[key]).RssFeedUpdateInterval, LogFileName);
                            if (filterdef.RssFeedUpdateInterval != ((IQuarFilterDef)_lastFilterDefs[key]).RssFeedUpdateInterval)
                            {
                                Trace.WriteLine("Changing " + filterdef.FilterDisplayName + " interval", LogFileName);
                                ((Timer)filterTimers[key]).Change(2000, Convert.ToInt64(filterdef.RssFeedUpdateInterval * 60 * 1000));
                            }
                        }
                        catch (Exception ex)
                        {
                            // For a disabled filter with no timer, the table lookup returns null
                            // and the Change call throws. That case is only logged.
                            try
                            {
                                ((Timer)filterTimers[key]).Change(2000, Convert.ToInt64(filterdef.RssFeedUpdateInterval * 60 * 1000));
                            }
                            catch (Exception exSub)
                            {
                                Trace.WriteLine(filterdef.FilterDisplayName + " interval not changed.", LogFileName);
                            }
                        }

                    }
                }

                //remove any that were deleted or disabled and dispose their timers
                ArrayList removekeys = new ArrayList();
                // Keys are collected first and removed afterwards because a Hashtable cannot be
                // modified while its keys are being enumerated.
                foreach (string timerkey in filterTimers.Keys)
                {
                    if (!currentFilterDefs.ContainsKey(timerkey) || !((IQuarFilterDef)currentFilterDefs[timerkey]).RssFeedEnabled)
                    {
                        removekeys.Add(timerkey);
                    }
                }

                // A failure while disposing ends removal for the rest of the collected keys in
                // this pass. Those entries still meet the removal test, so a later pass collects
                // them again.
                if (removekeys.Count > 0)
                {
                    try
                    {
                        foreach (string key in removekeys)
                        {
                            ((Timer)filterTimers[key]).Dispose();
                            filterTimers.Remove(key);
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("error:" + e.Message, LogFileName);
                    }
                }
            }
            // Snapshot kept for the next pass's interval comparison. It is a fresh read taken
            // after the timers were updated.
            _lastFilterDefs = GetFilterDefList();
		}

        /// <summary>
        /// Writes the OPML index of enabled feeds to RSS\foldersOPML.xml under the product folder,
        /// replacing any earlier content. getFeed later serves this file when the caller passes the
        /// general RSSOPMLGUID.
        /// </summary>
        private void GenerateOPMLFeed(Hashtable filterDefs)
        {
            Trace.WriteLine("Building OPML file.", LogFileName);
            // The document is built by string concatenation, so every inserted value must already
            // be XML-safe. The title and outline text come from strings and are inserted without
            // encoding.
            string xmlOpml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?> <opml version=\"1.0\"><head><title>" +
            strings.OpmlTitle +
                "</title> </head>" +
                    "<body><outline text=\"" + strings.OpmlOutline + "\">";

            IDictionaryEnumerator dicEnum;
            dicEnum = filterDefs.GetEnumerator();
            dicEnum.Reset();
            while (dicEnum.MoveNext())
            {
                IQuarFilterDef tempDef = (IQuarFilterDef)dicEnum.Value;
                if (tempDef.RssFeedEnabled)
                {
                    // Angle brackets in display names become underscores before HTML encoding. The
                    // feed key plus .xml and the filter's privacy GUID form the query that getFeed
                    // checks, with & written as &amp; for XML.
                    xmlOpml +=
                        "<outline type=\"rss\" text=\"" +
                        HttpUtility.HtmlEncode(tempDef.FilterDisplayName.Replace("<", "_").Replace(">", "_")) +
                        "\" title=\"" +
                        HttpUtility.HtmlEncode(tempDef.FilterDisplayName.Replace("<", "_").Replace(">", "_")) +
                        "\" xmlUrl=\"" + _webFeedAddress +
                        "/Default.aspx?feedName=" +
                        dicEnum.Key +
                        ".xml&amp;uniqueid=" +
                        tempDef.RssPrivacyGuid +
                        "\"/>";
                }
            }
            xmlOpml += "</outline></body></opml>";
            Trace.WriteLine("Writing OPML file to disk", LogFileName);
            try
            {
                // The file is opened without appending and written as UTF-8. Any exception here is
                // only traced.
                StreamWriter sw = new StreamWriter(_remotingConfiguration.GetProductFolder() + "RSS\\foldersOPML.xml", false, Encoding.UTF8);
                sw.Write(xmlOpml);
                if (sw != null)
                {
                    sw.Close();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message, LogFileName);
            }
        }

        /// <summary>
        /// This will be called by a timer, will execute generate the RSS feed
        /// for a given filterdefinition in the timer state object
        /// </summary>
        private void generateFilterFeed(object stateInfo)
        {
            // The installed language is applied to this callback's thread on every call, so
            // culture-dependent text and date formatting in CreateFeed follow it. For en, the
            // thread's existing culture is kept.
            string lang = this._remotingConfiguration.GetInstalledLanguage();
            if (lang.ToLower() != "en")
            {
                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(lang, false);
                Thread.CurrentThread.CurrentCulture = ci;
                Thread.CurrentThread.CurrentUICulture = ci;
            }
            FilterState fstate = null;

			//cast our state object to get our filter information
			try
			{
				fstate = (FilterState)stateInfo;
			}
			catch(Exception e)
			{
				Trace.WriteLine("error: generateFilterFeed::Exception retrieving stateInfo - " + e.Message, LogFileName);
			}

            // causes filterdefinition rss info to be refresh before we process it
            try
            {
                // Reloads the definition by id so RSS settings changed since the timer was
                // created, such as the maximum item count, are used. On failure the error is
                // traced and CreateFeed runs with whatever fstate.filterDef then holds.
                FilterManager.loadFilterDef(fstate.filterid, out fstate.filterDef);
            }
            catch (Exception e)
            {
                Trace.WriteLine("error: generateFilterFeed::Exception loading filter definition - " + e.Message, LogFileName);
                Trace.WriteLine("error: previous exception info - FilterId: " + fstate.filterid + " filterStateId: " + fstate.filterDef.FilterId, LogFileName);
            }

			//get rss xml
			string xml = "";
			try
            {
				xml = CreateFeed(fstate.filterDef, fstate.filterid);
			}
            catch (Exception e)
            {
                Trace.WriteLine("error: generateFilterFeed::Exception creating feed- " + e.Message, LogFileName);
                Trace.WriteLine("error: previous exception info - FilterId: " + fstate.filterid + " filterStateId: " + fstate.filterDef.FilterId, LogFileName);
			}
            // CreateFeed returns an empty string on any failure. Returning here leaves the last
            // written feed file untouched instead of overwriting it with nothing.
            if (string.IsNullOrEmpty(xml))
                return;

			//draw to disk
            try
            {
                // The file name is the filter id plus .xml, the same name getFeed reads when given
                // feedName=<id>.xml.
                using (StreamWriter sw = new StreamWriter(_remotingConfiguration.GetProductFolder() + "RSS\\" + fstate.filterid + ".xml", false, Encoding.UTF8))
                {
                    sw.Write(xml);
                    sw.Close();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("error: Exception creating xml feed file - " + e, LogFileName);
            }
        }
        
        /// <summary>
        /// Runs on its own thread started by Init. It waits 60 seconds, then performs the first
        /// timer reconciliation and OPML write.
        /// </summary>
        private void UpdateFilterTimersFirstTime()
        {
            Thread.Sleep(60000);
            UpdateFilterTimers();
            return;
        }
        #endregion

        #region IRssMaker Members
        /// <summary>
        /// Returns the text of a stored feed file, or an empty string when the GUID does not match
        /// or the file cannot be read. feedName is expected as &lt;filterId&gt;.xml, and the last
        /// four characters are stripped to find the filter; for example, "today.xml" gives "today".
        /// </summary>
        public string getFeed(string feedName, string uniqueid)
        {
            Trace.WriteLine("getFeed Start " + feedName, LogFileName);

            if (feedName != "foldersOPML.xml")
            {
                GetFilterManager();
                // we want to avoid people guessing filterids
                SelraNix.ML.QSS.IQuarFilterDef filterdef;
                FilterManager.loadFilterDef(feedName.Substring(0, feedName.Length - 4), out filterdef);

                // Each filter's RssPrivacyGuid is the access check for its feed. A caller that
                // knows the filter id but not the GUID gets an empty string.
                if (uniqueid == filterdef.RssPrivacyGuid)
                {
                    try
                    {
                        Trace.WriteLine("Opening stream for " + feedName, LogFileName);
                        string result;
                        using (StreamReader sr = new StreamReader(_remotingConfiguration.GetProductFolder() + "RSS\\" + feedName, Encoding.UTF8))
                        {
                            result = sr.ReadToEnd();
                        }
                        Trace.WriteLine("Returning stream", LogFileName);
                        return result;
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("Error: Failed returning stream : " + e, LogFileName);
                        return "";
                    }
                }
                else
                {
                    Trace.WriteLine("Unique ID does not match.", LogFileName);
                    return "";
                }
            }
            else
            {
                // The OPML index has no filter of its own, so its GUID comes from the RSSOPMLGUID
                // value of the general rule.
                MEC.ConfigurationServices.IRule rule = _csClass.Read("Rule://general/<General>");
                string opmlRssGuid = rule.GetValue("RSSOPMLGUID").ToString();
                rule.Close();

                if (uniqueid == opmlRssGuid)
                {
                    try
                    {
                        Trace.WriteLine("Opening stream for foldersOPML.xml", LogFileName);
                        string result;
                        // Read without an explicit encoding, so StreamReader detects it from the
                        // byte order mark that GenerateOPMLFeed's UTF-8 writer puts at the start.
                        using (StreamReader sr = new StreamReader(_remotingConfiguration.GetProductFolder() + "RSS\\foldersOPML.xml"))
                        {
                            result = sr.ReadToEnd();
                        }
                        Trace.WriteLine("Returning stream", LogFileName);
                        return result;
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("Error: Failed returning stream : " + e, LogFileName);
                        return "";
                    }
                }
                else
                {
                    Trace.WriteLine("Unique ID does not match.", LogFileName);
                    return "";
                }
            }
		}
        /// <summary>
        /// Disposes every per-filter timer and empties the table. The thirty-second feed timer is
        /// not stopped here, so while it runs, its next tick recreates timers for enabled filters.
        /// </summary>
        public void StopRSS()
        {
            lock (filterTimers)
            {
                //clear out any filter timers we are running
                foreach (string key in filterTimers.Keys)
                {
                    ((Timer)filterTimers[key]).Dispose();
                }
                filterTimers.Clear();
            }
        }
		/// <summary>
		/// Starts the thirty-second reconciliation timer unless it is already running. Init must
		/// have run first, because it creates _feedTimer.
		/// </summary>
		public void StartRSS()
		{
            if (!_feedTimer.Enabled)
            {
                _feedTimer.Start();
            }
		}
        /// <summary>
        /// Has the same effect as StopRSS. All per-filter timers are dropped, and the next
        /// UpdateFilterTimers pass recreates them from the current definitions, each firing two
        /// seconds after creation.
        /// </summary>
        public void Update()
        {
            lock (filterTimers)
            {
                foreach (string key in filterTimers.Keys)
                {
                    ((Timer)filterTimers[key]).Dispose();
                }
                filterTimers.Clear();
            }
        }
		/// <summary>
		/// Runs a full reconciliation immediately, which also rewrites the OPML index.
		/// </summary>
		public void RefreshOPML()
		{			
			UpdateFilterTimers();
		}

		#endregion

		#region QSS Helper methods
		private void GetFilterManager()
		{
			_filterManager = _qsSserverClass.getQuarFilterManager();
		}
        /// <summary>
        /// Returns the filter definitions keyed by id. Any exception yields an empty table instead
        /// of propagating.
        /// </summary>
        private Hashtable GetFilterDefList()
        {
            Hashtable retval = new Hashtable();
            try
            {
                FilterManager.getFilterDefList(out retval);
            }
            catch (Exception e)
            {
                Trace.WriteLine("error: GetFilterDefList::Exception - " + e, LogFileName);
            }
            return retval;
        }
        /// <summary>
        /// Builds the RSS 2.0 XML for one filter. Malware items come from a filter snapshot sorted
        /// by delivery time, descending. Spam items come from GetSpamFeed, or from
        /// GetSpamFeedForSpecialFolders for the today, yesterday, thisweek and allitems keys. Both
        /// lists are merged newest first and rendered as items with an HTML table inside CDATA; any
        /// failure returns an empty string.
        /// </summary>
        private string CreateFeed(SelraNix.ML.QSS.IQuarFilterDef filterdef, string key)
        {
            int numPages = 0;
            StringBuilder sb = new StringBuilder();
            string itemIdFirst = string.Empty;
            string shortIdFirst = string.Empty;
            try
            {
                bool specialFolder = false;
                bool mergeQuery = false;
                // Special keys are matched by prefix here. The result decides both the spam source
                // and the channel title.
                if (key.StartsWith("today") || key.StartsWith("yesterday") || key.StartsWith("thisweek") || key.StartsWith("allitems"))
                    specialFolder = true;

                List<ItemField> listOfMalware = new List<ItemField>();
                try
                {
                    SelraNix.ML.QSS.QuarSortPropsCollection sort = new SelraNix.ML.QSS.QuarSortPropsCollection();
                    sort.addSortProp(new SelraNix.ML.QSS.QuarSortProp(ItemSchema.PROPNAME_ItemDeliveryTime, SelraNix.ML.QSS.SORTDIRECTION.DSC));
                    Trace.WriteLine("createFeed::" + filterdef.FilterDisplayName + "::Asking for " + filterdef.RssFeedMaxItems + " items.", LogFileName);
                    SelraNix.ML.QSS.IQuarSnapShotFromFilter snap = FilterManager.getQuarSnapShotFromFilter(filterdef, sort, filterdef.RssFeedMaxItems);
                    ArrayList pageOfRecords = new ArrayList();
                    // Only page 1 is read, and only when the snapshot reports at least one page;
                    // otherwise pageOfRecords stays empty.
                    snap.getNumPages(out numPages);
                    if (numPages > 0)
                        snap.getPage(1, out pageOfRecords);

                    Trace.WriteLine("createFeed::" + filterdef.FilterDisplayName + "::" + pageOfRecords.Count + " items in snapshot", LogFileName);
                    if (pageOfRecords != null)
                    {
                        for (int i = 0; i < pageOfRecords.Count; i++)
                        {
                            try
                            {
                                ItemField item = new ItemField();
                                // Each record is a Hashtable of item properties. A missing
                                // property becomes an empty string, so the rendering below never
                                // sees null.
                                if (((Hashtable)pageOfRecords[i])["ItemIdShort"] != null)
                                    item.ShortId = ((Hashtable)pageOfRecords[i])["ItemIdShort"].ToString();
                                else
                                    item.ShortId = "";

                                if (((Hashtable)pageOfRecords[i])["ItemId"] != null)
                                    item.ItemId = ((Hashtable)pageOfRecords[i])["ItemId"].ToString();
                                else
                                    item.ItemId = "";

                                // A missing delivery time becomes 1/1/0001, the earliest possible
                                // date, so in the merge such an item loses to any spam item.
                                if (((Hashtable)pageOfRecords[i])["ItemDeliveryTime"] != null)
                                    item.ItemDate = Convert.ToDateTime(((Hashtable)pageOfRecords[i])["ItemDeliveryTime"].ToString());
                                else
                                    item.ItemDate = new DateTime(1, 1, 1);

                                if (((Hashtable)pageOfRecords[i])["ItemTopThreatError"] != null)
                                    item.TopReason = ((Hashtable)pageOfRecords[i])["ItemTopThreatError"].ToString();
                                else
                                    item.TopReason = "";

                                if (((Hashtable)pageOfRecords[i])["ItemSubject"] != null)
                                    item.ItemSubject = ((Hashtable)pageOfRecords[i])["ItemSubject"].ToString();
                                else
                                    item.ItemSubject = "";


                                if (((Hashtable)pageOfRecords[i])["ItemDisplaySrcAddr"] != null)
                                    item.ItemSender = ((Hashtable)pageOfRecords[i])["ItemDisplaySrcAddr"].ToString();
                                else
                                    item.ItemSender = "";

                                if (((Hashtable)pageOfRecords[i])["ItemDisplayDstAddr"] != null)
                                    item.ItemRecipient = ((Hashtable)pageOfRecords[i])["ItemDisplayDstAddr"].ToString();
                                else
                                    item.ItemRecipient = "";


                                if (((Hashtable)pageOfRecords[i])["ItemTopThreatPlugInId"] != null)
                                {
                                    // Maps the top threat plug-in id to a display name. Ids not
                                    // listed in the switch assign nothing to ItemPlugin.
                                    int engineId = Convert.ToInt32(((Hashtable)pageOfRecords[i])["ItemTopThreatPlugInId"]);
                                    switch (engineId)
                                    {
                                        case 1:
                                            item.ItemPlugin = strings.MalwarePlugin1;
                                            break;
                                        case 2:
                                            item.ItemPlugin = strings.MalwarePlugin2;
                                            break;
                                        case 4:
                                            item.ItemPlugin = strings.MalwarePlugin4;
                                            break;
                                        case 7:
                                            item.ItemPlugin = strings.MalwarePlugin7;
                                            break;
                                        case 8:
                                            item.ItemPlugin = strings.MalwarePlugin8;
                                            break;
                                        case 9:
                                            item.ItemPlugin = strings.MalwarePlugin9;
                                            break;
                                        case 11:
                                            item.ItemPlugin = strings.MalwarePlugin11;
                                            break;
                                        case 13:
                                            item.ItemPlugin = strings.MalwarePlugin13;
                                            break;
                                        case 15:
                                            item.ItemPlugin = strings.MalwarePlugin15;
                                            break;
                                        case 16:
                                            item.ItemPlugin = strings.MalwarePlugin16;
                                            break;
                                        case 19:
                                            item.ItemPlugin = strings.MalwarePlugin19;
                                            break;
                                        case 20:
                                            item.ItemPlugin = strings.MalwarePlugin20;
                                            break;
                                    }
                                }
                                else
                                    item.ItemPlugin = "";

                                Match match = _r.Match(item.ItemSender);
                                if (match.Success)
                                    item.ItemSender = match.Value;
                                // Unlike the sender, a recipient with no bracketed address is set
                                // to an empty string.
                                Match matchRecipient = _r.Match(item.ItemRecipient);
                                if (matchRecipient.Success)
                                    item.ItemRecipient = matchRecipient.Value;
                                else
                                    item.ItemRecipient = "";                                
                                listOfMalware.Add(item);
                            }
                            catch (Exception e)
                            {
                                // A record that fails to convert is skipped, and the remaining
                                // records are still processed.
                                Trace.WriteLine("Error: Processing Malware: " + e, LogFileName);
                            }
                        }
                    }                    
                }
                catch (XmlException ex)
                {
                    // Any failure while reading malware sets mergeQuery, which later changes how
                    // the channel link query is built.
                    mergeQuery = true;
                }
                catch (Exception ex)
                {
                    mergeQuery = true;
                    Trace.WriteLine("Current feed doesn't show malware: " + ex, LogFileName);
                }

                // null comes back when there is no spam page or the query failed. The
                // null/non-null difference chooses the merge path and the link query below.
                QuarItemProps[] quarItems;
                if (specialFolder)
                    quarItems = GetSpamFeedForSpecialFolders(filterdef.FilterId, filterdef.RssFeedMaxItems);
                else
                    quarItems = GetSpamFeed(filterdef.FilterId, filterdef.RssFeedMaxItems);

                List<ItemField> listOfSpam = new List<ItemField>();
                if (quarItems == null)
                    Trace.WriteLine("No Spam Feeds Received." , LogFileName);
                else
                {
                    for (int i = 0; i < quarItems.Length; i++)
                    {
                        // Spam items with no subject get the NoSubject text, so their titles are
                        // never blank.
                        string subject = string.IsNullOrEmpty(quarItems[i].Subject) ? strings.NoSubject : quarItems[i].Subject;
                        listOfSpam.Add(new ItemField(quarItems[i].ID, quarItems[i].Received, quarItems[i].threatreport, subject, quarItems[i].Sender, quarItems[i].Module, quarItems[i].Recipients, quarItems[i].ShortID.ToString()));
                    }
                    // Sorted newest first by CompareFiltersByIndex so it can be merged with the
                    // malware list, which is already in descending order.
                    listOfSpam.Sort(CompareFiltersByIndex);
                }

                // When one side is unavailable, the other list is used as it is, without the
                // RssFeedMaxItems cap that the merge applies. Each source was asked for that many
                // items.
                List<ItemField> rssItems = new List<ItemField>();
                if (quarItems == null)
                    rssItems = listOfMalware;
                else if (listOfMalware.Count == 0)
                    rssItems = listOfSpam;
                else
                {
                    int malwareIndex = 0;
                    int spamIndex = 0;
                    // Two-pointer merge of two descending lists, taking at most RssFeedMaxItems
                    // items. Example: spam at 10:00 and 08:00 and malware at 09:00, with a maximum
                    // of 3, gives spam 10:00, malware 09:00, spam 08:00.
                    for (int i = 0; i < filterdef.RssFeedMaxItems; i++)
                    {
                        Trace.WriteLine(String.Format("Current index {0} with total rows to view {1}", i, filterdef.RssFeedMaxItems), LogFileName);
                        Trace.WriteLine(String.Format("Spam    index is at {0} with a maximum of {1} items.", spamIndex, listOfSpam.Count), LogFileName);
                        Trace.WriteLine(String.Format("Malware index is at {0} with a maximum of {1}.", malwareIndex, listOfMalware.Count), LogFileName);

                        if (spamIndex < listOfSpam.Count && malwareIndex < listOfMalware.Count)
                        {
                            Trace.WriteLine("In if 1", LogFileName);
                            Trace.WriteLine(String.Format("Spam Date is {0} and malware Date is {1}. The Following Equation (spamList[spamIndex].ItemDate > listOfMalware[malwareIndex].ItemDate) results in {2}", listOfSpam[spamIndex].ItemDate, listOfMalware[malwareIndex].ItemDate, (listOfSpam[spamIndex].ItemDate > listOfMalware[malwareIndex].ItemDate)), LogFileName);
                            // Only a strictly later spam date picks spam, so on equal dates the
                            // malware item goes first.
                            if (listOfSpam[spamIndex].ItemDate > listOfMalware[malwareIndex].ItemDate)
                            {
                                Trace.WriteLine("Adding Spam", LogFileName);
                                rssItems.Add(listOfSpam[spamIndex]);
                                spamIndex++;
                            }
                            else
                            {
                                Trace.WriteLine("Adding Malware", LogFileName);
                                rssItems.Add(listOfMalware[malwareIndex]);
                                malwareIndex++;
                            }
                        }
                        else
                        {
                            Trace.WriteLine("In if 2", LogFileName);
                            // Once one list is used up, the other fills the remaining slots. When
                            // both are used up, the loop ends early.
                            if (spamIndex < listOfSpam.Count)
                            {
                                Trace.WriteLine("Finishing spamFeed", LogFileName);
                                rssItems.Add(listOfSpam[spamIndex]);
                                spamIndex++;
                            }
                            else if (malwareIndex < listOfMalware.Count)
                            {
                                Trace.WriteLine("Finishing Malware", LogFileName);
                                rssItems.Add(listOfMalware[malwareIndex]);
                                malwareIndex++;
                            }
                            else
                            {
                                Trace.WriteLine("Stopping loop since all records are processed", LogFileName);
                                break;
                            }
                        }
                        Trace.WriteLine("Number or records in rss: " + rssItems.Count, LogFileName);
                    }
                }

                Trace.WriteLine("Creating items in string", LogFileName);

                string itemSearch = string.Empty;

                // Builds the channel link query. For key k, malware items plus a non-empty spam
                // page give MalwareFilterID=k&amp;SpamFilterID=k; malware items with null spam
                // give MalwareFilterID=k; a malware read failure gives SpamFilterID=k. The & is
                // pre-escaped because the link goes into the XML unencoded.
                if (listOfMalware.Count > 0 && !mergeQuery)
                    itemSearch = "MalwareFilterID=" + key;
                if ((quarItems != null && quarItems.Length > 0) || mergeQuery)
                {
                    if (!string.IsNullOrEmpty(itemSearch))
                        itemSearch = itemSearch + "&amp;SpamFilterID=" + key;
                    else
                        itemSearch = itemSearch + "SpamFilterID=" + key;
                }

                if (!mergeQuery)
                {
                    // Special folders, and filters whose malware list and spam page are both
                    // empty, link with both ids. With no malware items, null spam and no malware
                    // failure, the query stays empty.
                    if (specialFolder || (listOfMalware.Count == 0 && quarItems != null && quarItems.Length == 0))
                        itemSearch = "MalwareFilterID=" + key + "&amp;SpamFilterID=" + key;
                }

                string itemLink = _webAddress + "/Pages/Default.aspx?" + itemSearch;


                sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>");
                sb.AppendLine("<rss version=\"2.0\">");                
                sb.AppendLine("<channel>");
                // The display name is made XML-safe for the title and description. Special folders
                // replace it with a fixed name from strings.
                string filterDisplayName = HttpUtility.HtmlEncode(filterdef.FilterDisplayName.Replace("<", "_").Replace(">", "_"));
                if (specialFolder)
                {
                    if (key.StartsWith("today"))
                        filterDisplayName = strings.RssDefToday;
                    else if (key.StartsWith("yesterday"))
                        filterDisplayName = strings.RssDefYesterday;
                    else if (key.StartsWith("thisweek"))
                        filterDisplayName = strings.RssDefThisWeek;
                    else if (key.StartsWith("allitems"))
                        filterDisplayName = strings.RssDefAllItems;
                }
                sb.AppendLine("<title>" + strings.RssChannelTitle + filterDisplayName + "</title> <copyright>" + strings.RssCopyright + "</copyright> <link>" + itemLink + "</link> <description>" + strings.RssDesc + filterDisplayName + "</description> <language>" + strings.RssLang + "</language> ");
                // ttl is the filter's update interval, which RSS defines in minutes. lastBuildDate
                // uses the RFC 1123 "r" format.
                sb.AppendLine("<lastBuildDate>" + DateTime.Now.ToString("r") + "</lastBuildDate> <ttl>" + filterdef.RssFeedUpdateInterval + "</ttl>");
                try
                {
                    foreach (ItemField item in rssItems)
                    {
                        // Keeps the latest non-empty ids seen, so the outer catch can name the
                        // item being rendered when an error occurs.
                        if (!string.IsNullOrEmpty(item.ShortId))
                        {
                            shortIdFirst = item.ShortId;
                        }

                        if (!string.IsNullOrEmpty(item.ItemId))
                        {
                            itemIdFirst = item.ItemId;
                        }
                        // The item link removes opening braces from the item's URL query and turns
                        // each closing brace into __. The guid pairs the sanitized filter name
                        // with the item id and is marked as not a permalink.
                        sb.AppendLine("<item><title>" + HttpUtility.HtmlEncode(item.ItemSubject) + "</title> <link>" + _webAddress + "/Pages/Default.aspx?" + item.GetUrl.Replace("{", "").Replace("}", "__") + "</link> <guid isPermaLink=\"false\">" + HttpUtility.HtmlEncode(filterdef.FilterDisplayName.Replace("<", "_").Replace(">", "_")) + "-" + item.ItemId + "</guid> ");
                        // ToUniversalTime treats the delivery time as local and converts it before
                        // RFC 1123 formatting.
                        sb.AppendLine("<pubDate>" + item.ItemDate.ToUniversalTime().ToString("r") + "</pubDate> ");
                        sb.AppendLine("<description>");
                        string content = "<TABLE width=800 border=0 style=\"border-collapse: collapse;\"><TR><TD><TABLE cellSpacing=0 cellPadding=0 width=100%><TR><TD align=left>" +
                             HttpUtility.HtmlEncode(item.ItemPlugin) +
                             " - " +
                             HttpUtility.HtmlEncode(item.TopReason) +
                             "</TD><TD align=right style=\"Vertical-align: bottom; padding-right:5px; padding-bottom: 2px; font-family: arial; FONT-WEIGHT: bold; font-size:16px; letter-spacing:1px;\">" + strings.RssQuarFeed + "</TD></TR>" +
                             "<tr><td colspan=2 style=\"border-top: solid 1px black\">&nbsp;</td></tr></TABLE></TD></TR>" +
                             "<TR><TD width=100% style=\"padding-left: 8px; padding-right: 5px;\">\r\n<TABLE width=100% cellpadding=2 border=1 style=\"border: 1px solid #cccccc; border-collapse: collapse;\">"+
                             "<TR><TD style=\"padding-left: 4px; letter-spacing:1px; FONT-FAMILY: Verdana, Arial; FONT-SIZE: 10px; BACKGROUND: #eeeeee;\" width=200><b>" + strings.RssFrom + "</b></TD><TD style=\"padding-left: 4px; FONT-FAMILY: Verdana, Arial; FONT-SIZE: 10px;\">" +
                             HttpUtility.HtmlEncode(item.ItemSender) +
                             "</TD></TR><TR><TD style=\"padding-left: 4px; letter-spacing:1px; FONT-FAMILY: Verdana, Arial;  FONT-SIZE: 10px; BACKGROUND: #eeeeee;\"><b>" + strings.RssTo + "</b></TD><TD style=\"padding-left: 4px; FONT-FAMILY: Verdana, Arial; FONT-SIZE: 10px;\">" +
                             HttpUtility.HtmlEncode(item.ItemRecipient) +
                             "</TD></TR><TR><TD style=\"padding-left: 4px; letter-spacing:1px; FONT-FAMILY: Verdana, Arial;  FONT-SIZE: 10px; BACKGROUND: #eeeeee;\"><b>" + strings.RssSubject + "</b></TD><TD style=\"padding-left: 4px; FONT-FAMILY: Verdana, Arial; FONT-SIZE: 10px;\">" +
                             HttpUtility.HtmlEncode(item.ItemSubject) +
                             "</TD></TR><TR><TD style=\"padding-left: 4px; letter-spacing:1px; FONT-FAMILY: Verdana, Arial;  FONT-SIZE: 10px; BACKGROUND: #eeeeee;\"><b>" + strings.RssHiPriMod + "</b></TD><TD style=\"padding-left: 4px; FONT-FAMILY: Verdana, Arial; FONT-SIZE: 10px;\">" +
                             HttpUtility.HtmlEncode(item.ItemPlugin) +
                             "</TD></TR><TR><TD style=\"padding-left: 4px; letter-spacing:1px; FONT-FAMILY: Verdana, Arial;  FONT-SIZE: 10px; BACKGROUND: #eeeeee;\"><b>" + strings.RssTopThreSum + "</b></TD><TD style=\"padding-left: 4px; FONT-FAMILY: Verdana, Arial; FONT-SIZE: 10px;\">" +
                             HttpUtility.HtmlEncode(item.TopReason) + "</TD></TR>" +
                             "<TR><TD style=\"padding-left: 4px; letter-spacing:1px; FONT-FAMILY: Verdana, Arial;  FONT-SIZE: 10px; BACKGROUND: #eeeeee;\"><b>" + strings.RssDelTime + "</b></TD><TD style=\"padding-left: 4px; FONT-FAMILY: Verdana, Arial; FONT-SIZE: 10px;\">" +
                             item.ItemDate + "</TD></TR></TABLE></TD></TR></TABLE>";

                        // The HTML body sits inside CDATA so its markup is not parsed as feed XML.
                        // Item text within it is HTML-encoded, and the delivery time is written in
                        // the current culture's format.
                        sb.AppendLine("<![CDATA[" + content + "]]>");
                        sb.AppendLine("</description> </item>");
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("error: creating rss fields" + filterdef.FilterDisplayName + " with error: " + e, LogFileName);
                    // Any rendering failure discards the whole feed, so partial XML is never
                    // returned.
                    return string.Empty;
                }

                Trace.WriteLine("All items are part of string", LogFileName);
                sb.AppendLine("</channel></rss>");
                Trace.WriteLine("createFeed::" + filterdef.FilterDisplayName + "::Feed created.", LogFileName);
            }
            catch (Exception ex)
            {
                // On an outer failure, logs the last rendered item ids and returns an empty
                // string, which makes generateFilterFeed skip the file write.
                Trace.WriteLine("ItemID=" + itemIdFirst + "-" + shortIdFirst + " -- " + ex.Message, LogFileName);
                return string.Empty;
            }
            return sb.ToString();
        }
        /// <summary>
        /// Comparison for descending dates. It returns 1 when x is older, so newer items sort
        /// first, and equal dates compare as 0.
        /// </summary>
        private static int CompareFiltersByIndex(ItemField x, ItemField y)
        {
            if (x.ItemDate == y.ItemDate)
            {
                return 0;
            }
            if (x.ItemDate < y.ItemDate)
            {
                return 1;
            }
            return -1;
        }
        /// <summary>
        /// Fetches up to numberOfRecords spam items for an ordinary filter id from page 1 of a new
        /// FilterManager snapshot. It returns null when there are no pages or on any exception;
        /// InvalidOperationException is traced as empty XML.
        /// </summary>
        private QuarItemProps[] GetSpamFeed(string filterId, int numberOfRecords)
        {
            try
            {
                Trace.WriteLine("spam filter id: " + filterId);

                MEC.ML.QuarFilterManager.FilterManager fm = new MEC.ML.QuarFilterManager.FilterManager();

                IQuarSnapshot snapshot = fm.GetSnapshot(filterId, numberOfRecords);

                if (snapshot.Pages > 0)
                {
                    return snapshot.GetPage(1);
                }
                else
                {
                    Trace.WriteLine("No Spam feeds available", LogFileName);
                }
            }
            catch (InvalidOperationException)
            {
                Trace.WriteLine("GetSpamFeed xml is empty", LogFileName);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: in GetSpamFeed: " + ex, LogFileName);
            }
            return null;
        }
        /// <summary>
        /// Builds a date-range filter definition for the special folders and queries spam through
        /// it. today runs from 00:00:00 to 23:59:59, yesterday covers the same span on the previous
        /// day, and thisweek runs from the most recent Monday to the end of today. Any other id,
        /// such as allitems, is serialized without a custom range.
        /// </summary>
        private QuarItemProps[] GetSpamFeedForSpecialFolders(string folderId, int pageSize)
        {
            string xmlString = string.Empty;
            FilterDefinitionXML filterDefinition = new FilterDefinitionXML();
            DateTime startTime;
            DateTime endTime;
            TimeSpan restOfTheDay = new TimeSpan(23, 59, 59);

            if (folderId.Equals("today"))
            {
                startTime = DateTime.Today;
                endTime = DateTime.Today.Add(restOfTheDay);
                filterDefinition.UseCustomDateRange = true;
                filterDefinition.StartDate = startTime;
                filterDefinition.EndDate = endTime;
            }
            else if (folderId.Equals("yesterday"))
            {
                endTime = DateTime.Today.AddDays(-1).Add(restOfTheDay);
                startTime = DateTime.Today.AddDays(-1);
                filterDefinition.UseCustomDateRange = true;
                filterDefinition.StartDate = startTime;
                filterDefinition.EndDate = endTime;
            }
            else if (folderId.Equals("thisweek"))
            {
                endTime = DateTime.Today.Add(restOfTheDay);
                // Steps back one day at a time until Monday. On a Wednesday it stops two days
                // back; on a Monday it does not move.
                for (startTime = DateTime.Today; DayOfWeek.Monday != startTime.DayOfWeek; startTime = startTime.AddDays(-1)) { }
                filterDefinition.UseCustomDateRange = true;
                filterDefinition.StartDate = startTime;
                filterDefinition.EndDate = endTime;
            }
            xmlString = FilterDefinitionXML.Serialize(filterDefinition);
            
            return GetQuarItemsXML(xmlString, pageSize);
        }
        /// <summary>
        /// Queries spam with a serialized filter definition and reads only page 1 with pageSize
        /// items. It returns null when there are no pages or the query throws.
        /// </summary>
        private QuarItemProps[] GetQuarItemsXML(string xmlString, int pageSize)
        {
            try
            {
                Trace.WriteLine("-------------------------------------", LogFileName);
                Trace.WriteLine(xmlString, LogFileName);

                MEC.ML.QuarFilterManager.FilterManager fm = new MEC.ML.QuarFilterManager.FilterManager();
                IQuarSnapshot snapshot = fm.GetSnapshotWithXML(xmlString, pageSize);

                if (snapshot.Pages > 0)
                {
                    return snapshot.GetPage(1);
                }
                else
                {
                    Trace.WriteLine("No spam in special folders ", LogFileName);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: getting special folders spam " + ex, LogFileName);
            }
            return null;
        }

		#endregion

        #region Feed Timer
        /// <summary>
        /// Every thirty seconds while the feed timer runs, the timer table and OPML index are
        /// reconciled.
        /// </summary>
        void feedTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
            UpdateFilterTimers();
		}
		#endregion


		#region IRemotingComponent Members

		/// <summary>
		/// Returning null gives this remoting object an infinite lease, so it is not disconnected
		/// while idle.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

        /// <summary>
        /// Sets the component up. The configuration helper comes first, because the culture and
        /// both base URLs come from it; then come the regex, the quarantine store and the rule
        /// database. A failure to get the store leaves it null, and a failure to read the rule
        /// leaves RSS disabled. Always returns true.
        /// </summary>
        bool IRemotingComponent.Init(string ConfigDir)
		{
			RemotingActivator ra = new RemotingActivator();			
			// create references to environment from other plugins
            Trace.WriteLine("RSS Remoteplugin initialised.", LogFileName);
			
            _remotingConfiguration = (MEC.Configuration.Base.IRemotingHelper)ra.GetObject(typeof(MEC.Configuration.Base.IRemotingHelper));
            string lang = _remotingConfiguration.GetInstalledLanguage();
            if (lang.ToLower() != "en")
            {
                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(lang, false);
                Thread.CurrentThread.CurrentCulture = ci;
                Thread.CurrentThread.CurrentUICulture = ci;
            }            
            _webAddress = _remotingConfiguration.GetWebAddressPath();
            Trace.WriteLine("MSEC Web Address : " + _webAddress, LogFileName);
            _webFeedAddress = _remotingConfiguration.GetRssWebAddressPath();
            Trace.WriteLine("Feed Web Address : " + _webFeedAddress, LogFileName);


            // The lookbehinds accept the EX, SMTP, X-UPN, X-ML and X-DN prefixes. The lazy group
            // stops at the first ] that is followed, after optional spaces and a semicolon, by the
            // end of the text or another such prefix.
            _r = new Regex(@"((?<=(\[EX:))|(?<=(\[SMTP:))|(?<=(\[X-UPN:))|(?<=(\[X-ML:))|(?<=(\[X-DN:)))(.*?)((?=\]\s*?;?\s*?\Z)|(?=\]\s*?;?\s*?\[EX:)|(?=\]\s*?;?\s*?\[SMTP:)|(?=\]\s*?;?\s*?\[X-UPN:)|(?=\]\s*?;?\s*?\[X-ML:)|(?=\]\s*?;?\s*?\[X-DN:))");
            // Get Theads that we need to build RSS pages
            try
            {
                _qsSserverClass = (IQuarantineStore)ra.GetObject(typeof(IQuarantineStore));
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message, LogFileName);
            }
            bool enabled = false;

            try
            {	// create references to plugin			
                _csClass = (MEC.ConfigurationServices.IRuleDb)ra.GetObject(typeof(MEC.ConfigurationServices.IRuleDb));
                MEC.ConfigurationServices.IRule rule = _csClass.Read("Rule://general/<General>");
                // RSSENABLED only controls the delayed first run below; the feed timer and
                // StartRSS do not check it.
                enabled = Convert.ToBoolean(rule.GetValue("RSSENABLED"));
                rule.Close();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message, LogFileName);
            }
           
            _timerDelegate = generateFilterFeed;
            // Interval of 30000 ms with AutoReset, so Elapsed keeps firing once StartRSS has
            // started the timer.
            _feedTimer = new System.Timers.Timer(30 * 1000);
            _feedTimer.AutoReset = true;
			
            //dynamically add feed timers
			_feedTimer.Elapsed += new System.Timers.ElapsedEventHandler(feedTimer_Elapsed);

            // only run this the first time.

            if (enabled)
            {
            // A separate thread keeps the 60-second wait in UpdateFilterTimersFirstTime from
            // blocking Init.
            Thread thread = new Thread(UpdateFilterTimersFirstTime);
            thread.Start();
            }
            
            return true;
		}

        /// <summary>
        /// Stops the feed timer before StopRSS disposes the per-filter timers, so the feed timer
        /// does not go on recreating them afterwards.
        /// </summary>
        void IRemotingComponent.UnInit()
		{
            _feedTimer.Stop();
            StopRSS();
			Trace.WriteLine("RSS Remoteplugin uninit.", LogFileName);
		}

		#endregion

	}
}

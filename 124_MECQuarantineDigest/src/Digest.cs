/*
 * Runs a service plugin that checks a per-weekday hourly schedule every two minutes and, when a
 * digest is due, mails each recipient a summary of their quarantined messages. Start launches a
 * worker thread that gets the configuration proxy, starts the timer and blocks on m_autoEvent
 * until Stop signals it. Each tick passes through CheckDigestSchedule to SendQuarantineEmails.
 * That method resolves recipients (GetRecipientList, then alias grouping), pulls each user's
 * items, builds per-recipient XML, wraps and sanitizes it, and submits one notification per
 * address. Remote proxies and centralization settings are created lazily and cached in fields
 * shared across ticks.
 */
namespace MEC.QuarantineDigest
{
	using System;
	using System.IO;
	using System.Text;
	using System.Net.Mail;
	using System.Threading;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Globalization;
	using System.Runtime.Remoting.Lifetime;
	using global::ML.Svc;
	using SelraNix.ML.Quar;
	using SelraNix.ML.MECS;
	using System.Configuration;
	using System.DirectoryServices;
	using MEC;
	using MECComm = MEC.NotificationServices;
	using Configuration.Base;

	/// <summary>
	/// Fields are shared between the host's Init/Start/Stop calls, the worker thread and the timer
	/// callbacks.
	/// </summary>
	[Serializable]
	class Digest : IServicePlugin
	{
		// Time interval for this plugin.
	const int TIME_INTERVAL = 120000;
	const string CATEGORY = "QuarDigest";
	/// <summary>
	/// Placeholders, as filled in BuildRecipientXmlData: {0} is the quarantine base URL, {1} the
	/// item ID and {2} the user id. The base is prefixed directly, so it has to end with '/'.
	/// </summary>
	const string APPROVE_URL	= "{0}pages/Quarantine/approve.aspx?id={1}&uid={2}";
	const string PREVIEW_URL	= "{0}pages/Quarantine/SpamEmailView.aspx?id={1}&uid={2}";

	private AutoResetEvent m_autoEvent;
	private IConfiguration m_config;
	private IQuar m_quar;
	private string m_sDigestPostmaster;
	private IRemotingHelper remoteHelper;
	private CentralizedItemsObj quarHost;

	/// <summary>
	/// Lookup mode handed to ADUsersLookup. The value '2' also adds a RECP element to each item and
	/// logs aggregation per mailbox. Init overwrites this default from config.
	/// </summary>
	private char m_cDigestUserLookup = '2';
	/// <summary>
	/// "0" follows the schedule. Any other value sends on every tick, and "2" also starts the
	/// digest at year 1 so that every stored item is included.
	/// </summary>
	private string m_sTesting = "0";
	private EmailHelper m_emailHelper = new EmailHelper();

		//The last known modification time of the centralization settings.
	private DateTime? centralizationLastModified = null;

		//The last time we checked the centralization settings.
		private DateTime lastModifedCheck = DateTime.MinValue;

    string IServicePlugin.GetPluginName()
    {
    	return ("QuarDigest.DigestPlugin");
    }

    /// <summary>
    /// Always returns true, because configuration problems fall back to defaults instead of failing
    /// the plugin.
    /// </summary>
    bool IServicePlugin.Init(IServiceHost host)
    {
    	bool retVal = true;
    			
    	Trace.WriteLine("QuarDigest module initializing...", CATEGORY);

    	// Obtain Keys from .config file
		try
		{
			// A failure on any key resets all three values, including ones already read. For
			// example, DigestUserLookup set to "ab" throws, because Convert.ToChar needs exactly
			// one character.
			AppSettingsReader appReader = new AppSettingsReader();
			m_cDigestUserLookup = Convert.ToChar(appReader.GetValue("DigestUserLookup", Type.GetType("System.String")));
			m_sTesting = Convert.ToString(appReader.GetValue("QuarDigestTesting", Type.GetType("System.String")));
			m_sDigestPostmaster = Convert.ToString(appReader.GetValue("DigestPostmaster", Type.GetType("System.String")));
		}
		catch (Exception exc)
		{
			Trace.WriteLine("ERROR:[Init] " + exc, CATEGORY);
			
			m_cDigestUserLookup = '2';
			m_sTesting = "0";
			m_sDigestPostmaster = "";
		}
		Trace.WriteLine("DigestUserLookup: " + m_cDigestUserLookup, CATEGORY);
		Trace.WriteLine("QuarDigestTesting: " + m_sTesting, CATEGORY);
		Trace.WriteLine("DigestPostmaster: " + m_sDigestPostmaster, CATEGORY);

		Trace.WriteLine("QuarDigest module initialized", CATEGORY);

      return(retVal);
    }

		
    bool IServicePlugin.Start()
    {
    	try
    	{
			Trace.WriteLine("QuarDigest starting up ...", CATEGORY);

			// We start our stuff right away
			Thread th = new Thread(new ThreadStart(StartPlugin));
			th.Name = "QuarDigestGen";
			// A foreground thread keeps the process alive while StartPlugin waits, until Stop
			// releases it.
			th.IsBackground = false;
			th.Start();
			return true;
    		
		}
		catch (Exception e)
		{
			Trace.WriteLine("ERROR: " + e, CATEGORY);
			return false;
		}
    }

    void IServicePlugin.Stop()
    {
    	Trace.WriteLine("QuarDigest unloading ...", CATEGORY);
    	// Requires StartPlugin to have already created m_autoEvent. Set wakes the worker, which
    	// then disposes the timer.
    	m_autoEvent.Set();
    	
    	m_autoEvent.Close();
   	
    }

    void StartPlugin()
	{
		try
		{
			string sLifetimeFormat = "Lifetime Services information: LeaseTime {0}; LeaseManagerPollTime {1}; RenewOnCallTime {2}; SponsorshipTimeout {3}";
			Trace.WriteLine(
				string.Format(sLifetimeFormat,LifetimeServices.LeaseTime,LifetimeServices.LeaseManagerPollTime,
				LifetimeServices.RenewOnCallTime,LifetimeServices.SponsorshipTimeout), CATEGORY);

			RemotingActivator activator = new RemotingActivator();
			// m_config has to be assigned before the timer exists, because the first callback
			// fires immediately (due time 0).
			m_config = (IConfiguration)activator.GetObject(typeof(IConfiguration));
			
			m_autoEvent = new AutoResetEvent(false);

			TimerCallback timerDelegate = new TimerCallback(CheckDigestSchedule);
			// The period of 120000 ms is two minutes. Paired with the Minute < 2 test in
			// CheckDigestSchedule, each scheduled hour gets one tick inside its two-minute window,
			// barring timer drift.
			Timer stateTimer = new Timer(timerDelegate, null, 0, TIME_INTERVAL);

			// Blocks until Stop. Because stateTimer is used again after the wait, it stays
			// reachable and keeps firing for the whole wait.
			m_autoEvent.WaitOne(Timeout.Infinite, false);
			stateTimer.Dispose();
			
			Trace.WriteLine("ScheduleTimer disposed...", CATEGORY);
		}
		catch (Exception exc)
		{
			Trace.WriteLine("ERROR: " + exc, CATEGORY);
		}
	}

	private bool m_bInProgress;
	/// <summary>
	/// Ticks that arrive while a run is active are dropped, not queued. Monitor also serializes the
	/// body on this instance.
	/// </summary>
	void CheckDigestSchedule(object stateInfo)
	{
		if (m_bInProgress)
		{
			Trace.WriteLine("Previous schedule is still in progress. Discarding this schedule...", CATEGORY);
			return;
		}
		m_bInProgress = true;

		Monitor.Enter(this);
		try
		{
			DateTime dtNow = System.DateTime.Now;
			if (m_config.GetIsUserQuarEnabled())
			{
				// Example: on a Wednesday at 08:01, iToday is 2, and the digest is sent if that
				// day's string has a non-'0' character at index 8. Each day string is indexed by
				// hour, so it needs at least 24 characters.
				int iToday = GetDayOfWeekNumber(dtNow.DayOfWeek);
				string sSchedules = m_config.GetQuarantineUserScheduling()[iToday];

				Trace.WriteLine(string.Format("Scheduling for day of week [{0},{1}]: <{2}>", iToday, dtNow.DayOfWeek, sSchedules), CATEGORY);
				
				bool bTestingMode = !string.Equals(m_sTesting, "0");

				Trace.WriteLine(string.Format("Values: bTestingMode[{0}] dtNow.Hour[{1}] dtNow.Minute[{2}]", bTestingMode, dtNow.Hour, dtNow.Minute), CATEGORY);
				if (bTestingMode || ((sSchedules[dtNow.Hour] != '0') && (dtNow.Minute < 2)))
				{
					Trace.WriteLine("Schedule Set", CATEGORY);
						
					DateTime dtFrom;
					if (string.Equals(m_sTesting, "2"))
					{
						// A year-1 start takes every stored item and makes BuildXmlData omit the
						// START element.
						dtFrom = new DateTime(1,1,1);
					}
					else
					{
						// Otherwise the window continues from the end of the last completed run,
						// which SendQuarantineEmails records.
						dtFrom = m_config.GetLastSentQuarDigest();
					}
					SendQuarantineEmails(dtFrom, dtNow);
				}
			}
		}
		catch (Exception exc)
		{
			Trace.WriteLine(exc, CATEGORY);
		}
		finally
		{ 
			m_bInProgress = false;
		}
		Monitor.Exit(this);
	}

	/// <summary>
	/// Maps Monday through Saturday to 0 through 5, and Sunday falls to the default and yields 6,
	/// giving the index into the weekly schedule array.
	/// </summary>
	private int GetDayOfWeekNumber(DayOfWeek dw)
	{
		switch (dw)
		{
			case DayOfWeek.Monday:
				return 0;
			case DayOfWeek.Tuesday:
				return 1;
			case DayOfWeek.Wednesday:
				return 2;
			case DayOfWeek.Thursday:
				return 3;
			case DayOfWeek.Friday:
				return 4;
			case DayOfWeek.Saturday:
				return 5;
			default:
				return 6;
		}
	}


	/// <summary>
	/// Caches the quarantine centralization settings. The remote modification time is polled at
	/// most once a minute, and settings are re-fetched only when it changed or nothing is cached
	/// yet. Example: a read at 10:00:00 fetches, a read at 10:00:40 returns the cache with no
	/// remote call, and a read at 10:01:05 polls and re-fetches only if the timestamp differs.
	/// </summary>
	public CentralizedItemsObj QuarHost
	{
			
		get
		{
			//Check to see if we really need to refresh the data.
			if (remoteHelper == null)
			{
				RemotingActivator activator = new RemotingActivator();
				remoteHelper = (IRemotingHelper)activator.GetObject(typeof(IRemotingHelper));
			}
			bool needToRefresh = (DateTime.Now - lastModifedCheck).TotalMinutes >= 1.0;
			DateTime? lastModified = null;
			if (needToRefresh)
			{
				lastModifedCheck = DateTime.Now;
				lastModified = remoteHelper.GetCentralizationLastModified();
			}

			if ((quarHost == null) || 
				(needToRefresh && lastModified != centralizationLastModified))
			{
				quarHost = remoteHelper.GetCentralizationSettings().QuarantineSettings;
				centralizationLastModified = lastModified;
			}

			return quarHost;
		}
	}


	/// <summary>
	/// Any exception stops the remaining recipients and skips SetLastSentQuarDigest, so the next
	/// run reuses the same dtFrom.
	/// </summary>
	private void SendQuarantineEmails(DateTime dtFrom, DateTime dtTo)
	{
		try
		{
			Trace.WriteLine("### Start SendQuarantineEmails ###", CATEGORY);
			Trace.WriteLine("*** Triggering quarantine digest schedule ***", CATEGORY);
			
			// A slave server skips the digest entirely and leaves the last-sent time unchanged.
			if (QuarHost.Status == CentralizationStatus.Slave)
			{
				Trace.WriteLine("This server is a slave. Quar Digest is skipped.", CATEGORY);
				return;
			}
			
			Trace.WriteLine("m_cDigestUserLookup: " + m_cDigestUserLookup, CATEGORY);
			ADUsersLookup adUsers = new ADUsersLookup(m_cDigestUserLookup);

			// Get the list of users with their respective email address
			Dictionary<string, string> dictUserEmail = GetRecipientList(adUsers);
			// Null comes from an unknown list mode, a missing include list or a failed lookup. An
			// empty map means nobody qualified, and both cases end the run the same way.
			if (dictUserEmail == null)
			{
				Trace.WriteLine("No recipients available for digest", CATEGORY);
				return;
			}
			if (dictUserEmail.Count == 0)
			{
				Trace.WriteLine("No recipients available for digest", CATEGORY);
				return;
			}
		
			// Build a dictionary based on the list of email addresses but
			// including the email addresses from the aliases of the user.
			Dictionary<string, List<UserIdEmail>> dictFinalRecipients = adUsers.CheckQuarDigestUsers(dictUserEmail);
			
			// URL to be generated for the quarantine items
			string sQuarURL = m_config.GetQuarantineURL();
			if (string.IsNullOrEmpty(sQuarURL))
			{
				Trace.WriteLine("ERROR: Quarantine URL is empty/null", CATEGORY);
				return;
			}

			string sAllRecpXmlData;
			string sSingleRecpXmlData;
			ArrayList alQuarItems;

			//Build the xml to be send to each user.
			foreach (KeyValuePair<string, List<UserIdEmail>> pair in dictFinalRecipients)
			{
				Trace.WriteLine(string.Format("======== Processing recipient: <{0}> ========", pair.Key), CATEGORY);

				// Reset for each address, because all of that address's user ids feed one combined
				// digest, so a person with several ids gets one mail.
				sAllRecpXmlData = "";
				// Create the email digest
				foreach (UserIdEmail userItem in pair.Value)
				{
					//Get the list of quarantine items for the specific user id.
					alQuarItems = GetQuarantineItemsForRecipient(userItem.UserId, dtFrom, dtTo);
					
					// Null means that user id had no snapshot pages, so it adds nothing to the
					// digest.
					if (alQuarItems != null)
					{
						if (m_cDigestUserLookup == '2')
						{
							Trace.WriteLine("Aggregating " + alQuarItems.Count + " items from <" + userItem.Email + "> mailbox", CATEGORY);
						}

						//Create the xml that contains the quarantine items for the user.
						sSingleRecpXmlData = BuildRecipientXmlData(userItem, alQuarItems, sQuarURL);

						if (!string.IsNullOrEmpty(sSingleRecpXmlData))
						{
							sAllRecpXmlData += sSingleRecpXmlData;
						}
					}
					
				}

				//If the user has no quar items then don't send them a quarantine digest.
				if (!string.IsNullOrEmpty(sAllRecpXmlData))
				{
					//Insert the general data in the xml (from and to, url to the quarantined items).
					sAllRecpXmlData = BuildXmlData(sAllRecpXmlData, dtFrom, dtTo, sQuarURL);
					
					// Sanitize the string
					Trace.WriteLine("Sanitizing string...", CATEGORY);
					// Runs after BuildXmlData so that the whole document, header dates included,
					// is cleaned before the template receives it.
					sAllRecpXmlData = SanitizeString(sAllRecpXmlData);
					Trace.WriteLine("Sanitization ready", CATEGORY);

					MECComm.NotificationObject ntfyObj = new MECComm.NotificationObject("http://templates.landetro.com/QuarDigest");
					try
					{
						Trace.WriteLine("Notification created...", CATEGORY);
						MECComm.MessageEnvelope me = new MECComm.MessageEnvelope();
						me.Sender = m_sDigestPostmaster;
						// A postmaster value with no extractable address falls back to the
						// configured administrator.
						if (!IsDigestPostmasterValid(me.Sender))
						{
							me.Sender = m_config.GetAdministrator();
						}
						me.AddRecipient(pair.Key);

						Trace.WriteLine(string.Format("Sending notification from '{0}' to '{1}'...", me.Sender, pair.Key), CATEGORY);
						ntfyObj.ResolveTemplates(sAllRecpXmlData);
						ntfyObj.Submit(me);
						Trace.WriteLine("Quarantine notification sent", CATEGORY);
					}
					finally
					{
						if (ntfyObj != null)
						{
							ntfyObj.Dispose();
						}
					}
				} 
				else
				{
					Trace.WriteLine("Discarding sending of notification...", CATEGORY);
				}
			}
			// Reached only when every recipient was processed without an exception, and dtTo
			// becomes the next run's dtFrom.
			m_config.SetLastSentQuarDigest(dtTo);
		}
		catch (Exception exc)
		{
			Trace.WriteLine("ERROR:[CheckDigestSchedule] " + exc, CATEGORY);
		}
		finally
		{
			m_bInProgress = false;

			Trace.WriteLine("*********************************************", CATEGORY);
		}
		Trace.WriteLine("### End SendQuarantineEmails ###", CATEGORY);
	}

	/// <summary>
	/// Creates the IQuar proxy once and caches it in m_quar, and while it stays null each call
	/// retries. Returns false on a null proxy or any exception, so callers skip the branch that
	/// needs the quarantine.
	/// </summary>
	bool GetQuarObject()
	{
		try
		{
				if (m_quar == null)
				{
					Trace.WriteLine("Obtaining IQuar object...", CATEGORY);
					RemotingActivator activator = new RemotingActivator();
					m_quar = (IQuar)activator.GetObject(typeof(IQuar));

					if (m_quar == null)
					{
						Trace.WriteLine("ERROR: IQuar object is NULL", CATEGORY);
						return false;
					}
					Trace.WriteLine("IQuar object obtained.", CATEGORY);
				}
			return true;
		}
		catch(Exception exc)
		{
			Trace.WriteLine("ERROR:[GetQuarObject] " + exc, CATEGORY);
			return false;
		}
	}

	/// <summary>
	/// Appends ';' after each entry, so {a,b} gives "a;b;". A null array throws inside the try and
	/// is only logged.
	/// </summary>
	void OutputArrayToDebugLogs(string sMessage, string[] saList)
	{
		try
		{
			string sList = "";
			foreach(string str in saList)
			{
				sList += (str + ";");
			}
			Trace.WriteLine(string.Format("--- {0} [Total:{1}] ---", sMessage, saList.Length), CATEGORY);
			Trace.WriteLine(sList, CATEGORY);
		}
		catch(Exception exc)
		{
			Trace.WriteLine("ERROR: [OutputArrayToDebugLogs] " + exc, CATEGORY);
		}
	}

	void OutputDictionaryToDebugLogs(string sMessage, Dictionary<string, string> dList)
	{
		try
		{
			string sList = "";
			foreach(KeyValuePair<string, string> itemPair in dList)
			{
				sList += string.Format("[{0},{1}] ", itemPair.Key, itemPair.Value);
			}
			Trace.WriteLine(string.Format("--- {0} [Total:{1}] ---", sMessage, dList.Count), CATEGORY);
			Trace.WriteLine(sList, CATEGORY);
		}
		catch(Exception exc)
		{
			Trace.WriteLine("ERROR:[OutputDictionaryToDebugLogs] " + exc, CATEGORY);
		}
	}

	/// <summary>
	/// Returns a map from quarantine user id to address. Mode 1 (include) starts empty and adds
	/// listed users plus their aliases. Mode 0 (exclude) starts from every quarantine user and
	/// removes listed users and their aliases. Any other mode, or a failed GetQuarObject, leaves
	/// the result null.
	/// </summary>
	Dictionary<string, string> GetRecipientList(ADUsersLookup adUsers)
	{
		Trace.WriteLine("### Start GetRecipientList ### ", CATEGORY);
		
		try
		{
			Dictionary<string, string> dictTemp = null;

			int iUsersInList = m_config.GetUserQuarUseUsersInList();
			
			// If iUsersInList == 1 then just send email to users in list.
			if (iUsersInList == 1)
			{
				Trace.WriteLine("Only users listed below", CATEGORY);
				string[] arrUserList = m_config.GetQuarantineUserList();
				
				// A null list returns null, while an empty array falls through and yields an empty
				// map.
				if (arrUserList == null)
				{
					Trace.WriteLine("No users found to include", CATEGORY);
					return null;
				}
				OutputArrayToDebugLogs("List of users (to include) from QuarantineUserList table", arrUserList);
				
				if (GetQuarObject())
				{
					dictTemp = new Dictionary<string,string>();
					
					string temp;
					foreach(string userAddress in arrUserList)
					{
						temp = userAddress.ToLower().Trim();
						
						// It could be that the user has aliases, so we need to get those too.
						string id = m_quar.GetUserId(temp);
						if (!string.IsNullOrEmpty(id))
						{
							// Ids are compared case-insensitively, so the first address seen for
							// an id wins, and Dictionary.Add never meets a duplicate key.
							bool bIsAdded = false;
							foreach(KeyValuePair<string, string> itemPair in dictTemp)
							{
								if (itemPair.Key.ToLower() == id.ToLower())
								{
									bIsAdded = true;
									break;
								}
							}
							if (!bIsAdded)
							{
								//Add user to final recipient list.
								dictTemp.Add(id, temp);
							}
						} 
						else
						{
							Trace.WriteLine(string.Format("Discarding user [{0}] due to not having records in QuarDB", temp), CATEGORY);
						}
						// Aliases are looked up even when the primary address had no id, so a
						// listed user can still be reached through an alias that has quarantine
						// records.
						string[] aliasList = adUsers.GetAllUserAddresses(temp);
						if (aliasList == null)
						{
							Trace.WriteLine("No aliases found for the user", CATEGORY);
						}
						else
						{
							foreach(string alias in aliasList)
							{
								string trimAlias = alias.Trim();
								string aliasId = m_quar.GetUserId(trimAlias);
								if (!string.IsNullOrEmpty(aliasId))
								{
									bool bIsAdded = false;
									foreach(KeyValuePair<string, string> itemPair1 in dictTemp)
									{
										if (itemPair1.Key.ToLower() == aliasId.ToLower())
										{
											bIsAdded = true;
											break;
										}
									}
									if (!bIsAdded)
									{
										//Add alias to final recipient list.
										dictTemp.Add(aliasId, trimAlias);
									}
								}
								else
								{
									Trace.WriteLine(string.Format("Discarding alias [{0}] due to not having records in QuarDB", trimAlias), CATEGORY);
								}
							}
						}
					}
				}
			} // iUsersInList == 1 ends here
			
			// If iUsersInList == 0 then send every email to every user except users in list.
			if (iUsersInList == 0)
			{
				//Create a list of all the recipients.
				if (GetQuarObject())
				{
					Trace.WriteLine("All users except the ones below", CATEGORY);
					// Copied into a new dictionary, so the removals below change only this local
					// map.
					dictTemp = new Dictionary<string, string>(m_quar.GetAllUsers());
					OutputDictionaryToDebugLogs("List of all users obtained from Quarantine DB", dictTemp);

					// Get the list of users to exclude from the internal DB.
					bool bIsUserListEmpty = false;
					string[] arrUserList = m_config.GetQuarantineUserList();
					// A null or empty exclude list returns every quarantine user unchanged.
					if (arrUserList == null)
					{
						bIsUserListEmpty = true;
					} else if (arrUserList.Length == 0)
					{
						bIsUserListEmpty = true;
					}

					// If no exclude users are found then return the whole list of users.
					if (bIsUserListEmpty)
					{
						Trace.WriteLine("No users found to exclude returning from ###GetRecipientList###", CATEGORY);
						return dictTemp;
					}

					OutputArrayToDebugLogs("List of users (to exclude) from QuarantineUserList table", arrUserList);
					string lLeftTrimAndLower;
					string lRightTrimAndLower;
					
					//Once we have all the users we need to figure out which ones are not in the list to exclude in order to complete the
					//send list.
					List<string> excludeUserList = new List<string>();
					
					foreach(string userAddress in arrUserList)
					{
						lLeftTrimAndLower = userAddress.ToLower().Trim();
						foreach(KeyValuePair<string, string> itemPair in dictTemp)
						{
							lRightTrimAndLower = itemPair.Value.ToLower().Trim();
							
							// Matching is by address value, not id. Ids are collected first and
							// removed only after the loops, because removing from dictTemp while
							// enumerating it would throw.
							if (string.Equals(lLeftTrimAndLower, lRightTrimAndLower, StringComparison.InvariantCultureIgnoreCase))
							{
								excludeUserList.Add(itemPair.Key);
							}
						}
						
						string[] saUserAliases = adUsers.GetAllUserAddresses(lLeftTrimAndLower);
						if (saUserAliases != null)
						{
							OutputArrayToDebugLogs("List of aliases (for " + lLeftTrimAndLower + ") to exclude", saUserAliases);
							
							foreach(string alias in saUserAliases)
							{
								string sAliasTrim = alias.ToLower().Trim();
								
								foreach(KeyValuePair<string, string> itemPair in dictTemp)
								{
									lRightTrimAndLower = itemPair.Value.ToLower().Trim();
									if (string.Equals(sAliasTrim, lRightTrimAndLower, StringComparison.InvariantCultureIgnoreCase))
									{
										excludeUserList.Add(itemPair.Key);
									}
								}
							}
						}
					}

					// An id can appear here more than once, which does no harm because Remove on a
					// key that is already gone just returns false.
					foreach(string excludedUserId in excludeUserList)
					{
						dictTemp.Remove(excludedUserId);
					}
				} // Get all users - ends here
			} // iUsersInList == 0 ends here

			if (dictTemp != null)
			{
				OutputDictionaryToDebugLogs("List of final users to send quarantine email", dictTemp);
			}
			Trace.WriteLine("### END GetRecipientList ### ", CATEGORY);

			return dictTemp;
		}
		catch (Exception exc)
		{
			Trace.WriteLine("ERROR:[GetRecipientList] " + exc, CATEGORY);
			return null;
		}
	}

	/// <summary>
	/// Returns one element per snapshot page (pages numbered from 1), each read later by
	/// BuildRecipientXmlData as a QuarItemProps array, or null when there are no pages. Errors are
	/// logged and rethrown, which ends the whole digest run.
	/// </summary>
	ArrayList GetQuarantineItemsForRecipient(string sUserId, DateTime dtFrom, DateTime dtTo)
	{
		try
		{
			Trace.WriteLine(string.Format("Obtaining quarantine items from {0} to {1}...", dtFrom, dtTo), CATEGORY);
			
			// The same id is given as both lower and upper bound, so the filter matches that
			// single user.
			Filter fUser = new Filter("itemuser", sUserId, sUserId);
			// The bounds are passed as ToString() text, formatted in the current thread culture.
			Filter fTime = new Filter("itemdtrec", dtFrom.ToString(), dtTo.ToString());
			IQuarSnapshot snpQuar = m_quar.GetQuarSnapshot(1000);
			try
			{
			snpQuar.Generate(fTime, fUser);

			ArrayList alUserItems = null;
			if (snpQuar.Pages > 0)
			{
				alUserItems = new ArrayList(snpQuar.Pages);
					
				for (int index=1; index<=snpQuar.Pages; index++)
				{
					//Get all the quarantine items for the specific user and put them in 
					//an array for later.
					alUserItems.Add(snpQuar.GetPage(index));
				}
			}
			else
			{
				Trace.WriteLine("No items found", CATEGORY);
			}
			
			return alUserItems;
			}
			finally
			{
				// Runs even when Generate or GetPage throws, so each snapshot is released.
				IDisposable IDispObject = snpQuar as IDisposable;
				IDispObject.Dispose();
			}
		}
		catch (Exception exc)
		{
			Trace.WriteLine("ERROR: [GetQuarantineItemsForRecipient] " + exc, CATEGORY);
			throw;
		}
	}

	/// <summary>
	/// Wraps the concatenated RECIPIENT fragments in a DIGEST root together with the date range and
	/// the quarantine search link. The installed language picks a culture, and any unlisted
	/// language uses "en".
	/// </summary>
	string BuildXmlData(string sAllRecpXmlData, DateTime dtFrom, DateTime dtTo, string sQuarURL)
	{
		// This lookup sits outside the try, so a missing SuitePath setting or registry value
		// throws out to SendQuarantineEmails and ends the run.
		string iniName = Path.Combine(ConfigurationManager.AppSettings["SuitePath"].ToString(), "registrykey.ini");
		LANDETRORegistry landetroReg = new LANDETRORegistry(iniName);
		string language = landetroReg.GetInstalledLanguage();
		
		string reportsDate;
		switch(language)
		{
			case "english":
				reportsDate = "en";
				break;
			case "german":
				reportsDate = "de-DE";
				break;
			case "spanish":
				reportsDate = "es-ES";
				break;
			case "italian":
				reportsDate = "it-IT";
				break;
			case "russian":
				reportsDate = "ru";
				break;
			case "polish":
				reportsDate = "pl-PL";
				break;
			default:
				reportsDate = "en";
				break;
		}
		// For languages other than English the thread culture is switched, so the dtFrom and dtTo
		// ToString calls below format dates in that language.
		if (reportsDate.ToLower() != "en")
		{
			CultureInfo cultureInfo = new CultureInfo(reportsDate, false);
			Thread.CurrentThread.CurrentCulture = cultureInfo;
			Thread.CurrentThread.CurrentUICulture = cultureInfo;
		}
			
		try
		{
			StringBuilder sbData = new StringBuilder(150);

			sbData.Append("<DIGEST><DATE_RANGE>");
			if (dtFrom.Year > 1)
			{
				sbData.AppendFormat("<START>{0}</START>", dtFrom.ToString());
			}
			sbData.AppendFormat("<END>{0}</END></DATE_RANGE>", dtTo.ToString());
			// %3D and %26 keep '=' and '&' encoded, so they stay inside the nested page parameter
			// instead of splitting the outer query.
			sbData.AppendFormat("<QUAR_URL><![CDATA[{0}pages/default.aspx?page=Quarantine/newsearch.aspx?quicksearch%3Dtrue%26personal%3Dtrue]]></QUAR_URL>", sQuarURL);
			sbData.AppendFormat("{0}</DIGEST>", sAllRecpXmlData);

			return sbData.ToString();
		}
		catch (Exception exc)
		{
			Trace.WriteLine("ERROR:[BuildXmlData] " + exc, CATEGORY);
			return null;
		}
			
	}

	/// <summary>
	/// Builds one RECIPIENT element containing a MAIL entry for every item on every page, plus a
	/// TOTAL count. It returns null if anything throws, and the caller treats that as no data.
	/// </summary>
	string BuildRecipientXmlData(UserIdEmail ue, ArrayList al, string sQuarURL)
	{
		try
		{
			StringBuilder sbData = new StringBuilder(150);

			sbData.AppendFormat("<RECIPIENT><ADDRESS><![CDATA[{0}]]></ADDRESS><QUARANTINE>", 
				EscapeCDataContent(ue.Email));

			int iTotal = 0;
			string sCategory = "3";

			foreach (QuarItemProps[] qips in al)
			{
				foreach (QuarItemProps qip in qips)
				{
					// Check the module retrieved from the quar
					switch(qip.Module)
					{
						// Spam gets category 1, the other listed filter modules get 2, and any
						// other module gets 3.
						case ((int)FilterModuleProducts.SpamFilter):
							sCategory = "1";
							break;
						case ((int)FilterModuleProducts.VirusFilter):
						case ((int)FilterModuleProducts.AttachFilter):
						case ((int)FilterModuleProducts.ContentFilter):
						case ((int)FilterModuleProducts.SizeFilter):
						case ((int)FilterModuleProducts.VBFilter):
							sCategory = "2";
							break;
						default:
							sCategory = "3";
							break;
					}

					sbData.AppendFormat("<MAIL date='{0}' category='{1}'>",
						qip.Received.ToString(), sCategory);
					sbData.Append("<ENABLEPREVIEW><![CDATA[True]]></ENABLEPREVIEW>");
					sbData.AppendFormat("<SENDER><![CDATA[{0}]]></SENDER>", EscapeCDataContent(qip.Sender));
					if (m_cDigestUserLookup == '2')
					{
						sbData.AppendFormat("<RECP><![CDATA[{0}]]></RECP>", EscapeCDataContent(qip.Recipients));
					}

					// Make sure the subject is not null
					string subject = RemoveControlCharacters(qip.Subject);
					if ((string.IsNullOrEmpty(subject)) || (subject.Trim().Length == 0))
					{
						subject = "N\\A";
					}
					sbData.AppendFormat("<SUBJECT><![CDATA[{0}]]></SUBJECT>", EscapeCDataContent(subject));
					sbData.AppendFormat("<MODULE><![CDATA[{0}]]></MODULE>", qip.Module);
					sbData.AppendFormat("<REASON><![CDATA[{0}]]></REASON>", EscapeCDataContent(qip.ThreatReport));
					// Example: with base "Q/", item ID 42 and user id u7, this gives
					// "Q/pages/Quarantine/approve.aspx?id=42&uid=u7".
					sbData.AppendFormat("<APPROVE_URL><![CDATA[{0}]]></APPROVE_URL>", 
						string.Format(APPROVE_URL, sQuarURL, qip.ID, ue.UserId));
					sbData.AppendFormat("<PREVIEW_URL><![CDATA[{0}]]></PREVIEW_URL>",
						string.Format(PREVIEW_URL, sQuarURL, qip.ID, ue.UserId));
					sbData.AppendFormat("<ID><![CDATA[{0}]]></ID>", qip.ID);

					sbData.Append("</MAIL>");
					
					iTotal ++;
				}
			}

			sbData.AppendFormat("</QUARANTINE><TOTAL><![CDATA[{0}]]></TOTAL></RECIPIENT>", iTotal);

			Trace.WriteLine("Total items found: " + iTotal, CATEGORY);


			return sbData.ToString();
		}
		catch (Exception exc)
		{
			Trace.WriteLine("ERROR:[BuildRecipientXmlData] " + exc, CATEGORY);
			return null;
		}
	}

	// Splits any CDATA end marker so the value stays inside its CDATA section.
	private static string EscapeCDataContent(object value)
	{
		// Example: "a]]>b" becomes "a]]]]><![CDATA[>b", which a parser reads back as "a]]>b"
		// across two CDATA sections.
		string s = Convert.ToString(value);
		if (s == null)
		{
			return null;
		}
		return s.Replace("]]>", "]]]]><![CDATA[>");
	}

	/// <summary>
	/// Removes, instead of replacing, every character Char.IsControl reports, including tab, CR and
	/// LF. A null input stays null.
	/// </summary>
	public static string RemoveControlCharacters(string inString)
	{
		if (inString == null)
		{
			return null;
		}

		StringBuilder sb = new StringBuilder();
		foreach (char ch in inString)
		{
			if (!Char.IsControl(ch))
			{
				sb.Append(ch);
			}
		}
		return sb.ToString();
	}
		
	/// <summary>
	/// Replace control characters, unpaired surrogate code units
	/// and non-character code points of a string (char by char)
	/// with spaces.
	/// </summary>
	/// <param name="s">Input string to be sanitized</param>
	/// <returns>String with control / non-character points and
	/// unpaired surrogate code units replaced by spaces</returns>
	private string SanitizeString(string s)
	{
			// The following ranges of characters are replaced:
			// A. Invalid UTF-16 High Surrogate w/o matching Low Surrogate
			//	  \uD800-\uDBFF not followed by \uDC00-\uDFFF
			// C. Invalid UTF-16 Low Surrogate w/o matching High Surrogate
			//	  \uDC00-\uDFFF not preceded by \uD800-\uDBFF
			// D. Any valid UTF-16 Non-Character in the Basic Multilingual Pane of Unicode v4.0
			//    U+fffe, U+ffff and U+fdd0..U+fdef
			// E. Any other Control Character.
		StringBuilder sb = new StringBuilder(s.Length);
		// Each input character yields exactly one output character, so the length is kept, and
		// unlike RemoveControlCharacters this keeps tab, CR and LF. Example: 'A', U+D800, 'B'
		// becomes "A B", while the valid pair U+D83D U+DE00 passes through unchanged.
		for (int i = 0, j = s.Length; i < j; i++)
		{
			char ch = s[i];
			// A. Invalid UTF-16 High Surrogate w/o matching Low Surrogate
			if (ch >= '\uD800' && ch <= '\uDBFF')
			{
				if (i + 1 < j)
				{
					if (s[i + 1] < '\uDC00' || s[i + 1] > '\uDFFF')
					{
						// Only the high surrogate is replaced here, and the character after it is
						// judged on its own in the next iteration.
						ch = ' ';
					}
				} 
				else
				{
					ch = ' ';
				}
			} // E. Any other Control Character.
			else if ((ch < ' ') && (ch != '\t') && (ch != '\r') && (ch != '\n'))
			{
				ch = ' ';
			} // C. Invalid UTF-16 Low Surrogate w/o matching High Surrogate
			else if (ch >= '\uDC00' && ch <= '\uDFFF')
			{
				if (i > 0)
				{
					// Looks at the original s[i - 1], not the output, so a low surrogate after a
					// replaced lone high surrogate is still treated as paired.
					if (s[i - 1] < '\uD800' || s[i - 1] > '\uDBFF')
					{
						ch = ' ';
					}
				} 
				else
				{
					ch = ' ';
				}
			} // U+ffff XML BAD_CHAR
			else if (ch == '\uFFFF')
			{
				ch = ' ';
			} // U+fffe XML BAD_CHAR
			else if (ch == '\uFFFE')
			{
				ch = ' ';
			} // D. Any valid UTF-16 Non-Character in the Basic Multilingual Pane of Unicode v4.0
			else if (ch >= '\uFDD0' && ch <= '\uFDEF')
			{
				ch = ' ';
			} // If not otherwise modified, append the character to the output buffer
			sb.Append(ch);
		} // End for loop
		return sb.ToString();
	}
	
	// Copies the stream wrapped in a DIGEST element, removing chars below 0x20.
	int RemoveControlCharacters(Stream xmlStream, Stream dstStream)
	{
		StringBuilder sbInvalidChars = new StringBuilder();

		xmlStream.Position = 0;
		dstStream.SetLength(0);
		dstStream.Position = 0;
		
		StreamReader sr = new StreamReader(xmlStream);
		StreamWriter sw = new StreamWriter(dstStream);
		
		sw.Write("<DIGEST>");
	
		char[] arrChar = new char[1024];
		int bytesRead = 0;
		int bytesReadTotal = 0;
		int i = 0;
		int writeThis = 0;
		while ((bytesRead = sr.Read(arrChar, 0, 1024)) > 0)
		{
			i = 0;
			writeThis = 0;
			sbInvalidChars.Length = 0;
			
			for (; i < bytesRead; i++)
			{
				int iChar = arrChar[i];
				// Only characters above 0x1F are kept, so tab, CR and LF are dropped too.
				bool bWrite = (iChar > 0x1f);
				if (bWrite)
				{
					try
					{
						sbInvalidChars.Append((char)iChar);
						writeThis++;
					}
					catch (Exception ee)
					{
						Trace.WriteLine(string.Format("Exception on char({0}) = <{1}>", iChar, (char)iChar), CATEGORY);
						Trace.WriteLine(ee, CATEGORY);
					}
				}
			}
			try
			{
				char[] arrInvalidChar = sbInvalidChars.ToString().ToCharArray();
				// writeThis always equals the builder's length, because both grow together.
				sw.Write(arrInvalidChar, 0, writeThis);
			}
			catch (Exception ee)
			{
				Trace.WriteLine("Exception on writing <" + sbInvalidChars.ToString() + "> chunk to secondary stream", CATEGORY);
				Trace.WriteLine(ee, CATEGORY);
			}
			bytesReadTotal += i;
		}
		
		sw.Write("</DIGEST>");
		// Flush pushes the writer's buffered text into dstStream. The reader and writer are not
		// disposed, so both streams stay open.
		sw.Flush();
		
		return bytesReadTotal;
	}
	
	
	/// <summary>
	/// False when EmailHelper extracts no address, and any exception the helper recorded is logged
	/// first.
	/// </summary>
	private bool IsDigestPostmasterValid(string sEmail)
	{
		if ( m_emailHelper.ExtractEmailAddress(sEmail).Length == 0 )
		{
			if (m_emailHelper.GetException() != null)
			{
				Trace.WriteLine("ERROR:[ExtractEmailAddress] " + m_emailHelper.GetException(), CATEGORY);
			}
			return false;
		}
	
		return true;
	}
	}
}

/*
 * Decides, for each scanned mail item, whether the rules it infringed call for quarantine; if so
 * it copies the item's raw data file into the quarantine store and can mail an action form built
 * as XML. Init fills the plugin id table used for threat priorities and names. ProcessItem rereads
 * general settings, local domains, form addresses and directory-harvest settings whenever the
 * database counter is -1 or differs from the cached _iUSN. With directory-harvest filtering on,
 * CheckRecipients uses the local-domain table and the user locator built by ReloadDSSettings to
 * discard items whose local recipients all fail to resolve, and AuditDHAction logs them as CSV.
 * ExtractAddress and ValidateUnicodeString clean addresses and text for the XML and the log.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Xml;
using System.Collections;
using System.IO;

using MEC.ConfigurationServices;
using SelraNix.ML.QSS;
using MEC;
using MEC.QAS;
using SelraNix.ML.NS;
using SelraNix.ML.NS.Base;

using LANDETRO.UserLookups;
using Microsoft.Win32;


namespace SelraNix.ML.QAS.Plugins
{
	/// <summary>
	/// Init has to run before ProcessItem, because ProcessItem reads through _cfg and looks up
	/// plugin priorities and names in the table Init fills.
	/// </summary>
	public class QAPlugin :	IPlugin
	{
		private static string _cat = "QAPlugin";
		/// <summary>
		/// 51200 bytes is 50 KiB; the raw message file is copied into the quarantine stream in
		/// chunks of at most this size.
		/// </summary>
		private const int _iBufferSize = 51200;
		protected IHost _host;
		/// <summary>
		/// Folder holding raw data files, ProductPath + "\MiddleQueue\"; ProcessItem combines it
		/// with the item's raw data file name.
		/// </summary>
		private string _sMiddleQueue;
		/// <summary>
		/// Sender of the action form; refreshed only when a reload finds the form enabled.
		/// </summary>
		private string _sManagerEmail;
		/// <summary>
		/// Recipient of the action form, chosen from MANAGEREMAIL or SENDTOUSER by
		/// QUARANTINEOPTION.
		/// </summary>
		private string _sDestinationEmail;
		
		/// <summary>
		/// Maps each PLUGIN_ID to a boxed PLUGININFO with display name and threat priority; read
		/// when picking top threats and when listing plugins in the form.
		/// </summary>
		private Hashtable _hashPlugins = new Hashtable();
		/// <summary>
		/// Lower-cased local domain names as keys, each value true; it is locked both while it is
		/// refilled in ProcessItem and while IsLocal reads it.
		/// </summary>
		private Hashtable _hashLocalDomains = new Hashtable();
		/// <summary>
		/// Database counter value the cached settings were loaded for; -1 means nothing has been
		/// loaded yet.
		/// </summary>
		private int _iUSN = -1;

		private bool _bEnableQAF = false;
		private bool _bEnableQDH = false;
		private bool _bQDHLogEnabled = false;
		private string _sQDHLogFile = string.Empty;

		private string _sLogDir = string.Empty;

		/// <summary>
		/// Base URL read from registrykey.ini and placed in the form's baseurl element; stays empty
		/// if that read fails.
		/// </summary>
		private string _sMSECUrl = string.Empty;

		/// <summary>
		/// Created on the first Init and kept if Init runs again.
		/// </summary>
		private ConfigurationService _cfg = null;

		/// <summary>
		/// User locator used by CheckRecipients; replaced by ReloadDSSettings and null until that
		/// succeeds once.
		/// </summary>
		private LANDETRO.UserLookups.IGFIUserLocator _userLookups;
		/// <summary>
		/// Connection string the current _userLookups was opened with, compared on each reload so
		/// an unchanged string does not rebuild the locator.
		/// </summary>
		private string _connectionString = string.Empty;

		public QAPlugin()
		{
		}

		/// <summary>
		/// Returns false only when the plugin list cannot be read; a failure reading the web
		/// address is logged and Init still succeeds.
		/// </summary>
		public bool Init(IHost Host)
		{
			_host = Host;
			
			Trace.WriteLine("Initializing...",_cat);
			
			//configure middle queue
			_sMiddleQueue = System.Configuration.ConfigurationSettings.AppSettings["ProductPath"] + "\\MiddleQueue\\";
			Trace.WriteLine(string.Format("MiddleQueue[{0}]",_sMiddleQueue),_cat);

			//configure log dir
			_sLogDir = System.Configuration.ConfigurationSettings.AppSettings["ProductPath"] + "\\Logs\\";
			Trace.WriteLine(string.Format("Logdir[{0}]",_sLogDir),_cat);
			

			// A second Init keeps the existing service, so only the first call creates one.
			if (_cfg == null)
			{
				//instantiate database service
				Trace.WriteLine("Creating CS instance...",_cat);
				_cfg = ConfigurationService.CreateInstance();
			}

			Trace.WriteLine("Loading plugin list...",_cat);
			
			IRule r;
			IRuleValueList rl;
			// PLUGININFO is a value type: its fields are set without new, and each store into
			// _hashPlugins boxes a copy, so reusing info on the next loop pass does not change
			// entries already stored.
			PLUGININFO info;
			
			try
			{
				r = (IRule) _cfg.Read("Rule://scanplugins/plugins");

				//load plugin list with parameters [name, threatpriority]
				rl = r.GetValueEx("SCANPLUGIN");
				for(int i=0; i<rl.Count; i++)
				{
					info.sPluginName		= rl.GetValue("PLUGIN_DISPLAYNAME",i).ToString();
					info.iPluginThreatPriority = (int) rl.GetValue("PLUGIN_THREATPRIORITY",i);

					// A repeated PLUGIN_ID overwrites the earlier entry.
					_hashPlugins[rl.GetValue("PLUGIN_ID",i)] = info;
				}

				rl.Close();
				r.Close();
			}
			catch(Exception ex)
			{
				Trace.WriteLine(string.Format("ERROR: failed to load plugin list[{0}]",ex.Message),_cat);
				// Any failure in reading or walking the list makes Init fail as a whole.
				return false;
			}
			

			try
			{
				//retrieve WebAddress key
				string sRegFileLocation = System.Configuration.ConfigurationSettings.AppSettings["ProductPath"] + "\\registrykey.ini";				
				LANDETRORegistry registry = new LANDETRORegistry(sRegFileLocation);
				// Only the WEBAddress value is taken; it ends up in every action form.
				_sMSECUrl = registry.GetStringVal("", "WEBAddress");
				Trace.WriteLine("MSEC url: " + _sMSECUrl, _cat);
			}
			catch(Exception ex)
			{
				// Not fatal: forms are still sent, with an empty base URL.
				Trace.WriteLine(string.Format("ERROR: failed to read UI url from registry[{0}]",ex.Message),_cat);
			}
			
			Trace.WriteLine("Initializing...ok",_cat);
			return true;
		}

		/// <summary>
		/// Returns true on every normal path; configuration and quarantine store failures are
		/// logged and rethrown to the host instead of producing false.
		/// </summary>
		public bool ProcessItem(Item item, Hashtable infringedRules, ref PluginFlags flags)
		{
			try
			{
				Trace.WriteLine("ProcessItem: >>", _cat);
				Trace.WriteLine(string.Format("ProcessItem: message-id[{0}]",item.Properties[ItemSchema.PROPID_ItemMessageId]), _cat);
			
				//go through all the infringed rules and find out whether quarantine is needed
				bool bQuarantine = false;
				// Only blocking rules count. A blocking rule with action 1 or 2 clears bQuarantine
				// and ends the loop, so delete wins whatever order the table yields rules in;
				// action types other than 0, 1 and 2 are ignored.
				foreach(IRule r in infringedRules.Values)
				{
					bool bBlock = (bool) r.GetValue("BLOCK");
					if (bBlock)
					{
						//check action type
						int nActionType = (int) r.GetValue("ACTIONTYPE");
						if (nActionType == 0) // Quarantine
						{							
							string sRecordId = r.GetValue("RECORDID").ToString();
							bQuarantine = true;
							Trace.WriteLine(string.Format("ProcessItem: rule [{0}] is configured for quarantine",sRecordId), _cat);
						}
						else if (nActionType == 1 || nActionType == 2) // Delete Entire message or Delete Recipient
						{
							string sRecordId = r.GetValue("RECORDID").ToString();
							Trace.WriteLine(string.Format("ProcessItem: rule [{0}] is configured for delete, stopping rules enumeration",sRecordId), _cat);
							
							//add action taken to item properties
							string sItemActionTaken = item.State.GetState(ItemStateSchema.ID_ACTION);
							if (sItemActionTaken.Length > 0)
							{
								sItemActionTaken += ", ";
							}
							sItemActionTaken += "Deleted";
							item.State.SetState(ItemStateSchema.ID_ACTION, sItemActionTaken);
							
							
							//terminate enumeration - do not quarantine
							bQuarantine = false;						
							break;
						}
					}
				}


				// Deleted items and items without a quarantine rule skip everything below and
				// return true.
				if (bQuarantine)
				{
					IRule r = null;
					IRuleValueList rl = null;
					try
					{
						//check if configuration has changed by reading USN property value from DB
						int iCurrentUSN = (int) _cfg.GetDBValue(1);
						
						//read only if enumeration has been requested
						if (iCurrentUSN == -1 || iCurrentUSN != _iUSN)
						{
							// The reload branch runs when the counter is -1 or differs from the
							// cache: cached 5 with database 6 rereads and caches 6, while cached 6
							// with database 6 reuses the settings already loaded.
							Trace.WriteLine("ProcessItem: reading database settings...", _cat);
							r = (IRule) _cfg.Read("Rule://general/<General>");

														
							#region Block defined for quarantine store
							// Cleared then refilled, so domains removed from the configuration
							// disappear; IsLocal takes the same lock and never sees a half-filled
							// table.
							lock(_hashLocalDomains)
							{
								_hashLocalDomains.Clear();
								
								Trace.WriteLine("ProcessItem: reloading local domains...", _cat);
								try
								{
									rl = r.GetValueEx("LOCALDOMAIN");
									for(int i=0; i<rl.Count; i++)
									{
										string sLocalDomain = rl.GetValue("LOCALDOMAIN",i).ToString();
										
										// Keys are lower-cased so IsLocal matches domains without
										// regard to case.
										_hashLocalDomains[sLocalDomain.ToLower()] = true;
									}
								}
								catch(System.Runtime.InteropServices.COMException eX)
								{
									Trace.WriteLine(string.Format("ERROR: ProcessItem: failed to reload localdomains[{0}, {1}]", eX.ErrorCode, eX.Message), _cat);
									// Rethrown to the outer catch, which rethrows again; _iUSN is
									// left unchanged, so the next quarantined item retries the
									// whole reload.
									throw;
								}
								Trace.WriteLine("ProcessItem: reloading local domains...ok", _cat);
							}


							//reload email settings
							_bEnableQAF = (bool) r.GetValue("ENABLEQAF");
							// When the form is disabled the address fields keep whatever an
							// earlier reload set.
							if (_bEnableQAF)
							{								
								_sManagerEmail = r.GetValue("MANAGEREMAIL").ToString();

								//determine which address to email to
								int iSendTo = (int) r.GetValue("QUARANTINEOPTION");
								// 0 sends to the manager address; any other value sends to
								// SENDTOUSER.
								if (iSendTo == 0)
								{
									Trace.WriteLine("ProcessItem: using administrator email...", _cat);
									_sDestinationEmail = r.GetValue("MANAGEREMAIL").ToString();
								}
								else
								{
									Trace.WriteLine("ProcessItem: using user email...", _cat);
									_sDestinationEmail = r.GetValue("SENDTOUSER").ToString();
								}
							}
							else
							{
								Trace.WriteLine("ProcessItem: quarantine action forms disabled...", _cat);
							}
							
							// Nulled after closing so the finally block does not close it a second
							// time before the next rule is read into r.
							r.Close();
							r = null;

					
							//reload dir harvest settings
							r = (IRule) _cfg.Read("Rule://quardirharvest/1");

							_bEnableQDH = (bool) r.GetValue("ENABLED");
							if (_bEnableQDH)
							{
								_bQDHLogEnabled = (bool) r.GetValue("LOG");		
								_sQDHLogFile	= (string) r.GetValue("LOGFILE");

								// ReloadDSSettings logs and swallows its own errors, so a
								// directory failure does not stop _iUSN from being updated below.
								ReloadDSSettings();
							}
							#endregion
							
							// Updated only after every read above succeeded.
							_iUSN = iCurrentUSN;						
						}
					}
					catch(Exception ex)
					{
						Trace.WriteLine(string.Format("ERROR: exception while reading configuration[{0}]", ex.Message), _cat);
						throw;
					}
					finally
					{
						// Closes whatever is still open, on both the success and the exception
						// path.
						if (rl != null)
						{
							rl.Close();
						}
						if (r != null)
						{
							r.Close();
						}
					}
					
					if (_bEnableQDH)
					{
						Trace.WriteLine("ProcessItem: quarantine recipient filtering is enabled, checking recipients...", _cat);
						// False means every local recipient failed to resolve; such items are
						// neither quarantined nor forwarded to the form.
						if (!CheckRecipients(item))
						{
							Trace.WriteLine("ProcessItem: inexistent recipients found, item is discarded", _cat);
							// The host is asked to skip the admin notification, and true is
							// returned without touching the quarantine store.
							flags |= PluginFlags.OMIT_NOTIFY_ADMIN;

							if (_bQDHLogEnabled)
							{
								AuditDHAction(item, infringedRules);
							}

							return true;
						}
						else
						{
							Trace.WriteLine("ProcessItem: checking recipients...ok, proceeding with actions", _cat);
						}
					}
					else
					{
						Trace.WriteLine("ProcessItem: quarantine recipient filtering is disabled", _cat);
					}

					Trace.WriteLine("ProcessItem: creating QSS instance...", _cat);
					QuarantineStoreServices qss = new QuarantineStoreServices();

					Trace.WriteLine("ProcessItem: getting input interface...", _cat);
					IQuarInput qss_in = qss.getQuarInput();

					//this stream will be filled out and is released by closeQuarStream when execution is finished
					System.IO.Stream dataStream = null;
								
					Trace.WriteLine("ProcessItem: opening quarantine stream...", _cat);
					try
					{
						// openQuarStream fills dataStream; a non-OK result is turned into an
						// exception so the catch below aborts the stream.
						if (qss_in.openQuarStream(item.Properties, out dataStream) != QSSRESULT.QSS_S_OK)
						{
							Trace.WriteLine("Error: ProcessItem: failed to open quar stream", _cat);
							throw new ApplicationException("ProcessItem: failed to open quar stream");
						}
					}
					catch (Exception ex)
					{
						string sError = string.Format("Error: ProcessItem: exception while opening quar stream[{0}]", ex.Message);
						Trace.WriteLine(sError, _cat);
						
						// Called with ABORT even when dataStream is still null, so the store can
						// release what openQuarStream set up.
						qss_in.closeQuarStream(item.Properties, dataStream, STMCLOSEOPT.QSS_STMCLOSE_ABORT);
						
						Trace.WriteLine("ProcessItem: aborted data stream...", _cat);
						throw new ApplicationException(sError);
					}

							
					string sItemID = string.Empty;
							
					try
					{
						Trace.WriteLine(string.Format("ProcessItem: copying streams[{0}]...",item.Properties[ItemSchema.PROPID_ItemRawDataFile].ToString()), _cat);

						byte[] bytes = new byte[_iBufferSize];

						//read raw stream and copy to quarantine location
						string sRawData = Path.Combine(_sMiddleQueue, item.Properties[ItemSchema.PROPID_ItemRawDataFile].ToString());
						
						// Copy loop: a 120000-byte file is read as 51200, 51200 and 17600 bytes,
						// and the fourth Read returns 0 and ends it.
						using (FileStream rawStream = new FileStream(sRawData, FileMode.Open, FileAccess.Read))
						{	
							int iCount = 0;
							while((iCount = rawStream.Read(bytes, 0, _iBufferSize)) > 0)
							{
								dataStream.Write(bytes, 0, iCount);
							}						
						}	
						
						Trace.WriteLine("ProcessItem: adding quarantine item...", _cat);
						// sItemID returned here is the key used below to look up the short id and
						// is put in the form's itemid element.
						if (qss_in.addQuarItem(item.Properties, dataStream, out sItemID) != QSSRESULT.QSS_S_OK)
						{
							Trace.WriteLine("Error: ProcessItem: failed to add quar item", _cat);
							throw new ApplicationException("ProcessItem: failed to add quar item");
						}

						Trace.WriteLine(string.Format("ProcessItem: itemid[{0}], closing quarantine stream...", sItemID), _cat);
						// The stream is committed only after the item was added; any earlier
						// failure reaches the ABORT close in the catch.
						if (qss_in.closeQuarStream(item.Properties, dataStream, STMCLOSEOPT.QSS_STMCLOSE_COMITT) != QSSRESULT.QSS_S_OK)
						{
							Trace.WriteLine("Error: ProcessItem: failed to close quar stream", _cat);
							throw new ApplicationException("ProcessItem: failed to close quar stream");
						}

						//add action taken to item properties
						string sActionTaken = item.State.GetState(ItemStateSchema.ID_ACTION);
						// The action text changes only after a successful commit, so a failed
						// quarantine never marks the item as quarantined.
						if (sActionTaken.Length > 0)
						{
							sActionTaken += ", ";
						}
						sActionTaken += "Quarantined";
						item.State.SetState(ItemStateSchema.ID_ACTION, sActionTaken);
					}
					catch(Exception ex)
					{
						//qss_in.closeQuarStream() has to be called to relase the semaphore anyway
						qss_in.closeQuarStream(item.Properties, dataStream, STMCLOSEOPT.QSS_STMCLOSE_ABORT);
						Trace.WriteLine("Error: ProcessItem: exception while processing[" + ex.Message + "]", _cat);
						throw;//and pass the exception upwards
					}
					
					//send email						
					if (_bEnableQAF)
					{
						// The form is built after the item is stored, so it can carry the store's
						// ids; a failure from here on does not undo the quarantine.
						Trace.WriteLine("ProcessItem: preparing data for quarantine action form...", _cat);
							
						#region create form xml data
						// Builds one <properties> document that the notification template resolves
						// against.
						StringBuilder sb = new StringBuilder();
						//1. convert all item props to xml
						sb.Append("<properties>");
						ConvertPropsToXML(ref sb, item.Properties);
						AddCustomProps(ref sb, item);

						//2. reaquire itemid
						Trace.WriteLine("ProcessItem: retrieving item id...", _cat);
						// Stays empty if the store lookup fails, and the form is still sent with
						// an empty itemidshort.
						string sItemIdShort = string.Empty;
						try
						{
							IQuarManageItem qss_mng_item = qss.getQuarManageItem();
							
							//this collection contains all item properties that don't contain header
							//threat report and item structure
							Hashtable hashProps = null;
							// The props returned by the manage interface carry the short id that
							// the add call did not return.
							qss_mng_item.getItemProps(sItemID, out hashProps);
							sItemIdShort = hashProps[ItemSchema.PROPID_ItemIdShort].ToString();
						}
						catch(Exception ex)
						{
							Trace.WriteLine(string.Format("ERROR: ProcessItem: exception while retrieving item short id[{0}]", ex.Message), _cat);
						}
						

						//3. add [itemid] property
						sb.AppendFormat("<itemidshort><![CDATA[{0}]]></itemidshort>",sItemIdShort);
						//4. add GUID itemid that can be used to preview message
						sb.AppendFormat("<itemid><![CDATA[{0}]]></itemid>",sItemID);						
						//5. add [baseurl] property
						sb.AppendFormat("<baseurl><![CDATA[{0}]]></baseurl>",_sMSECUrl);
						sb.Append("</properties>");
						#endregion
												
						//send notification
						try
						{
							Trace.WriteLine("ProcessItem: creating notification...", _cat);
							
							// ResolveTemplates fills the template from the XML and Submit sends it
							// from the manager address to the chosen destination; errors are only
							// logged because the item is already stored.
							using (NotificationObject notification = new NotificationObject("http://templates.landetro.com/selranix/quaractionform"))
							{
								MessageEnvelope me = new MessageEnvelope();
								me.Sender = _sManagerEmail;
								me.AddRecipient(_sDestinationEmail);
								
								notification.ResolveTemplates(sb.ToString());
								notification.Submit(me);
							}
							
							Trace.WriteLine("ProcessItem: notification sent successfully", _cat);
						}
						catch(Exception ex)
						{
							Trace.WriteLine(string.Format("ERROR: ProcessItem: failed to send quarantine action form[{0}]", ex.Message), _cat);
						}
					}//send email
				}
			}
			finally
			{
				Trace.WriteLine("ProcessItem: <<", _cat);
			}
			return true;
		}

		/// <summary>
		/// Only traces and returns true.
		/// </summary>
		public bool Uninit()
		{
			Trace.WriteLine("Uninit: ok",_cat);
			return true;
		}
		
		//this function goes through item's properties and generates XML doc
		void ConvertPropsToXML(ref System.Text.StringBuilder sb, Hashtable props)
		{
			// Collects To and Cc values, each ending with ';', for the itemrecipients element
			// instead of emitting them as plain properties.
			System.Text.StringBuilder sbTo = new System.Text.StringBuilder();
	
			// Elements come out in the table's enumeration order; only keys starting with
			// ItemSchema.PROP_NAMESPACE are used.
			foreach(DictionaryEntry de in props)
			{
				string propkey = de.Key.ToString();
				
				//include only item schema properties
				if(propkey.StartsWith(ItemSchema.PROP_NAMESPACE))
				{
					// Tag name is the key after the namespace with '/' removed and lower-cased, so
					// a remainder "Item/Subject" becomes "itemsubject".
					propkey = propkey.Substring(ItemSchema.PROP_NAMESPACE.Length).Replace("/","").ToLower();
					
					//some properties have special handling (embedded xml)
					if (propkey == "itemthreatreport" || propkey == "itemstructure")
					{
						// These two values are XML themselves and are embedded as markup rather
						// than inside CDATA.
						sb.AppendFormat("<{0}>{1}</{0}>", propkey, ValidateUnicodeString(de.Value.ToString()));
					}
					//clean sender address from extra parts
					else if (propkey == "itemsenderemailaddress")
					{
						//check message class
						string sMClass = (string) props[ItemSchema.PROPID_ItemSenderAddrType];
						// Prefixing the address type gives "type:address", so ExtractAddress can
						// recognise "ex:" entries and resolve them through the directory.
						if (sMClass != null && sMClass.Length > 0)
						{
							sb.AppendFormat("<{0}><![CDATA[{1}]]></{0}>",propkey, ExtractAddress(sMClass + ":" + ValidateUnicodeString(de.Value.ToString())));
						}
						else // regular smtp
						{
							sb.AppendFormat("<{0}><![CDATA[{1}]]></{0}>",propkey, ExtractAddress(ValidateUnicodeString(de.Value.ToString())));
						}
					}
					//clean recipients from extra parts
					else if (propkey == "itemaddrto" || propkey == "itemaddrcc")
					{
						if (de.Value != null)
						{
							sbTo.Append(ValidateUnicodeString(de.Value.ToString()));
							// Keeps entries separated when To and Cc are joined: "a" then "b"
							// become "a;b;".
							if (sbTo.Length > 0 && sbTo[sbTo.Length - 1] != ';')
							{
								sbTo.Append(';');
							}
						}
					}
					else //all other properties are placed as is into xml
					{
						// "]]>" inside a value would end the CDATA early, so it is split into
						// "]]]]><![CDATA[>": the first section ends after "]]" and a new one
						// starts with ">", keeping the text intact.
						sb.AppendFormat("<{0}><![CDATA[{1}]]></{0}>",propkey, ValidateUnicodeString(de.Value.ToString()).Replace("]]>", "]]]]><![CDATA[>"));
					}
				}
			}
			// Drops the trailing ';' so Split does not produce an empty last recipient.
			if (sbTo.Length > 0 && sbTo[sbTo.Length - 1] == ';')
			{
				sbTo.Remove(sbTo.Length - 1, 1);
			}

			//add top threat information
			sb.Append("<topthreatitemparts>");
			{
				//get threat report
				StringReader sr = new StringReader(props[ItemSchema.PROPID_ItemThreatReport].ToString());
				{
					// The threat report XML is loaded into a ThreatReport dataset; its threat rows
					// drive the topthreatitemparts list.
					ThreatReport rep = new ThreatReport();
					rep.ReadXml(sr);
					{
						//select all threats with different partids, keeping one with the highest priority
						Hashtable hashRows = new Hashtable();
						// Keeps one row per partid: a part found by plugins of priority 3 and then
						// 5 keeps the priority-5 row, while a later equal priority does not
						// replace it because the test is strictly greater.
						foreach(ThreatReport.threatRow row in rep.threat)
						{
							if (hashRows[row.partid] != null)
							{
								PLUGININFO pi = (PLUGININFO) _hashPlugins[row.threatpluginid];
								ThreatReport.threatRow rowExs = (ThreatReport.threatRow) hashRows[row.partid];
								PLUGININFO pi_ex = (PLUGININFO) _hashPlugins[rowExs.threatpluginid];
								if (pi.iPluginThreatPriority > pi_ex.iPluginThreatPriority)
								{
									hashRows[row.partid] = row;
								}
							}
							else
							{
								hashRows[row.partid] = row;
							}
						}

						//load item structure
						XmlDocument docStructure = new XmlDocument();
						// The item structure document is searched below for each part's filename,
						// content type and size.
						docStructure.LoadXml(props[ItemSchema.PROPID_ItemStructure].ToString());

						//generate xml
						foreach(DictionaryEntry de in hashRows)
						{
							// One <part> per distinct partid, in the hash table's enumeration
							// order.
							sb.Append("<part>");
							
							ThreatReport.threatRow row = (ThreatReport.threatRow) de.Value;
							
							sb.AppendFormat("<threaterror><![CDATA[{0}]]></threaterror>", row.threaterror);

							PLUGININFO pi = (PLUGININFO) _hashPlugins[row.threatpluginid];
							sb.AppendFormat("<threatpriority>{0}</threatpriority>", pi.iPluginThreatPriority);
							sb.AppendFormat("<topthreatpluginname><![CDATA[{0}]]></topthreatpluginname>", pi.sPluginName);

							//search for filename
							if (!row.isitemlevel)
							{
								// Finds the partid element whose text equals the row's part id,
								// steps to its parent and takes the filename child; content-type
								// is used when there is no filename.
								XmlNode node = docStructure.SelectSingleNode("//partid[.='" + Convert.ToString(row.partid) + "']/../filename");
								if (node == null)
									node = docStructure.SelectSingleNode("//partid[.='" + Convert.ToString(row.partid) + "']/../content-type");
								sb.AppendFormat("<filename><![CDATA[{0}]]></filename>", node.InnerText);
								
								//also add size
								node = docStructure.SelectSingleNode("//partid[.='" + Convert.ToString(row.partid) + "']/../size");
								// Size comes from the same parent element as the filename.
								sb.AppendFormat("<size>{0}</size>", node.InnerText);
							}
							else
							{
								// Rows marked isitemlevel belong to the whole message, so no part
								// lookup is made.
								sb.AppendFormat("<filename><![CDATA[message-level threat]]></filename>");
							}
							
							sb.Append("</part>");
						}
						sb.Append("</topthreatitemparts>");


						//add recipients
						sb.Append("<itemrecipients>");
						// When no To or Cc address properties were seen, the display To and Cc
						// values are joined the same way instead.
						if (sbTo.Length == 0)
						{
							sbTo = new System.Text.StringBuilder();
							sbTo.Append(props[ItemSchema.PROPID_ItemDisplayTo]);
							if (sbTo.Length > 0 && sbTo[sbTo.Length - 1] != ';')
							{
								sbTo.Append(';');
							}
							sbTo.Append(props[ItemSchema.PROPID_ItemDisplayCc]);
							if (sbTo.Length > 0 && sbTo[sbTo.Length - 1] == ';')
							{
								sbTo.Remove(sbTo.Length - 1, 1);
							}
						}
						if (sbTo.Length > 0)
						{
							// Each entry goes through ExtractAddress, so "smtp:" prefixes are
							// stripped and "ex:" names are resolved before output.
							string[] sRecipients = sbTo.ToString().Split(';');
							foreach(string s in sRecipients)
							{
								//do not mangle the name here
								sb.AppendFormat("<recipient><![CDATA[{0}]]></recipient>", ExtractAddress(s));
							}
						}
						sb.Append("</itemrecipients>");
					}
				}
			}
		}

		void AddCustomProps(ref System.Text.StringBuilder sb, Item item)
		{
			// display time
			DateTime dtDisplay = DateTime.Now;

			// Action text accumulated on the item, such as "Quarantined" appended in ProcessItem.
			sb.AppendFormat("<action>{0}</action>",item.State.GetState(ItemStateSchema.ID_ACTION));

			// All four time elements use the local time at form creation; 14:05:09 gives time24
			// "14:05:09" and time12 "02:05:09" followed by the culture's PM designator.
			sb.AppendFormat("<shortdate>{0}</shortdate>", dtDisplay.ToString("dd/MM/yyyy"));
			sb.AppendFormat("<longdate>{0}</longdate>", dtDisplay.ToString("dd MMMM yyyy"));
			sb.AppendFormat("<time24>{0}</time24>", dtDisplay.ToString("HH:mm:ss"));
			sb.AppendFormat("<time12>{0}</time12>", dtDisplay.ToString("hh:mm:ss tt"));

			//enumerate plugins statistics
			sb.AppendFormat("<plugins>");
			{
				// Lists every loaded plugin with its id as an attribute, whether or not it found a
				// threat in this item.
				foreach(DictionaryEntry de in _hashPlugins)
				{
					PLUGININFO inf = (PLUGININFO) de.Value;
					
					sb.AppendFormat("<plugin id=\"{0}\"><name><![CDATA[{1}]]></name><threatpriority>{2}</threatpriority></plugin>",de.Key, inf.sPluginName, inf.iPluginThreatPriority);				
				}
			}
			sb.AppendFormat("</plugins>");
		}

		//removes 'smtp:' prefix or calls into domian controller
		private string ExtractAddress(string sAddress)
		{
			bool bExchangeUser = false;
			sAddress = sAddress.Trim();
            
			//check different user types
			string s = sAddress.ToLower();
			if (s.StartsWith("smtp:"))
			{
				//simple smtp address - return straight away
				return sAddress.Substring(5);
			}
			else if (s.StartsWith("ex:"))
			{
				//local exchange directory address - needs conversion to display name, or email
				s = sAddress.Substring(3);
				// The remainder after "ex:" is a directory name that is resolved below.
				bExchangeUser = true;
			}
			else if (s.StartsWith("[ex:"))
			{
				//local exchange directory address - needs conversion to display name, or email
				//format:
				//[ex:name]
				s = sAddress.Substring(4, sAddress.Length - 5);
				// The Substring above drops "[ex:" and the closing "]": "[ex:jdoe]" has length 9,
				// so Substring(4, 4) gives "jdoe".
				bExchangeUser = true;
			}
			else
			{
				// Any other form is returned trimmed but otherwise unchanged.
				return sAddress;
			}
			
			string sResult = s; //the result is equal to name if cannot find the object

			if (bExchangeUser)
			{
				//search directory
				try
				{
					// The locator comes from the host's directory service on each call, not from
					// _userLookups.
					LANDETRO.UserLookups.IGFIUserLocator u = (LANDETRO.UserLookups.IGFIUserLocator) _host.QueryForService(Services.DirectoryService);
					LANDETRO.UserLookups.IGFIUser user = u.FindUser(SearchTypeEnum.stUSER,s);
					if (user == null)
					{
						Trace.WriteLine(string.Format("WARNING: Could not resolve user[{0}]", s), _cat);
					}
					else
					{
						user.Open();
						try
						{
							// Tries mail, then displayName, then cn; a property that throws or
							// returns empty moves on to the next, and a throwing cn falls back to
							// the bare name.
							sResult = user.GetProp("mail").ToString();
						}
						catch(Exception ex)
						{
							Trace.WriteLine(string.Format("ERROR: failed to retrieve mail for[{0}] with error[{1}]", s, ex.Message), _cat);
							sResult = string.Empty;
						}

						//if no email address, try to get name
						if (sResult == string.Empty)
						{
							try
							{
                                sResult = user.GetProp("displayName").ToString();
							}
							catch(Exception ex)
							{
								Trace.WriteLine(string.Format("ERROR: failed to retrieve displayName for[{0}] with error[{1}]", s, ex.Message), _cat);
								sResult = string.Empty;
							}
						}
						//examine common name
						if (sResult == string.Empty)
						{
							try
							{
								sResult = user.GetProp("cn").ToString();
							}
							catch(Exception ex)
							{
								Trace.WriteLine(string.Format("ERROR: failed to retrieve cn for[{0}] with error[{1}]", s, ex.Message), _cat);
								sResult = s;
							}
						}
					}
				}
				catch(Exception ex)
				{
					// Failures before a user is opened leave sResult as the bare name, so the
					// caller still gets text.
					Trace.WriteLine(string.Format("ERROR: failed to resolve Exchange address[{0}] with error[{1}]", s, ex.Message), _cat);
				}
			}
			
			return sResult;
		}

		private string ValidateUnicodeString(string s)
		{
			System.Text.StringBuilder b = new System.Text.StringBuilder(s.Length);      

			for(int i = 0, len = s.Length; i < len; i++)
			{
				char ch = s[i];
				//validate surrogate pair     
				if (ch >= 0xD800 && ch <= 0xDBFF) 
				{  
					//high surrogate      
					if (i + 1 < len) 
					{        
						char next = s[i+1];        
						// The pair check reads the original string, so both halves of a valid pair
						// are kept and only an unmatched half becomes a space.
						if (next < 0xDC00 || next > 0xDFFF) //invalid low surrogate         
						{ 
							ch = ' ';        
						}      
					}
					else //the last char in a string
					{        
						ch = ' ';      
					}
				}
				else if(ch < 32 && ch != '\t' && ch != '\r' && ch != '\n') //the only acceptable control codes are 0x0009 0x000A 0x000D
				{
					// Tab, line feed and carriage return are the only control characters below 32
					// that are kept.
					ch = ' ';
				}
				else if (ch >= 0xDC00 && ch <= 0xDFFF)  //low surrogate
				{
					// A low surrogate is kept only when the character before it in the input is a
					// high surrogate.
					if (i > 0)        
					{                  
						char prev = s[i-1];        
						if (prev < 0xD800 || prev > 0xDBFF) //invalid high surrogate       
						{ 
							ch = ' ';        
						}      
					}
					else //the first char in a string
					{        
						ch = ' ';      
					}    
				}
				else
				{
					// U+FFFE, U+FFFF and U+FDD0 to U+FDEF are replaced as non-characters.
					if (ch == 0xFFFF || ch == 0xFFFE) //non-characters
					{
						ch = ' ';
					}
					else if (ch >= 0xFDD0 && ch <= 0xFDEF) //non-characters
					{
						ch = ' ';
					}
				}
				b.Append(ch);
			}

			return b.ToString();
		}

		/// <summary>
		/// Builds a directory connection string either from the ldapsettings rule or from the
		/// DSConnStr app setting, and reopens the user locator only when that string differs from
		/// _connectionString; every error is logged and swallowed.
		/// </summary>
		public void ReloadDSSettings()
		{
			Trace.WriteLine("ReloadDSSettings: >>", _cat);
			IRule r = null;
			try
			{
				//retrieve DS settings
				r = _cfg.Read("Rule://ldapsettings/1");

				// Chooses which class is instantiated for the locator below.
				bool sql = false;
				string sConnStr;

				//check if LDAP is enabled
				if ((bool) r.GetValue("ENABLED"))
				{
					Trace.WriteLine("ReloadDSSettings: LDAP is enabled, loading parameters...", _cat);

					//build connection sting
					StringBuilder sb = new StringBuilder();

					sb.AppendFormat("productpath={0};", System.Configuration.ConfigurationSettings.AppSettings["ProductPath"]);
					sb.AppendFormat("server={0};",r.GetValue("SERVER"));
					sb.AppendFormat("port={0};",r.GetValue("PORT"));
					sb.AppendFormat("basedn={0};",r.GetValue("BASEDN"));
					// SSL is written lower-cased, so True becomes "usessl=true;".
					sb.AppendFormat("usessl={0};",r.GetValue("SSL").ToString().ToLower());
					sb.Append("version=3;");
					sb.Append("searchlevel=subtree;");

					if ((bool) r.GetValue("ANONYMOUS"))
					{
						sb.Append("bind=anonymous;");
					}
					else
					{
						sb.Append("bind=simple;");
						// Stored credentials are base64 DataProtector output and are turned back
						// into text by Dec.
						sb.AppendFormat("user={0};",Dec(r.GetValue("USER").ToString()));
						sb.AppendFormat("password={0};",Dec(r.GetValue("PASSWORD").ToString()));
					}
					sConnStr = sb.ToString();
					sql = true;
				}
				else
				{
					Trace.WriteLine("ReloadDSSettings: AD is enabled, loading parameters...", _cat);

					sConnStr = System.Configuration.ConfigurationSettings.AppSettings["DSConnStr"];
					
					//it is possible that the connection string key in product.config is missing - fall back to default
					if (sConnStr == null || sConnStr.Length == 0)
					{
						Trace.WriteLine("ReloadDSSettings: connection string is missing from product.config, using default", _cat);
						// Used when DSConnStr is missing or empty.
						sConnStr = "directorytype=ad";
					}
					sql = false;
				}
				

				// Nulled so the finally block does not close it again.
				r.Close();
				r = null;

				
				//do not write password to log window
				string sMsgStr = sConnStr;
				// Log text is cut at the first "password" and masked: "user=x;password=y;" is
				// logged as "user=x;password=******".
				int iPwdIdx = -1;
				if ((iPwdIdx = sConnStr.IndexOf("password")) > -1)
				{
					sMsgStr = sConnStr.Substring(0, iPwdIdx);
					sMsgStr += "password=******";
				}

				//check, whether the connection string has changed
				if (sConnStr != _connectionString)
				{
					Trace.WriteLine(string.Format("ReloadDSSettings: connection string changed[{0}], reloading userlookups...", sMsgStr), _cat);

					//reload userlocator
                    try
                    {
                        //release previous object
					    if (_userLookups != null)
					    {
						    // The old locator is closed before the new one is created; if creation
						    // or Open fails, _userLookups stays null and _connectionString keeps
						    // its old value, so the next reload tries again.
						    IGFIDB iorg = (IGFIDB) _userLookups;

						    iorg.Close();
						    _userLookups = null;
					    }

					    //instantiate new object
					    Type tUserLookups = typeof(LANDETRO.UserLookups.LANDETROUserDBClass);
					    // The default class is used for the DSConnStr path; the sql path creates
					    // its class from the CLSID below.
					    if (sql)
					    {
						    tUserLookups = System.Type.GetTypeFromCLSID(new Guid("982D9AAA-AC1C-4186-92CA-215140D51E6D"));
					    }

					    IGFIDB iorg1 = (IGFIDB) Activator.CreateInstance(tUserLookups);
					    iorg1.Open(0, sConnStr);

					    _userLookups = (IGFIUserLocator) iorg1;
					    // Recorded only after Open succeeded, so a failed open is never mistaken
					    // for an unchanged string.
					    _connectionString = sConnStr;
                    }
                    finally
                    {
                        Trace.WriteLine("ReloadDSSettings: connection string changed, reloading userlookups...finished", _cat);
                    }
				}
				else
				{
					Trace.WriteLine("ReloadDSSettings: connection string did not change: " + sMsgStr, _cat);
				}
			}
			catch(Exception ex)
			{
				Trace.WriteLine(string.Format("ERROR: ReloadDSSettings: failed to reload ds settings[{0}]", ex.Message), _cat);
				return;
			}
			finally
			{
				if (r != null)
				{
					r.Close();
				}
				Trace.WriteLine("ReloadDSSettings: <<", _cat);
			}
		}

		/// <summary>
		/// Encodes the text as UTF-8, protects it with DataProtector's user store and returns
		/// base64; Dec reverses these steps.
		/// </summary>
		public string Enc(string strVal)
		{
			DataProtector p = new DataProtector(DataProtector.Store.USE_USER_STORE); 
			
			byte[] cryptBytes = p.Encrypt(System.Text.Encoding.UTF8.GetBytes(strVal), null); 
			return Convert.ToBase64String(cryptBytes);
		}

		/// <summary>
		/// Expects base64 produced by Enc under the same user store; bad input throws, which
		/// ReloadDSSettings catches.
		/// </summary>
		public string Dec(string strVal)
		{
			DataProtector p = new DataProtector(DataProtector.Store.USE_USER_STORE); 
			
			byte[] plainBytes = p.Decrypt(Convert.FromBase64String(strVal), null);
			return System.Text.Encoding.UTF8.GetString(plainBytes);
		}

		//returns true if the item can be processed and actions could be applied
		private bool CheckRecipients(Item item)
		{
			//prepare recipient lists
			System.Text.StringBuilder sbTo = new System.Text.StringBuilder();
			sbTo.Append(item.Properties[ItemSchema.PROPID_ItemAddrTo]);
			if (sbTo.Length > 0 && sbTo[sbTo.Length - 1] != ';')
			{
				sbTo.Append(';');
			}
			sbTo.Append(item.Properties[ItemSchema.PROPID_ItemAddrCc]);
			if (sbTo.Length > 0 && sbTo[sbTo.Length - 1] == ';')
			{
				sbTo.Remove(sbTo.Length - 1, 1);
			}
			
			// With both lists empty Split yields one empty entry, which takes the non-smtp branch
			// and leaves the item allowed.
			string[] sRecipients = sbTo.ToString().Split(';');
			int iRecipientsDropped = 0;
			int iRecipientsResolved = 0;
			int iRecipientsIgnored = 0;
			foreach(string s in sRecipients)
			{
				//do not mangle the name here
				if (s.ToLower().StartsWith("smtp:")) //only smtp
				{
					// A lookup exception, including one from a null _userLookups, aborts the check
					// and keeps the item.
					try
					{
						string sUser = s.Substring(5);
						// A recipient outside the local domains stops the check, because remote
						// addresses cannot be verified.
						if (IsLocal(sUser))
						{
							iRecipientsResolved++;
							// Local recipients are searched by mailbox; null means the mailbox
							// does not exist.
							IGFIUser user = _userLookups.FindUser(LANDETRO.UserLookups.SearchTypeEnum.mailbox, sUser);
							if (user != null)
							{
								//recipient resolved, proceed to the next one
							}
							else
							{
								Trace.WriteLine("CheckRecipients: inexistent recipient found: " + sUser, _cat);
								iRecipientsDropped++;
							}
						}
						else //not local
						{
							Trace.WriteLine(string.Format("CheckRecipients: remote recipient encountered[{0}], stopping check", sUser), _cat);
							// -1 marks an aborted check, which always keeps the item.
							iRecipientsIgnored = -1;
							break;
						}
					}
					catch(Exception ex)
					{
						Trace.WriteLine(string.Format("WARNING: CheckRecipients: failed to resolve user[{0}], err[{1}], ignoring the rest", s, ex.Message), _cat);
						//most likely could not contact DS service - stop checking
						iRecipientsIgnored = -1;
						break;
					}
				}
				else //non-smtp recipient
				{
					Trace.WriteLine(string.Format("CheckRecipients: non-smtp recipient encountered[{0}], stopping check", s), _cat);
					iRecipientsIgnored = -1;
					break;
				}
			}
			
			// False only when nothing aborted and every local recipient failed: two missing
			// recipients give 2 resolved and 2 dropped, so false, while one found of two gives 2
			// and 1, so true.
			if (iRecipientsIgnored == 0 && iRecipientsResolved > 0 && iRecipientsDropped == iRecipientsResolved)
			{
				Trace.WriteLine("CheckRecipients: all local recipients are inexistent, dropping the item", _cat);
				return false;
			}
			return true;
		}

		private bool IsLocal(string sUser)
		{			
			int iDomainStart = sUser.IndexOf('@');
			if (iDomainStart == -1)
			{
				//missing domain
				return false;
			}
			string sDomain = sUser.Substring(iDomainStart + 1);
			
			// Same lock as the reload in ProcessItem, so a lookup never sees the table while it is
			// being refilled.
			lock(_hashLocalDomains)
			{
				return _hashLocalDomains.ContainsKey(sDomain.ToLower());
			}
		}

		/// <summary>
		/// Appends one CSV line; a relative file name is placed under _sLogDir, and lock(this)
		/// serialises writers within this instance.
		/// </summary>
		private void DoLogPlainText(Item item, string sLogFile, string sPluginName, string sTxtRecips, string sThreat, string sThreatPlugin, string sActionPerformed)
		{
			string sLogFileLocation = string.Empty;
			//check if log file is rooted
			if (Path.IsPathRooted(sLogFile))
			{
				sLogFileLocation = sLogFile;
			}
			else
			{
				sLogFileLocation = _sLogDir + sLogFile;
			}
			
			lock(this)
			{
				using (StreamWriter wrtr = new StreamWriter(sLogFileLocation, true, Encoding.UTF8))
				{
					DateTime dt = (DateTime)item.Properties[ItemSchema.PROPID_ItemDeliveryTime];

					string sSender = (string)item.Properties[ItemSchema.PROPID_ItemSenderEmailAddress];
					// Falls back to the sender name when there is no address; otherwise the
					// address type is prefixed so ExtractAddress can resolve "ex:" senders.
					if (sSender == null || sSender.Length == 0)
					{
						sSender = (string) item.Properties[ItemSchema.PROPID_ItemSenderName];
					}
					else //add exchange prefix
					{
						string sMClass = (string) item.Properties[ItemSchema.PROPID_ItemSenderAddrType];
						if (sMClass != null && sMClass.Length > 0)
						{
							sSender = sMClass + ":" + sSender;
						}
					}
					if (sSender == null)
					{
						sSender = string.Empty;
					}

					// Column order is date, time, logging plugin name, message id, subject,
					// sender, recipients, threat plugin, threat detail and action; only subject,
					// sender, recipients and threat go through CsvField.
					wrtr.WriteLine("\"{0}\",\"{8}\",\"{1}\",\"{7}\",\"{2}\",\"{3}\",\"{4}\",\"{9}\",\"{5}\",\"{6}\"",
						dt.ToString("dd/MM/yyyy"),
						sPluginName,
						CsvField(item.Properties[ItemSchema.PROPID_ItemSubject]),
						CsvField(ExtractAddress(sSender)),
						CsvField(sTxtRecips),
						CsvField(sThreat),
						sActionPerformed,
						item.Properties[ItemSchema.PROPID_ItemMessageId],
						dt.ToString("HH:mm:ss"),
						sThreatPlugin //Plugin that found threat
						);
				}
			}
		}

		/// <summary>
		/// Doubles quotes and turns CR and LF into spaces so a value stays one quoted field: He
		/// said "hi" becomes He said ""hi""; null becomes empty.
		/// </summary>
		private static string CsvField(object o)
		{
			if (o == null)
			{
				return string.Empty;
			}
			return o.ToString().Replace("\"", "\"\"").Replace("\r", " ").Replace("\n", " ");
		}

		/// <summary>
		/// Logs an item discarded by recipient filtering, with its top threat, up to 20 resolved
		/// recipients and the fixed action "Deleted".
		/// </summary>
		void AuditDHAction(Item item, Hashtable infringedRules)
		{
			//drop the message if the recipient address does not exist
			//get threat report details
			Trace.WriteLine("AudotDHAction: searching for top threat...", _cat);
			StringReader sr = new StringReader(item.Properties[ItemSchema.PROPID_ItemThreatReport].ToString());
			ThreatReport rep = new ThreatReport();
			rep.ReadXml(sr);
						
			//select the threat with the highest priority
			int iPriority = 0;
			string sDetail = string.Empty;
			string sPlugin = string.Empty;
			// iPriority starts at 0, so only positive priorities are chosen and ties keep the
			// first row; with none, detail and plugin stay empty.
			foreach(ThreatReport.threatRow row in rep.threat)
			{
				PLUGININFO pi = (PLUGININFO) _hashPlugins[row.threatpluginid];
				if (pi.iPluginThreatPriority > iPriority)
				{
					iPriority = pi.iPluginThreatPriority;
					sDetail = row.threatdetail;
					sPlugin = pi.sPluginName;

				}
			}

			Trace.WriteLine("AuditDHAction: preparing recipient lists...", _cat);
			//prepare recipient lists
			string sTo = string.Empty;
			// To and Cc are lower-cased before joining, so prefixes match ExtractAddress's checks.
			if (item.Properties[ItemSchema.PROPID_ItemAddrTo] != null)
			{
				sTo = item.Properties[ItemSchema.PROPID_ItemAddrTo].ToString().ToLower();
			}
			if (!sTo.EndsWith(";"))
			{
				sTo += ";";
			}
			if (item.Properties[ItemSchema.PROPID_ItemAddrCc] != null)
			{
				sTo += item.Properties[ItemSchema.PROPID_ItemAddrCc].ToString().ToLower();
			}
			// Collapses repeated separators and trims the ends: an empty To and Cc "smtp:b" give
			// ";smtp:b", which becomes "smtp:b".
			while (sTo.IndexOf(";;") != -1)
			{
				sTo = sTo.Replace(";;", ";");
			}
			sTo = sTo.Trim(';');

			string sFullAddressString = sTo;
			string[] sRecipients = sFullAddressString.Split(';');
			string sTextualRecipients = string.Empty;
			string sResolvedRecipient = string.Empty;
			int iRecipPos = 0;
			// Every recipient is resolved, but only the first 20 are written, joined by "; "; with
			// 25 recipients the text ends with the 20th name followed by "; ...".
			foreach(string s in sRecipients)
			{
				sResolvedRecipient = ExtractAddress(s);
				if (iRecipPos < 20)
				{
					if (sTextualRecipients.Length > 0)
					{
						sTextualRecipients += "; ";
					}
					sTextualRecipients += sResolvedRecipient;
				}
				else if (iRecipPos == 20)
				{
					//mark the list as truncated
					sTextualRecipients += "; ...";
				}
				iRecipPos++;
			}

			// Written to the file set in the quardirharvest rule, under the fixed logging plugin
			// name "Directory Harvest Protection".
			DoLogPlainText(item, _sQDHLogFile, "Directory Harvest Protection", sTextualRecipients, sDetail, sPlugin, "Deleted");
			Trace.WriteLine("AuditDHAction: done", _cat);
		}
	}
}

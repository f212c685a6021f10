/*
 * Logs each scanned mail item's threats to two sinks: a DLE logger object and per-rule CSV text
 * files. Init loads every configured scan plugin's display name and threat priority into a table
 * keyed by plugin id. ProcessItem then reloads the local-domain list and report switch whenever a
 * configuration counter changes, and finds the highest plugin priority among the item's threats.
 * It builds the recipient list with a local flag per address and logs each threat row. Init must
 * run before ProcessItem, and Uninit releases the logger; the domain table, CRC engine and text
 * log writes are locked because items arrive on several threads.
 */
using System;

using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Configuration;
using System.Runtime.InteropServices;
using System.Text;

using SelraNix.ML;
using MEC;
using MEC.QAS;
using MEC.ConfigurationServices;
using SelraNix.ML.QAS.Plugins;
using LANDETRO.UserLookups;

using SelraNix.Utilities;

namespace SelraNix.ML.QAS.Plugins
{
	/// <summary>
	/// One instance holds the plugin table, domain cache and logger that every ProcessItem call
	/// shares.
	/// </summary>
	public class LAPlugin : IPlugin
	{
		#region Constructor/destructor
		public LAPlugin()
		{
		}
		#endregion

		#region IPlugin
		public bool Init(IHost Host)
		{
			Trace.WriteLine("Initializing...",_cat);
			_host = Host;
			// Relative LOGFILE names in DoLogPlainText are appended to this directory, so it ends
			// with a backslash.
			_sLogDir = ConfigurationSettings.AppSettings["ProductPath"]+@"\Logs\";
			Trace.WriteLine(String.Format("Logdir[{0}]",_sLogDir),_cat);
			try
			{
				Trace.WriteLine("Initializing DLE...",_cat);
				_dle = new DLELib.DLELogClass();
				// A failure here makes Init return false before the plugin list is read.
				_dle.Initialize(ConfigurationSettings.AppSettings["ProductPath"]+@"\registrykey.ini",60);
				Trace.WriteLine("Initializing DLE...ok",_cat);
			}
			catch(Exception e)
			{
				Trace.WriteLine("ERROR: Initializing DLE failed: "+e.Message,_cat);
				return false;
			}
			// The configuration service is created only once; a repeated Init reuses it.
			if(_cfg == null)
			{
				Trace.WriteLine("Creating CS instance...",_cat);
				_cfg = MEC.ConfigurationServices.ConfigurationService.CreateInstance();
			}
			Trace.WriteLine("Loading plugin list...",_cat);
			MEC.ConfigurationServices.IRule rule = null;
			MEC.ConfigurationServices.IRuleValueList rulevalues = null;
			try
			{
				rule = _cfg.Read("Rule://scanplugins/plugins");
				rulevalues = rule.GetValueEx("SCANPLUGIN");
				for(int i = 0;i < rulevalues.Count;i++)
				{
					PLUGININFO pi;
					pi.sPluginName = rulevalues.GetValue("PLUGIN_DISPLAYNAME",i).ToString();
					pi.iPluginThreatPriority = (int)rulevalues.GetValue("PLUGIN_THREATPRIORITY",i);
					// Keyed by the PLUGIN_ID value as read, so a later duplicate id overwrites an
					// earlier one.
					_hashPlugins[rulevalues.GetValue("PLUGIN_ID",i)] = pi;
				}
				rulevalues.Close();
				rule.Close();
			}
			catch(Exception e)
			{
				Trace.WriteLine(String.Format("ERROR: failed to load plugin list[{0}]",e.Message),_cat);
				if(rulevalues != null)
					rulevalues.Close();
				if(rule != null)
					rule.Close();
				return false;
			}
			Trace.WriteLine("Initializing...ok",_cat);
			return true;
		}
		public bool ProcessItem(Item item, Hashtable infringedRules,ref PluginFlags flags)
		{
			Trace.WriteLine("ProcessItem: >>",_cat);
			Trace.WriteLine(String.Format("ProcessItem: message-id[{0}]",item.Properties[SelraNix.ML.ItemSchema.PROPID_ItemMessageId]),_cat);

			MEC.ConfigurationServices.IRule rule = null;
			MEC.ConfigurationServices.IRuleValueList rulevalues = null;

			try
			{
				// The database value 1 is compared with the cached counter, and a change or -1
				// triggers a reload. Since _iUSN starts at -1, the first item always reloads, and
				// a stored value of -1 makes every item reload.
				int _newLocalDomainUSN = (int)_cfg.GetDBValue(1);
				if(_newLocalDomainUSN == -1 || _newLocalDomainUSN != _iUSN)
				{
					rule = _cfg.Read("Rule://general/<General>");
					// reload local domains
					lock(_hashLocalDomains)
					{
						// Cleared inside the lock so IsLocal never sees a half-filled table.
						_hashLocalDomains.Clear();
						Trace.WriteLine("ProcessItem: reloading local domains...",_cat);
						try
						{
							_bDLEEnabled = (bool)rule.GetValue("ENABLEREPORTS");
							rulevalues = rule.GetValueEx("LOCALDOMAIN");
							for(int i = 0;i < rulevalues.Count;i++)
							{
								string sDomain = rulevalues.GetValue("LOCALDOMAIN",i).ToString();
								Trace.WriteLine("ProcessItem: localdomain: "+sDomain,_cat);
								// Stored lower-case because IsLocal lowercases the domain it looks
								// up.
								_hashLocalDomains[sDomain.ToLower()] = true;
							}
						}
						catch(COMException e)
						{
							Trace.WriteLine(String.Format("ERROR: ProcessItem: failed to reload localdomains[{0}, {1}]",e.ErrorCode,e.Message),_cat);
							throw;
						}
						// Updated only after a successful reload, so a failed reload is retried on
						// the next item.
						_iUSN = _newLocalDomainUSN;
						Trace.WriteLine("ProcessItem: reloading local domains...ok",_cat);
					}
				}
			}
			catch(Exception e)
			{
				Trace.WriteLine(String.Format("ERROR: failed to reload configuration[{0}]",e.Message),_cat);
				// Configuration errors are rethrown, so the item fails before any logging happens.
				throw;
			}
			finally
			{
				if(rulevalues != null)
					rulevalues.Close();
				if(rule != null)
					rule.Close();
			}

			Trace.WriteLine("ProcessItem: searching for top threat...",_cat);
			StringReader reader = new StringReader(item.Properties[SelraNix.ML.ItemSchema.PROPID_ItemThreatReport].ToString());
			ThreatReport tr = new ThreatReport();
			tr.ReadXml(reader);
			// Starts at 0, so only positive priorities raise it; if every matching plugin has
			// priority 0, every threat counts as the top threat.
			int iHighestThreatPriority = 0;
			foreach(ThreatReport.threatRow trow in tr.threat)
			{
				PLUGININFO pi = (PLUGININFO)_hashPlugins[trow.threatpluginid];
				if(pi.iPluginThreatPriority > iHighestThreatPriority)
				{
					iHighestThreatPriority = pi.iPluginThreatPriority;
				}
			}

			Trace.WriteLine("ProcessItem: preparing recipient lists...",_cat);
			string sTo = string.Empty;
			if(item.Properties[SelraNix.ML.ItemSchema.PROPID_ItemAddrTo] != null)
				sTo = item.Properties[SelraNix.ML.ItemSchema.PROPID_ItemAddrTo].ToString().ToLower();
			// Guarantees a separator between the To and Cc parts.
			if(!sTo.EndsWith(";"))
				sTo += ";";
			if(item.Properties[SelraNix.ML.ItemSchema.PROPID_ItemAddrCc] != null)
				sTo += item.Properties[SelraNix.ML.ItemSchema.PROPID_ItemAddrCc].ToString().ToLower();
			// Example: To "a@x" and Cc "b@y;;c@z;" give "a@x;b@y;;c@z;", which collapses to
			// "a@x;b@y;c@z;", trims to "a@x;b@y;c@z" and splits into three addresses. With neither
			// field set the string is ";", which trims to empty and splits into one empty
			// recipient.
			while(sTo.IndexOf(";;") != -1)
				sTo = sTo.Replace(";;",";");
			sTo = sTo.Trim(';');
			string[] sRecipients = sTo.Split(';');
			string sTxtRecips = string.Empty;
			// Column 0 holds the resolved address and column 1 the IsLocal result (true, false, or
			// null when there is no '@'); the array goes unchanged to DoLogDLE.
			object[,] arrRecipients = new object[sRecipients.Length,2];
			int ri = 0;
			foreach(string sRecipient in sRecipients)
			{
				string sRecip = ExtractAddress(sRecipient);
				arrRecipients[ri,0] = sRecip;
				arrRecipients[ri,1] = IsLocal(sRecip);
				// The text form lists at most the first 20 addresses and appends "; ..." once when
				// a 21st exists.
				if(ri < 20)
				{
					if(sTxtRecips.Length > 0)
						sTxtRecips += "; ";
					sTxtRecips += sRecip;
				}
				else if(ri == 20)
				{
					sTxtRecips += "; ...";
				}
				ri++;
			}

			// Generate hash value
			string sMessageID = item.Properties[SelraNix.ML.ItemSchema.PROPID_ItemMessageId].ToString();
			// Generate 8b hash
			object objHash = Generate8bHash(sMessageID);
			Trace.WriteLine(String.Format("ProcessItem: hash[{0}]",objHash),_cat);

			Trace.WriteLine("ProcessItem: enumerating threats...",_cat);
			// Each threat row is logged separately, and the top-threat flag marks every row whose
			// plugin priority equals the highest one found.
			foreach(ThreatReport.threatRow trow in tr.threat)
			{
				Trace.WriteLine(String.Format("ProcessItem: processing rule[{0}]...",trow.threatinfringedruleid),_cat);
				MEC.ConfigurationServices.IRule infringedrule = (MEC.ConfigurationServices.IRule)infringedRules[trow.threatinfringedruleid];
				PLUGININFO pi = (PLUGININFO)_hashPlugins[trow.threatpluginid];
				string sPluginName = pi.sPluginName;
				// log to DLE
				if(_bDLEEnabled)
				{
					Trace.WriteLine("ProcessItem: logging to DLE...",_cat);
					DoLogDLE(item,trow.threatpluginid,sPluginName,arrRecipients,(iHighestThreatPriority == pi.iPluginThreatPriority),objHash);
					Trace.WriteLine("ProcessItem: logging to DLE...ok",_cat);
				}
				else
				{
					Trace.WriteLine("ProcessItem: reports disabled",_cat);
				}

				// log to plain text
				bool isEnabled = (bool)infringedrule.GetValue("LOG");
				if(isEnabled)
				{
					string sLogFile = infringedrule.GetValue("LOGFILE").ToString();
					Trace.WriteLine(String.Format("ProcessItem: logging to {0}",sLogFile),_cat);
					string sThreat = trow.threatdetail;
					string sActionPerformed = item.State.GetState(SelraNix.ML.ItemStateSchema.ID_ACTION);
					Trace.WriteLine("ProcessItem: logging to plain text...",_cat);
					DoLogPlainText(item,sLogFile,sPluginName,sTxtRecips,sThreat,sActionPerformed,(iHighestThreatPriority == pi.iPluginThreatPriority));
				}
			}
			Trace.WriteLine("ProcessItem: <<",_cat);
			return true;
		}
		private int Generate8bHash(string source)
		{
			// Hashes the UTF-16 bytes of the string, so the same message id always yields the same
			// value.
			UnicodeEncoding ue = new UnicodeEncoding();
			byte[] msgbytes = ue.GetBytes(source);
			byte[] hash;
			lock(_crc32)	// items are processed on several threads at once; the hash algorithm keeps state
				hash = _crc32.ComputeHash(msgbytes);
			// Packs the hash bytes little-endian: byte i is shifted left by 8*i, so a four-byte
			// hash {0x01,0x02,0x03,0x04} gives 0x04030201. The bytes don't overlap, so += acts as
			// OR, and a top byte of 0x80 or more makes the result negative.
			int iResult = 0;
			for(int i = 0 ; i < hash.Length ; i++)
			{
				iResult += (hash[i] << i*8);
			}
			return iResult;
		}
		private string ExtractAddress(string sAddress)
		{
			bool bResolveNameNeeded = false;
			sAddress = sAddress.Trim();
			string sClippedToProtocol = sAddress.ToLower();
				
			// Prefix tests use the lower-cased copy, but the returned text is cut from the trimmed
			// original. An smtp: address is returned without its prefix and without any directory
			// lookup.
			if(sClippedToProtocol.StartsWith("smtp:"))
			{
				return sAddress.Substring(5);
			}
			else if(sClippedToProtocol.StartsWith("ex:"))
			{
				sClippedToProtocol = sAddress.Substring(3);
				bResolveNameNeeded = true;
			}
			else if(sClippedToProtocol.StartsWith("[ex:"))
			{
				// Drops the four-character "[ex:" prefix and the final character, so "[ex:name]"
				// gives "name".
				sClippedToProtocol = sAddress.Substring(4,sAddress.Length - 5);
				bResolveNameNeeded = true;
			}
			else
			{
				// email addr with unknown protocol type
				return sAddress;
			}
			
			string sRecipient;
			sRecipient = sClippedToProtocol;
			if(bResolveNameNeeded)
			{
				try
				{
					// The name is looked up by CN through the host's directory service; if the
					// lookup throws or finds no user, the clipped name is returned unchanged.
					IGFIUserLocator locator = (IGFIUserLocator)_host.QueryForService(Services.DirectoryService);
					IGFIUser userItem = locator.FindUser(SearchTypeEnum.searchCN, sClippedToProtocol);
					if(userItem == null)
					{
						Trace.WriteLine(String.Format("WARNING: Could not resolve user[{0}]",sClippedToProtocol),_cat);
					}
					else
					{
						userItem.Open();
						try
						{
							// Tries mail, then displayName, then cn; an empty string or a failed
							// read moves on to the next property, and a failed cn read falls back
							// to the clipped name.
							sRecipient = userItem.GetProp("mail").ToString();
						}
						catch(Exception e)
						{
							Trace.WriteLine(String.Format("ERROR: failed to retrieve mail for[{0}] with error[{1}]",sClippedToProtocol,e.Message),_cat);
							sRecipient = string.Empty;
						}
						if(sRecipient == string.Empty)
						{
							try
							{
								sRecipient = userItem.GetProp("displayName").ToString();
							}
							catch(Exception e)
							{
								Trace.WriteLine(String.Format("ERROR: failed to retrieve displayName for[{0}] with error[{1}]",sClippedToProtocol,e.Message),_cat);
								sRecipient = string.Empty;
							}
						}
						if(sRecipient == string.Empty)
						{
							try
							{
								sRecipient = userItem.GetProp("cn").ToString();
							}
							catch(Exception e)
							{
								Trace.WriteLine(String.Format("ERROR: failed to retrieve cn for[{0}] with error[{1}]",sClippedToProtocol,e.Message),_cat);
								sRecipient = sClippedToProtocol;
							}
						}
					}
				}
				catch(Exception e)
				{
					Trace.WriteLine(String.Format("ERROR: failed to resolve Exchange address[{0}] with error[{1}]",sClippedToProtocol,e.Message),_cat);
				}

			}
			return sRecipient;
		}
		protected object IsLocal(string sUser)
		{
			// Returns null, not false, when there is no '@'; otherwise it returns a boxed bool
			// telling whether the text after the first '@' is a local domain.
			int index = sUser.IndexOf('@');
			if(index == -1)
				return null;
			string domain = sUser.Substring(index+1);
			// Locked against the reload in ProcessItem, which clears and refills this table.
			lock(_hashLocalDomains)
			{
				return _hashLocalDomains.ContainsKey(domain.ToLower());
			}
		}
		protected void DoLogPlainText(Item item,string sLogFile,string sPluginName,string sTxtRecips, string sThreat,string sActionPerformed,bool bTopThreat)
		{

			// ensure log filename
			string strLogFile = string.Empty;
			// Relative names resolve under ProductPath\Logs\, and rooted paths are used as given.
			if(Path.IsPathRooted(sLogFile))
			{
				strLogFile = sLogFile;
			}
			else
			{
				strLogFile = _sLogDir+sLogFile;
			}
			// ensure log directory
			string sLogDir = Path.GetDirectoryName(strLogFile);
			if(!Directory.Exists(sLogDir))
			{
				// A failure to create the directory is only traced; the write below then fails and
				// is caught there.
				try
				{
					Directory.CreateDirectory(sLogDir);
					Trace.WriteLine(String.Format("Created Directory {0}",sLogDir),_cat);
				}
				catch(Exception e)
				{
					Trace.WriteLine(String.Format("Error: Creating directory {0} : {1}",sLogDir,e.Message),_cat);
				}
			}
			// Serialises appends from concurrent items, so lines from different threads are
			// written one at a time.
			lock(this)
			{
				try
				{
					using(StreamWriter sw = new StreamWriter(strLogFile,true,System.Text.Encoding.UTF8))
					{
						DateTime dt = (DateTime)item.Properties[SelraNix.ML.ItemSchema.PROPID_ItemDeliveryTime];
						string sSender = (string)item.Properties[SelraNix.ML.ItemSchema.PROPID_ItemSenderEmailAddress];
						// The sender is the email address prefixed with its address type (for
						// example SMTP:a@b), or the sender name when there is no address;
						// ExtractAddress below strips or resolves that prefix.
						if(sSender == null || sSender.Length == 0)
							sSender = (string)item.Properties[SelraNix.ML.ItemSchema.PROPID_ItemSenderName];
						else
						{
							string addrType = (string)item.Properties[SelraNix.ML.ItemSchema.PROPID_ItemSenderAddrType];
							if(addrType != null && addrType.Length > 0)
								sSender = addrType + @":" + sSender;
						}
						if(sSender == null)
							sSender = string.Empty;
						// Column order is date, time, plugin, message id, subject, sender,
						// recipients, threat, action and top-threat flag. Only subject, sender,
						// recipients and threat go through CsvField.
						sw.WriteLine("\"{0}\",\"{8}\",\"{1}\",\"{7}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\",\"{9}\"",
							dt.ToString("dd/MM/yyyy"),
							sPluginName,
							CsvField(item.Properties[SelraNix.ML.ItemSchema.PROPID_ItemSubject]),
							CsvField(ExtractAddress(sSender)),
							CsvField(sTxtRecips),
							CsvField(sThreat),
							sActionPerformed,
							item.Properties[SelraNix.ML.ItemSchema.PROPID_ItemMessageId],
							dt.ToString("HH:mm:ss"),
							(bTopThreat ? "Top threat":string.Empty));
					}
				}
				catch(Exception e)
				{
					Trace.WriteLine(String.Format("Error: Failed to log : {0}",e.Message),_cat);
				}
			}
		}
		private static string CsvField(object o)
		{
			// Null becomes empty. Quotes are doubled and line breaks turned into spaces so the
			// value stays one quoted CSV field; for example, say "hi" becomes say ""hi"".
			if(o == null)
				return string.Empty;
			return o.ToString().Replace("\"","\"\"").Replace("\r"," ").Replace("\n"," ");
		}
		protected void DoLogDLE(Item item,int iPluginID,string sPluginName,object[,] arrRecipients, bool bTopThreat,object objHash)
		{
			// Check if from VSAPI - no need to log
			if(item.Properties[SelraNix.ML.ItemSchema.PROPID_ItemSourceClassId] != null)
			{
				// Items whose source class id is 1 are not written to the DLE log.
				if((uint)item.Properties[SelraNix.ML.ItemSchema.PROPID_ItemSourceClassId] == 1u)
				{
					Trace.WriteLine("Logging from VSAPI sources is disabled",_cat);
					return;
				}
			}

			DLELib.DLEPropertyBag bag = new DLELib.DLEPropertyBagClass();

			object oneProp = 1;
			object oDate = item.Properties[SelraNix.ML.ItemSchema.PROPID_ItemDeliveryTime];
			object oPluginID = iPluginID;
			// Unlike the text log, this sender is the raw address or name, with no address type
			// and no resolution.
			object oSender = string.Empty;
			if(item.Properties[SelraNix.ML.ItemSchema.PROPID_ItemSenderEmailAddress] != null)
				oSender = item.Properties[SelraNix.ML.ItemSchema.PROPID_ItemSenderEmailAddress];
			else 
				oSender = item.Properties[SelraNix.ML.ItemSchema.PROPID_ItemSenderName];
			if(oSender == null)
				oSender = string.Empty;
			object oTopThreat = bTopThreat;
			object oMailDirection = item.Properties[SelraNix.ML.ItemSchema.PROPID_ItemScanDirection];
			object oRecipients = arrRecipients;

			Trace.WriteLine("DoLogDLE: about to call DLE...",_cat);
			try
			{
				// The first write stores the value 1 under the separate id key, and the rest use
				// the shared property prefix.
				bag.Write(DLE_PROP_QAS_PLUGINID,ref oneProp);
				bag.Write(DLE_PROP_QAS_DATE,ref oDate); 
				bag.Write(DLE_PROP_QAS_PLUGIN,ref oPluginID);
				bag.Write(DLE_PROP_QAS_SENDER,ref oSender);
				bag.Write(DLE_PROP_QAS_RECIPIENTS,ref oRecipients);
				bag.Write(DLE_PROP_QAS_TOPTHREAT,ref oTopThreat);
				bag.Write(DLE_PROP_QAS_MAILDIRECTION,ref oMailDirection);
				bag.Write(DLE_PROP_QAS_HASH,ref objHash);
				_dle.Log(bag);
			}
			catch(Exception e)
			{
				Trace.WriteLine("Error: DoLogDLE: failed to write to DLE ["+e.Message+"]",_cat);
				// Rethrown, so a logging failure fails ProcessItem for the item.
				throw;
			}
		}

		public bool Uninit()
		{
			// Guarded so repeated calls release the logger only once; the result is always true.
			if(!(this._bDisposed))
			{
				Trace.WriteLine("Dispose: >>",_cat);
				if(_dle != null)
					if(Marshal.IsComObject(_dle)) Marshal.ReleaseComObject(_dle);
				_dle = null;
				this._bDisposed = true;
				Trace.WriteLine("Dispose: <<",_cat);
			}
			return true;
		}
		#endregion
		#region Internal stuff
		private string _sLogDir;
		private DLELib.DLELog _dle;
		private bool _bDisposed = false;
		private Hashtable _hashPlugins = new Hashtable();
		/// <summary>
		/// Stays true until the first reload reads ENABLEREPORTS.
		/// </summary>
		private bool _bDLEEnabled = true;
		/// <summary>
		/// -1 means no configuration has been loaded yet; see the counter check in ProcessItem.
		/// </summary>
		private int _iUSN = -1;
		private Hashtable _hashLocalDomains = new Hashtable();
		private MEC.ConfigurationServices.ConfigurationService _cfg = null;
		private IHost _host = null;

		/// <summary>
		/// One instance shared across threads; Generate8bHash locks it around each computation.
		/// </summary>
		private SelraNix.Utilities.Crc32Managed _crc32 = new SelraNix.Utilities.Crc32Managed();


		// DLE constants
		private static readonly string DLE_PROP_QAS_PREFIX = @"http://schemas.landetro.com/dle/QAS_LOGGING/";
		/// <summary>
		/// Unlike the other property names, the id key is not built from the prefix.
		/// </summary>
		private static readonly string DLE_PROP_QAS_PLUGINID = @"http://schemas.landetro.com/dle/id/";
		private static readonly string DLE_PROP_QAS_DATE = DLE_PROP_QAS_PREFIX+@"Date";
		private static readonly string DLE_PROP_QAS_PLUGIN = DLE_PROP_QAS_PREFIX+@"Plugin";
		private static readonly string DLE_PROP_QAS_SENDER = DLE_PROP_QAS_PREFIX+@"Sender";
		private static readonly string DLE_PROP_QAS_RECIPIENTS = DLE_PROP_QAS_PREFIX+@"Recipients";
		private static readonly string DLE_PROP_QAS_TOPTHREAT = DLE_PROP_QAS_PREFIX+@"TopThreat";
		private static readonly string DLE_PROP_QAS_MAILDIRECTION = DLE_PROP_QAS_PREFIX+@"MailDirection";		
		private static readonly string DLE_PROP_QAS_HASH = DLE_PROP_QAS_PREFIX+@"Hash";		

		private static string _cat = "LAPlugin";
		#endregion
	}

	/// <summary>
	/// Holds the display name and threat priority that Init reads for each plugin; as a struct it
	/// is stored boxed in _hashPlugins and copied out on each lookup.
	/// </summary>
	internal struct PLUGININFO
	{
		internal string sPluginName;
		internal int iPluginThreatPriority;
	}
}

/*
 * Sends notification emails about items that infringe rules whose settings ask for user or manager
 * notification. ProcessItem gathers rule names and notify flags and refreshes the cached manager
 * address and local-domain set when the configuration's update counter changes. It then serializes
 * the item's properties, time stamps and rule names into one properties XML string and submits it
 * to a manager template, a user template, or both. ConvertPropsToXML, ExtractAddress, EscapeCData
 * and ValidateUnicodeString shape that XML, and IsLocal reads the domain set under the same lock
 * the reload takes. Init must run first, because ExtractAddress queries the host it stores.
 */
using System;
using System.Diagnostics;
using System.Text;
using LANDETRO.UserLookups;
using SelraNix.ML;
using MEC;
using MEC.QAS;
using MEC.ConfigurationServices;
using SelraNix.ML.NS;


namespace SelraNix.ML.QAS.Plugins
{
	public class NAPlugin : IPlugin
	{
		/// <summary>
		/// Category string passed to every Trace.WriteLine call, so all output from this plugin is
		/// grouped under one name.
		/// </summary>
		private static string _cat = "NAPlugin";
		private static string _sItemPrefix = ItemSchema.PROP_NAMESPACE;
		/// <summary>
		/// Sender and recipient of manager notifications, and sender of user notifications; it is
		/// refreshed together with the domain set.
		/// </summary>
		private string _sManagerEmail;
		/// <summary>
		/// Update counter of the cached configuration; -1 means nothing has been loaded yet, so the
		/// first notifying item always triggers a reload.
		/// </summary>
		private int _iUSN = -1;
		/// <summary>
		/// Set of lower-cased local domain names used as keys, with true as the value; the reload
		/// code and IsLocal both lock it.
		/// </summary>
		private System.Collections.Hashtable _hashLocalDomains = new System.Collections.Hashtable();
		/// <summary>
		/// Created lazily on the first ProcessItem call rather than in Init, then reused for every
		/// later item.
		/// </summary>
		private ConfigurationService _cfg = null;
		private IHost _host = null;

		public NAPlugin()
		{
		}
	
		/// <summary>
		/// Only stores the host, which ExtractAddress later queries for the directory service; it
		/// always reports success.
		/// </summary>
		public bool Init(IHost Host)
		{
			Trace.WriteLine("Initializing...", _cat);
			_host = Host;
			Trace.WriteLine("Initializing...ok", _cat);
			return true; //ok
		}

		/// <returns>true - item passes, false - item infringes rule(s)</returns>
		public bool ProcessItem(Item item, System.Collections.Hashtable infringedRules, ref PluginFlags flags)
		{
			// Builds and sends notifications but never rejects the item: every path that does not
			// throw returns true, so the infringement result is left to the caller.
			Trace.WriteLine("ProcessItem: >>", _cat);
			Trace.WriteLine(string.Format("ProcessItem: message-id[{0}]", item.Properties[ItemSchema.PROPID_ItemMessageId]), _cat);

			if(_cfg == null)
			{
				Trace.WriteLine("ProcessItem: creating CS instance...", _cat);
				_cfg = ConfigurationService.CreateInstance();
			}

			bool	bGotNotification = false;
			bool	bUserNotify = false;
			bool	bManagerNotify = false;
			StringBuilder sKeywords = new StringBuilder(2048);

			// Every infringed rule adds a CDATA rule element with its display name, and the notify
			// flags are OR-ed across all rules. For example, one rule with only NOTIFYUSER and
			// another with only NOTIFYMANAGER together send both notifications.
			foreach(IRule rule in infringedRules.Values)
			{
				sKeywords.AppendFormat("<rule><![CDATA[{0}]]></rule>", EscapeCData(rule.GetValue("DISPLAYNAME")));
				bool _bNotifyUser = (bool)rule.GetValue("NOTIFYUSER");
				bool _bNotifyManager = (bool)rule.GetValue("NOTIFYMANAGER");
				if(_bNotifyManager || _bNotifyUser)
				{
					bGotNotification = true;	//at least one notification
					if(_bNotifyManager)
						bManagerNotify = _bNotifyManager;
					if(_bNotifyUser)
						bUserNotify = _bNotifyUser;
				}
			}

			
			//build notification data
			if(bGotNotification)
			{
				IRule account = null;
				IRuleValueList inboundRuleValues = null;

				try
				{
					//check if notification email and local domains info is outdated and reload it
					int usn = (int)_cfg.GetDBValue(1);
					if(usn == -1 || usn != _iUSN)
					{
						Trace.WriteLine("ProcessItem: reading manager email...", _cat);
						account = _cfg.Read("Rule://general/<General>");
						// Holding the lock while clearing and refilling the set keeps IsLocal from
						// seeing a half-filled set.
						lock(_hashLocalDomains)
						{
							_sManagerEmail = account.GetValue("MANAGEREMAIL").ToString();

							_hashLocalDomains.Clear();
							Trace.WriteLine("ProcessItem: reloading local domains...", _cat);
							try
							{
								inboundRuleValues = account.GetValueEx("LOCALDOMAIN");
								for(int i=0; i<inboundRuleValues.Count; i++)
								{
									string _sDomain = inboundRuleValues.GetValue("LOCALDOMAIN", i).ToString();
									_hashLocalDomains[_sDomain.ToLower()] = true;
								}
							}
							catch(System.Runtime.InteropServices.COMException comError)
							{
								Trace.WriteLine(string.Format("ERROR: ProcessItem: failed to reload localdomains[{0}, {1}]", comError.ErrorCode, comError.Message), _cat);
								throw;
							}
							// The counter is stored only after all domains were read, so a failed
							// reload is retried on the next item.
							_iUSN = usn;
							Trace.WriteLine("ProcessItem: reloading local domains...ok", _cat);
						}	//lock
					}	//check usn
				}
				catch(Exception ex)
				{
					Trace.WriteLine(string.Format("ERROR: failed to reload configuration[{0}]", ex.Message), _cat);
					throw;
				}
				finally
				{
					// The value list and the account rule are closed whether or not the reload
					// succeeded.
					if(inboundRuleValues != null)
						inboundRuleValues.Close();
					if(account != null)
						account.Close();
				}

				Trace.WriteLine("ProcessItem: creating notification data...", _cat);

				// One XML document is built and shared by both notifications: the item properties,
				// the custom time and action fields, then the infringed rules.
				StringBuilder sbProps = new StringBuilder();
				sbProps.Append("<properties>");
				//convert properties to XML
				ConvertPropsToXML(ref sbProps, item.Properties);
				//add custom props
				AddCustomProps(ref sbProps, item);
				//add keyword info
				sbProps.AppendFormat("<infringedrules>{0}</infringedrules>", sKeywords.ToString());
				sbProps.Append("</properties>");

				if(bManagerNotify)		//notification for the manager?
				{
					Trace.WriteLine(string.Format("ProcessItem: sending notification to manager[{0}]...", _sManagerEmail), _cat);
					NotificationObject notify = new NotificationObject("http://templates.landetro.com/selranix/notifymanager");
					try
					{
						Trace.WriteLine("ProcessItem: notification created...", _cat);
						MessageEnvelope sm = new MessageEnvelope();
						// The manager notification goes from the manager address to the same
						// address.
						sm.Sender = _sManagerEmail;
						sm.AddRecipient(_sManagerEmail);
						notify.ResolveTemplates(sbProps.ToString());
						notify.Submit(sm);
						Trace.WriteLine("ProcessItem: manager notification sent", _cat);
					}
					finally
					{
						if(notify != null)
							((IDisposable)notify).Dispose();
					}
				}

				//notification for the user(s)?
				if(bUserNotify)
				{
					Trace.WriteLine("ProcessItem: sending notification to user(s)...", _cat);
					NotificationObject notify = new NotificationObject("http://templates.landetro.com/selranix/notifyuser");
					try
					{
						Trace.WriteLine("ProcessItem: notification created...", _cat);
						MessageEnvelope sm = new MessageEnvelope();
						sm.Sender = _sManagerEmail;
						//users
						StringBuilder sbTo = new StringBuilder();
						//initialize TO and CC fields first
						if(item.Properties[ItemSchema.PROPID_ItemAddrTo] != null)
							sbTo.Append(item.Properties[ItemSchema.PROPID_ItemAddrTo].ToString());
						if(item.Properties[ItemSchema.PROPID_ItemAddrCc] != null)
						{
							if(sbTo.Length > 0 && sbTo[sbTo.Length-1] != ';')
								sbTo.Append(';');
							sbTo.Append(item.Properties[ItemSchema.PROPID_ItemAddrCc].ToString());
						}
						if(item.Properties[ItemSchema.PROPID_ItemSenderAddrType] != null)
						{
							if(sbTo.Length > 0 && sbTo[sbTo.Length-1] != ';')
								sbTo.Append(';');
							sbTo.AppendFormat("{0}:", item.Properties[ItemSchema.PROPID_ItemSenderAddrType]);
							sbTo.Append(item.Properties[ItemSchema.PROPID_ItemSenderEmailAddress]);
						}
						//trim trailing semicolons
						if(sbTo.Length > 0 && sbTo[sbTo.Length-1] == ';')
							sbTo.Remove(sbTo.Length-1, 1);

						// When no address fields are present, the display To and Cc values are
						// used instead and joined the same way.
						if(sbTo.Length == 0)
						{
							sbTo = new StringBuilder();
							sbTo.Append(item.Properties[ItemSchema.PROPID_ItemDisplayTo]);
							if(sbTo.Length > 0 && sbTo[sbTo.Length-1] != ';')
								sbTo.Append(';');
							sbTo.Append(item.Properties[ItemSchema.PROPID_ItemDisplayCc]);
							//trim trailing semicolons
							if(sbTo.Length > 0 && sbTo[sbTo.Length-1] == ';')
								sbTo.Remove(sbTo.Length-1, 1);
						}

						string sUsers = sbTo.ToString();
						Trace.WriteLine(string.Format("ProcessItem: users in the item[{0}], checking for local ones...", sUsers), _cat);
						// Each part is reduced to a plain address, and only addresses in a cached
						// local domain are added, so external users never receive the
						// notification.
						string[] recipients = sUsers.Split(';');
						bool bFoundLocal = false;
						foreach(string _user in recipients)
						{
							string sUser = ExtractAddress(_user);
							
							Trace.WriteLine(string.Format("ProcessItem: checking user[{0}]...", sUser), _cat);
							if(IsLocal(sUser))
							{
								bFoundLocal = true;
								Trace.WriteLine(string.Format("ProcessItem: local user found[{0}], adding to the recipient list...", sUser), _cat);
								sm.AddRecipient(sUser);
							}
						}
						// The user template is submitted only if at least one local recipient was
						// found.
						if(bFoundLocal)
						{
							notify.ResolveTemplates(sbProps.ToString());
							notify.Submit(sm);
							Trace.WriteLine("ProcessItem: notification sent", _cat);
						}
						else
						{
							Trace.WriteLine("ProcessItem: no local recipients found, ignoring notification...", _cat);
						}
					}
					finally
					{
						if(notify != null)
							((IDisposable)notify).Dispose();
					}
				}
			}

			Trace.WriteLine("ProcessItem: <<", _cat);
			return true;
		}

		/// <summary>
		/// Adds the item's action state and the current local time in four formats. At 14:05:09 on
		/// 3 March 2024, shortdate is "03/03/2024" and time24 is "14:05:09"; time12 uses the
		/// current culture's AM/PM designator.
		/// </summary>
		private void AddCustomProps(ref StringBuilder sb, Item item)
		{
			DateTime time = System.DateTime.Now;
			sb.AppendFormat("<action>{0}</action>", item.State.GetState(ItemStateSchema.ID_ACTION));
			sb.AppendFormat("<shortdate>{0}</shortdate>", time.ToString("dd/MM/yyyy"));
			sb.AppendFormat("<longdate>{0}</longdate>", time.ToString("dd MMMM yyyy"));
			sb.AppendFormat("<time24>{0}</time24>", time.ToString("HH:mm:ss"));
			sb.AppendFormat("<time12>{0}</time12>", time.ToString("hh:mm:ss tt"));
		}

		/// <summary>
		/// Writes each property whose key starts with the item namespace as an element named after
		/// the rest of the key, with '/' removed and the name lower-cased. To and Cc values are not
		/// written directly; they are collected into a single itemrecipients list instead.
		/// </summary>
		private void ConvertPropsToXML(ref StringBuilder sb, System.Collections.Hashtable props)
		{
			StringBuilder	sbRecipients = new StringBuilder();
			foreach(System.Collections.DictionaryEntry pair in props)
			{
				string sKey = pair.Key.ToString();
				//skip all non QF properties
				if(!sKey.StartsWith(ItemSchema.PROP_NAMESPACE))
					continue;

				// Threat report and structure values are written without CDATA, so they go into
				// the XML as markup, with only invalid characters replaced.
				sKey = sKey.Substring(ItemSchema.PROP_NAMESPACE.Length).Replace("/", "").ToLower();
				//don't escape XML values
				if(sKey == "itemthreatreport" || sKey == "itemstructure")
				{
					//we have to strip non-unicode characters here
					sb.AppendFormat("<{0}>{1}</{0}>", sKey, ValidateUnicodeString(pair.Value.ToString()));
				}
				else if(sKey == "itemsenderemailaddress")
				{
					// The sender address is prefixed with its address type so ExtractAddress can
					// turn an ex: or smtp: form into a plain address.
					string sAddrType = (string)props[ItemSchema.PROPID_ItemSenderAddrType];
					if(sAddrType != null && sAddrType.Length > 0)
						sb.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", sKey, EscapeCData(ExtractAddress(sAddrType + ":" + ValidateUnicodeString(pair.Value.ToString()))));
					else
						sb.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", sKey, EscapeCData(ExtractAddress(ValidateUnicodeString(pair.Value.ToString()))));
				}
				else if(sKey == "itemaddrto" || sKey == "itemaddrcc")
				{
					if(pair.Value != null)
					{
						sbRecipients.Append(ValidateUnicodeString(pair.Value.ToString()));
						if(sbRecipients.Length > 0 && sbRecipients[sbRecipients.Length-1] != ';')
							sbRecipients.Append(';');
					}
				}
				else
					sb.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", sKey, EscapeCData(ValidateUnicodeString(pair.Value == null ? string.Empty : pair.Value.ToString())));
			}
			//trim trailing semicolons
			if(sbRecipients.Length > 0 && sbRecipients[sbRecipients.Length-1] == ';')
				sbRecipients.Remove(sbRecipients.Length-1, 1);

			// Falls back to the display To and Cc properties when there are no To or Cc values; an
			// empty result still writes an empty itemrecipients element.
			if(sbRecipients.Length == 0)
			{
				sbRecipients = new StringBuilder();
				sbRecipients.Append(props[ItemSchema.PROPID_ItemDisplayTo]);
				if(sbRecipients.Length > 0 && sbRecipients[sbRecipients.Length-1] != ';')
					sbRecipients.Append(';');
				sbRecipients.Append(props[ItemSchema.PROPID_ItemDisplayCc]);
				//trim trailing semicolons
				if(sbRecipients.Length > 0 && sbRecipients[sbRecipients.Length-1] == ';')
					sbRecipients.Remove(sbRecipients.Length-1, 1);
			}
			sb.Append("<itemrecipients>");
			if(sbRecipients.Length > 0)
			{
				string[] recipients = sbRecipients.ToString().Split(';');
				foreach(string recipient in recipients)
				{
					sb.AppendFormat("<recipient><![CDATA[{0}]]></recipient>", EscapeCData(ExtractAddress(recipient)));
				}
			}
			sb.Append("</itemrecipients>");
		}

		private bool IsLocal(string sUser)
		{
			int index = sUser.IndexOf('@');
			if(index == -1)
				return false;	//not an internet e-mail
			string sDomain = sUser.Substring(index+1);
			lock(_hashLocalDomains)
				return _hashLocalDomains.ContainsKey(sDomain.ToLower());
		}

		/// <summary>
		/// smtp: addresses lose their prefix, and addresses with any other prefix are returned
		/// trimmed. ex: and [ex:...] forms are looked up in the directory, trying mail, then
		/// displayName, then cn, and keeping the raw value if the cn read fails.
		/// </summary>
		private string ExtractAddress(string sAddress)
		{
			bool bExchange = false;
			sAddress = sAddress.Trim();
			string sProto = sAddress.ToLower();	//case insensitive scheme determination
			if(sProto.StartsWith("smtp:"))
				return sAddress.Substring(5);
			else if(sProto.StartsWith("ex:"))
			{
				sProto = sAddress.Substring(3);
				bExchange = true;
			}
			else if(sProto.StartsWith("[ex:"))
			{
				// Drops the leading "[ex:" and the final character, which is taken to be the
				// closing bracket.
				sProto = sAddress.Substring(4, sAddress.Length-5);
				bExchange = true;
			}
			else
				return sAddress;

			string sShortenedAddress = sProto;
			if(bExchange)
			{
				try
				{
					// The directory service comes from the host stored by Init.
					IGFIUserLocator userLocator = (IGFIUserLocator)_host.QueryForService(Services.DirectoryService);
					IGFIUser user = userLocator.FindUser(SearchTypeEnum.Email, sProto);
					if(user == null)
						Trace.WriteLine(string.Format("WARNING: Could not resolve user[{0}]", sProto), _cat);
					else
					{
						user.Open();
						try{sShortenedAddress = user.GetProp("mail").ToString();}
						catch(Exception e)
						{
							Trace.WriteLine(string.Format("ERROR: failed to retrieve mail for[{0}] with error[{1}]", sProto, e.Message), _cat);
							sShortenedAddress = string.Empty;	//just to make sure with next try..catch
						}
						// Empty means the previous property read failed, or returned an empty
						// value, so the next name is tried.
						if(sShortenedAddress == string.Empty)
						{
							try{sShortenedAddress = user.GetProp("displayName").ToString();}
							catch(Exception e)
							{
								Trace.WriteLine(string.Format("ERROR: failed to retrieve displayName for[{0}] with error[{1}]", sProto, e.Message), _cat);
								sShortenedAddress = string.Empty;	//just to make sure with next try..catch
							}
						}
						if(sShortenedAddress == string.Empty)
						{
							try{sShortenedAddress = user.GetProp("cn").ToString();}
							catch(Exception e)
							{
								Trace.WriteLine(string.Format("ERROR: failed to retrieve cn for[{0}] with error[{1}]", sProto, e.Message), _cat);
								sShortenedAddress = sProto;	//the last resort, nothing else to do
							}
						}
					}
				}
				catch(Exception e)
				{
					Trace.WriteLine(string.Format("ERROR: failed to resolve Exchange address[{0}] with error[{1}]", sProto, e.Message), _cat);
				}
			}
			return sShortenedAddress;
		}

		/// <summary>
		/// Null becomes an empty string. "a]]&gt;b" becomes "a]]]]&gt;&lt;![CDATA[&gt;b", which
		/// ends the section after "]]" and opens a new one for "&gt;", so the parsed text still
		/// reads "a]]&gt;b".
		/// </summary>
		private static string EscapeCData(object value)
		{
			string s = value == null ? string.Empty : value.ToString();
			//split any CDATA terminator so the text stays inside the section
			return s.Replace("]]>", "]]]]><![CDATA[>");
		}

		/// <summary>
		/// Returns a string of the same length in which characters that XML does not allow are
		/// replaced by a space. For example, a high surrogate not followed by a low surrogate
		/// becomes a space, while a valid surrogate pair is kept.
		/// </summary>
		private string ValidateUnicodeString(string s)
		{
			StringBuilder sb = new StringBuilder(s.Length);
			for(int k=0; k<s.Length; k++)
			{
				char ch = s[k];
				//check for invalid unicode chars
				//0xD800 - 0xDBFF
				if(ch >= 0xD800 && ch <= 0xDBFF)
				{
					//a high surrogate, must be followed by a low surrogate (0xDC00 - 0xDFFF)
					if(k+1 < s.Length)
					{
						// A high surrogate is kept only when the next character is a low
						// surrogate.
						if(s[k+1] < 0xDC00 || s[k+1] > 0xDFFF)
						{
							ch = ' ';					//strip a single high surrogate
						}
					}
					else
					{
						ch = ' ';						//strip a single high surrogate
					}
				}
				else if(ch < 0x20 && ch != 0x9 && ch != 0xD && ch != 0xA)
				{
					// Tab, carriage return and line feed are the only control characters below
					// 0x20 that XML allows.
					ch = ' ';							//strip all control chars they are invalid in XML (<0x1F && != 0x9,0xD,0xA)
				}
				//0xDC00 - 0xDFFF
				else if(ch >= 0xDC00 && ch <= 0xDFFF)
				{
					//a low surrogate, must be preceeded by a high surrogate (0xD800 - 0xDBFF)
					if(k > 0)
					{
						// A low surrogate is kept only when the previous character in the input is
						// a high surrogate.
						if(s[k-1] < 0xD800 || s[k-1] > 0xDBFF)
						{
							ch = ' ';					//strip a single low surrogate
						}
					}
					else
					{
						ch = ' ';						//strip a single low surrogate
					}
				}
				//0xFFFE - 0xFFFF
				else if(ch == 0xFFFF || ch == 0xFFFE)
				{
					// 0xFFFE and 0xFFFF are not Unicode characters and are not allowed in XML.
					ch = ' ';
				}
				else if(ch >= 0xFDD0 && ch <= 0xFDEF)
				{
					// This range holds the Unicode noncharacters U+FDD0 to U+FDEF, which are also
					// replaced by a space.
					ch = ' ';
				}

				sb.Append(ch);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Holds no resources to release; the configuration instance and cached data are left as
		/// they are.
		/// </summary>
		public bool Uninit()
		{
			Trace.WriteLine("Uninit: ok", _cat);
			return true; //ok
		}
	}
}

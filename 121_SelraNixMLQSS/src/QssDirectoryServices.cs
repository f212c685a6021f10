using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;

using LANDETRO.Common.ModuleContext;
using LANDETRO.UserLookups;

using MEC;

namespace SelraNix.ML.QSS
{
	public class QssDirectoryServices : IQssDirectoryServices
	{
		private IMcx m_mcx;
		/// <summary>
		/// Null if creating the lookup object threw; each lookup then throws, and the outer catch
		/// in resolveLegacyExchangeDN returns the [EX:...] form.
		/// </summary>
		private LANDETRO.UserLookups.LANDETROUserDBClass m_dirsvc;

		#region ctor

		/// <summary>
		/// A null, empty or all-whitespace connection string falls back to the default, and any
		/// other string is trimmed first. A failure to create or open the lookup is logged and not
		/// rethrown, so construction goes on.
		/// </summary>
		public QssDirectoryServices(IMcx mcx, string strConnStrDirSvc)
		{
			m_mcx = mcx;

			m_mcx.logDebugInfo("QssDirectoryServices::QssDirectoryServices...");
			string strConnStr = null;

			if (strConnStrDirSvc == null)
			{
				m_mcx.logDebugInfo("QssDirectoryServices::QssDirectoryServices::Using default connection string.");
				strConnStr = "directorytype=ad;searchbase=topmost";
			}
			else
			{
				if (strConnStrDirSvc.Trim().Length == 0)
				{
					m_mcx.logDebugInfo("QssDirectoryServices::QssDirectoryServices::Using default connection string.");
					strConnStr = "directorytype=ad;searchbase=topmost";
				}
				else
				{
					m_mcx.logDebugInfo("QssDirectoryServices::QssDirectoryServices::Trimming...");
					strConnStr = strConnStrDirSvc.Trim();
					m_mcx.logDebugInfo("QssDirectoryServices::QssDirectoryServices::Trimming...ok");
				}
			}
			
			m_mcx.logDebugInfo("QssDirectoryServices::QssDirectoryServices::Connection string[" + strConnStr + "]");
			try
			{
				m_dirsvc = new LANDETRO.UserLookups.LANDETROUserDBClass();
				m_dirsvc.Open(0, strConnStr);
			}
			catch (Exception exc)
			{
				m_mcx.logDebugError("QssDirectoryServices::QssDirectoryServices...Connection to Active Directory directory services not available.");
				m_mcx.logDebugError("Exception: " + exc.ToString());
			}
			m_mcx.logDebugInfo("QssDirectoryServices::QssDirectoryServices...ok");
		}
		#endregion

		#region resolveLegacyExchangeDN

		public string resolveLegacyExchangeDN(Match m)
		{
			this.m_mcx.logDebugInfo("resolveLegacyExchangeDN/regex,Replacing " + m.ToString());

			Regex legacyExchangeDN = new Regex(@"(?<=(\[EX:))(.*)(?=\])");
			MatchCollection legacyExchangeDNMatches = legacyExchangeDN.Matches(m.ToString());
			if (legacyExchangeDNMatches.Count > 0)
			{
				return resolveLegacyExchangeDN(legacyExchangeDNMatches[0].Value);
			}

			return m.ToString();
		}

		/// <summary>
		/// Runs a custom legacyExchangeDN= search. For a found user, userPrincipalName gives
		/// [X-UPN:...]. Only an exception, not a null value, moves on to mail ([X-ML:...]) and then
		/// to displayName ([X-DN:...]). A null property returns the bare DN with no brackets. If no
		/// user is found, or the search itself throws, the result is [EX:dn].
		/// </summary>
		public string resolveLegacyExchangeDN(string strLegacyExchangeDN)
		{
			this.m_mcx.logDebugInfo("resolveLegacyExchangeDN/string,Replacing " + strLegacyExchangeDN);

			try
			{

				LANDETRO.UserLookups.LANDETROUser pUser = (LANDETRO.UserLookups.LANDETROUser)m_dirsvc.FindUser(LANDETRO.UserLookups.SearchTypeEnum.CUSTOM_SEARCH, String.Format("legacyExchangeDN={0}", strLegacyExchangeDN));

				if (pUser != null)
				{
					pUser.Open();
					try
					{
						object objuserPrincipalName = pUser.GetProp("userPrincipalName");
						if (objuserPrincipalName != null)
						{
							return (string.Format("[X-UPN:{0}]", (String)objuserPrincipalName));
						}
						else
						{
							return strLegacyExchangeDN;
						}
					}
					catch (Exception exc)
					{
						this.m_mcx.logDebugInfo("Replacing " + strLegacyExchangeDN + "...EXCEPTION[" + exc + "]");

						try
						{
							object objmail = pUser.GetProp("mail");
							if (objmail != null)
							{
								return (string.Format("[X-ML:{0}]", (String)objmail));
							}
							else
							{
								return strLegacyExchangeDN;
							}
						}
						catch (Exception exc2)
						{
							this.m_mcx.logDebugInfo("Replacing " + strLegacyExchangeDN + "...EXCEPTION[" + exc2 + "]");
							try
							{
								object objdisplayName = pUser.GetProp("displayName");
								if (objdisplayName != null)
								{
									return (string.Format("[X-DN:{0}]", (String)objdisplayName));
								}
								else
								{
									return strLegacyExchangeDN;
								}
							}
							catch (Exception exc3)
							{
								this.m_mcx.logDebugInfo("Replacing " + strLegacyExchangeDN + "...EXCEPTION[" + exc3 + "]");
								return strLegacyExchangeDN;
							}
						}
					}
				}
				else
				{
					this.m_mcx.logDebugInfo("Replacing " + strLegacyExchangeDN + "...Not Found.");
					return (string.Format("[EX:{0}]", strLegacyExchangeDN));
				}
			}
			catch (Exception exc)
			{
				this.m_mcx.logDebugError("resolveLegacyExchangeDN/string,Replacing " + strLegacyExchangeDN + "...EXCEPTION::" + exc);
				return (string.Format("[EX:{0}]", strLegacyExchangeDN));
			}
		}
		#endregion

		#region composedisplaysrc
		/// <summary>
		/// Chooses the sender form by address type, using a case-sensitive compare. EX resolves the
		/// sender address as a legacy DN and adds a trailing ';', since no lookup result carries
		/// one. SMTP gives [SMTP:address]; even when the address is empty. Any other type uses the
		/// address if there is one, else [X-DN:sender name];, else an empty string.
		/// </summary>
		public string composeEX2003displaysrc(Hashtable itemProps)
		{
			string strdisplaysrc = "";
			string strItemSenderAddrType = "";
			if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemSenderAddrType) == true)
			{
				if (itemProps[MEC.ItemSchema.PROPID_ItemSenderAddrType] != null)
				{
					strItemSenderAddrType = (string)itemProps[MEC.ItemSchema.PROPID_ItemSenderAddrType];
				}
			}
			string strItemSenderEmailAddress = "";
			if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemSenderEmailAddress) == true)
			{
				if (itemProps[MEC.ItemSchema.PROPID_ItemSenderEmailAddress] != null)
				{
					strItemSenderEmailAddress = (string)itemProps[MEC.ItemSchema.PROPID_ItemSenderEmailAddress];
                    this.m_mcx.logDebugInfo("composeEX2003displaysrc::strItemSenderEmailAddress[" + strItemSenderEmailAddress + "]");
				}
			}
			if (strItemSenderAddrType.CompareTo("EX") == 0)
			{
				strdisplaysrc = resolveLegacyExchangeDN(strItemSenderEmailAddress);
				if (!strdisplaysrc.EndsWith(";"))
				{
					strdisplaysrc += ";";
				}
			}
			else if (strItemSenderAddrType.CompareTo("SMTP") == 0)
			{
				strdisplaysrc = string.Format("[SMTP:{0}];", strItemSenderEmailAddress);
			}
			else
			{
				if (strItemSenderEmailAddress.Length > 0)
				{
					strdisplaysrc = string.Format("[SMTP:{0}];", strItemSenderEmailAddress);
				}
				else
				{
					string strItemSenderName = "";
					if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemSenderName) == true)
					{
						if (itemProps[MEC.ItemSchema.PROPID_ItemSenderName] != null)
						{
							strItemSenderName = (string)itemProps[MEC.ItemSchema.PROPID_ItemSenderName];
						}
					}
					
					if (strItemSenderName.Length > 0)
					{
						strdisplaysrc = string.Format("[X-DN:{0}];", strItemSenderName);
					}
				}
			}
			return strdisplaysrc;
		}

		/// <summary>
		/// Uses only the sender name and gives [X-DN:name];, or an empty string when the name is
		/// missing, null or empty.
		/// </summary>
		public string composeEX2000displaysrc(Hashtable itemProps)
		{
			string strdisplaysrc = "";
			string strItemSenderName = "";
			if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemSenderName) == true)
			{
				if (itemProps[MEC.ItemSchema.PROPID_ItemSenderName] != null)
				{
					strItemSenderName = (string)itemProps[MEC.ItemSchema.PROPID_ItemSenderName];
				}
			}
			if (strItemSenderName.Length > 0)
			{
				strdisplaysrc = string.Format("[X-DN:{0}];", strItemSenderName);
			}
			return strdisplaysrc;
		}

		/// <summary>
		/// Dispatches on the source class id. Class 10 gives [SMTP:address];, or [X-DN:name]; when
		/// there is no address. Class 1 dispatches again on the source id: 1 goes to
		/// composeEX2000displaysrc and 2 to composeEX2003displaysrc. Every other case, including a
		/// missing or null class id or source id, gives [X-DN:address];, else [X-DN:name];, else an
		/// empty string.
		/// </summary>
		public string composedisplaysrc(Hashtable itemProps)
		{
			string strdisplaysrc = "";
			if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemSourceClassId) == true)
			{
				if (itemProps[MEC.ItemSchema.PROPID_ItemSourceClassId] != null)
				{
					uint uiSourceClassId = 0;
					// A value that Convert.ToUInt32 rejects is logged by its type and leaves the
					// id at 0. No branch matches 0, so the item takes the generic X-DN fallback.
					try
					{
						this.m_mcx.logDebugInfo("Getting ItemSourceClassId...");
						uiSourceClassId = Convert.ToUInt32(itemProps[MEC.ItemSchema.PROPID_ItemSourceClassId]);
						this.m_mcx.logDebugInfo("Getting ItemSourceClassId...ok");
					}
					catch (Exception exc)
					{
						this.m_mcx.logDebugInfo("Getting ItemSourceClassId...EXCEPTION[" + itemProps[MEC.ItemSchema.PROPID_ItemSourceClassId].GetType().ToString() + "]");
					}

					if (10u == uiSourceClassId)
					{
						string strItemSenderEmailAddress = "";
						if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemSenderEmailAddress) == true)
						{
							if (itemProps[MEC.ItemSchema.PROPID_ItemSenderEmailAddress] != null)
							{
								strItemSenderEmailAddress = (string)itemProps[MEC.ItemSchema.PROPID_ItemSenderEmailAddress];
							}
						}
						if (strItemSenderEmailAddress.Length > 0)
						{
							strdisplaysrc = string.Format("[SMTP:{0}];", strItemSenderEmailAddress);
						}
						else
						{
							string strItemSenderName = "";
							if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemSenderName) == true)
							{
								if (itemProps[MEC.ItemSchema.PROPID_ItemSenderName] != null)
								{
									strItemSenderName = (string)itemProps[MEC.ItemSchema.PROPID_ItemSenderName];
								}
							}
							if (strItemSenderName.Length > 0)
							{
								strdisplaysrc = string.Format("[X-DN:{0}];", strItemSenderName);
							}
						}
					}
					else if (1u == uiSourceClassId)
					{
						if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemSourceId) == true)
						{
							if (itemProps[MEC.ItemSchema.PROPID_ItemSourceId] != null)
							{
								uint uiSrcId = 0;
								// As above, a source id that cannot be converted stays 0 and goes
								// to the final else branch.
								try
								{
									this.m_mcx.logDebugInfo("Getting ItemSourceId...");
									uiSrcId = Convert.ToUInt32(itemProps[MEC.ItemSchema.PROPID_ItemSourceId]);
									this.m_mcx.logDebugInfo("Getting ItemSourceId...ok");
								}
								catch (Exception exc)
								{
									this.m_mcx.logDebugInfo("Getting ItemSourceId...EXCEPTION[" + itemProps[MEC.ItemSchema.PROPID_ItemSourceId].GetType().ToString() + "]");
								}

								if (1u == uiSrcId)
								{
									strdisplaysrc = composeEX2000displaysrc(itemProps);
								}
								else if (2u == uiSrcId)
								{
									strdisplaysrc = composeEX2003displaysrc(itemProps);
								}
								else
								{
									string strItemSenderEmailAddress = "";
									if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemSenderEmailAddress) == true)
									{
										if (itemProps[MEC.ItemSchema.PROPID_ItemSenderEmailAddress] != null)
										{
											strItemSenderEmailAddress = (string)itemProps[MEC.ItemSchema.PROPID_ItemSenderEmailAddress];
										}
									}
									if (strItemSenderEmailAddress.Length > 0)
									{
										strdisplaysrc = string.Format("[X-DN:{0}];", strItemSenderEmailAddress);
									}
									else
									{
										string strItemSenderName = "";
										if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemSenderName) == true)
										{
											if (itemProps[MEC.ItemSchema.PROPID_ItemSenderName] != null)
											{
												strItemSenderName = (string)itemProps[MEC.ItemSchema.PROPID_ItemSenderName];
											}
										}
										if (strItemSenderName.Length > 0)
										{
											strdisplaysrc = string.Format("[X-DN:{0}];", strItemSenderName);
										}
									}
								}
							}
						}
						else
						{
							string strItemSenderEmailAddress = "";
							if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemSenderEmailAddress) == true)
							{
								if (itemProps[MEC.ItemSchema.PROPID_ItemSenderEmailAddress] != null)
								{
									strItemSenderEmailAddress = (string)itemProps[MEC.ItemSchema.PROPID_ItemSenderEmailAddress];
								}
							}
							if (strItemSenderEmailAddress.Length > 0)
							{
								strdisplaysrc = string.Format("[X-DN:{0}];", strItemSenderEmailAddress);
							}
							else
							{
								string strItemSenderName = "";
								if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemSenderName) == true)
								{
									if (itemProps[MEC.ItemSchema.PROPID_ItemSenderName] != null)
									{
										strItemSenderName = (string)itemProps[MEC.ItemSchema.PROPID_ItemSenderName];
									}
								}
								if (strItemSenderName.Length > 0)
								{
									strdisplaysrc = string.Format("[X-DN:{0}];", strItemSenderName);
								}
							}
						}
					}
					else
					{
						string strItemSenderEmailAddress = "";
						if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemSenderEmailAddress) == true)
						{
							if (itemProps[MEC.ItemSchema.PROPID_ItemSenderEmailAddress] != null)
							{
								strItemSenderEmailAddress = (string)itemProps[MEC.ItemSchema.PROPID_ItemSenderEmailAddress];
							}
						}
						if (strItemSenderEmailAddress.Length > 0)
						{
							strdisplaysrc = string.Format("[X-DN:{0}];", strItemSenderEmailAddress);
						}
						else
						{
							string strItemSenderName = "";
							if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemSenderName) == true)
							{
								if (itemProps[MEC.ItemSchema.PROPID_ItemSenderName] != null)
								{
									strItemSenderName = (string)itemProps[MEC.ItemSchema.PROPID_ItemSenderName];
								}
							}
							if (strItemSenderName.Length > 0)
							{
								strdisplaysrc = string.Format("[X-DN:{0}];", strItemSenderName);
							}
						}
					}
				}
				else
				{
					string strItemSenderEmailAddress = "";
					if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemSenderEmailAddress) == true)
					{
						if (itemProps[MEC.ItemSchema.PROPID_ItemSenderEmailAddress] != null)
						{
							strItemSenderEmailAddress = (string)itemProps[MEC.ItemSchema.PROPID_ItemSenderEmailAddress];
						}
					}
					if (strItemSenderEmailAddress.Length > 0)
					{
						strdisplaysrc = string.Format("[X-DN:{0}];", strItemSenderEmailAddress);
					}
					else
					{
						string strItemSenderName = "";
						if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemSenderName) == true)
						{
							if (itemProps[MEC.ItemSchema.PROPID_ItemSenderName] != null)
							{
								strItemSenderName = (string)itemProps[MEC.ItemSchema.PROPID_ItemSenderName];
							}
						}
						if (strItemSenderName.Length > 0)
						{
							strdisplaysrc = string.Format("[X-DN:{0}];", strItemSenderName);
						}
					}
				}
			}
			else
			{
				string strItemSenderEmailAddress = "";
				if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemSenderEmailAddress) == true)
				{
					if (itemProps[MEC.ItemSchema.PROPID_ItemSenderEmailAddress] != null)
					{
						strItemSenderEmailAddress = (string)itemProps[MEC.ItemSchema.PROPID_ItemSenderEmailAddress];
					}
				}
				if (strItemSenderEmailAddress.Length > 0)
				{
					strdisplaysrc = string.Format("[X-DN:{0}];", strItemSenderEmailAddress);
				}
				else
				{
					string strItemSenderName = "";
					if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemSenderName) == true)
					{
						if (itemProps[MEC.ItemSchema.PROPID_ItemSenderName] != null)
						{
							strItemSenderName = (string)itemProps[MEC.ItemSchema.PROPID_ItemSenderName];
						}
					}
					if (strItemSenderName.Length > 0)
					{
						strdisplaysrc = string.Format("[X-DN:{0}];", strItemSenderName);
					}
				}
			}
			return strdisplaysrc;
		}
		#endregion
		#region composedisplaydst

		/// <summary>
		/// Builds the recipients from the To and Cc address lists, or from the display-name lists
		/// when both address lists are empty. Each list is made to end in ';' before the next one
		/// is appended, which keeps the To and Cc entries apart.
		/// </summary>
		public string composeEX200Xdisplaydst(Hashtable itemProps)
		{
			string strdsts = "";
			string strTo = "";
			if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemAddrTo) == true)
			{
				if (itemProps[MEC.ItemSchema.PROPID_ItemAddrTo] != null)
				{
					strTo = (string)itemProps[MEC.ItemSchema.PROPID_ItemAddrTo];
				}
			}
			string strCc = "";
			if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemAddrCc) == true)
			{
				if (itemProps[MEC.ItemSchema.PROPID_ItemAddrCc] != null)
				{
					strCc = (string)itemProps[MEC.ItemSchema.PROPID_ItemAddrCc];
				}
			}

			if (strTo.Length > 0)
			{
				strdsts = strTo;
				if (!strdsts.EndsWith(";"))
				{
					strdsts += ";";
				}
			}
			if (strCc.Length > 0)
			{
				strdsts += strCc;
				if (!strdsts.EndsWith(";"))
				{
					strdsts += ";";
				}
			}

			if (strdsts.Length > 0)
			{
				Regex displaystr = new Regex(@"((\[EX:.*?\])|(\[SMTP:.*?\]))((?=;(\s)*\[EX:)|(?=;(\s)*\[SMTP:)|(?=;?\Z))");

				if (!strdsts.EndsWith(";"))
				{
					strdsts = strdsts + ";";
				}
				string[] cols = strdsts.Split(';');
				strdsts = "";
				for (int i = 0; i < cols.Length - 1; i++)
				{
					if (!cols[i].Trim().StartsWith("["))
					{
						cols[i] = string.Format("[{0}", cols[i]);
					}
					if (!cols[i].Trim().EndsWith("]"))
					{
						cols[i] = string.Format("{0}]", cols[i]);
					}
					strdsts = strdsts + string.Format("{0};", cols[i]);
				}
				
				// Resolution returns a bare, unbracketed DN when a found user has a null principal
				// name. That is why the split-and-wrap pass runs again, turning such a DN into
				// [dn];.
				strdsts = displaystr.Replace(strdsts, resolveLegacyExchangeDN);
				if (!strdsts.EndsWith(";"))
				{
					strdsts = strdsts + ";";
				}
				cols = strdsts.Split(';');
				strdsts = "";
				for (int i = 0; i < cols.Length- 1; i++)
				{
					if (!cols[i].Trim().StartsWith("["))
					{
						cols[i] = string.Format("[{0}", cols[i]);
					}
					if (!cols[i].Trim().EndsWith("]"))
					{
						cols[i] = string.Format("{0}]", cols[i]);
					}
					strdsts += string.Format("{0};", cols[i]);
				}
			}
			else
			{
				// Fallback: the display To and Cc strings are joined with ';' and split again.
				// Each non-blank name becomes [X-DN:name];, so To Ann;Bob with Cc Cy yields
				// [X-DN:Ann];[X-DN:Bob];[X-DN:Cy];.
				string strDisplayTo = "";
				if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemDisplayTo) == true)
				{
					if (itemProps[MEC.ItemSchema.PROPID_ItemDisplayTo] != null)
					{
						strDisplayTo = (string)itemProps[MEC.ItemSchema.PROPID_ItemDisplayTo];
					}
				}
				string strDisplayCc = "";
				if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemDisplayCc) == true)
				{
					if (itemProps[MEC.ItemSchema.PROPID_ItemDisplayCc] != null)
					{
						strDisplayCc = (string)itemProps[MEC.ItemSchema.PROPID_ItemDisplayCc];
					}
				}

				if (strDisplayTo.Length > 0)
				{
					strdsts = strDisplayTo;
				}

				if (strDisplayCc.Length > 0)
				{
					if (!strdsts.EndsWith(";"))
					{
						strdsts += ";";
					}
					strdsts += strDisplayCc;
				}

				if (strdsts.Length > 0)
				{
					char[] delimiters = @";".ToCharArray();
					string[] strDisplayNames = strdsts.Split(delimiters);
					strdsts = "";
					foreach(string strDisplayName in strDisplayNames)
					{
						if (strDisplayName.Trim().Length == 0)
						{
							continue;
						}
						strdsts += "[X-DN:";
						strdsts += strDisplayName;
						strdsts += "];";
					}
				}
			}
			return strdsts;
		}

		/// <summary>
		/// Reads To and Cc, skipping null and DBNull values. A non-string value fails the cast, is
		/// logged by its type and counts as empty. The joined list ends in ';' as in
		/// composeEX200Xdisplaydst, but here the entries are picked out by a regex instead of a
		/// split.
		/// </summary>
		public string composeIISdisplaydst(Hashtable itemProps)
		{
			string strdsts = "";
			string strAddrTo = "";
			if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemAddrTo) == true)
			{
				if (itemProps[MEC.ItemSchema.PROPID_ItemAddrTo] != null
					&&
					itemProps[MEC.ItemSchema.PROPID_ItemAddrTo] != System.DBNull.Value)
				{
					try
					{
						this.m_mcx.logDebugInfo("Getting ItemAddrTo...");
						strAddrTo = (string)itemProps[MEC.ItemSchema.PROPID_ItemAddrTo];
						this.m_mcx.logDebugInfo("Getting ItemAddrTo...ok");
					}
					catch (Exception exc)
					{
						this.m_mcx.logDebugInfo("Getting ItemAddrTo...EXCEPTION[" + itemProps[MEC.ItemSchema.PROPID_ItemAddrTo].GetType().ToString() + "]");
					}
				}
			}
			string strAddrCc = "";
			if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemAddrCc) == true)
			{
				if (itemProps[MEC.ItemSchema.PROPID_ItemAddrCc] != null
					&&
					itemProps[MEC.ItemSchema.PROPID_ItemAddrCc] != System.DBNull.Value)
				{
					try
					{
						this.m_mcx.logDebugInfo("Getting ItemAddrCc...");
						strAddrCc = (string)itemProps[MEC.ItemSchema.PROPID_ItemAddrCc];
						this.m_mcx.logDebugInfo("Getting ItemAddrCc...ok");
					}
					catch (Exception exc)
					{
						this.m_mcx.logDebugInfo("Getting ItemAddrCc...EXCEPTION[" + itemProps[MEC.ItemSchema.PROPID_ItemAddrCc].GetType().ToString() + "]");
					}
				}
			}
	
			if (strAddrTo.Length > 0)
			{
				strdsts = strAddrTo;
				if (!strdsts.EndsWith(";"))
				{
					strdsts += ";";
				}
			}
			
			if (strAddrCc.Length > 0)
			{
				strdsts += strAddrCc;
				if (!strdsts.EndsWith(";"))
				{
					strdsts += ";";
				}
			}

			if (strdsts.Length > 0)
			{
				Regex displaystr = new Regex(@"(?<=(\SMTP:))(.*?)((?=;(\s)*\SMTP:)|(?=;?\Z))");
				MatchCollection convrsllt = displaystr.Matches(strdsts);
				strdsts = "";
				foreach (Match addr in convrsllt)
				{
					strdsts += string.Format("[SMTP:{0}];", addr.Value.ToString());
				}
			}
			return strdsts;
		}

		/// <summary>
		/// Chooses the recipient builder by source class id: 10 and 20 use composeIISdisplaydst,
		/// and 1 uses composeEX200Xdisplaydst. Any other id, or a missing or null one, only logs a
		/// warning and returns an empty string. Unlike in composedisplaysrc, the conversion here
		/// has no try, so a value that Convert.ToUInt32 rejects throws out to the caller.
		/// </summary>
		public string composedisplaydst(Hashtable itemProps)
		{
			string strdsts = "";
			if (itemProps.ContainsKey(MEC.ItemSchema.PROPID_ItemSourceClassId) == true)
			{
				if (itemProps[MEC.ItemSchema.PROPID_ItemSourceClassId] != null)
				{
					this.m_mcx.logDebugInfo("Getting SourceClassId...");
					uint uiSourceClassId = Convert.ToUInt32(itemProps[MEC.ItemSchema.PROPID_ItemSourceClassId]);
					this.m_mcx.logDebugInfo("Getting SourceClassId...ok");


					if (10u == uiSourceClassId)
					{
						strdsts = composeIISdisplaydst(itemProps);
					}
					else if (20u == uiSourceClassId)
					{
						strdsts = composeIISdisplaydst(itemProps);
					}
					else if (1u == uiSourceClassId)
					{
						strdsts = composeEX200Xdisplaydst(itemProps);
					}
					else
					{
						this.m_mcx.logDebugWarning("UnRecognized SourceClassID");
					}
				}
				else
				{
					this.m_mcx.logDebugWarning("UnRecognized SourceClassID 2");
				}
			}
			else
			{
				this.m_mcx.logDebugWarning("UnRecognized SourceClassID 2");
			}
			return strdsts;
		}
		#endregion
	}
}

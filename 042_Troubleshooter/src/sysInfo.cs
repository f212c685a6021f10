/*
 * Builds a plain-text diagnostic report by reading siconfig.xml and walking its sections in a
 * fixed order: update entries, registry values, registry key trees, SystemInformation properties,
 * environment variables, WMI queries, cacls permission listings and COM class searches. Each
 * item's settings are read by child position, and a numeric flag of 0 skips the item. Every
 * section that has at least one item moves the progress bar by one and marks the next ";" in the
 * status text box as ready. WMI queries run on a worker thread that shares fields with the caller
 * and is polled once a second until it finishes or its time allowance runs out. The finished text
 * is written to "system information.txt" under the product's support folder.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Management;
using System.Xml;
using System.Threading;

namespace Troubleshooter
{
	/// <summary>
	/// Holds the progress bar and product paths for one collection run. The WMI fields are
	/// overwritten for every query, so one collection runs at a time per instance.
	/// </summary>
	public class sysInfo
	{
		/// <summary>
		/// Progress bar advanced by one for each non-empty report section.
		/// </summary>
		private ProgressBar pB;
		/// <summary>
		/// Number of one-second waits allowed for each WMI query before it is reported as timed
		/// out.
		/// </summary>
		private int timeToLive=0;
		/// <summary>
		/// WMIResult is filled by the worker thread and read by the caller only after wmiSlaveReady
		/// becomes true.
		/// </summary>
		private string supportFolder, productRootPath, productDrive, WMIResult;
		private TextBox wmitxb;
		/// <summary>
		/// The wmi item the worker thread parses; it is set before each thread starts.
		/// </summary>
		private XmlNode wmisubelement;
		private Thread wmiSlaveThread;
		/// <summary>
		/// Set to false before each worker starts and to true as the worker's last step.
		/// </summary>
		private bool wmiSlaveReady;

		/// <summary>
		/// Stores the run settings and works out the product drive from the product root path.
		/// </summary>
		public sysInfo(ref ProgressBar pB, string supportFolder, string productRootPath, int WMITTL)
		{
			timeToLive = WMITTL;
			this.pB = pB;
			this.productRootPath = productRootPath;
			this.supportFolder = supportFolder;
			// Takes the first three characters, so "C:\Prod" gives "C:\", which replaces the
			// "[$prodDrive$]" placeholder in ACL paths; a root path shorter than three characters
			// throws here.
			this.productDrive = productRootPath.Substring(0,3);
		}

		/// <summary>
		/// Loads an XML file into an XmlDocument with validation turned off and entities expanded;
		/// a relative file name resolves against the current directory.
		/// </summary>
		public XmlDocument readXmlFile(string filename)
		{
			XmlValidatingReader reader = new XmlValidatingReader(new XmlTextReader(filename));
			reader.ValidationType = ValidationType.None;
			reader.EntityHandling = EntityHandling.ExpandEntities;
			// With no resolver set, the reader does not load external resources that the file
			// refers to.
			reader.XmlResolver = null;

			XmlDocument doc = new XmlDocument();
			try
			{
				doc.Load(reader);
			}
			finally
			{
				reader.Close();
			}
			return doc;
		}

		/// <summary>
		/// Returns the text of the first description element under systemInfo and sets the progress
		/// bar range.
		/// </summary>
		public string getSystemInformationToCollect()
		{
			XmlDocument doc = readXmlFile("siconfig.xml");
			// processCollectSystemInformation resets only Minimum and Value, so it keeps the
			// Maximum set here.
			pB.Maximum = 8;

			string output = "";
			output = doc.SelectSingleNode("//systemInfo//description").InnerText;
			return output;
		}

		/// <summary>
		/// Worker thread body: runs one configured WMI query and formats the chosen properties of
		/// each returned object into WMIResult. Children of the item are read by position: label,
		/// query text, enable flag, result limit, then one or more property names.
		/// </summary>
		public void WMISlaveProc()
		{
			// Built locally and copied to the field at the end, so only the current worker's text
			// reaches the caller.
			string WMIResult = "";
			string WClassname = wmisubelement.ChildNodes[0].InnerText.ToString();
			string WQuerystring = wmisubelement.ChildNodes[1].InnerText.ToString();
			int WActforitem = int.Parse(wmisubelement.ChildNodes[2].InnerText.ToString());
			int WLimitresults = int.Parse(wmisubelement.ChildNodes[3].InnerText.ToString());
			int WPropertycount = 0;

			ArrayList WProperties = new ArrayList();
			// At least one property element must follow the limit. The list indexer gives null
			// past the last child, which ends the loop after the final property.
			do{
				WProperties.Add(wmisubelement.ChildNodes[4+WPropertycount].InnerText.ToString());
				WPropertycount++;
			}while(wmisubelement.ChildNodes[4+WPropertycount] != null);

			// When the flag is 0, no query is run and WMIResult stays empty, yet the ready flag is
			// still set.
			if(WActforitem != 0)
			{
				try
				{
					WMIResult += string.Format("Key: {0}\r\n", WClassname);
					ManagementScope scope = new ManagementScope();
					ObjectQuery query = new ObjectQuery(WQuerystring);
					ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope,query);

					// Return results immediately as opposed to relying on the searchers enumeration.  This speeds up query results.
					searcher.Options.ReturnImmediately = true;

					ManagementObjectCollection resultList=searcher.Get();

					int count =0;
					foreach (ManagementObject result in resultList)
					{
						count++;
						// A limit of 0 or less means no limit. With a limit of 3, the fourth
						// object raises count to 4 and ends the loop, so three objects are
						// printed.
						if((WLimitresults > 0) && (count > WLimitresults))
						{
							break;
						}
						try
						{
							for(int i=0;i<WPropertycount;i++)
							{
								WMIResult += string.Format("\t[{0}] :: ", WProperties[i]);
								try
								{
									if(result[WProperties[i].ToString()] != null)
									{
										// Only the type of this value is used, to test whether a
										// property holds a DateTime.
										DateTime tmpval = new DateTime(4545454545);
										if(result[WProperties[i].ToString()].GetType() == tmpval.GetType())
										{
											// DateTime values use the full date and long time
											// pattern; all other values use ToString.
											WMIResult += string.Format("[{0:F}]\r\n", result[WProperties[i].ToString()]);
										}
										else
										{
											string WSystemInformation = result[WProperties[i].ToString()].ToString();
											WMIResult +=  string.Format("[{0}]\r\n", WSystemInformation);
										}
									}
									else
									{
										WMIResult += string.Format("[Null value]\r\n");
									}
								}
								catch(Exception ex)
								{
									// A property that cannot be read puts the exception text on
									// its own line, and the remaining properties are still
									// printed.
									WMIResult += string.Format("[{0}]\r\n", ex.ToString());
								}
							}

						}
						catch(Exception ex)
						{
							WMIResult += string.Format("[{0}]\r\n", ex.ToString());
						}
						WMIResult += string.Format("\r\n");
					}
				}
				catch(Exception)
				{
					// This message has no line break of its own; the blank line after it ends the
					// entry.
					WMIResult += string.Format("WMI Query failed.");
				}
				WMIResult += string.Format("\r\n");
			}
			// Set last so the caller reads WMIResult only once it is complete. A worker that is no
			// longer the current one leaves the shared fields untouched.
			lock(this)
			{
				if(wmiSlaveThread == Thread.CurrentThread)
				{
					this.WMIResult = WMIResult;
					wmiSlaveReady = true;
				}
			}
		}

		/// <summary>
		/// Lists a registry key recursively: its name, then the full listing of every sub-key, then
		/// the key's own values. A nested key's text therefore comes before its parent's values.
		/// </summary>
		public string getKeyListing(Microsoft.Win32.RegistryKey rk)
		{
			string WOutput = "";
			int subKeyCount = 0;
			string[] subKeys = rk.GetSubKeyNames();
			WOutput += string.Format("Sub-key name: {0}\r\n", rk.Name);
			WOutput += string.Format("\r\n");

			if(subKeys.Length > 0)
			{
				subKeyCount = 0;
				for(subKeyCount=0; subKeyCount < subKeys.Length; subKeyCount++)
				{
					// OpenSubKey returns null for a sub-key that cannot be opened, and the nested
					// call then throws; the registry-key section catches this as "Failed to
					// enumerate".
					using(Microsoft.Win32.RegistryKey subKey = rk.OpenSubKey(subKeys[subKeyCount]))
					{
						WOutput += getKeyListing(subKey);
					}
				}
			}

			string[] keyValues = rk.GetValueNames();
			subKeyCount=0;
			for(subKeyCount=0; subKeyCount < keyValues.Length; subKeyCount++)
			{
				WOutput += string.Format("\t[{0}] :: ", keyValues[subKeyCount]);
				string rsv="No Value";
				// A value that reads as null is printed as "No Value".
				if(rk.GetValue(keyValues[subKeyCount]) != null)
				{
					rsv = rk.GetValue(keyValues[subKeyCount]).ToString();
				}
				WOutput += string.Format("[{0}]\r\n", rsv);
			}
			WOutput += string.Format("\r\n");
			return WOutput;
		}

		/// <summary>
		/// Replaces the first ";" in the status text with " (Ready)", so "Registry;\r\nWMI;"
		/// becomes "Registry (Ready)\r\nWMI;". If no ";" remains, IndexOf gives -1, Remove throws
		/// and the text is left unchanged.
		/// </summary>
		public void nextReady(ref TextBox txb)
		{
			try
			{
				int subLookFor = txb.Text.IndexOf(";");
				txb.Text = txb.Text.Remove(subLookFor, 1);
				txb.Text = txb.Text.Insert(subLookFor, " (Ready)");
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Runs a console program with no window and returns its standard output. Standard error is
		/// not redirected, so a failing command can give an empty string.
		/// </summary>
		public string callCommandLine(string command, string arguments)
		{
			string output = "";
			try
			{
				System.Diagnostics.Process cmdLineBatch = new System.Diagnostics.Process();
				cmdLineBatch.StartInfo.CreateNoWindow = true;
				cmdLineBatch.StartInfo.FileName = command;
				cmdLineBatch.StartInfo.Arguments = arguments;
				cmdLineBatch.StartInfo.UseShellExecute = false;
				cmdLineBatch.StartInfo.RedirectStandardOutput = true;
				cmdLineBatch.Start();
				// Reads to the end of the stream, which waits until the process closes its output.
				output = cmdLineBatch.StandardOutput.ReadToEnd();
				cmdLineBatch.Close();
			}
			catch(Exception)
			{
				// Any failure to start or read the process returns this fixed text in place of
				// output.
				output = "ACL retrieval Failed!";
			}
			return output;
		}

		/// <summary>
		/// Reads siconfig.xml again and builds the report section by section in the order shown.
		/// Returns true only if the report file was written; the report text is not returned. A
		/// non-numeric enable flag makes int.Parse throw outside the per-item handlers and ends the
		/// method.
		/// </summary>
		public bool processCollectSystemInformation(string additionalInfo, ref TextBox txb)
		{
			pB.Minimum = 0;
			pB.Value = 0;
			XmlDocument doc = readXmlFile("siconfig.xml");
			string output = "";

			// Each flag turns true when its section has at least one item, even if every item is
			// disabled. Only then does the progress bar move for that section.
			bool WresultWindowsUpdates = false;
			bool WresultRegistryItems = false;
			bool WresultRegsitryKeyItems = false;
			bool WresultSystemInformationItems = false;
			bool WresultEnvironmentItems = false;
			bool WresultWMIItems = false;
			bool WresultACLS = false;
			bool WresultCOMObjects = false;

			output = output + "System Information\r\n";
			output = output + "==================\r\n";
			output = output + "\r\n";

			//
			// WINDOWS UPDATES
			//
			output = output + "Windows Updates\r\n";
			output = output + "---------------\r\n";
			output = output + "\r\n";
			// Item children are a key path under HKEY_LOCAL_MACHINE and an enable flag; each
			// sub-key of that path is listed as one update.
			foreach (XmlNode node in doc.SelectNodes("//systemInfo//windowsUpdates//item"))
			{
				WresultWindowsUpdates = true;
				string WKey = node.ChildNodes[0].InnerText.ToString();
				int WAct = int.Parse(node.ChildNodes[1].InnerText.ToString());

				if(WAct != 0)
				{
					try
					{
						using(Microsoft.Win32.RegistryKey PRK = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(WKey))
						{
							string[] subKeys = PRK.GetSubKeyNames();
							for(int i=0; i < subKeys.Length; i++)
							{
								using(Microsoft.Win32.RegistryKey kkk = PRK.OpenSubKey(subKeys[i]))
								{
									// Every sub-key needs both Description and InstalledDate values. A
									// missing one throws, which stops the listing for the item and adds
									// one "not found" block after any entries already written.
									string key1v = kkk.GetValue("Description").ToString();
									string key2v = kkk.GetValue("InstalledDate").ToString();
									output = output + string.Format("Description: {0}\r\n", key1v);
									output = output + string.Format("Installed Date: {0}\r\n", key2v);
									output = output + string.Format("\r\n");
								}
							}
						}
					}
					catch(Exception)
					{
						output = output + string.Format("Description: Update not found.\r\n");
						output = output + string.Format("Installed Date: Date unavailable.\r\n");
						output = output + string.Format("\r\n");
					}
				}
			}
			output = output + string.Format("\r\n");
			if(WresultWindowsUpdates)
			{
				pB.Value = pB.Value + 1;
				nextReady(ref txb);
			}

			//
			// REGISTRY ITEMS
			//
			output = output + "\r\n";
			output = output + "Registry Items\r\n";
			output = output + "--------------\r\n";
			output = output + "\r\n";
			// Item children are a key path under HKEY_LOCAL_MACHINE, a value name and an enable
			// flag. A missing key or value throws and is reported as a failed lookup.
			foreach (XmlNode node in doc.SelectNodes("//systemInfo//registry//item"))
			{
				WresultRegistryItems = true;
				string WKey = node.ChildNodes[0].InnerText.ToString();
				string WObject = node.ChildNodes[1].InnerText.ToString();
				int WAct = int.Parse(node.ChildNodes[2].InnerText.ToString());

				if(WAct != 0)
				{
					try
					{
						string WObjectValue;
						using(Microsoft.Win32.RegistryKey PRK = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(WKey))
						{
							WObjectValue = PRK.GetValue(WObject).ToString();
						}

						output = output + string.Format("Key: {0}\r\n", WKey);
						output = output + string.Format("Object: {0}\r\n", WObject);
						output = output + string.Format("Value: {0}\r\n", WObjectValue);
						output = output + string.Format("\r\n");
					}
					catch(Exception)
					{
						output = output + string.Format("Key: {0}\r\n", WKey);
						output = output + string.Format("Object: {0}\r\n", WObject);
						output = output + string.Format("Value: Registry lookup failed.\r\n");
						output = output + string.Format("\r\n");
					}
				}
			}
			if(WresultRegistryItems)
			{
				pB.Value = pB.Value + 1;
				nextReady(ref txb);
			}

			//
			// REGISTRY KEYS
			//
			output = output + "\r\n";
			output = output + "Registry Keys\r\n";
			output = output + "-------------\r\n";
			output = output + "\r\n";
			// Item children are a hive name, key path, enable flag and display name.
			foreach (XmlNode node in doc.SelectNodes("//systemInfo//registryKey//item"))
			{
				WresultRegsitryKeyItems = true;
				string WKeyType = node.ChildNodes[0].InnerText.ToString();
				string WKey = node.ChildNodes[1].InnerText.ToString();
				int WAct = int.Parse(node.ChildNodes[2].InnerText.ToString());
				string WDisplayName = node.ChildNodes[3].InnerText.ToString();

				if(WAct != 0)
				{
					try
					{
						string WObjectValue = "";
						// Only these five exact hive names are handled. Any other name leaves the
						// listing empty, and the display name is still printed.
						if(WKeyType == "HKEY_LOCAL_MACHINE")
						{
							using(Microsoft.Win32.RegistryKey PRK = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(WKey))
							{
								WObjectValue += getKeyListing(PRK);
							}
						}
						else if (WKeyType == "HKEY_CLASSES_ROOT")
						{
							using(Microsoft.Win32.RegistryKey PRK = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(WKey))
							{
								WObjectValue += getKeyListing(PRK);
							}
						}
						else if (WKeyType == "HKEY_CURRENT_USER")
						{
							using(Microsoft.Win32.RegistryKey PRK = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(WKey))
							{
								WObjectValue += getKeyListing(PRK);
							}
						}
						else if (WKeyType == "HKEY_USERS")
						{
							using(Microsoft.Win32.RegistryKey PRK = Microsoft.Win32.Registry.Users.OpenSubKey(WKey))
							{
								WObjectValue += getKeyListing(PRK);
							}
						}
						else if (WKeyType == "HKEY_CURRENT_CONFIG")
						{
							using(Microsoft.Win32.RegistryKey PRK = Microsoft.Win32.Registry.CurrentConfig.OpenSubKey(WKey))
							{
								WObjectValue += getKeyListing(PRK);
							}
						}
						output = output + string.Format("Display Name: {0}\r\n", WDisplayName);
						output = output + string.Format("Key Listing: {0}\r\n", WObjectValue);
						output = output + string.Format("\r\n");
					}
					catch(Exception)
					{
						// On failure the hive name, not the key path, is printed as the sub-key
						// name.
						output = output + string.Format("Sub-key name: {0}\r\n",WKeyType);
						output = output + string.Format("Failed to enumerate.\r\n");
						output = output + string.Format("\r\n");
					}
				}
			}
			if(WresultRegsitryKeyItems)
			{
				pB.Value = pB.Value + 1;
				nextReady(ref txb);
			}

			//
			// SYSTEM INFORMATION
			//
			output = output + "\r\n";
			output = output + "System Information\r\n";
			output = output + "------------------\r\n";
			output = output + "\r\n";
			// Item children are the name of a public static property of SystemInformation and an
			// enable flag.
			foreach (XmlNode node in doc.SelectNodes("//systemInfo//systemInformationClass//item"))
			{
				WresultSystemInformationItems = true;
				string WKey = node.ChildNodes[0].InnerText.ToString();
				int WAct = int.Parse(node.ChildNodes[1].InnerText.ToString());

				if(WAct != 0)
				{
					try
					{
						Type WSIK = typeof(System.Windows.Forms.SystemInformation);
						// GetProperty returns null for an unknown name, and the next line then
						// throws into the failure branch.
						System.Reflection.PropertyInfo WSysProp = WSIK.GetProperty(WKey);
						string WObjectValue = WSysProp.GetValue(null, null).ToString();

						output = output + string.Format("Key: {0}\r\n", WKey);
						output = output + string.Format("Value: {0}\r\n", WObjectValue);
						output = output + string.Format("\r\n");
					}
					catch(Exception)
					{
						output = output + string.Format("Key: {0}\r\n", WKey);
						output = output + string.Format("Value: System Information lookup failed.\r\n");
						output = output + string.Format("\r\n");
					}
				}
			}
			if(WresultSystemInformationItems)
			{
				pB.Value = pB.Value + 1;
				nextReady(ref txb);
			}

			//
			// ENVIRONMENT INFORMATION
			//
			output = output + "\r\n";
			output = output + "Environment Information\r\n";
			output = output + "-----------------------\r\n";
			output = output + "\r\n";
			foreach (XmlNode node in doc.SelectNodes("//systemInfo//environmentClass//item"))
			{
				WresultEnvironmentItems = true;
				string WKey = node.ChildNodes[0].InnerText.ToString();
				int WAct = int.Parse(node.ChildNodes[1].InnerText.ToString());

				if(WAct != 0)
				{
					try
					{
						// An undefined variable gives null, so ToString throws and the item is
						// reported as failed.
						string WObjectValue = Environment.GetEnvironmentVariable(WKey).ToString();

						output = output + string.Format("Key: {0}\r\n", WKey);
						output = output + string.Format("Value: {0}\r\n", WObjectValue);
						output = output + string.Format("\r\n");
					}
					catch(Exception)
					{
						output = output + string.Format("Key: {0}\r\n", WKey);
						output = output + string.Format("Value: Environment information lookup failed.\r\n");
						output = output + string.Format("\r\n");
					}
				}
			}
			if(WresultEnvironmentItems)
			{
				pB.Value = pB.Value + 1;
				nextReady(ref txb);
			}
			
			//
			// WMI ITEMS
			//
			output = output + "\r\n";
			output = output + "WMI\r\n";
			output = output + "---\r\n";
			output = output + "\r\n";
			// Each wmi item runs on its own worker thread so a slow query can be abandoned after
			// timeToLive seconds.
			foreach (XmlNode node in doc.SelectNodes("//systemInfo//wmi//item"))
			{
				WresultWMIItems = true;
				// These fields must be set before the thread starts because the worker reads them
				// rather than taking parameters.
				wmisubelement = node;
				wmitxb = txb;
				int count = 0;

				lock(this)
				{
					wmiSlaveReady = false;
					wmiSlaveThread = new Thread(new ThreadStart(this.WMISlaveProc));
				}
				wmiSlaveThread.Start();

				// Polls once a second. With timeToLive 10, the loop sleeps at most 10 times, about
				// 10 seconds. With 0 it never sleeps, so the query counts as timed out unless it
				// has already finished.
				while((timeToLive > count) && (!wmiSlaveReady))
				{
					Thread.Sleep(1000);
					count++;
				}

				if(!wmiSlaveReady)
				{
					if(wmiSlaveThread != null)
					{
						// The abandoned worker is aborted, and its partial WMIResult is discarded.
						wmiSlaveThread.Abort();
					}
					output = output + string.Format("WMI Query timed out.\r\n");
					output = output + string.Format("\r\n");
				}
				else
				{
					output = output + WMIResult;
				}
				txb = wmitxb;
			}
			
			if(WresultWMIItems)
			{
				pB.Value = pB.Value + 1;
				nextReady(ref txb);
			}

			//
			// ACLS
			//
			output = output + "\r\n";
			output = output + "ACL\r\n";
			output = output + "---\r\n";
			output = output + "\r\n";
			// Item children are a path and an enable flag. The path may contain the drive or root
			// placeholders, and a trailing "*.*" asks for the folder and all its subfolders.
			foreach (XmlNode node in doc.SelectNodes("//systemInfo//ACL//item"))
			{
				WresultACLS = true;
				string WKey = node.ChildNodes[0].InnerText.ToString();
				// With productRootPath "C:\Prod", "[$prodRoot$]\logs\*.*" becomes
				// "C:\Prod\logs\*.*". The next step strips the suffix to "C:\Prod\logs\" and
				// selects the recursive listing.
				WKey = WKey.Replace("[$prodDrive$]", productDrive);
				WKey = WKey.Replace("[$prodRoot$]", productRootPath);
				bool WsubDirsToo = false;
				if(WKey.EndsWith("*.*"))
				{
					WKey = WKey.Replace("*.*", "");
					WsubDirsToo = true;
				}
				int WAct = int.Parse(node.ChildNodes[1].InnerText.ToString());

				if(WAct != 0)
				{
					if(WsubDirsToo)
					{
						GetACLSRecursive(ref output, WKey);
					}
					else
					{
						string WObjectValue = "";

						// The path is quoted so that folders with spaces reach cacls as one
						// argument.
						string batchFileData = callCommandLine("cacls", "\"" + WKey + "\"");

						// Output and path are both lowercased so the path can be removed from the
						// listing text, since it is printed separately under "Path:".
						batchFileData = batchFileData.ToLower();
						WKey = WKey.ToLower();
						batchFileData = batchFileData.Replace(WKey, "");

						if(batchFileData.Trim().Length == 0)
						{
							batchFileData = "The Cacls command could not gather the ACL information.";
						}
						// The comparison ignores case because the output was lowercased above.
						if(string.Equals(batchFileData.Trim(), "The Cacls command can be run only on disk drives that use the NTFS file system.", StringComparison.OrdinalIgnoreCase))
						{
							WObjectValue = "ACLS cannot be retrieved from a non NTFS drive.\r\n";
						}
						else
						{
							WObjectValue = batchFileData + "\r\n";
							// Expands the lowercase permission and inheritance codes after ":" or
							// ")" into words, so "(oi)(ci)f" becomes "(Object Inherit)(Container
							// Inherit)Full Control".
							WObjectValue = WObjectValue.Replace(":n", ":None");
							WObjectValue = WObjectValue.Replace(":r", ":Read");
							WObjectValue = WObjectValue.Replace(":w", ":Write");
							WObjectValue = WObjectValue.Replace(":c", ":Change");
							WObjectValue = WObjectValue.Replace(":f", ":Full Control");
							WObjectValue = WObjectValue.Replace(")n", ")None");
							WObjectValue = WObjectValue.Replace(")r", ")Read");
							WObjectValue = WObjectValue.Replace(")w", ")Write");
							WObjectValue = WObjectValue.Replace(")c", ")Change");
							WObjectValue = WObjectValue.Replace(")f", ")Full Control");
							WObjectValue = WObjectValue.Replace("(oi)", "(Object Inherit)");
							WObjectValue = WObjectValue.Replace("(ci)", "(Container Inherit)");
							WObjectValue = WObjectValue.Replace("(io)", "(Inherit Only)");

							// Removes spaces two at a time, so a run of five spaces leaves one and
							// a run of four leaves none.
							while(WObjectValue.IndexOf("  ") > -1)
								WObjectValue = WObjectValue.Remove(WObjectValue.IndexOf("  "), 2);
						}
						output = output + string.Format("---------------------------------------------------------------------------\r\n");
						// WKey was lowercased above, so this heading shows the path in lowercase.
						output = output + string.Format("Path: {0}\r\n", WKey);
						output = output + string.Format("{0}\r\n", WObjectValue);
					}
				}
			}

			if(WresultACLS)
			{
				pB.Value = pB.Value + 1;
				nextReady(ref txb);
			}

			// COM OBJECTS
			output = output + "\r\n";
			output = output + "COM Objects\r\n";
			output = output + "-----------\r\n";
			output = output + "\r\n";
			// Item children are five WQL filter fragments (Caption, Description, InstallDate,
			// Name, Status) and an enable flag.
			foreach (XmlNode node in doc.SelectNodes("//systemInfo//COMObjectSearch//item"))
			{
				WresultCOMObjects = true;
				string WKey1 = node.ChildNodes[0].InnerText.ToString();
				string WKey2 = node.ChildNodes[1].InnerText.ToString();
				string WKey3 = node.ChildNodes[2].InnerText.ToString();
				string WKey4 = node.ChildNodes[3].InnerText.ToString();
				string WKey5 = node.ChildNodes[4].InnerText.ToString();
				int WAct = int.Parse(node.ChildNodes[5].InnerText.ToString());

				if(WAct != 0)
				{
					try
					{
						int lookforCount = 0;
						string query = "SELECT * FROM Win32_ClassicCOMClass";

						// Each non-empty fragment is appended after its property name as given, so
						// it must contain its own operator. For example, "LIKE '%Foo%'" as the
						// first and "= 'OK'" as the fifth gives "SELECT * FROM
						// Win32_ClassicCOMClass WHERE Caption LIKE '%Foo%' AND Status = 'OK'".
						if(WKey1.Trim() != "")
						{
							query = query + " WHERE Caption " + WKey1;
							lookforCount = lookforCount + 1;
						}

						if((WKey2.Trim() != "") && (lookforCount == 0))
						{
							query = query + " WHERE Description " + WKey2;
							lookforCount = lookforCount + 1;
						}
						else if((WKey2.Trim() != "") && (lookforCount > 0))
						{
							query = query + " AND Description " + WKey2;
						}

						if((WKey3.Trim() != "") && (lookforCount == 0))
						{
							query = query + " WHERE InstallDate " + WKey3;
							lookforCount = lookforCount + 1;
						}
						else if((WKey3.Trim() != "") && (lookforCount > 0))
						{
							query = query + " AND InstallDate " + WKey3;
						}

						if((WKey4.Trim() != "") && (lookforCount == 0))
						{
							query = query + " WHERE Name " + WKey4;
							lookforCount = lookforCount + 1;
						}
						else if((WKey4.Trim() != "") && (lookforCount > 0))
						{
							query = query + " AND Name " + WKey4;
						}

						// Status is the last filter, so the counter no longer needs to rise here.
						if((WKey5.Trim() != "") && (lookforCount == 0))
						{
							query = query + " WHERE Status " + WKey5;
						}
						else if((WKey5.Trim() != "") && (lookforCount > 0))
						{
							query = query + " AND Status " + WKey5;
						}

						output = output + string.Format("Key: ({0}, {1}, {2}, {3}, {4})\r\n", WKey1, WKey2, WKey3, WKey4, WKey5);
						ManagementScope scope = new ManagementScope();
						ObjectQuery queryObject = new ObjectQuery(query);
						ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope,queryObject);
						ManagementObjectCollection resultList=searcher.Get();
						int WfoundCount = 0;
						// Each matching class becomes one line of six properties, and any property
						// that is null is left blank.
						foreach (ManagementObject result in resultList)
						{
							try
							{
								string WvalueObj = "( ";
								if(result["Caption"] != null)
								{
									WvalueObj += "Caption : " + result["Caption"].ToString() + " , ";
								}
								else
								{
									WvalueObj += "Caption: , ";
								}

								if(result["Description"] != null)
								{
									WvalueObj +="Description :" + result["Description"].ToString() + " , ";
								}
								else
								{
									WvalueObj += "Description: , ";
								}

								if(result["ComponentId"] != null)
								{
									WvalueObj+= "ComponentId :" + result["ComponentId"].ToString() + " , ";
								}
								else
								{
									WvalueObj += "ComponentId: , ";
								}

								if(result["InstallDate"] != null)
								{
									WvalueObj += "InstallDate :" + result["InstallDate"].ToString() + " , ";
								}
								else
								{
									WvalueObj += "InstallDate: , ";
								}

								if(result["Name"] != null)
								{
									WvalueObj += "Name :" + result["Name"].ToString() + " , ";
								}
								else
								{
									WvalueObj += "Name: , ";
								}

								if(result["Status"] != null)
								{
									WvalueObj += "Status :" + result["Status"].ToString() + " )";
								} 
								else
								{
									WvalueObj += "Status: )";
								}
								
								output = output + string.Format("Value: {0}\r\n", WvalueObj);
							
								WfoundCount = WfoundCount + 1;
							}
							catch(Exception ex)
							{
								output = output + string.Format("Value: {0}\r\n", ex.ToString());
							}
						}
						output = output + string.Format("\r\n");
						// Counts only classes formatted without an exception.
						output = output + string.Format("Total items: {0}\r\n", WfoundCount.ToString());
						output = output + string.Format("\r\n");
					}
					catch(Exception)
					{
						// A query that fails, including one made invalid by a fragment, reports no
						// items.
						output = output + string.Format("Value: COM Search failed.\r\n");
						output = output + string.Format("Total items: 0.\r\n");
						output = output + string.Format("\r\n");
					}
				}
			}
			if(WresultCOMObjects)
			{
				pB.Value = pB.Value + 1;
				nextReady(ref txb);
			}

			
			try
			{
				// File.CreateText replaces any earlier report at this path.
				using(StreamWriter fil = File.CreateText(this.productRootPath + "\\" + this.supportFolder + "//system information.txt"))
				{
					fil.Write(output);
				}
				return true;
			}
			catch(Exception)
			{
				// Any failure to create or write the file returns false, and the collected text is
				// lost.
				return false;
			}
		}

		/// <summary>
		/// Appends the cacls listing for everything directly inside strPath, then does the same for
		/// each subfolder, depth first. Unlike the single-path case, the path is kept in its
		/// original case and is not removed from the output.
		/// </summary>
		private void GetACLSRecursive(ref string OutputString, string strPath)
		{
			string WObjectValue = "";
			// Passing "\*.*" lists the entries inside the folder rather than the folder itself.
			string batchFileData2 = callCommandLine("cacls", "\"" + strPath + "\\*.*\"");

			batchFileData2 = batchFileData2.ToLower();

			if(batchFileData2.Trim().Length == 0)
			{
				batchFileData2 = "The cacls command could not gather the ACL information.";
			}
			if(string.Equals(batchFileData2.Trim(), "The cacls command can be run only on disk drives that use the NTFS file system.", StringComparison.OrdinalIgnoreCase))
			{
				WObjectValue = "ACLS cannot be retrieved from a non NTFS drive.\r\n";
			}
			else
			{
				WObjectValue = batchFileData2 + "\r\n";
				WObjectValue = WObjectValue.Replace(":n", ":None");
				WObjectValue = WObjectValue.Replace(":r", ":Read");
				WObjectValue = WObjectValue.Replace(":w", ":Write");
				WObjectValue = WObjectValue.Replace(":c", ":Change");
				WObjectValue = WObjectValue.Replace(":f", ":Full Control");
				WObjectValue = WObjectValue.Replace(")n", ")None");
				WObjectValue = WObjectValue.Replace(")r", ")Read");
				WObjectValue = WObjectValue.Replace(")w", ")Write");
				WObjectValue = WObjectValue.Replace(")c", ")Change");
				WObjectValue = WObjectValue.Replace(")f", ")Full Control");
				WObjectValue = WObjectValue.Replace("(oi)", "(Object Inherit)");
				WObjectValue = WObjectValue.Replace("(ci)", "(Container Inherit)");
				WObjectValue = WObjectValue.Replace("(io)", "(Inherit Only)");

				while(WObjectValue.IndexOf("  ") > -1)
					WObjectValue = WObjectValue.Remove(WObjectValue.IndexOf("  "), 2);
			}
			OutputString = OutputString + string.Format("---------------------------------------------------------------------------\r\n");
			OutputString = OutputString + string.Format("Path: {0}\r\n", strPath);
			OutputString = OutputString + string.Format("{0}\r\n", WObjectValue);
			// A folder whose subfolders cannot be listed is reported without them.
			string[] dirs;
			try
			{
				dirs = Directory.GetDirectories(strPath);
			}
			catch(Exception)
			{
				dirs = new string[0];
			}
			for(int a=0; a < dirs.Length; a++)
			{
				GetACLSRecursive(ref OutputString, dirs[a]);
			}
		}
	}
}

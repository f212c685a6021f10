/*
 * Command-line switch that enables, disables or reports the state of two fixed groups of Exchange
 * transport agents, chosen by a type argument and an action argument. Main registers an assembly
 * resolver, and ExchangeLoader reads a registry value through GetModexch and GetBaseRegistryKey
 * and uses it to load one of two helper assemblies into the shared static pIE2kxBase field. Each
 * Enable, Disable and Check method then calls that helper for its fixed list of agent names in
 * order and prints one line per agent. The process exit code is 0 for success, -1 for errors and 1
 * when a check finds an agent disabled.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using e2k7;
using System.Security.Cryptography;
using static LANDETRO.Common.PrivateProfile;
namespace MECSwitchBoard {
	public class program {
		private enum MECProcess
		{
			ME_Enable = 1,
			ME_Disable = 2,
			MSEC_Enable = 3,
			MSEC_Disable = 4,
			ME_Check = 5,
			MSEC_Check = 6
		}
		private const string USAGE = "\r\nUsage: MECProc.exe [-me|-msec] [-enable|-disable|-check]";
		private const string CATEGORY = "Switchboard";
		private const string ME = "-me";
		private const string MSEC = "-msec";
		private const string ENABLE = "-enable";
		private const string DISABLE = "-disable";
		private const string CHECK = "-check";
		/// <summary>
		/// Process exit codes: only the Check methods return DISABLED, when an agent is off; every
		/// other method returns SUCCESS or ERROR.
		/// </summary>
		private const int SUCCESS = 0;
		private const int ERROR = -1;
		private const int DISABLED = 1;
		/// <summary>
		/// Holds the registry value read by ExchangeLoader; 3 and 4 select a helper assembly, and
		/// any other value leaves pIE2kxBase null.
		/// </summary>
		private static int modExch = -1;
		public static int Main(string[] args) {
			Trace.WriteLine("*** Starting MECProc.exe ***", CATEGORY);
			// Hooked before ExchangeLoader runs, so Exchange assemblies that the helper needs can
			// be found through AssemblyResolver.
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolver);
			if (args == null) {
				Console.WriteLine("ERROR: No argument specified in command line!" + USAGE);
				return ERROR;
			}
			// Anything other than exactly two arguments is rejected here, so the later branches
			// can index args[0] and args[1] directly.
			if (args.Length != 2) {
				Console.WriteLine("ERROR: Only two argument must be specified in command line!" + USAGE);
				return ERROR;
			}
			if (args.Length == 2) {
				string selectedType = args[0].Trim();
				string selectedAction = args[1].Trim();
				// The helper is loaded before the arguments are checked for emptiness, and an
				// exception rethrown by ExchangeLoader propagates out of Main.
				ExchangeLoader();
				if ((selectedType.Length > 0) && (selectedAction.Length > 0)) {
					// Matching ignores case, so "-ME -Enable" selects EnableMEAgents; a type or
					// action that matches no constant falls through to the error after the outer
					// if.
					if(string.Equals(selectedType,ME,StringComparison.InvariantCultureIgnoreCase)) {
						if (string.Equals(selectedAction, ENABLE, StringComparison.InvariantCultureIgnoreCase)) {
							return EnableMEAgents();
						} else 	if (string.Equals(selectedAction, DISABLE, StringComparison.InvariantCultureIgnoreCase)) {
							return DisableMEAgents();
						} else 	if (string.Equals(selectedAction, CHECK, StringComparison.InvariantCultureIgnoreCase)) {
							return CheckMEAgents();
						}
					} else if(string.Equals(selectedType, MSEC, StringComparison.InvariantCultureIgnoreCase)) {
						if (string.Equals(selectedAction, ENABLE, StringComparison.InvariantCultureIgnoreCase)) {
							return EnableMSECAgents();
						} else if (string.Equals(selectedAction, DISABLE, StringComparison.InvariantCultureIgnoreCase)) {
							return DisableMSECAgents();
						} else 	if (string.Equals(selectedAction, CHECK, StringComparison.InvariantCultureIgnoreCase)) {
							return CheckMSECAgents();
						}
					}
				} else {
					Console.WriteLine("ERROR: Specified argument is invalid!" + USAGE);
					return ERROR;
				}
			}
			Console.WriteLine("ERROR: Specified argument is invalid!" + USAGE);
			return ERROR;
		}
		private static void ExchangeLoader() {
			try {
				modExch = GetModexch();
				if (modExch == 3) {
					// The helper assembly is loaded by name and its type created by name; if
					// modexch is neither 3 nor 4, nothing is loaded and pIE2kxBase stays null.
					Assembly ass = Assembly.Load("e2k7hlp");
					pIE2kxBase = (IE2kxBase)ass.CreateInstance("e2k7.e27khlp");
					pIE2kxBase.SetExchangePSSnapin("Microsoft.Exchange.Management.PowerShell.Admin");
				} else if (modExch == 4) {
					Assembly ass = Assembly.Load("e2k10hlp");
					pIE2kxBase = (IE2kxBase)ass.CreateInstance("e2k7.e2k10hlp");
					pIE2kxBase.SetExchangePSSnapin("Microsoft.Exchange.Management.PowerShell.E2010");
				}
			} catch (Exception ee) {
				Trace.WriteLine(string.Format("Error: ExchangeLoader Exception: {0}", ee.ToString()),CATEGORY);
				// Rethrown after tracing, so a load failure ends the process with the exception
				// instead of returning ERROR.
				throw;
			}
		}
		private static int EnableMEAgents() {
			try {
				// Agents are switched one after another; if a call throws, the earlier agents stay
				// enabled, later ones are not touched, and the error appears only in the trace
				// output, not on the console. A null helper also ends here as ERROR.
				pIE2kxBase.EnableAgent("ZalmeZa");
				Console.WriteLine("ZalmeZa" + "..." + string.Format("Enabled"));
				pIE2kxBase.EnableAgent("FenroTia");
				Console.WriteLine("FenroTia" + "..." + string.Format("Enabled"));
				pIE2kxBase.EnableAgent("LandetroAsSmtp2Agent");
				Console.WriteLine("LandetroAsSmtp2Agent" + "..." + string.Format("Enabled"));
				pIE2kxBase.EnableAgent("LandetroAsSmtpAgent");
				Console.WriteLine("LandetroAsSmtpAgent" + "..." + string.Format("Enabled"));
				return SUCCESS;
			} catch (Exception ee) {
				Trace.WriteLine(string.Format("Error: EnableMEAgents Exception: {0}", ee.ToString()),CATEGORY);
				return ERROR;
			}
		}
		private static int DisableMEAgents() {
			try {
				// Same order and failure behaviour as EnableMEAgents: a throw part way through
				// leaves the earlier agents disabled and returns ERROR.
				pIE2kxBase.DisableAgent("ZalmeZa");
				Console.WriteLine("ZalmeZa" + "..." + string.Format("Disabled"));
				pIE2kxBase.DisableAgent("FenroTia");
				Console.WriteLine("FenroTia" + "..." + string.Format("Disabled"));
				pIE2kxBase.DisableAgent("LandetroAsSmtp2Agent");
				Console.WriteLine("LandetroAsSmtp2Agent" + "..." + string.Format("Disabled"));
				pIE2kxBase.DisableAgent("LandetroAsSmtpAgent");
				Console.WriteLine("LandetroAsSmtpAgent" + "..." + string.Format("Disabled"));
				return SUCCESS;
			} catch (Exception ee) {
				Trace.WriteLine(string.Format("Error: DisableMEAgents Exception: {0}", ee.ToString()),CATEGORY);
				return ERROR;
			}
		}
		private static int CheckMEAgents() {
			bool agentEnabled = true;
			// Checks have no try/catch, so this guard is what turns a missing helper into ERROR;
			// exceptions from IsAgentEnabled leave the method unhandled.
			if (pIE2kxBase == null) { Trace.WriteLine("Error: Exchange helper not loaded", CATEGORY); return ERROR; }
			agentEnabled = pIE2kxBase.IsAgentEnabled("ZalmeZa");
			Console.WriteLine("ZalmeZa" + "..." + string.Format("{0}", agentEnabled));
			// The first disabled agent ends the check with DISABLED, so agents after it are
			// neither queried nor printed; SUCCESS means all four reported true.
			if(!agentEnabled) {
				return DISABLED;
			}
			agentEnabled = pIE2kxBase.IsAgentEnabled("FenroTia");
			Console.WriteLine("FenroTia" + "..." + string.Format("{0}", agentEnabled));
			if (!agentEnabled) {
				return DISABLED;
			}
			agentEnabled = pIE2kxBase.IsAgentEnabled("LandetroAsSmtp2Agent");
			Console.WriteLine("LandetroAsSmtp2Agent" + "..." + string.Format("{0}", agentEnabled));
			if (!agentEnabled) {
				return DISABLED;
			}
			agentEnabled = pIE2kxBase.IsAgentEnabled("LandetroAsSmtpAgent");
			Console.WriteLine("LandetroAsSmtpAgent" + "..." + string.Format("{0}", agentEnabled));
			if (!agentEnabled) {
				return DISABLED;
			}
			return SUCCESS;
		}
		private static int EnableMSECAgents() {
			try {
				// Same pattern as EnableMEAgents, applied to the two agents of the -msec group.
				pIE2kxBase.EnableAgent("LandetroAvRoutingAgent");
				Console.WriteLine("LandetroAvRoutingAgent" + "..." + string.Format("Enabled"));
				pIE2kxBase.EnableAgent("LandetroAvSmtpAgent");
				Console.WriteLine("LandetroAvSmtpAgent" + "..." + string.Format("Enabled"));
				return SUCCESS;
			} catch (Exception ee) {
				Trace.WriteLine(string.Format("Error: EnableMSECAgents Exception: {0}", ee.ToString()), CATEGORY);
				return ERROR;
			}
		}

		private static int DisableMSECAgents() {
			try {
				pIE2kxBase.DisableAgent("LandetroAvRoutingAgent");
				Console.WriteLine("LandetroAvRoutingAgent" + "..." + string.Format("Disabled"));
				pIE2kxBase.DisableAgent("LandetroAvSmtpAgent");
				Console.WriteLine("LandetroAvSmtpAgent" + "..." + string.Format("Disabled"));
				return SUCCESS;
			} catch (Exception ee) {
				Trace.WriteLine(string.Format("Error: DisableMSECAgents Exception: {0}", ee.ToString()), CATEGORY);
				return ERROR;
			}
		}
		private static int CheckMSECAgents() {
			bool agentEnabled = true;
			if (pIE2kxBase == null) { Trace.WriteLine("Error: Exchange helper not loaded", CATEGORY); return ERROR; }
			// Same short-circuit as CheckMEAgents: if the first agent is off, the second is never
			// queried.
			agentEnabled = pIE2kxBase.IsAgentEnabled("LandetroAvRoutingAgent");
			Console.WriteLine("LandetroAvRoutingAgent" + "..." + string.Format("{0}", agentEnabled));
			if (!agentEnabled) {
				return DISABLED;
			}
			agentEnabled = pIE2kxBase.IsAgentEnabled("LandetroAvSmtpAgent");
			Console.WriteLine("LandetroAvSmtpAgent" + "..." + string.Format("{0}", agentEnabled));
			if (!agentEnabled) {
				return DISABLED;
			}
			return SUCCESS;
		}
		#region EXCHANGE MANAGMENT
		/// <summary>
		/// Shared by every agent method and set only by ExchangeLoader.
		/// </summary>
		private static IE2kxBase pIE2kxBase = null;
		#endregion
		#region Exchange Setup
		private static Assembly AssemblyResolver(System.Object p, ResolveEventArgs args) {
			// Only requests whose name contains Microsoft.Exchange are handled; returning null for
			// others lets the runtime report its normal load failure.
			if (args.Name.Contains("Microsoft.Exchange")) {
				// The install path is read first from the v14 setup key and, when that is missing
				// or empty, from the generic setup key; if both are missing, the request is not
				// resolved.
				String exchangePath = (String)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\ExchangeServer\v14\Setup", "MsiInstallPath", "");
				if (exchangePath == null || exchangePath.CompareTo("") == 0) {
					exchangePath = (String)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Exchange\Setup", "MsiInstallPath", "");
					if (exchangePath == null || exchangePath.CompareTo("") == 0)
					{
						Trace.WriteLine("error: Exchange Path not found in Registry",CATEGORY);
						return null;
					}
				}
				Assembly asm = null;
				try {
					// The file name is the simple assembly name before the first comma, e.g.
					// "Microsoft.Exchange.Data.Transport, Version=..., Culture=neutral" becomes
					// bin\Microsoft.Exchange.Data.Transport.dll; any load error yields null.
					asm = Assembly.LoadFrom(Path.Combine(exchangePath + @"\bin\", args.Name.Split(',')[0] + ".dll"));
				} catch (Exception) {
					asm = null;
				}
				return asm;
			}
			return null;
		}
		private static int GetModexch() {
			//If modexch = 3 -> Exchange 2007, Microsoft.Exchange.Management.PowerShell.Admin shall be used
			//If modexch = 4 -> Exchange 2010, Microsoft.Exchange.Management.PowerShell.E2010 shall be used
			string ExchangePolicySubFolder = GetBaseRegistryKey() + @"\Config";
			Trace.WriteLine(string.Format("Reading modexch status from [{0}]", ExchangePolicySubFolder), CATEGORY);
			// The 32-bit registry view is opened explicitly, so on a 64-bit system the redirected
			// 32-bit part of HKLM is read regardless of the process bitness.
			RegistryKey hklm32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
			RegistryKey ExchangePolicySubFolderKey = hklm32.OpenSubKey(ExchangePolicySubFolder);
			// A missing key returns ERROR, i.e. -1, which ExchangeLoader treats like any value
			// other than 3 or 4.
			if (ExchangePolicySubFolderKey == null) { Trace.WriteLine("Error: Could not open 32-bit HKLM",CATEGORY); return ERROR; }
			// A missing value yields the default -1, with the same effect as a missing key.
			object modexch = ExchangePolicySubFolderKey.GetValue("modexch", -1);
			if (modexch == null) { Trace.WriteLine("Error: modexch value not found in registry",CATEGORY); return ERROR; }
			return (int)modexch;
		}
		#endregion
		#region Resources
		public static string GetBaseRegistryKey() {
			// The directory of the MECProc.exe module is used to find registrykey.ini next to the
			// executable.
			string path = Assembly.GetCallingAssembly().GetModule("MECProc.exe").FullyQualifiedName;
			path = Path.GetDirectoryName(path);
			path = Path.Combine(path, "registrykey.ini");
			if (File.Exists(path) == false) { return @"Software\LANDETRO\MEComplete"; }
			StringBuilder xRslt = new StringBuilder(500);
			// A zero return, meaning no usekey value was copied from the registrykey section,
			// falls back to the same default as a missing file; the value is read into a
			// 500-character buffer.
			if (GetPrivateProfileString("registrykey", "usekey", "", xRslt, 500, path) == 0) return @"Software\LANDETRO\MEComplete";
			return xRslt.ToString();
		}
		#endregion
	}
}

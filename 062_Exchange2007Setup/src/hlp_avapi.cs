using System;
using System.Collections.Specialized;
using System.Diagnostics;

using MEC.ConfigurationServices;

namespace e2k7
{

    /// <summary>
    /// Shares several method names with hlp, but stores values as named entries in
    /// ConfigurationService rules rather than through the CS configuration object.
    /// </summary>
    public class hlp_avapi
    {
        /// <summary>
        /// Same trace category as hlp, so messages from both classes can be filtered together.
        /// </summary>
        private const string CATEGORY = "e2k7wizard";

        /// <summary>
        /// Replaces the LOCALDOMAIN list with the keys of sc. It empties the existing list, adds
        /// each key, sets the list back on the rule and writes the rule. Failures are traced and
        /// rethrown.
        /// </summary>
        public static void SetAcceptedDomain(StringDictionary sc)
        {
            try
            {
                ConfigurationService service = ConfigurationService.CreateInstance();
                IRule rule = service.Read("Rule://general/<General>");
                // The inner try makes sure rule.Close runs even when an edit or the write fails.
                try
                {
                IRuleValueList domains = rule.GetValueEx("LOCALDOMAIN");
                // Deleting index 0 until Count reaches zero clears a list of any length, because
                // each DeleteValue lowers Count; for example, three values take three passes.
                while (domains.Count > 0)
                {
                    domains.DeleteValue(0);
                }


                // Only keys are used; StringDictionary gives them back lower-cased and in hash
                // order.
                foreach (string s in sc.Keys)
                {
                    domains.AddValue("LOCALDOMAIN", s);
                }

                // The edited list is set back on the rule before Write, so the write includes the
                // replacement.
                rule.SetValueEx("LOCALDOMAIN", domains);
                service.Write(rule, false);
                }
                finally
                {
                    rule.Close();
                }
            }
            catch (System.Exception e)
            {
                Trace.WriteLine("error: SetAcceptedDomain exception: " + e, CATEGORY);
                throw;
            }
        }
        /// <summary>
        /// Fills the caller's dictionary instead of returning one. Add throws if a domain is
        /// already present; the catch traces that and swallows it, so sc keeps the entries added up
        /// to that point and no error reaches the caller.
        /// </summary>
        public static void GetAcceptedDomain(StringDictionary sc)
        {
            try
            {
                ConfigurationService service = ConfigurationService.CreateInstance();
                IRule rule = service.Read("Rule://general/<General>");
                IRuleValueList domains = rule.GetValueEx("LOCALDOMAIN");
                for (int i = 0; i < domains.Count; i++)
                {
                    sc.Add((string)domains.GetValue("LOCALDOMAIN", i), "");
                }
                rule.Close();
            }
            catch (System.Exception e)
            {
                Trace.WriteLine("error: SetAcceptedDomain exception: " + e, CATEGORY);
            }
        }

        /// <summary>
        /// Sets PICKUPDIRECTORYPATH on the general rule; any exception is traced and reported as
        /// false instead of thrown.
        /// </summary>
        public static bool SetSMTPPickupFolder(string pickupfolder)
        {
            bool bRetVal = false;
            try
            {
                ConfigurationService service = ConfigurationService.CreateInstance();
                IRule rule = service.Read("Rule://general/<General>");
                rule.SetValue("PICKUPDIRECTORYPATH", pickupfolder);
                service.Write(rule, false);
                rule.Close();
                bRetVal = true;
            }
            catch (System.Exception e)
            {
                Trace.WriteLine("error: SetSMTPPickupFolder exception: " + e, CATEGORY);
            }
            return bRetVal;

        }

        /// <summary>
        /// Same as SetSMTPPickupFolder but for REPLAYDIRECTORYPATH; the argument keeps the name
        /// pickupfolder.
        /// </summary>
        public static bool SetSMTPReplayFolder(string pickupfolder)
        {
            bool bRetVal = false;
            try
            {
                ConfigurationService service = ConfigurationService.CreateInstance();
                IRule rule = service.Read("Rule://general/<General>");
                rule.SetValue("REPLAYDIRECTORYPATH", pickupfolder);
                service.Write(rule, false);
                rule.Close();
                bRetVal = true;
            }
            catch (System.Exception e)
            {
                Trace.WriteLine("error: SetSMTPReplayFolder exception: " + e, CATEGORY);
            }
            return bRetVal;
        }

		/// <summary>
		/// Role flags are stored as booleans in the exchenv rule. This setter and the four below
		/// return true only after both Write and Close finish.
		/// </summary>
		public static bool SetIsMailboxServer(bool bVal)
		{
			bool bRetVal = false;
			try
			{
				ConfigurationService service = ConfigurationService.CreateInstance();
				IRule rule = service.Read("Rule://exchenv/exchenv");
				rule.SetValue("ISMAILBOXSERVER", bVal);
				service.Write(rule, false);
				rule.Close();
				bRetVal = true;
			}
			catch (System.Exception e)
			{
				Trace.WriteLine("error: SetIsMailboxServer exception: " + e, CATEGORY);
			}
			return bRetVal;
		}

		/// <summary>
		/// Same pattern as SetIsMailboxServer, for ISEDGESERVER.
		/// </summary>
		public static bool SetIsEdgeServer(bool bVal)
		{
			bool bRetVal = false;
			try
			{
				ConfigurationService service = ConfigurationService.CreateInstance();
				IRule rule = service.Read("Rule://exchenv/exchenv");
				rule.SetValue("ISEDGESERVER", bVal);
				service.Write(rule, false);
				rule.Close();
				bRetVal = true;
			}
			catch (System.Exception e)
			{
				Trace.WriteLine("error: SetIsEdgeServer exception: " + e, CATEGORY);
			}
			return bRetVal;
		}

		/// <summary>
		/// Same pattern, for ISHUBTRANSPORTSERVER.
		/// </summary>
		public static bool SetIsHubTransportServer(bool bVal)
		{
			bool bRetVal = false;
			try
			{
				ConfigurationService service = ConfigurationService.CreateInstance();
				IRule rule = service.Read("Rule://exchenv/exchenv");
				rule.SetValue("ISHUBTRANSPORTSERVER", bVal);
				service.Write(rule, false);
				rule.Close();
				bRetVal = true;
			}
			catch (System.Exception e)
			{
				Trace.WriteLine("error: SetIsHubTransportServer exception: " + e, CATEGORY);
			}
			return bRetVal;
		}

		/// <summary>
		/// Same pattern, for ISUNIFIEDMESSAGINGSERVER.
		/// </summary>
		public static bool SetIsUnifiedMessagingServer(bool bVal)
		{
			bool bRetVal = false;
			try
			{
				ConfigurationService service = ConfigurationService.CreateInstance();
				IRule rule = service.Read("Rule://exchenv/exchenv");
				rule.SetValue("ISUNIFIEDMESSAGINGSERVER", bVal);
				service.Write(rule, false);
				rule.Close();
				bRetVal = true;
			}
			catch (System.Exception e)
			{
				Trace.WriteLine("error: SetIsUnifiedMessagingServer exception: " + e, CATEGORY);
			}
			return bRetVal;
		}

		/// <summary>
		/// Same pattern, for ISCLIENTACCESSSERVER.
		/// </summary>
		public static bool SetIsClientAccessServer(bool bVal)
		{
			bool bRetVal = false;
			try
			{
				ConfigurationService service = ConfigurationService.CreateInstance();
				IRule rule = service.Read("Rule://exchenv/exchenv");
				rule.SetValue("ISCLIENTACCESSSERVER", bVal);
				service.Write(rule, false);
				rule.Close();
				bRetVal = true;
			}
			catch (System.Exception e)
			{
				Trace.WriteLine("error: SetIsClientAccessServer exception: " + e, CATEGORY);
			}
			return bRetVal;
		}


		/// <summary>
		/// MODEXCH is written as the given integer with no range check; failure is reported as
		/// false.
		/// </summary>
		public static bool SetExchangeServer(int Val)
		{

            bool bRetVal = false;

            try
            {
                ConfigurationService service = ConfigurationService.CreateInstance();
                IRule rule = service.Read("Rule://exchenv/exchenv");
                rule.SetValue("MODEXCH", Val);
                service.Write(rule, false);
                rule.Close();
                bRetVal = true;
                

            }
            catch (System.Exception e)
            {
              Trace.WriteLine("error: SetExchangeServer exception: " + e, CATEGORY);
            }

            return bRetVal;
        }

        /// <summary>
        /// Returns Environment.MachineName directly, without a configuration rule or DNS query.
        /// </summary>
        public static string GetHostDNSName()
        {
            return System.Environment.MachineName;
        }



        /// <summary>
        /// Creates or opens the VirusScan subkey under the MSExchangeIS service key and writes the
        /// scanner settings there. On upgrade the values come from WizardGlobalData and ReloadNow
        /// is 1; otherwise fixed defaults are written with ReloadNow 0. Returns true once every
        /// value is written.
        /// </summary>
        public static bool InstallVSAPI(E2007Install.GlobalData WizardGlobalData)
        {
            if (WizardGlobalData.upgrade)
            {
                // Opening with writable set to true is required for CreateSubKey and SetValue
                // below.
                using (Microsoft.Win32.RegistryKey isKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\MSExchangeIS", true))
                {
                    // The upgrade path returns false when the service key is absent. Exceptions in
                    // this branch are not caught here and reach the caller.
                    if (isKey == null)
                        return false;
                    using (Microsoft.Win32.RegistryKey subKey = isKey.CreateSubKey("VirusScan"))
                    {
                        // An empty value name sets the key's default value.
                        subKey.SetValue("", "LANDETRO AV scanner for Microsoft Exchange Information Store");
                        subKey.SetValue("BackgroundScanning", WizardGlobalData.vsapi_backgroundscanning);
                        subKey.SetValue("Enabled", WizardGlobalData.vsapi_enabled);
                        subKey.SetValue("EnableScanDeletion", WizardGlobalData.vsapi_enablescandeletion);
                        // Plain concatenation, so ProductPath must end with a path separator: for
                        // example, C:\P\ gives C:\P\vespa_x64.dll.
                        subKey.SetValue("Library", WizardGlobalData.ProductPath + "vespa_x64.dll");
                        subKey.SetValue("ProactiveScanning", WizardGlobalData.vsapi_proactivescanning);
                        subKey.SetValue("ScanningThreads", WizardGlobalData.vsapi_scanningthreads);
                        subKey.SetValue("Scanrtf", WizardGlobalData.vsapi_scanrtf);
                        subKey.SetValue("ScanTimeout", WizardGlobalData.vsapi_scantimeout);
                        subKey.SetValue("ReloadNow", 1);
                        return true;
                    }
                }
                

            }
            else
            {
                try
                {
                    // In this branch a missing service key leaves isKey null, so CreateSubKey
                    // throws and the catch returns false.
                    using (Microsoft.Win32.RegistryKey isKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\MSExchangeIS", true))
                    {
                        using (Microsoft.Win32.RegistryKey subKey = isKey.CreateSubKey("VirusScan"))
                        {
                            subKey.SetValue("", "LANDETRO AV scanner for Microsoft Exchange Information Store");
                            // Integer arguments are stored as REG_DWORD values.
                            subKey.SetValue("BackgroundScanning", 0);
                            subKey.SetValue("Enabled", 1);
                            subKey.SetValue("EnableScanDeletion", 1);
                            subKey.SetValue("Library", WizardGlobalData.ProductPath + "vespa_x64.dll");
                            subKey.SetValue("ProactiveScanning", 1);
                            subKey.SetValue("ReloadNow", 0);
                            subKey.SetValue("ScanningThreads", 3);
                            subKey.SetValue("Scanrtf", 1);
                            subKey.SetValue("ScanTimeout", 180);
                            return true;
                        }
                    }
                }
                catch (Exception E)
                {
                    Trace.WriteLine("error: InstallVSAPI exception: " + E.Message, CATEGORY);
                }
                return false;
            }
        }

        /// <summary>
        /// Deletes the VirusScan subkey and returns true. DeleteSubKey throws when the subkey is
        /// missing or has child keys; that failure, like a missing service key, is traced and
        /// returned as false.
        /// </summary>
        public static bool UninstallVSAPI()
        {
            try
            {
                using (Microsoft.Win32.RegistryKey isKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\MSExchangeIS", true))
                {
                    isKey.DeleteSubKey("VirusScan");
                    return true;
                }
            }
            catch (Exception E)
            {
                Trace.WriteLine("error: UninstallVSAPI exception: " + E.Message, CATEGORY);
            }
            return false;
        }




        /// <summary>
        /// Writes the proxy values into the autoupdate rule under fixed names, then persists and
        /// closes the rule; failures are traced and rethrown.
        /// </summary>
        public static void SetProxySettings(bool enabled, string address, int port, bool use_credentials, string username, string password, int type)
        {
          
                try
                {
                    ConfigurationService service = ConfigurationService.CreateInstance();
                    IRule rule = service.Read("Rule://autoupdate/<global>");
                    rule.SetValue("PROXYENABLED", enabled);
                    rule.SetValue("PROXYSERVER", address);
                    rule.SetValue("PROXYPORT", port);
                    rule.SetValue("PROXYAUTHENABLED", use_credentials);
                    rule.SetValue("PROXYUSER", username);
                    rule.SetValue("PROXYPW", password);
                    service.Write(rule, false);
                    rule.Close();
                    
                }
                catch (System.Exception e)
                {
                  Trace.WriteLine("error: SetProxySettings exception: " + e, CATEGORY);
                  throw;
            }

        }

        /// <summary>
        /// Reads the same names SetProxySettings writes into the ref parameters and returns true.
        /// Each value is cast to its expected type, so a stored value of another type throws
        /// InvalidCastException and the method returns false. In that case, parameters assigned
        /// before the failure are already changed and the rest keep the caller's values.
        /// </summary>
        public static bool GetProxySettings(ref bool enabled, ref string address, ref int port, ref bool use_credentials, ref string username, ref string password, ref int type)
        {

            try
            {
                ConfigurationService service = ConfigurationService.CreateInstance();
                IRule rule = service.Read("Rule://autoupdate/<global>");
                enabled = (bool)rule.GetValue("PROXYENABLED");
                address = (string)rule.GetValue("PROXYSERVER");
                port = (int)rule.GetValue("PROXYPORT");
                use_credentials = (bool)rule.GetValue("PROXYAUTHENABLED");
                username = (string)rule.GetValue("PROXYUSER");
                password = (string)rule.GetValue("PROXYPW");
                rule.Close();

                return true;
            }
            catch (System.Exception e)
            {
                Trace.WriteLine("error: GetProxySettings exception: " + e, CATEGORY);
                return false;
            }
        }
      
    }
}

/*
 * Wraps reads and writes of product settings in static methods for a setup wizard, and declares
 * entry points in two native helper libraries. Most methods in hlp create a fresh configuration
 * object through CS.Configuration.CreateInstance and make one get or set call on it. Setters then
 * call WriteRefresh at once, so no state is held between calls and no call order is needed. Errors
 * are traced under one category and then handled three ways: void methods and scalar getters
 * rethrow, bool setters return false, and the two dictionary getters return an empty dictionary.
 * ResolvePerimeterIPs is the only method that calls native code: it sends a comma-joined domain
 * list to PerimRes and splits the comma-separated reply.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Collections.Specialized;
using System.Collections;

using CS=SelraNix.ML.MECS;

namespace e2k7
{
        /// <summary>
        /// Holds only static members and no instance state; every configuration call builds its own
        /// object, so calls do not share anything through this class.
        /// </summary>
        public class hlp
        {

                /// <summary>
                /// One trace category shared by every log line in the class, so all wizard messages
                /// can be filtered together.
                /// </summary>
                private const string CATEGORY = "e2k7wizard";

                /// <summary>
                /// Only the keys of sc are used and the values are ignored. StringDictionary stores
                /// keys in lower case and enumerates them in hash order, so domains are passed
                /// lower-cased and not in insertion order. An empty dictionary passes an empty
                /// list. Failures are traced and rethrown.
                /// </summary>
                public static void SetAcceptedDomain(System.Collections.Specialized.StringDictionary sc)
                {

                        try
                        {
                                System.Collections.ArrayList al = new ArrayList();

                                foreach (string s in sc.Keys)
                                {
                                        al.Add(s);
                                }

                                // SetLocalDomains takes an ArrayList, which is why the keys were
                                // copied above; WriteRefresh follows so this call persists the
                                // list by itself.
                                CS.IConfiguration cfg = CS.Configuration.CreateInstance();
                                cfg.SetLocalDomains(al);
                                cfg.WriteRefresh();

                        }
                        catch (System.Exception e)
                        {
                                System.Diagnostics.Trace.WriteLine("error: SetAcceptedDomain exception: " + e, CATEGORY);
                                throw;
                        }
                }
                /// <summary>
                /// Turns the configured local domains into dictionary keys with empty values, the
                /// same shape SetAcceptedDomain takes, so the two can round-trip. A non-string
                /// element fails the cast, and that failure or any other is traced and turned into
                /// an empty dictionary, so callers cannot tell an error from an empty list.
                /// </summary>
                public static StringDictionary GetAcceptedDomain()
                {
                        StringDictionary sd;
                        try
                        {
                                sd = new StringDictionary();
                                CS.IConfiguration cfg = CS.Configuration.CreateInstance();
                                System.Collections.ArrayList al = cfg.GetLocalDomains();
                                foreach (object o in al)
                                {
                                        // Uses indexer assignment rather than Add, so a domain
                                        // listed twice becomes a single key instead of throwing.
                                        sd[(string)o] = "";
                                }
                        }
                        catch (System.Exception e)
                        {
                                System.Diagnostics.Trace.WriteLine("error: SetAcceptedDomain exception: " + e, CATEGORY);
                                // Drops any keys added before the failure, so the result is all or
                                // nothing.
                                sd = new StringDictionary();
                        }
                        return sd;
                }

                /// <summary>
                /// Asks native code which addresses serve the given domains and appends them to
                /// iplist. iplist must be non-null; it is only added to and never cleared. Both out
                /// flags are set from the native call when that call runs.
                /// </summary>
                public static void ResolvePerimeterIPs(StringDictionary sc, ref System.Collections.ArrayList iplist, out bool bLocalHostIsPerimeter, out bool bMultiplePerimeterServers)
        {
            System.Diagnostics.Trace.WriteLine("ResolvePerimeterIPs()", CATEGORY);

            // These defaults are what the caller gets when sc is empty and the native call is
            // skipped.
            bLocalHostIsPerimeter = true; //assume we are a perimeter server
            bMultiplePerimeterServers = false;

            // With no domains there is nothing to resolve, so iplist is left untouched and the
            // defaults above are returned.
            if (sc.Count == 0)
            {
                return;
            }

            System.Collections.ArrayList al = new ArrayList();

            foreach (string s in sc.Keys)
            {
                al.Add(s);
            }
            // Joins the keys with commas: for example, keys a.test and b.test give
            // "a.test,b.test". The order follows the dictionary's enumeration order.
            string domains = (string)al[0];
            for (int i = 1; i < al.Count; i++)
            {
                domains += ",";
                domains += (string)al[i];
            }

            IntPtr buffer = IntPtr.Zero;
            int iCount;
            string szips;
            int retVal;

            System.Diagnostics.Trace.WriteLine("ResolvePerimeterIPs: checking domains: " + domains, CATEGORY);
            // After the call, the two flags hold whatever the native code wrote, whatever retVal
            // is. buffer carries a BSTR to read only in the success case below.
            retVal = PerimRes.GetMXRecordsList(domains, out iCount, ref buffer, out bLocalHostIsPerimeter, out bMultiplePerimeterServers);

            // A nonzero retVal or a zero count leaves iplist unchanged; native failure raises no
            // exception here.
            if (retVal == 0 && iCount > 0)
            {
                // The BSTR is copied into a managed string before FreeBSTR; freeing it first would
                // leave PtrToStringBSTR reading released memory.
                szips = Marshal.PtrToStringBSTR(buffer);
                System.Diagnostics.Trace.WriteLine("ResolvePerimeterIPs: Perimeter IP list: " + szips, CATEGORY);
                Marshal.FreeBSTR(buffer);
                char[] splitter = { ',' };
                // Each piece is added as it is, without trimming. For example, "x,y" adds x and y,
                // and a trailing comma would add an empty string.
                string[] splitips = szips.Split(splitter);
                foreach (string s in splitips)
                {
                    iplist.Add(s);
                }
            }

            return;
        }

        /// <summary>
        /// Writes the keys of iplist as the perimeter address list; the values are ignored and the
        /// keys arrive lower-cased. Failures are traced and rethrown.
        /// </summary>
        public static void SetPerimeterIPs(StringDictionary iplist)
        {
            System.Diagnostics.Trace.WriteLine("SetPerimeterIPs()", CATEGORY);

            try
            {
                CS.IConfiguration cfg = CS.Configuration.CreateInstance();
                System.Collections.ArrayList al = new ArrayList();

                foreach (string s in iplist.Keys)
                {
                    al.Add(s);
                }

                cfg.SetPerimeterIPsList(al);
                cfg.WriteRefresh();
            }

            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine("error: SetPerimeterIPs exception: " + e, CATEGORY);
                throw;
            }
        }
        /// <summary>
        /// Reads the perimeter address list into keys with empty values. Unlike GetAcceptedDomain
        /// it uses Add, so a repeated address (compared case-insensitively) throws
        /// ArgumentException. The catch turns that, like any other failure, into an empty
        /// dictionary.
        /// </summary>
        public static StringDictionary GetPerimeterIPsList()
        {
            System.Diagnostics.Trace.WriteLine("GetPerimeterIPsList()", CATEGORY);
            
                StringDictionary sd;
                try
                {
                    CS.IConfiguration cfg = CS.Configuration.CreateInstance();
                    sd = new StringDictionary();
                    ArrayList al = cfg.GetPerimeterIPsList();
                    foreach (object o in al)
                    {
                        sd.Add((string)o, "");
                    }
                }
                catch (System.Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("error: GetPerimeterIPsList exception: " + e, CATEGORY);
                    sd = new StringDictionary();
                }
                return sd;
            }
        
        /// <summary>
        /// Passes val straight through with no range check; what the number means is up to the
        /// configuration object. Rethrows on failure.
        /// </summary>
        public static void SetEDTNotperimetersmtp(int val)
        {
                System.Diagnostics.Trace.WriteLine("SetEDTNotperimetersmtp()", CATEGORY);
                try
                {
                        CS.IConfiguration cfg = CS.Configuration.CreateInstance();
                        cfg.SetEDTNotperimetersmtp(val);
                        cfg.WriteRefresh();
                }

                catch (System.Exception e)
                {
                        System.Diagnostics.Trace.WriteLine("error: SetEDTNotperimetersmtp exception: " + e, CATEGORY);
                        throw;

                }
        }

        /// <summary>
        /// Returns true only when both the set and WriteRefresh complete; any exception is traced
        /// and reported as false rather than thrown.
        /// </summary>
        public static bool SetSMTPPickupFolder(string pickupfolder)
        {
                bool bRetVal = false;
                try
                {
                        CS.IConfiguration cfg = CS.Configuration.CreateInstance();
                        cfg.SetSMTPPickupFolder(pickupfolder);
                        cfg.WriteRefresh();
                        bRetVal = true;
                }
                catch (System.Exception e)
                {
                        System.Diagnostics.Trace.WriteLine("error: SetSMTPPickupFolder exception: " + e, CATEGORY);
                }
                return bRetVal;
        }

        /// <summary>
        /// Same pattern as SetSMTPPickupFolder, but the value goes to SetSMTPReplayFolder; the
        /// parameter keeps the name pickupfolder.
        /// </summary>
        public static bool SetSMTPReplayFolder(string pickupfolder)
        {
                bool bRetVal = false;
                try
                {
                        CS.IConfiguration cfg = CS.Configuration.CreateInstance();
                        cfg.SetSMTPReplayFolder(pickupfolder);
                        cfg.WriteRefresh();
                        bRetVal = true;
                }
                catch (System.Exception e)
                {
                        System.Diagnostics.Trace.WriteLine("error: SetSMTPReplayFolder exception: " + e, CATEGORY);
                }
                return bRetVal;
		}

		/// <summary>
		/// This setter and the four role setters below share one pattern: set one boolean, call
		/// WriteRefresh, return true, or trace any exception and return false.
		/// </summary>
		public static bool SetIsMailboxServer(bool bVal)
		{
			bool bRetVal = false;
			try
			{
				CS.IConfiguration cfg = CS.Configuration.CreateInstance();
				cfg.SetIsMailboxServer(bVal);
				cfg.WriteRefresh();
				bRetVal = true;
			}
			catch (System.Exception e)
			{
				System.Diagnostics.Trace.WriteLine("error: SetIsMailboxServer exception: " + e, CATEGORY);
			}
			return bRetVal;
		}

		/// <summary>
		/// Same pattern as SetIsMailboxServer, applied through SetIsEdgeServer.
		/// </summary>
		public static bool SetIsEdgeServer(bool bVal)
		{
			bool bRetVal = false;
			try
			{
				CS.IConfiguration cfg = CS.Configuration.CreateInstance();
				cfg.SetIsEdgeServer(bVal);
				cfg.WriteRefresh();
				bRetVal = true;
			}
			catch (System.Exception e)
			{
				System.Diagnostics.Trace.WriteLine("error: SetIsEdgeServer exception: " + e, CATEGORY);
			}
			return bRetVal;
		}

		/// <summary>
		/// Same pattern, applied through SetIsHubTransportServer.
		/// </summary>
		public static bool SetIsHubTransportServer(bool bVal)
		{
			bool bRetVal = false;
			try
			{
				CS.IConfiguration cfg = CS.Configuration.CreateInstance();
				cfg.SetIsHubTransportServer(bVal);
				cfg.WriteRefresh();
				bRetVal = true;
			}
			catch (System.Exception e)
			{
				System.Diagnostics.Trace.WriteLine("error: SetIsHubTransportServer exception: " + e, CATEGORY);
			}
			return bRetVal;
		}

		/// <summary>
		/// Same pattern, applied through SetIsUnifiedMessagingServer.
		/// </summary>
		public static bool SetIsUnifiedMessagingServer(bool bVal)
		{
			bool bRetVal = false;
			try
			{
				CS.IConfiguration cfg = CS.Configuration.CreateInstance();
				cfg.SetIsUnifiedMessagingServer(bVal);
				cfg.WriteRefresh();
				bRetVal = true;
			}
			catch (System.Exception e)
			{
				System.Diagnostics.Trace.WriteLine("error: SetIsUnifiedMessagingServer exception: " + e, CATEGORY);
			}
			return bRetVal;
		}

		/// <summary>
		/// Same pattern, applied through SetIsClientAccessServer.
		/// </summary>
		public static bool SetIsClientAccessServer(bool bVal)
		{
			bool bRetVal = false;
			try
			{
				CS.IConfiguration cfg = CS.Configuration.CreateInstance();
				cfg.SetIsClientAccessServer(bVal);
				cfg.WriteRefresh();
				bRetVal = true;
			}
			catch (System.Exception e)
			{
				System.Diagnostics.Trace.WriteLine("error: SetIsClientAccessServer exception: " + e, CATEGORY);
			}
			return bRetVal;
		}

        /// <summary>
        /// Passes Val to SetModExch without validation, and reports failure as false instead of
        /// throwing.
        /// </summary>
        public static bool SetExchangeServer(int Val)
        {

            bool bRetVal = false;

                try
                {
                        CS.IConfiguration cfg = CS.Configuration.CreateInstance();
                        cfg.SetModExch(Val);
                        cfg.WriteRefresh();
                        bRetVal = true;

                }
                catch (System.Exception e)
                {
                        System.Diagnostics.Trace.WriteLine("error: SetExchangeServer exception: " + e, CATEGORY);
                }

                return bRetVal;
        }

        /// <summary>
        /// Returns Environment.MachineName directly; no configuration object and no DNS query are
        /// involved.
        /// </summary>
        public static string GetHostDNSName()
        {
                return System.Environment.MachineName;
        }
        /// <summary>
        /// Returns the flag stored under id. On failure the error is traced and rethrown, so the
        /// caller never gets a fallback value.
        /// </summary>
        public static int GetActionFlag(string id)
        {
                try
                {
                        CS.IConfiguration cfg = CS.Configuration.CreateInstance();
                        return cfg.GetActionFlag(id);
                }
                catch (System.Exception e)
                {
                        System.Diagnostics.Trace.WriteLine("error: GetActionFlag exception: " + e, CATEGORY);
                        throw;
                }

        }
        /// <summary>
        /// Stores val under id and persists it at once with WriteRefresh; rethrows on failure.
        /// </summary>
        public static void SetActionFlag(string id, int val)
        {
                try
                {
                        CS.IConfiguration cfg = CS.Configuration.CreateInstance();
                        cfg.SetActionFlag(id, val);
                        cfg.WriteRefresh();
                }
                catch (System.Exception e)
                {
                        System.Diagnostics.Trace.WriteLine("error: SetActionFlag exception: " + e, CATEGORY);
                        throw;
                }

        }
        /// <summary>
        /// Both out values come straight from the configuration object; if it throws, the exception
        /// is rethrown and the caller gets no values.
        /// </summary>
        public static void GetMoveToExchangeUsernamePassword(out string user, out string password)
        {
                try
                {
                        CS.IConfiguration cfg = CS.Configuration.CreateInstance();
                        cfg.GetMoveToExchangeUsernamePassword(out user, out password);
                }
                catch (System.Exception e)
                {
                        System.Diagnostics.Trace.WriteLine("error: GetMoveToExchangeUsernamePassword exception: " + e, CATEGORY);
                        throw;
                }

        }
        /// <summary>
        /// Saves both strings in one call, so the following WriteRefresh persists them together.
        /// </summary>
        public static void SetMoveToExchangeUsernamePassword(string user, string password)
        {
                try
                {
                        CS.IConfiguration cfg = CS.Configuration.CreateInstance();
                        cfg.SetMoveToExchangeUsernamePassword(user, password);
                        cfg.WriteRefresh();
                }
                catch (System.Exception e)
                {
                        System.Diagnostics.Trace.WriteLine("error: SetMoveToExchangeUsernamePassword exception: " + e, CATEGORY);
                        throw;
                }

        }
        /// <summary>
        /// Packs the two arguments into a CS.DNS_Server before handing it over. server is copied
        /// even when use_default is true, so the callee decides which one applies.
        /// </summary>
        public static void SetDNSServer(bool use_default, string server)
        {
                try
                {
                        CS.IConfiguration cfg = CS.Configuration.CreateInstance();
                        CS.DNS_Server dsn = new CS.DNS_Server();
                        dsn.Use_Default = use_default;
                        dsn.Name = server;
                        cfg.SetDNSServer(dsn);
                        cfg.WriteRefresh();
                }
                catch (System.Exception e)
                {
                        System.Diagnostics.Trace.WriteLine("error: SetDNSServer exception: " + e, CATEGORY);
                        throw;
                }

        }

        /// <summary>
        /// Copies all seven arguments one to one into a CS.Proxy_Settings, then stores and persists
        /// it; none of the arguments is checked here.
        /// </summary>
        public static void SetProxySettings(bool enabled, string address, int port, bool use_credentials, string username, string password, int type)
        {

                try
                {
                        CS.IConfiguration cfg = CS.Configuration.CreateInstance();
                        CS.Proxy_Settings proxy = new CS.Proxy_Settings();
                        proxy.Enabled = enabled;
                        proxy.Address = address;
                        proxy.Port = port;
                        proxy.Use_Credentials = use_credentials;
                        proxy.Username = username;
                        proxy.Password = password;
                        proxy.Type = type;
                        cfg.SetProxySettings(proxy);
                        cfg.WriteRefresh();

                }
                catch (System.Exception e)
                {
                        System.Diagnostics.Trace.WriteLine("error: SetProxySettings exception: " + e, CATEGORY);
                        throw;
                }
        }

        /// <summary>
        /// Stores val for the entry named id and persists it; rethrows on failure.
        /// </summary>
        public static void SetMoveToFolder(string id, string val)
        {

                try
                {
                        CS.IConfiguration cfg = CS.Configuration.CreateInstance();
                        cfg.SetMoveToFolder(id, val);
                        cfg.WriteRefresh();

                }
                catch (System.Exception e)
                {
                        System.Diagnostics.Trace.WriteLine("error: SetMoveToFolder exception: " + e, CATEGORY);
                        throw;
                }
        }

        /// <summary>
        /// Same shape as SetMoveToFolder, applied through SetForwardToEmail.
        /// </summary>
        public static void SetForwardToEmail(string id, string val)
        {
                try
                {
                        CS.IConfiguration cfg = CS.Configuration.CreateInstance();
                        cfg.SetForwardToEmail(id, val);
                        cfg.WriteRefresh();

                }
                catch (System.Exception e)
                {
                        System.Diagnostics.Trace.WriteLine("error: SetForwardToEmail exception: " + e, CATEGORY);
                        throw;
                }


        }
        /// <summary>
        /// Stores the flag and persists it; rethrows on failure.
        /// </summary>
        public static void SetIsUserQuarEnabled(bool val)
        {
                try
                {
                        CS.IConfiguration cfg = CS.Configuration.CreateInstance();
                        cfg.SetIsUserQuarEnabled(val);
                        cfg.WriteRefresh();

                }
                catch (System.Exception e)
                {
                        System.Diagnostics.Trace.WriteLine("error: SetIsUserQuarEnabled exception: " + e, CATEGORY);
                        throw;
                }
        }
        /// <summary>
        /// val is passed on without a range check; rethrows on failure.
        /// </summary>
        public static void SetMAXPerimeters(int val)
        {

                try
                {
                        CS.IConfiguration cfg = CS.Configuration.CreateInstance();
                        cfg.SetMAXPerimeters(val);
                        cfg.WriteRefresh();

                }
                catch (System.Exception e)
                {
                        System.Diagnostics.Trace.WriteLine("error: SetMAXPerimeters exception: " + e, CATEGORY);
                        throw;
                }
        }

        /// <summary>
        /// Stores the site id and persists it; rethrows on failure.
        /// </summary>
        public static void SetQuarSiteId(int iSiteId)
        {
                try
                {
                        CS.IConfiguration cfg = CS.Configuration.CreateInstance();
                        cfg.SetQuarSiteId(iSiteId);
                        cfg.WriteRefresh();

                }
                catch (System.Exception e)
                {
                        System.Diagnostics.Trace.WriteLine("error: SetQuarSiteId exception: " + e, CATEGORY);
                        throw;
                }
        }


        /// <summary>
        /// Sets the URL for the given site id in one call, then persists it; rethrows on failure.
        /// </summary>
        public static void SetQuarURL(int iSiteId, string url)
        {
                try
                {
                        CS.IConfiguration cfg = CS.Configuration.CreateInstance();
                        cfg.SetQuarURL(iSiteId, url);
                        cfg.WriteRefresh();

                }
                catch (System.Exception e)
                {
                        System.Diagnostics.Trace.WriteLine("error: SetQuarURL exception: " + e, CATEGORY);
                        throw;
                }
        }


        /// <summary>
        /// This getter and the two below trace and rethrow rather than return a default value.
        /// </summary>
        public static int GetQuarSiteId()
        {
                try
                {
                        CS.IConfiguration cfg = CS.Configuration.CreateInstance();
                        return cfg.GetQuarSiteId();

                }
                catch (System.Exception e)
                {
                        System.Diagnostics.Trace.WriteLine("error: GetQuarSiteId exception: " + e, CATEGORY);
                        throw;
                }
        }

        public static string GetQuarVirtualDirName()
        {
                try
                {
                        CS.IConfiguration cfg = CS.Configuration.CreateInstance();
                        return cfg.GetQuarVirtualDirName();

                }
                catch (System.Exception e)
                {
                        System.Diagnostics.Trace.WriteLine("error: GetQuarVirtualDirName exception: " + e, CATEGORY);
                        throw;
                }
        }

        public static string GetQuarantineURL()
        {
                try
                {
                        CS.IConfiguration cfg = CS.Configuration.CreateInstance();
                        return cfg.GetQuarantineURL();

                }
                catch (System.Exception e)
                {
                        System.Diagnostics.Trace.WriteLine("error: GetQuarantineURL exception: " + e, CATEGORY);
                        throw;
                }
        }

    }

    /// <summary>
    /// Declares the native resolver used by ResolvePerimeterIPs. With default marshaling the domain
    /// string is sent as ANSI, each bool is a 4-byte Win32 BOOL, and bstrIPAddresses receives a
    /// BSTR pointer that the caller frees with Marshal.FreeBSTR.
    /// </summary>
    class PerimRes {
        [DllImport("PerimRes_x64.dll")]
        public static extern int GetMXRecordsList(string lpszDomainList, out int piCount, ref IntPtr bstrIPAddresses, out bool bLocalHostIsPerimeter, out bool bMultiplePerimeterServers );
    }

    /// <summary>
    /// Declares entry points in a native library, each taking no arguments. Boolean results are
    /// marshaled from a 4-byte BOOL by default; the first returns a 32-bit integer whose values are
    /// set by the library.
    /// </summary>
    public class xs2knfo
    {
        [DllImport("xs2knfo_x64.dll")]
	public static extern Int32 xs2knfo_setuphlp_ise2k7orlater();

        [DllImport("xs2knfo_x64.dll")]
        public static extern Boolean xs2knfo_setuphlp_ise2k7_mailboxserver();

	[DllImport("xs2knfo_x64.dll")]
	public static extern Boolean xs2knfo_setuphlp_ise2k7_hubtransportserver();

	[DllImport("xs2knfo_x64.dll")]
	public static extern Boolean xs2knfo_setuphlp_ise2k7_edgeserver();

	[DllImport("xs2knfo_x64.dll")]
	public static extern Boolean xs2knfo_setuphlp_unifiedmessagingserver();

	[DllImport("xs2knfo_x64.dll")]
	public static extern Boolean xs2knfo_setuphlp_clientaccessserver();
    }
}

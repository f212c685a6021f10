/*
 * Collects the settings one patch-check pass needs and holds the patch list that Downloader.Check
 * fills and Notification reads. ReadConfig first takes the product folder and id from the
 * application settings. It then reads a registry root from an INI file in that folder, opens the
 * rule database under that root for the sales address and short product name, and reads the build
 * number from the same root. Last come the configuration rules for the manager address,
 * patch-check switch, interval and proxy. Failures in the database and proxy steps are traced and
 * swallowed, leaving defaults.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Diagnostics;
using System.Configuration;
using System.Text;

using MEC.ConfigurationServices;
using FenvoDex;
using static LANDETRO.Common.PrivateProfile;

namespace MEC.PatchService
{
	/// <summary>
	/// PatchSvcPlg.Update builds a new instance for each pass, so the settings and patch list never
	/// carry over between passes.
	/// </summary>
	internal class Context
	{
		private const string CATEGORY = "PatchSvc";

		/// <summary>
		/// ReadConfig reads rules through this, so it must be non-null before ReadConfig is called.
		/// </summary>
		private ConfigurationService m_cs;
		private System.Threading.ManualResetEvent m_StopEvent;

		/// <summary>
		/// get_product_id overwrites this; if the ProductPatchSysId setting is absent, AppSettings
		/// yields null and replaces the "0".
		/// </summary>
		private string m_productid = "0";

		private bool m_proxyEnabled;
		private string m_proxyServer = "";
		private uint m_proxyPort;
		private bool m_proxyAuth;
		private string m_proxyUser = "";
		private string m_proxyPass = "";

		private string m_administrator;
		private string m_salesemail;

		private string m_productnameshort;
		private string m_registryroot;
		private string m_applicationpath;

		private bool m_patchcheckenabled;
		private int  m_interval;
		
		private ArrayList m_patchlist = new ArrayList();

		// buildnumber
		private uint m_buildnumber = 20050101;

		

		public Context(System.Threading.ManualResetEvent StopEvent, ConfigurationService cs)
		{
			Trace.WriteLine("registering CS instance", CATEGORY);

			this.m_StopEvent = StopEvent;
	
			try
			{
				this.m_cs = cs;
				Trace.WriteLine("CS instance created", CATEGORY);
			}
			catch (Exception exc)
			{
				Trace.WriteLine("exception: " + exc.ToString(), CATEGORY);
			}
		}

		/// <summary>
		/// The order matters: the product folder must be known before ReadRegRdb builds the INI
		/// path, and ReadRegRdb must set the registry root before read_buildnumber opens it.
		/// Exceptions from the first two rule reads are not caught and reach the caller.
		/// </summary>
		public void ReadConfig()
		{
			get_application_directory();
			get_product_id();
			ReadRegRdb();
			read_buildnumber();

			IRule rule;
			rule = m_cs.Read("Rule://general/<General>");
			m_administrator = (string)rule.GetValue("MANAGEREMAIL");
			rule.Close();


			rule = m_cs.Read("Rule://patchcheck/<patchcheck>");
			m_patchcheckenabled = (bool)rule.GetValue("ENABLERULE");
			// Hours between checks, since is_time_for_update compares this with TotalHours. With
			// 24 and a last update 25 hours ago a check runs; at exactly 24 hours it does not.
			m_interval = (int)rule.GetValue("INTERVAL");
			rule.Close();


			// A failure here is traced and swallowed, and fields set before it keep their values.
			// A bad PROXYPORT leaves the proxy enabled with port 0, and rule.Close is skipped.
			try
			{
				rule = m_cs.Read("Rule://autoupdate/<global>");

				this.m_proxyEnabled = (bool)rule.GetValue("PROXYENABLED");
				if (m_proxyEnabled == true)
				{
					Trace.WriteLine("Proxy is enabled", CATEGORY);
					this.m_proxyServer = (string)rule.GetValue("PROXYSERVER");
					this.m_proxyPort = Convert.ToUInt32(rule.GetValue("PROXYPORT"));
					Trace.WriteLine("Proxy Server = [" + this.m_proxyServer + "]", CATEGORY);
					Trace.WriteLine("Proxy Port = [" + this.m_proxyPort + "]", CATEGORY);

					this.m_proxyAuth = (bool)rule.GetValue("PROXYAUTHENABLED");
					if(m_proxyAuth)
					{
						Trace.WriteLine("Proxy Authentication is enabled", CATEGORY);
						this.m_proxyUser = (string)rule.GetValue("PROXYUSER");
						this.m_proxyPass = (string)rule.GetValue("PROXYPW");
						Trace.WriteLine("Encrypted Proxy User = [" + m_proxyUser + "]", CATEGORY);
						Trace.WriteLine("Encrypted Proxy Pass = [***]", CATEGORY);

						// Decryption runs after the traces, so the log shows only the encrypted
						// user name.
						this.m_proxyUser = Decrypt(this.m_proxyUser);
						this.m_proxyPass = Decrypt(this.m_proxyPass);
					}
					else
						Trace.WriteLine("Proxy Authentication is not enabled", CATEGORY);
				}
				else
					Trace.WriteLine("Proxy is not enabled", CATEGORY);

				rule.Close();
			}
			catch (Exception exc)
			{
				Trace.WriteLine("Error Message = " + exc.Message, CATEGORY);
				Trace.WriteLine("Stack Trace   = " + exc.StackTrace, CATEGORY);
				Trace.WriteLine("Source        = " + exc.Source, CATEGORY);
			}
		}

		/// <summary>Reads only what the patch list needs: product folder, id and build (no rules).</summary>
		public void ReadProduct()
		{
			// Runs the same four steps in the same order as ReadConfig but reads no rules, so the
			// proxy stays off, the interval stays 0 and the administrator stays null.
			get_application_directory();
			get_product_id();
			ReadRegRdb();
			read_buildnumber();
		}

		public bool ProxyEnabled
		{
			get { return this.m_proxyEnabled; }
		}

		public string ProxyServer
		{
			get { return this.m_proxyServer; }
		}

		public uint ProxyPort
		{
			get { return this.m_proxyPort; }
		}

		public bool ProxyAuth
		{
			get { return this.m_proxyAuth; }
		}

		public string ProxyUser
		{
			get
			{
				return this.m_proxyUser;
			}
		}

		public string ProxyPass
		{
			get { return this.m_proxyPass; }
		}

		/// <summary>
		/// Decrypts with a fixed key held in the class, and ReadConfig keeps the result in place of
		/// the encrypted text.
		/// </summary>
		private string Decrypt(string strValue)
		{
			return LANDETROCrypto.SimpleDecrypt("PROXY_KEY_PLACEHOLDER", strValue);

		}

		public string ProductID
		{
			get { return m_productid; }
		}

		public System.Threading.ManualResetEvent StopEvent
		{
			get { return m_StopEvent; }
		}
		
		/// <summary>
		/// When the key or the Build value is absent, the build number becomes 0, which replaces
		/// the field's initial value.
		/// </summary>
		private void read_buildnumber()
		{
			uint buildnumber = 0;
			Microsoft.Win32.RegistryKey objhklm = Microsoft.Win32.Registry.LocalMachine;
			
			Microsoft.Win32.RegistryKey objregkey = objhklm.OpenSubKey(this.m_registryroot);
			
			if (objregkey != null)
			{
				object build = objregkey.GetValue("Build");
				if (build != null)
					buildnumber = (uint) (int) build;
				objregkey.Close();
			}
			Trace.WriteLine("build number: " + buildnumber, CATEGORY);

			this.m_buildnumber = buildnumber;
		}

		public string Administrator
		{
			get { return m_administrator; }
		}

		public string SalesEmail
		{
			get { return m_salesemail; }
		}

		public string ProductNameShort
		{
			get { return m_productnameshort; }
		}

		public string RegistryRoot
		{
			get { return m_registryroot; }
		}

		public string ApplicationPath
		{
			get { return m_applicationpath; }
		}

		public bool PatchCheckEnabled
		{
			get { return m_patchcheckenabled; }
		}

		public int Interval
		{
			get { return m_interval; }
		}

		public ArrayList PatchList
		{
			get { return this.m_patchlist; }
		}

		public uint BuildNumber
		{
			get { return m_buildnumber; }
		}

		private void ReadRegRdb()
		{
			// Set before the try so that a failed database read still leaves a sales address.
			m_salesemail = "sales@vendor.example";
			REGRDBLib.REGDB regDb = null;

			try
			{
				StringBuilder readbuffer = new StringBuilder( 1000, 1000 ); // need a StringBuilder to store data
				// Reads usekey from section registrykey, with an empty default. If ProductPath was
				// missing, the null concatenates to just "\registrykey.ini".
				GetPrivateProfileString("registrykey", "usekey", "", readbuffer, 1000, m_applicationpath + "\\registrykey.ini");
				m_registryroot = readbuffer.ToString();

				Trace.WriteLine("registry root: " + m_registryroot, CATEGORY);	

				regDb = new REGRDBLib.REGDBClass();
			
				string configParam = "REGROOT=";
				configParam += readbuffer;
			
				((REGRDBLib.IGFIDB)regDb).Open(1, configParam);
				
				REGRDBLib.IGFIRULEDB landetroRuleDb = (REGRDBLib.IGFIRULEDB)regDb;

				REGRDBLib.IGFIRULE landetroRule = landetroRuleDb.Read("Rule://WEBSITES/SALES");

				m_salesemail = (string)landetroRule.GetValue("EMAIL");

				Trace.WriteLine("Sales Email: " + m_salesemail, CATEGORY);
				
				landetroRule = landetroRuleDb.Read("Rule://PRODUCTNAME/<default>");
				m_productnameshort = (string)landetroRule.GetValue("SHORT");
				Trace.WriteLine("Product name short: " + m_productnameshort, CATEGORY);
			}
			catch (Exception exc)
			{
				Trace.WriteLine("exception: " + exc.ToString(), CATEGORY);
			}
			finally
			{
				// Releases the database COM object even when a read failed.
				if (regDb != null && Marshal.IsComObject(regDb))
					Marshal.ReleaseComObject(regDb);
			}
		}

		private void get_application_directory()
		{
			m_applicationpath = ConfigurationManager.AppSettings["ProductPath"];
			Trace.WriteLine("application path: " + m_applicationpath, CATEGORY);			
		}

		private void get_product_id()
		{
			this.m_productid = ConfigurationManager.AppSettings["ProductPatchSysId"];
			Trace.WriteLine("product id: " + this.m_productid, CATEGORY);
		}

	}
}

/*
 * Runs a setup wizard. Main hooks assembly resolution, loads the remoting configuration and asks
 * GetModexch for a mode number. For modes 3 and above it then probes server roles and loads a
 * helper object into a single GlobalData instance. The command-line arguments either unregister
 * transport agents and exit ("uninstall"), or set flags that decide which pages the WizardSheet
 * shows. GetModexch and GetBaseRegistryKey together find where the stored mode lives, falling back
 * to a fixed key when registrykey.ini is missing or empty. ProxySettingsFrm edits a ProxySettings
 * object and can send a test request through the proxy typed into it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Wizard.UI;
using Microsoft.Win32;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

using System.Runtime.Remoting;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Channels;

using MEC;
using MEC.Configuration;

using e2k7;
using System.Reflection;
using System.ServiceProcess;
using System.DirectoryServices;
using System.Configuration;
using System.Net;


namespace E2007Install
{
	/// <summary>
	/// Holds the static entry point and registry helpers; everything Main learns is kept in the
	/// GlobalData object that every wizard page receives.
	/// </summary>
	public class program
	{
        const string CATEGORY = "e2k7wizard"; // for debug purpose
		/// <summary>
		/// Win32 INI reader used by GetBaseRegistryKey; it copies at most nSize characters into
		/// lpReturnedString and returns how many it copied, so 0 means the entry was absent or
		/// empty.
		/// </summary>
		private static uint GetPrivateProfileString(
			string lpAppName,
			string lpKeyName,
			string lpDefault,
			StringBuilder lpReturnedString,
			uint nSize,
			string lpFileName
			)
		{
			// kernel32 is not there on Linux: the same reader in managed code.
			return (uint)LANDETRO.Common.PrivateProfile.GetPrivateProfileString(lpAppName, lpKeyName, lpDefault, lpReturnedString, (int)nSize, lpFileName);
		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
            System.Diagnostics.Trace.WriteLine("*** Starting E2k7 Wizard", CATEGORY);
			try
			{
				// we need to resolve a few Exchange assemblies as these are read from registry
				// BUT... since we are using a stub protection assembly upon build, the CLR might see
				// a stray assemblyresolve event unless we hook up to the event properly from the very top
				AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolver);

				// Support Windows XP Themes
				Application.EnableVisualStyles();

				// Created once and passed to every page, by ref or by value, so the flags set here
				// and in the argument loop are the ones the pages get.
				GlobalData globalData = new GlobalData();
				globalData.MyAssembly = Assembly.GetExecutingAssembly();
				// Headings and button captions later in Main are read from this resource set.
				globalData.MyManager  = new System.Resources.ResourceManager("E2007Install.resources",globalData.MyAssembly);
				// Comes from the application config file; a missing setting gives null, and here
				// the value is only traced.
				globalData.ProductPath = ConfigurationManager.AppSettings["ProductPath"];
                System.Diagnostics.Trace.WriteLine("ProductPath: " + globalData.ProductPath, CATEGORY);

				/*********************
				 * Initialization
				 * *******************/
                bool cleanInstall    = false;
                // Set by the "movetoexch" argument; it replaces the whole page sequence with the
                // single move page and hides the Back button.
                bool movetoexch		 = false;

				/*********************
				 * RemotingConfiguration
				 * ********************/
                System.Runtime.Remoting.RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);

                /************************
                 * Detect type of Exchange
                 * ********************/
                globalData.ModExch = program.GetModexch();
                // -1 means neither the v15 role probe nor the stored modexch value gave a mode, so
                // the wizard exits without showing any UI.
                if (globalData.ModExch == -1)
                {
                    System.Diagnostics.Trace.WriteLine("error: failed to detect Exchange", CATEGORY);
                    return;
                }


                /************************
                 * Check Server Roles
                 * ********************/
                if (globalData.ModExch == 3 ||
                    globalData.ModExch == 4 ||
                    globalData.ModExch >= 5)
                {
                    // The three comparisons above reduce to ModExch >= 3; for lower modes no roles
                    // are probed, no helper is loaded and the role flags keep whatever GlobalData
                    // starts with.
                    globalData.IsMailboxServer = e2k7.xs2knfo.xs2knfo_setuphlp_ise2k7_mailboxserver();
                    System.Diagnostics.Trace.WriteLine("IsMailboxServer: "+ globalData.IsMailboxServer.ToString(), CATEGORY);

                    globalData.IsEdgeServer = e2k7.xs2knfo.xs2knfo_setuphlp_ise2k7_edgeserver();
                    System.Diagnostics.Trace.WriteLine("IsEdgeServer: "+ globalData.IsEdgeServer.ToString(), CATEGORY);

                    globalData.IsHubTransportServer = e2k7.xs2knfo.xs2knfo_setuphlp_ise2k7_hubtransportserver();
                    System.Diagnostics.Trace.WriteLine("IsHubTransportServer: "+ globalData.IsHubTransportServer.ToString(), CATEGORY);

                    globalData.IsUnifiedMessagingServer = e2k7.xs2knfo.xs2knfo_setuphlp_unifiedmessagingserver();
                    System.Diagnostics.Trace.WriteLine("IsUnifiedMessagingServer: "+ globalData.IsUnifiedMessagingServer.ToString(), CATEGORY);
                    
                   
                    globalData.IsClientAccessServer = e2k7.xs2knfo.xs2knfo_setuphlp_clientaccessserver();
                    System.Diagnostics.Trace.WriteLine("IsClientAccessServer: " + globalData.IsClientAccessServer.ToString(), CATEGORY);

                    /************************
                     * Init Helper Object
                     * ***********************/
                    if (globalData.ModExch == 3 ||
                        ((globalData.ModExch == 4 ||
                          (globalData.ModExch >= 5 && globalData.ModExch <= 7))
                         && globalData.IsEdgeServer))
                    {
                        // Mode 3, or an edge server in modes 4 to 7, gets this helper; non-edge
                        // servers in modes 4 to 7 fall through to the branches below. Example:
                        // mode 6 on an edge server loads e2k7hlp, and mode 6 on any other role
                        // loads e2k12hlp.
                        Assembly E2kxHelperAssembly = System.Reflection.Assembly.Load("e2k7hlp");
                        // Assembly.CreateInstance returns null when the type name is not found,
                        // and the cast then leaves pIE2kxBase null; the uninstall branch checks
                        // for that.
                        globalData.pIE2kxBase = (IE2kxBase)E2kxHelperAssembly.CreateInstance("e2k7.e27khlp");

                        if (globalData.ModExch == 3)
                        {
                            // Tells the helper which Exchange management PowerShell snap-in to
                            // use; modes 4 and above all get the same one.
                            globalData.pIE2kxBase.SetExchangePSSnapin("Microsoft.Exchange.Management.PowerShell.Admin");
                        }
                        else if (globalData.ModExch == 4)
                        {
                            globalData.pIE2kxBase.SetExchangePSSnapin("Microsoft.Exchange.Management.PowerShell.E2010");
                        }
                        else if (globalData.ModExch >= 5)
                        {
                            globalData.pIE2kxBase.SetExchangePSSnapin("Microsoft.Exchange.Management.PowerShell.E2010");
                        }
                    }
                    else if (globalData.ModExch == 4)
                    {
                        // Reached only by mode 4 on a server that is not an edge server.
                        Assembly E2kxHelperAssembly = System.Reflection.Assembly.Load("e2k10hlp");
                        globalData.pIE2kxBase = (IE2kxBase)E2kxHelperAssembly.CreateInstance("e2k7.e2k10hlp");
                    }
                    else if (globalData.ModExch == 8)
                    {
                        // Mode 8 is the only mode where a missing helper assembly is tolerated:
                        // the FileNotFoundException is traced and pIE2kxBase is left unassigned.
                        try
                        {
                            Assembly E2kxHelperAssembly = System.Reflection.Assembly.Load("e2k25hlp");
                            globalData.pIE2kxBase = (IE2kxBase)E2kxHelperAssembly.CreateInstance("e2k7.e2k25hlp");
                        }
                        catch (FileNotFoundException ex)
                        {
                            System.Diagnostics.Trace.WriteLine("warning: e2k25hlp assembly not found, Exchange helper unavailable: " + ex.Message, CATEGORY);
                        }
                    }
                    else if (globalData.ModExch >= 5 &&
                        globalData.ModExch <= 7)
                    {
                        // e2k13
                        Assembly E2kxHelperAssembly = System.Reflection.Assembly.Load("e2k12hlp");
                        globalData.pIE2kxBase = (IE2kxBase)E2kxHelperAssembly.CreateInstance("e2k7.e2k12hlp");
                    }
                    else
                    {
                        // Reached by modes 9 and higher, since modes 3 to 8 are all covered above;
                        // the outer catch traces this exception and rethrows it.
                        throw new Exception(String.Format("Unexpected Exchange type [{0}]", globalData.ModExch));
                    }
                }

				// Arguments are compared case-sensitively and in order. "uninstall" returns at
				// once, so anything after it is ignored, and flags given before it do not change
				// what it does.
				foreach(string s in args)
				{
					if(s=="uninstall")
					{
						if (globalData.ModExch == 3 ||
                            globalData.ModExch == 4 ||
                            globalData.ModExch >= 5)
                        {
                            // pIE2kxBase is null here when the mode 8 helper assembly was missing
                            // or a helper type name did not resolve.
                            if (globalData.pIE2kxBase == null)
                            {
                                System.Diagnostics.Trace.WriteLine("warning: Exchange helper not loaded; skipping agent unregistration", CATEGORY);
                            }
                            else
                            {
                                globalData.HostDNSName = e2k7.hlp.GetHostDNSName();

                                /************
                                 * Run the appropriate key(s)
                                 * *********/
                                if (globalData.IsEdgeServer || globalData.IsHubTransportServer)
                                {
                                    // Agents are removed only on edge or hub transport servers;
                                    // every other role goes straight to the return below without
                                    // touching the transport service.
                                    System.Diagnostics.Trace.WriteLine("Uninstalling FenroTiaIdentity", CATEGORY);
                                    globalData.pIE2kxBase.UninstallAgent("FenroTia");

                                    System.Diagnostics.Trace.WriteLine("Uninstalling ZalmeZaIdentity", CATEGORY);
                                    globalData.pIE2kxBase.UninstallAgent("ZalmeZa");

                                    System.Diagnostics.Trace.WriteLine("Uninstalling VelbeTiaIdentity", CATEGORY);
                                    globalData.pIE2kxBase.UninstallAgent("VelbeTia");

                                    System.Diagnostics.Trace.WriteLine("Uninstalling LandetroRoutingAgentIdentity", CATEGORY);
                                    globalData.pIE2kxBase.UninstallAgent("LandetroAvRoutingAgent");

                                    // restart transport service
                                    globalData.pIE2kxBase.RestartTransportService();
                                }
                            }
						}
						// Uninstall never shows the wizard, whatever mode or roles were found.
						return;
					}

					//check for "clean" install
					if(s=="clean")
					{
						// "clean" and "clean-noactions" both request a full install and differ
						// only in SkipActionsPage; if both are given, the later one in the
						// argument list wins.
						cleanInstall = true;
                        globalData.CleanInstall = true;
                        globalData.SkipActionsPage = false;

                    }

                    //check for "clean-noactions" install (no default actions page)
                    if (s.Equals("clean-noactions"))
                    {
                        cleanInstall = true;
                        globalData.CleanInstall = true;
                        globalData.SkipActionsPage = true;
                    }

                    //check for silent mode
                    if (s == "silent")
                    {
						globalData.IsWizardSilent = true;
						Console.WriteLine("Running in silent mode", CATEGORY);
					}

					//check for "movetoexch" install
					if(s=="movetoexch")
					{
						movetoexch = true;
					}
				}

				// Pages appear in the order of the Pages.Add calls below.
				WizardSheet wizSheet = new WizardSheet();
				wizSheet.Text = globalData.MyManager.GetString("WizardHeading");
				wizSheet.Icon = (System.Drawing.Icon)globalData.MyManager.GetObject("ApplicationIcon");
				if(movetoexch)
					wizSheet.Pages.Add(new MoveToExchangePage(ref globalData));
				else
				{
					// A normal run is Welcome; then, for clean installs only, DNS, Internet
					// connectivity, info collection, accepted domain, SMTP and optionally default
					// actions; then install and complete. Example: "clean-noactions" on a mode 3
					// server gives Welcome, DNS, Internet, info, accepted domain, SMTP, install,
					// complete.
					wizSheet.Pages.Add(new WelcomePage(ref globalData));
                    if (globalData.CleanInstall)
                    {
                        //Add the DNS Page
						wizSheet.Pages.Add(new DNSServerPage(globalData));
						//Add Internet Conection Page
						wizSheet.Pages.Add(new InternetConnectivityPage(globalData));
                        //Add HFN collection page
						wizSheet.Pages.Add(new CollectinfoPage(ref globalData));
                        //Add accepted domain page
						wizSheet.Pages.Add(new AcceptedDomainPage(ref globalData));
                        //Add the SMTP Page
                        wizSheet.Pages.Add(new SMTPServerPage(globalData));

                        if (!globalData.SkipActionsPage)
                        {
                            //Add the Default AS Action Page
                            wizSheet.Pages.Add(new DefaultASActionPage(globalData));
                        }

                        
                    }

					// The condition needs ModExch >= 4, so mode 3 never gets the move page in this
					// sequence, even on a mailbox server.
					if((globalData.CleanInstall) && 
						( globalData.ModExch == 4||
						 globalData.ModExch >= 5))
					{
						//Add Move to Exchange Page
						if(globalData.IsMailboxServer)
							wizSheet.Pages.Add(new MoveToExchangePage(ref globalData));
					}
					//Add the Install page 
					wizSheet.Pages.Add(new E2k7InstallationPage(ref globalData));
					//Add the Complete page
					wizSheet.Pages.Add(new CompletePage(ref globalData, cleanInstall ));
				}
				wizSheet.BackButton.Text = globalData.MyManager.GetString("BackButton");
				wizSheet.NextButton.Text = globalData.MyManager.GetString("NextButton");
				wizSheet.FinishButton.Text = globalData.MyManager.GetString("FinishButton");
				wizSheet.CancelButton.Text = globalData.MyManager.GetString("CancelButton");
                
                if(movetoexch)
					wizSheet.BackButton.Visible = false;
				// Blocks until the wizard form closes.
				Application.Run(wizSheet);
			}
			catch(Exception ex)
			{
                System.Diagnostics.Trace.WriteLine("error: exception: " + ex.ToString(), CATEGORY);
				// The exception is traced and then rethrown with its stack intact, so the process
				// still ends with an unhandled exception.
				throw;
			}
		}

        /// <summary>
        /// Handles only requests whose name contains "Microsoft.Exchange" and loads them from the
        /// bin folder under the Exchange install path. It tries the v14 setup key first, then the
        /// unversioned Exchange key, then v15. Example: a request for "Microsoft.Exchange.Data,
        /// Version=…" with install path C:\Exch loads C:\Exch\bin\Microsoft.Exchange.Data.dll.
        /// Returning null tells the runtime this handler could not supply the assembly.
        /// </summary>
        private static Assembly AssemblyResolver(object p, ResolveEventArgs args)
		{
			string sExchPath;

			if(args.Name.Contains("Microsoft.Exchange"))
			{
                // Registry.GetValue returns null when the key does not exist and the given default
                // "" when the key exists without the value, so each lookup tests both.
                sExchPath = (string)Microsoft.Win32.Registry.GetValue(
                "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\ExchangeServer\\v14\\Setup",
                "MsiInstallPath",
                "");

                if (sExchPath==null || sExchPath.CompareTo("") == 0)
                {
                    sExchPath = (string)Microsoft.Win32.Registry.GetValue(
                    "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Exchange\\Setup",
                    "MsiInstallPath",
                    "");

                    if (sExchPath == null || sExchPath.CompareTo("") == 0)
                    {
                        sExchPath = (string)Microsoft.Win32.Registry.GetValue(
                        "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\ExchangeServer\\v15\\Setup",
                        "MsiInstallPath",
                        "");

                        if (sExchPath==null || sExchPath.CompareTo("")==0)
                        {
                            System.Diagnostics.Trace.WriteLine("error: Exchange Path not found in Registry", CATEGORY);
                            return null;
                        }
                    }
                }

                try
                {
                    // Split(',')[0] keeps only the simple name from the full display name; any
                    // load failure falls through to the null return below.
                    return Assembly.LoadFrom(Path.Combine(sExchPath + "\\bin\\", args.Name.Split(',')[0] + ".dll"));
                }
                catch (Exception)
                {
                }
			}

            return null;
		}


		/// <summary>
		/// Returns the object that RemotingActivator.GetObject supplies for the RemotingHelper
		/// type, cast to RemotingHelper.
		/// </summary>
		public static RemotingHelper GetRemotingHelperInstance()
		{
			// Using IoC to get an instance of RemotingHelper
			RemotingActivator rActivator = new RemotingActivator();

			return ( RemotingHelper ) rActivator.GetObject( typeof(RemotingHelper) );
		}

		/// <summary>
		/// Determines which Exchange mode to use.
		/// </summary>
		/// <returns>an int indicating the mode, or -1 if it could not be determined</returns>
		private static int GetModexch()
		{
			// Reads the 64-bit registry view first. If the v15 Setup key reports MsiProductMinor 2
			// and any of the hub transport, mailbox or edge role keys has a ConfiguredVersion of
			// at least 15.2.2562.0, the result is 8 whatever modexch holds. Any exception here is
			// only traced, and the method goes on to the stored value.
			try
			{
			
			using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
			{
				using (RegistryKey hive = hklm.OpenSubKey(@"SOFTWARE\Microsoft\ExchangeServer\v15\Setup"))
				{
					if (hive != null)
					{
						// MsiProductMinor may be stored as a DWORD or as a string. A missing value
						// leaves minor at -1 and an unparsable string gives 0 through TryParse;
						// either way the check below fails.
						object minorVal = hive.GetValue("MsiProductMinor", null);
						int minor = -1;
						if (minorVal is int) minor = (int)minorVal;
						else if (minorVal is string) int.TryParse((string)minorVal, out minor);

						if (minor == 2)
						{
							string[] roleKeys = new[]
							{
							@"SOFTWARE\Microsoft\ExchangeServer\v15\HubTransportRole",
							@"SOFTWARE\Microsoft\ExchangeServer\v15\MailboxRole",
							@"SOFTWARE\Microsoft\ExchangeServer\v15\EdgeTransportRole"
							};

							Version minVersion = new Version(15, 2, 2562, 0);

							foreach (string roleKey in roleKeys)
							{
								using (RegistryKey roleHive = hklm.OpenSubKey(roleKey))
								{
									// A missing role key gives null through ?. and is skipped just
									// like an empty value.
									string configured = roleHive?.GetValue("ConfiguredVersion", null) as string;

									if (string.IsNullOrWhiteSpace(configured))
										continue;

									// ConfiguredVersion can look like "15.02.2562.000 Server"
									string candidate = configured.Trim();
									// Example: "15.02.2562.000 Server" becomes "15.02.2562.000",
									// which parses as 15.2.2562.0 and meets the minimum, so the
									// method returns 8.
									candidate = candidate.Split(' ')[0];

									// Handle 3-part versions (15.02.2562)
									var parts = candidate.Split('.');
									// Without this padding, "15.02.2562" would parse with an
									// undefined revision of -1, which compares below 15.2.2562.0,
									// and that exact version would not match.
									if (parts.Length == 3)
										candidate += ".0";

									if (Version.TryParse(candidate, out Version roleVersion) &&
										roleVersion >= minVersion)
									{
										// The first role key that meets the minimum decides; the
										// remaining keys are not read.
										return 8;
									}
								}
							}
						}
					}
				}
			}

		}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine("GetModexch: v16 detection failed: " + e.Message, CATEGORY);
		}

	// Fallback: reads modexch from the Config subkey under the base key that GetBaseRegistryKey
	// returns.
	string sKey = GetBaseRegistryKey();
	sKey = sKey + "\\Config";
			System.Diagnostics.Trace.WriteLine(String.Format("Reading modexch status from [{0}]", sKey), CATEGORY);

	// The 32-bit view is named explicitly, so the same key is read whether the process runs as
	// 32-bit or 64-bit; the v15 probe above uses the 64-bit view instead.
	RegistryKey HKLM = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
			RegistryKey key = HKLM.OpenSubKey(sKey);
			if(key == null)
			{
				System.Diagnostics.Trace.WriteLine("Error: Could not open 32-bit HKLM", CATEGORY);
				return -1;
			}
			// Passing -1 as the default makes a missing value return -1 through the cast below,
			// the same result as the null branch.
			object oModexch = key.GetValue("modexch", -1);
			if(oModexch == null)
			{
				System.Diagnostics.Trace.WriteLine("Error: modexch value not found in registry", CATEGORY);
				return -1;
			}
			return ((int)oModexch);
		}

		/// <summary>
		/// This method reads the registrykey.ini file and gets the the base registry key from this file.
		/// In case the that file is not available, the function returns a default registry key.
		/// </summary>
		/// <returns>A string indicating registry key</returns>
		public static string GetBaseRegistryKey()
		{
            // Looks for registrykey.ini beside the e2k7wiz.exe module of the calling assembly,
            // which is this executable when GetModexch calls it, and returns the usekey entry of
            // its [registrykey] section.
            System.Diagnostics.Trace.WriteLine("--- GetBaseRegistryKey()", CATEGORY);
			/************************
			 * Get Registry Key from registrykey.ini
			 * **********************/
			string strModulePath = Assembly.GetCallingAssembly().GetModule("e2k7wiz.exe").FullyQualifiedName;
            System.Diagnostics.Trace.WriteLine("--- strModulePath 1 - " + strModulePath, CATEGORY);
			strModulePath        = Path.GetDirectoryName(strModulePath);
            System.Diagnostics.Trace.WriteLine("--- strModulePath 2 - " + strModulePath, CATEGORY);
			strModulePath        = Path.Combine(strModulePath, "registrykey.ini" );
            System.Diagnostics.Trace.WriteLine("--- strModulePath 3 - " + strModulePath, CATEGORY);

			if(!File.Exists(strModulePath))
			{
                System.Diagnostics.Trace.WriteLine("--- returning 1 - " + "Software\\LANDETRO\\MailEssentials", CATEGORY);
				return("Software\\LANDETRO\\MailEssentials");
			}

			// read in the registrykey.ini file
			StringBuilder strbuild = new StringBuilder(500);
			// The buffer holds 500 characters, and the API truncates a longer entry to fit.
			uint ret = GetPrivateProfileString("registrykey", 
												"usekey", 
												"",
												strbuild,
												500,
												strModulePath );
			// An empty usekey value also returns 0, so it gets the default key as well.
			if(ret==0)												
			{
                System.Diagnostics.Trace.WriteLine("--- returning 2 - " + "Software\\LANDETRO\\MailEssentials", CATEGORY);
				return("Software\\LANDETRO\\MailEssentials");
			}
			
			return(strbuild.ToString());

		}
    }



    /*********************
 * This class handles the Proxy Settings Dlg Box... kept here so that we don't
 * have to duplicate much of our code in some other project.
 * We reply on the fact that the dll will be at the same location as the Wizard....
 * ******************/
    public class ProxySettingsFrm : System.Windows.Forms.Form
    {
        const string CATEGORY = "e2k7wizard"; // for debug purpose
        /// <summary>
        /// buttonOk_Click writes the edited values into this object before it validates them.
        /// </summary>
        private ProxySettings proxysettings;

        /// <summary>
        /// Native lookup used only by the connection test to get the base update-server URL; the
        /// string crosses in both directions as a BSTR.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("landetroCentralizedVarManager.dll", EntryPoint = "GetCentralizedConstant", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        private static extern string GetCentralizedConstant([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Configitem);


        /// <summary>
        /// populate_ctrls must run after InitializeComponent, because it writes into controls that
        /// InitializeComponent creates.
        /// </summary>
        public ProxySettingsFrm(ProxySettings p)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            proxysettings = p;
            populate_ctrls();
        }

        private void populate_ctrls()
		{
			textBoxServer.Text = proxysettings.address;
			textBoxPort.Text = proxysettings.port.ToString();
			checkBoxUsecredentials.Checked = proxysettings.use_credentials;
			textBoxUsername.Text = proxysettings.username;
			textBoxPassword.Text = proxysettings.password;
			// Needed because setting Checked raises CheckedChanged only when the value changes; an
			// unchecked setting on a new form raises nothing, so the text boxes are synced here.
			enable_disable_credentials();
		}

        private void checkBoxUsecredentials_CheckedChanged(object sender, EventArgs e)
        {
            enable_disable_credentials();
        }

        private void enable_disable_credentials()
        {
            if (checkBoxUsecredentials.Checked)
            {
                this.textBoxUsername.Enabled = true;
                this.textBoxPassword.Enabled = true;
            }
            else
            {
                this.textBoxUsername.Enabled = false;
                this.textBoxPassword.Enabled = false;
            }
        }

        /// <summary>
        /// buttonOk's DialogResult is OK, so the form closes after this handler unless DialogResult
        /// is reset to None; that reset is how the validation below keeps the dialog open.
        /// </summary>
        private void buttonOk_Click(object sender, EventArgs e)
        {
            proxysettings.address = textBoxServer.Text;
            // Non-numeric or empty port text keeps the dialog open with a warning, before any
            // other validation runs.
            int port;
            if (!int.TryParse(textBoxPort.Text, out port))
            {
                MessageBox.Show("Please enter a valid port number.",
                    E2007Install.resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.DialogResult = DialogResult.None;
                return;
            }
            proxysettings.port = port;
            proxysettings.use_credentials = checkBoxUsecredentials.Checked;
            proxysettings.username = textBoxUsername.Text;
            proxysettings.password = textBoxPassword.Text;

            /*********
            * Validate the Settings
            * *********/
            if (proxysettings.use_credentials)
            {
                // Credentials count as incomplete if either box is empty; whitespace is accepted.
                // The settings object already holds the new values when the dialog stays open.
                if (proxysettings.username.Length == 0 || proxysettings.password.Length == 0)
                {
                    MessageBox.Show(E2007Install.resources.PROXYSERVERMSG1,
                        E2007Install.resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.DialogResult = DialogResult.None;
                }
            }
        }

        /// <summary>
        /// Sends a GET for the incav folder under the update-server URL, through a proxy built from
        /// the current text boxes rather than the saved settings, so edits can be tried before OK.
        /// Success needs HTTP 200 and a body read to the end.
        /// </summary>
        private void buttonTest_Click(object sender, EventArgs e)
        {
            string strUrlPath = GetCentralizedConstant("MEUPDATE_SRV");
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strUrlPath + "/incav/");
            HttpWebResponse response = null;
            BinaryReader sr = null;
            CredentialCache mc = new CredentialCache();

            try
            {
                // Basic credentials for the update server are registered for both the folder URL
                // and the base URL, so a request under either prefix finds them.
                mc.Add(new Uri(strUrlPath + "/incav/"), "Basic", new NetworkCredential("UPDATE_USER", "UPDATE_PASSWORD"));
                mc.Add(new Uri(strUrlPath), "Basic", new NetworkCredential("UPDATE_USER", "UPDATE_PASSWORD"));
                request.Credentials = mc;
                request.PreAuthenticate = true;

                /******************
                 * create proxy object
                 * ****************/
                WebProxy gfiproxy = new WebProxy(string.Format("{0}:{1}", textBoxServer.Text, textBoxPort.Text));
                // The proxy address is "host:port" from the text boxes, e.g. "proxy1:8080"; when
                // the checkbox is clear, the proxy gets the process's default credentials instead.
                if (checkBoxUsecredentials.Checked)
                {
                    System.Net.NetworkCredential nwcr = new NetworkCredential(textBoxUsername.Text, textBoxPassword.Text, "");
                    gfiproxy.Credentials = nwcr;
                }
                else
                {
                    gfiproxy.Credentials = CredentialCache.DefaultCredentials;
                }

                request.Proxy = gfiproxy;
                response = (HttpWebResponse)request.GetResponse();
                System.Diagnostics.Trace.WriteLine("got reponse", CATEGORY);
                System.Diagnostics.Trace.WriteLine("StatusCode: " + response.StatusCode, CATEGORY);
                // GetResponse throws WebException for error status codes. Other non-200 codes,
                // such as 204, reach the else branch and are reported as failures.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    sr = new BinaryReader(response.GetResponseStream());
                    Byte[] chunk = new byte[8192];
                    // The body is read to the end in 8192-byte chunks and thrown away; only
                    // finishing the read matters.
                    int bytesRead = sr.Read(chunk, 0, 8192);
                    while (bytesRead > 0)
                    {
                        bytesRead = sr.Read(chunk, 0, 8192);
                    }
                    response.Close();
                    MessageBox.Show(E2007Install.resources.ProxyServerTestMsgSuccess, E2007Install.resources.ProxyServerTestTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show(string.Format(E2007Install.resources.ProxyServerTestMsgFailure1, response.StatusCode, response.StatusDescription),
                        E2007Install.resources.ProxyServerTestTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (WebException we)
            {
                System.Diagnostics.Trace.WriteLine("WebException: " + we.ToString(), CATEGORY);
                // A WebException that carries a response shows its HTTP status, e.g. 407 from the
                // proxy; one without a response, such as a connection or name-lookup failure,
                // shows only the message.
                if (we.Response != null)
                {
                    HttpWebResponse r = (HttpWebResponse)we.Response;
                    MessageBox.Show(string.Format(E2007Install.resources.ProxyServerTestMsgFailure1, r.StatusCode, r.StatusDescription),
                            E2007Install.resources.ProxyServerTestTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show(string.Format(E2007Install.resources.ProxyServerTestMsgFailure2, we.Message),
                    E2007Install.resources.ProxyServerTestTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Exception: " + ex.ToString(), CATEGORY);
                // Other failures land here, for example an empty server box, which gives ":8080"
                // as the proxy address and makes the WebProxy constructor throw.
                MessageBox.Show(string.Format(E2007Install.resources.ProxyServerTestMsgFailure2, ex.Message));
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
        }


        #region Component Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProxySettingsFrm));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxServer = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBoxPort = new System.Windows.Forms.TextBox();
            this.checkBoxUsecredentials = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.textBoxUsername = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lbLine = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.buttonTest = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // textBoxServer
            // 
            resources.ApplyResources(this.textBoxServer, "textBoxServer");
            this.textBoxServer.Name = "textBoxServer";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // textBoxPort
            // 
            resources.ApplyResources(this.textBoxPort, "textBoxPort");
            this.textBoxPort.Name = "textBoxPort";
            // 
            // checkBoxUsecredentials
            // 
            resources.ApplyResources(this.checkBoxUsecredentials, "checkBoxUsecredentials");
            this.checkBoxUsecredentials.Name = "checkBoxUsecredentials";
            this.checkBoxUsecredentials.UseVisualStyleBackColor = true;
            this.checkBoxUsecredentials.CheckedChanged += new System.EventHandler(this.checkBoxUsecredentials_CheckedChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // textBoxUsername
            // 
            resources.ApplyResources(this.textBoxUsername, "textBoxUsername");
            this.textBoxUsername.Name = "textBoxUsername";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // textBoxPassword
            // 
            resources.ApplyResources(this.textBoxPassword, "textBoxPassword");
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.UseSystemPasswordChar = true;
            // 
            // buttonOk
            // 
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.buttonOk, "buttonOk");
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // lbLine
            // 
            this.lbLine.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.lbLine, "lbLine");
            this.lbLine.Name = "lbLine";
            // 
            // label7
            // 
            this.label7.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // buttonTest
            // 
            resources.ApplyResources(this.buttonTest, "buttonTest");
            this.buttonTest.Name = "buttonTest";
            this.buttonTest.UseVisualStyleBackColor = true;
            this.buttonTest.Click += new System.EventHandler(this.buttonTest_Click);
            // 
            // ProxySettingsFrm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonTest);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.lbLine);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.textBoxUsername);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.checkBoxUsecredentials);
            this.Controls.Add(this.textBoxPort);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBoxServer);
            this.Controls.Add(this.label2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProxySettingsFrm";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion


        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Read both by buttonOk_Click and by the connection test, which builds its proxy from this
        /// box and textBoxPort.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxServer;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textBoxPort;
        private System.Windows.Forms.CheckBox checkBoxUsecredentials;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox textBoxUsername;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.Button buttonOk;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lbLine;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button buttonTest;





    }
}

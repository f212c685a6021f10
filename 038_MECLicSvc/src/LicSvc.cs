/*
 * Runs as a hosted service plugin that checks the product's license key at intervals and emails
 * the administrator about evaluation expiry, subscription expiry and user-limit grace periods.
 * Init hands in the host, Start launches a worker thread running ServiceMain, and Stop signals a
 * shared event and waits for that thread. ServiceMain gathers settings in a fixed order:
 * application path, registry root from an ini file, sales and product details from a COM rule
 * database, locale, serial key and links. It then calls CheckLicense at once and again every five
 * minutes. CheckLicense picks the notice that applies and calls notify, which fills template
 * tokens and submits the message, while registry values under the product root's licsvc subkey
 * record which notices were already sent.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

using Microsoft.Win32;

using ML.Svc;
using MEC.ConfigurationServices;
using MEC.NotificationServices;
using MEC.RegCountRemoting;
using REGRDBLib;
using static LANDETRO.Common.PrivateProfile;

using MEC.Configuration.Base;

namespace MEC.LicSvc
{
	/// <summary>
	/// The host must call Init before Start, because Start and Stop both log through the host
	/// stored by Init, and Start before Stop, because Stop uses the event and thread that Start
	/// creates.
	/// </summary>
	public class LicSvc : System.MarshalByRefObject, IServicePlugin
	{
        /// <summary>
        /// 1000 * 60 * 5 = 300000 milliseconds, the wait between two license checks in the
        /// ServiceMain loop.
        /// </summary>
        private const int FIVEMIN = (1000*60*5);

        /// <summary>
        /// Category passed to every Trace.WriteLine call in this class.
        /// </summary>
        private const string CATEGORY = "LicSvc";

		/// <summary>
		/// Both roots are read from registrykey.ini by read_registryini; every registry path used
		/// here and the REGROOT setting of the rule database start from the product root.
		/// </summary>
		private string					m_strSuiteRegistryRoot = "";
		private string					m_strProductRegistryRoot = "";

		/// <summary>
		/// Directory holding registrykey.ini, taken from the ProductPath application setting; it
		/// must be set before read_registryini builds the ini path.
		/// </summary>
		private string					m_strApplicationPath = "";

        /// <summary>
        /// Filled by ReadRegRdb and sent as the [SALES] template token.
        /// </summary>
        private string                  m_strSalesEmail = "";

		/// <summary>
		/// Host passed to Init; used for event and exception logging.
		/// </summary>
		private IServiceHost            m_host;
        /// <summary>
        /// Worker thread running ServiceMain, started in Start and joined in Stop.
        /// </summary>
        protected Thread                m_thread;
        /// <summary>
        /// Extend-evaluation link built by InitializeLinks and sent as the [EVALEXTEND] token.
        /// </summary>
        private string					m_strExtendEvaluationLink = "";
        /// <summary>
        /// Purchase link built by InitializeLinks and sent as the [BUYPRODUCT] token.
        /// </summary>
        private string					m_strBuyProductLink = "";
        /// <summary>
        /// Base URL of both links, read from the ECOM rule in ReadRegRdb.
        /// </summary>
        private string					m_strRedirectURL = "";
        private string                  m_strProductNameShort;
        /// <summary>
        /// Sent as the pid parameter of both links.
        /// </summary>
        private string					m_strProductId = "ME";
        /// <summary>
        /// MAJORVER read by ReadRegRdb, converted to a string and sent as the vid link parameter.
        /// </summary>
        private string					m_strMajorVersion;

		/// <summary>
		/// Two-character language id sent as the lid link parameter; stays "EN" unless
		/// read_locale_info gets at least two characters.
		/// </summary>
		private string					m_strLanguageId = "EN";

        /// <summary>
        /// Created in Start before the thread runs; Stop sets it, and the wait in ServiceMain
        /// returns true and ends the loop.
        /// </summary>
        private ManualResetEvent        m_shutdownEvent;

        /// <summary>
        /// Sent as the pfb link parameter; stays 32 unless the config subkey holds a PFBase value.
        /// </summary>
        private int						m_PFBase = 32;

        /// <summary>
        /// Created in ServiceMain only if still null; CheckLicense and read_av_enabled need it.
        /// </summary>
        private ConfigurationService    m_cs;

        /// <summary>
        /// Win32 call that writes locale text into the passed buffer and returns the number of
        /// characters written, including the terminating null, or 0 on failure.
        /// </summary>
        [DllImport("kernel32.dll", CharSet=CharSet.Unicode)]
        private static extern int GetLocaleInfo( uint Locale, uint LCType, 
                                                [MarshalAs(UnmanagedType.LPWStr), In] string lpLCData, 
                                                int cchData );

        /// <summary>
        /// SERIAL value from the general rule; used by Regcount, the decoder, the purchase link and
        /// the [LICENSEKEY] token.
        /// </summary>
        private string m_strSerialKey = "";
        /// <summary>
        /// MANAGEREMAIL value from the general rule; notify uses it as both sender and recipient.
        /// </summary>
        private string m_strAdministratorEmail = "";
        /// <summary>
        /// Set by the subscription branch of CheckLicense just before notify reads it into
        /// [SUBSCRIPTIONDAYS].
        /// </summary>
        private int m_subscriptiondays = 0;
        /// <summary>
        /// Day count that CheckLicense stores before calling notify, which uses it for
        /// [LICDAYSLEFT], [GPDAYSLEFT] and, for plain licenses, the last license day.
        /// </summary>
        private int m_nEvaluationDaysLeft;
        /// <summary>
        /// Update number of the configuration database when the key and email were last read;
        /// CheckLicense compares against it to know when to reread them.
        /// </summary>
        private int m_nDBUsn;


        /// <summary>
        /// Loads the remoting setup from the application's configuration file; a failure is only
        /// traced, so the object is built anyway and later remote calls may fail.
        /// </summary>
        public LicSvc()
        {
            Trace.WriteLine("Initializing remoting", CATEGORY);

            try
            {
                string strConfigFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                System.Runtime.Remoting.RemotingConfiguration.Configure(strConfigFile);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("exception: " + ex.ToString(), CATEGORY);
            }

            Trace.WriteLine("remoting initialized", CATEGORY);
        }

        /// <summary>
        /// The event is created before the thread starts, because ServiceMain waits on it; the
        /// method always returns true and does not wait for setup to finish.
        /// </summary>
        public bool Start()
        {
            m_host.LogEvent("Starting lic checking service", 1000);

            ThreadStart start = new ThreadStart(this.ServiceMain);
            m_shutdownEvent = new ManualResetEvent( false);
            m_thread = new Thread( start);
            m_thread.Start();

            return true;
        }

        /// <summary>
        /// Only stores the host; the host must call this before Start, since Start logs through it.
        /// </summary>
        public bool Init(IServiceHost host)
        {
            m_host = host;
            return true;
        }

        /// <summary>
        /// Waits at most 10000 milliseconds; if the worker is still inside a check after that, Stop
        /// returns anyway.
        /// </summary>
        public void Stop()
        {
            m_host.LogEvent("Stopping lic checking service", 3000);

            m_shutdownEvent.Set(); //send a signal to shut down
            m_thread.Join( 10000); //wait 10 secs for thread to exit
        }

        /// <summary>
        /// Fixed plugin name reported to the host.
        /// </summary>
        public string GetPluginName()
        {
            return "MEC.LicSvc.LicSvc";
        }

        /// <summary>
        /// Returning null gives this remoting object an infinite lease, so the remoting lease
        /// manager never disconnects it.
        /// </summary>
        public override Object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Thread body: runs setup once, then loops until Stop sets the shutdown event.
        /// </summary>
        protected void ServiceMain()
        {
            Trace.WriteLine("ServiceMain()", CATEGORY);

            try
            {
                // Must run first: read_registryini builds the ini path from the application
                // directory.
                get_application_directory();
                // Sets the product registry root that every later registry read and the rule
                // database depend on.
                read_registryini();

                // A failed rule database read ends the thread here, before the loop, so no license
                // checks run until the service restarts.
                if (!ReadRegRdb())
                {
                    return;
                }

                // Must precede InitializeLinks, which puts the language id into both links.
                read_locale_info();

                if (m_cs == null)
                {
                    m_cs = ConfigurationService.CreateInstance();
                }

                // The serial key is needed before InitializeLinks, because the purchase link
                // carries it.
                IRule rule = (IRule)m_cs.Read("Rule://general/<General>");

                m_strSerialKey = (string)rule.GetValue("SERIAL");
                m_strAdministratorEmail = (string)rule.GetValue("MANAGEREMAIL");

                // Also before InitializeLinks, which sends m_PFBase as pfb.
                read_pfbase();

                InitializeLinks();

                // Baseline update number; CheckLicense rereads the rule only when the database
                // number moves past this value.
                m_nDBUsn = (int)m_cs.GetDBValue(ConfigurationService.DBVALUE_UPDATENO);

                rule.Close();

                // First check runs at once instead of after the first five-minute wait.
                CheckLicense();
            }
            catch (Exception ex)
            {
                // Setup failures are logged, but the loop below still starts and retries
                // CheckLicense every cycle.
                Trace.WriteLine("exception: " + ex.ToString(), CATEGORY);
                m_host.LogException("licsvc", ex);
            }

            // WaitOne returns true when Stop has set the event and false after the five-minute
            // timeout, which triggers the next check.
            while (true)
            {
                // wait for signal to stop or do checking
                bool bShutdown = m_shutdownEvent.WaitOne(FIVEMIN, false);

                if (bShutdown)
                {
                    Trace.WriteLine("Stop requested", CATEGORY);
                    return;
                }

                try
                {
                    // Any exception in a check is logged and the loop goes on, so one bad cycle
                    // does not end the service.
                    CheckLicense();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("exception: " + ex.Message, CATEGORY);
                    m_host.LogException("licsvc", ex);
                }
            }
        }

        /// <summary>
        /// Reads the installation ID value under the product root and joins it with the product id,
        /// language, version and PFBase into two redirect links. Only the purchase link carries the
        /// serial key, and only the extend link carries src=1. The method returns true whenever it
        /// returns.
        /// </summary>
        private bool InitializeLinks()
        {
            //--Get installation id
            using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(m_strProductRegistryRoot))
            {
                string instid = (string)reg.GetValue("ID");
                m_strExtendEvaluationLink = m_strRedirectURL + "?page=exteval&iid=" + instid + "&pid=" + m_strProductId + "&lid=" + m_strLanguageId + "&vid=" + m_strMajorVersion + "&src=1&pfb=" + m_PFBase;
                Trace.WriteLine("Extend evaluation link: " + m_strExtendEvaluationLink, CATEGORY);

                m_strBuyProductLink = m_strRedirectURL + "?page=shop&iid=" + instid + "&pid=" + m_strProductId + "&lid=" + m_strLanguageId + "&vid=" + m_strMajorVersion + "&key=" + m_strSerialKey + "&pfb=" + m_PFBase;
                Trace.WriteLine("Buy product link: " + m_strBuyProductLink, CATEGORY);
            }
            return true;
        }

        /// <summary>
        /// Rereads the key and email if the configuration changed, checks the key, and then follows
        /// one of two paths. For evaluation keys it sends expiry and seven-day warnings. For other
        /// keys it sends subscription reminders, AV or AS partial-evaluation notices by edition,
        /// and user-limit grace-period notices. Registry flags make each notice go out once per
        /// stage.
        /// </summary>
        private void CheckLicense()
        {
            Trace.WriteLine("CheckLicense()", CATEGORY);
            int nCurDB = (int)m_cs.GetDBValue(ConfigurationService.DBVALUE_UPDATENO);
            // A different update number means the configuration was saved since the last read, so
            // the key, email and links are refreshed before checking.
            if (m_nDBUsn != nCurDB)
            {
                Trace.WriteLine("Refreshing db", CATEGORY);
                IRule rule = (IRule)m_cs.Read("Rule://general/<General>");

                m_strSerialKey = (string)rule.GetValue("SERIAL");
                m_strAdministratorEmail = (string)rule.GetValue("MANAGEREMAIL");

                InitializeLinks();

                m_nDBUsn = (int)m_cs.GetDBValue(ConfigurationService.DBVALUE_UPDATENO);

                rule.Close();
            }

            // A new Regcount is built each cycle from the current key, so a changed key takes
            // effect on the next check.
            using (Regcount rc = new Regcount(m_strSerialKey))
            {
                int dl = 0;
                // Logs only whether a key is present, writing asterisks in place of the key
                // itself.
                Trace.WriteLine(string.Format("license key: {0}", string.IsNullOrEmpty(m_strSerialKey) ? "" : "****"), CATEGORY);
                
                // With an invalid key nothing is sent and no flag is touched.
                if (!rc.IsLicKeyValid)
                {
                    Trace.WriteLine("Invalid license key", CATEGORY);
                    
                    return;
                }

                bool bIsEvaluation,
                     bIsExtendedEval,
                     bIsPartialExtendedEval;

                bool bIsNFR = false;

                bIsEvaluation = rc.IsEvaluation;
                // The call also returns a day count through dl, which drives the seven-day
                // warnings and the token values below.
                bIsExtendedEval = rc.IsExtendedEvalExpired(out dl);
                bIsPartialExtendedEval = rc.IsFlagSet(Regcount.E_PARTIAL_EVALUATION);
                int edition = rc.Edition;
                bIsNFR = rc.IsFlagSet(Regcount.E_NOT_FOR_RESALE);

                Trace.WriteLine(string.Format("EF: {0}", (bIsEvaluation?"Yes":"No")), CATEGORY);
                Trace.WriteLine(string.Format("PEF: {0}", (bIsPartialExtendedEval?"Yes":"No")), CATEGORY);
                Trace.WriteLine(string.Format("EE: {0}", (bIsExtendedEval?"Yes":"No")), CATEGORY);
                if (!bIsExtendedEval)
                {
                    Trace.WriteLine(string.Format("EDL: {0}", dl), CATEGORY);
                }

                Trace.WriteLine(string.Format("ED: {0}", edition), CATEGORY);

                // Both plugin states are read on every pass, whatever the edition; an exception
                // from either aborts this check and is logged by ServiceMain.
                bool bAVEnabled = read_av_enabled();
                bool bASEnabled = read_as_enabled();

                // Evaluation keys get only the evaluation notices; the subscription and user-limit
                // logic below is skipped for them.
                if (bIsEvaluation == true)
                {
                    if (bIsExtendedEval == true)
                    {
                        m_nEvaluationDaysLeft = dl;

                        // The evalexpired flag allows one expiry notice; it is reset to false on
                        // any later pass where the evaluation is not expired.
                        if (!is_gp_sent("evalexpired"))
                        {
                            if (bIsNFR)
                            {
                                notify("licevalexpirednfr");
                            }
                            else
                            {
                                notify("licevalexpired");
                            }
                            
                            set_gp_flag("evalexpired", true);
                        }
                    }
                    else
                    {
                        if (bIsExtendedEval == false)
                        {
                            // clear flag -> not extended
                            set_gp_flag("evalexpired", false);

                            // Warnings start once seven or fewer days remain. Example: dl = 5
                            // gives m_nEvaluationDaysLeft = 3 and stores 5; the next day dl = 4 no
                            // longer matches the stored 5, so another warning goes out, one per
                            // day.
                            if (dl <= 7)
                            {
                                m_nEvaluationDaysLeft = dl - 2;

                                // Negative counts are clamped to 0, so all days past zero share
                                // one stored value and produce a single notice.
                                if (dl < 0)
                                {
                                    dl = 0;
                                }

                                if (!is_gp_sent("evalwillexpire", dl))
                                {
                                    if (bIsNFR)
                                    {
                                        notify("licevalwillexpirenfr");
                                    }
                                    else
                                    {
                                        notify("licevalwillexpire");
                                    }

                                    set_gp_flag("evalwillexpire", dl);
                                }
                            }
                        }
                        else
                        {
                            // license is fine
                            set_gp_flag("evalexpired", false);
                            set_gp_flag("evalwillexpire", false);
                        }
                    }
                }
                else
                {
                    // Non-evaluation keys: subscription reminders come first and are worked out
                    // from the decoded purchase date.
                    int SubscriptionDays;

                    // Throws if the key cannot be decoded, which ends this check before the AV, AS
                    // and user-limit parts run.
                    GetDaysRelativelyToSubscriptionExpiry(out SubscriptionDays);
                    Trace.WriteLine(string.Format("SUBDAYS: {0}", SubscriptionDays), CATEGORY);

                    string stringTempValue = "";

                    // SubscriptionDays is today minus the expiry date, negative before expiry.
                    // Notices fire only on exact five-day steps from -30 to 25; values between
                    // steps, such as -29 or 7, match no branch and change nothing. Each step has
                    // its own flag, built as "SubscriptionPreExpired" plus the value, e.g.
                    // "SubscriptionPreExpired-30".
                    if (SubscriptionDays == -30)
                    {
                        stringTempValue = string.Format("SubscriptionPreExpired{0}", SubscriptionDays);

                        if (!is_gp_sent(stringTempValue))
                        {
                            // Before expiry the token shows days remaining, e.g. SubscriptionDays
                            // -30 gives 30.
                            m_subscriptiondays = -SubscriptionDays;
                            notify("SubscriptionPreExpired");

                            set_gp_flag(stringTempValue, true);
                        }
                    }
                    else if (SubscriptionDays == -25)
                    {
                            stringTempValue = string.Format("SubscriptionPreExpired{0}", SubscriptionDays);

                            if (!is_gp_sent(stringTempValue))
                            {
                                m_subscriptiondays = -SubscriptionDays;
                                notify("SubscriptionPreExpired");

                                set_gp_flag(stringTempValue, true);
                            }
                    }
                    else if (SubscriptionDays == -20)
                    {
                        stringTempValue = string.Format("SubscriptionPreExpired{0}", SubscriptionDays);

                        if (!is_gp_sent(stringTempValue))
                        {
                            m_subscriptiondays = -SubscriptionDays;
                            notify("SubscriptionPreExpired");

                            set_gp_flag(stringTempValue, true);
                        }
                    }
                    else if (SubscriptionDays == -15)
                    {
                        stringTempValue = string.Format("SubscriptionPreExpired{0}", SubscriptionDays);

                        if (!is_gp_sent(stringTempValue))
                        {
                            m_subscriptiondays = -SubscriptionDays;
                            notify("SubscriptionPreExpired");

                            set_gp_flag(stringTempValue, true);
                        }
                    }
                    else if (SubscriptionDays == -10)
                    {
                        stringTempValue = string.Format("SubscriptionPreExpired{0}", SubscriptionDays);

                        if (!is_gp_sent(stringTempValue))
                        {
                            m_subscriptiondays = -SubscriptionDays;
                            notify("SubscriptionPreExpired");

                            set_gp_flag(stringTempValue, true);
                        }
                    }
                    else if (SubscriptionDays == -5)
                    {
                        stringTempValue = string.Format("SubscriptionPreExpired{0}", SubscriptionDays);

                        if (!is_gp_sent(stringTempValue))
                        {
                            m_subscriptiondays = -SubscriptionDays;
                            notify("SubscriptionPreExpired");

                            set_gp_flag(stringTempValue, true);
                        }
                    }
                    else if (SubscriptionDays == 0)
                    {
                        // Expiry day itself uses the plain "SubscriptionExpired" flag with no
                        // number.
                        if (!is_gp_sent("SubscriptionExpired"))
                        {
                            // On the expiry day the token is 30, the start of the 30-day window
                            // after expiry.
                            m_subscriptiondays = 30;
                            notify("SubscriptionExpired");

                            set_gp_flag("SubscriptionExpired", true);
                        }
                    }
                    else if (SubscriptionDays == 5)
                    {
                        stringTempValue = string.Format("SubscriptionExpired{0}", SubscriptionDays);

                        if (!is_gp_sent(stringTempValue))
                        {
                            // After expiry the token counts down the 30-day window, e.g.
                            // SubscriptionDays 5 gives 30 - 5 = 25.
                            m_subscriptiondays = 30 - SubscriptionDays;
                            notify("SubscriptionExpired");

                            set_gp_flag(stringTempValue, true);
                        }
                    }
                    else if (SubscriptionDays == 10)
                    {
                        stringTempValue = string.Format("SubscriptionExpired{0}", SubscriptionDays);

                        if (!is_gp_sent(stringTempValue))
                        {
                            m_subscriptiondays = 30 - SubscriptionDays;

                            notify("SubscriptionExpired");

                            set_gp_flag(stringTempValue, true);
                        }
                    }
                    else if (SubscriptionDays == 15)
                    {
                        stringTempValue = string.Format("SubscriptionExpired{0}", SubscriptionDays);

                        if (!is_gp_sent(stringTempValue))
                        {
                            m_subscriptiondays = 30 - SubscriptionDays;
                            notify("SubscriptionExpired");

                            set_gp_flag(stringTempValue, true);
                        }
                    }
                    else if (SubscriptionDays == 20)
                    {
                        stringTempValue = string.Format("SubscriptionExpired{0}", SubscriptionDays);

                        if (!is_gp_sent(stringTempValue))
                        {
                            m_subscriptiondays = 30 - SubscriptionDays;
                            notify("SubscriptionExpired");

                            set_gp_flag(stringTempValue, true);
                        }
                    }
                    else if (SubscriptionDays == 25)
                    {
                        stringTempValue = string.Format("SubscriptionExpired{0}", SubscriptionDays);

                        if (!is_gp_sent(stringTempValue))
                        {
                            m_subscriptiondays = 30 - SubscriptionDays;
                            notify("SubscriptionExpired");

                            set_gp_flag(stringTempValue, true);
                        }
                    }
                    else if (SubscriptionDays >= 30)
                    {
                        // From 30 days after expiry onwards a single no-filtering notice is sent
                        // and then suppressed by its flag.
                        if (!is_gp_sent("SubscriptionNoFiltering"))
                        {
                            notify("SubscriptionNoFiltering");

                            set_gp_flag("SubscriptionNoFiltering", true);
                        }
                    }
                    else if (SubscriptionDays < -30)
                    {
                        // license is fine
                        set_gp_flag("SubscriptionPreExpired-30", false);
                        // These names must match the strings built above by string.Format for each
                        // step; they are cleared only when more than 30 days remain before expiry,
                        // so a renewed subscription can trigger the whole series again.
                        set_gp_flag("SubscriptionPreExpired-25", false);
                        set_gp_flag("SubscriptionPreExpired-20", false);
                        set_gp_flag("SubscriptionPreExpired-15", false);
                        set_gp_flag("SubscriptionPreExpired-10", false);
                        set_gp_flag("SubscriptionPreExpired-5", false);

                        set_gp_flag("SubscriptionExpired", false);
                        set_gp_flag("SubscriptionExpired5", false);
                        set_gp_flag("SubscriptionExpired10", false);
                        set_gp_flag("SubscriptionExpired15", false);
                        set_gp_flag("SubscriptionExpired20", false);
                        set_gp_flag("SubscriptionExpired25", false);
                        set_gp_flag("SubscriptionNoFiltering", false);
                    }

                    // av evals
                    if (edition == Regcount.E_ELMSG)
                    {
                        // AV partial evaluation applies only to the E_ELMSG edition with the AV
                        // plugin group enabled; its expired and will-expire notices mirror the
                        // evaluation ones but use their own flags.
                        if (bIsPartialExtendedEval == true && bAVEnabled != false && bIsExtendedEval != false)
                        {
                            m_nEvaluationDaysLeft = dl;

                            if (!is_gp_sent("avevalexpired"))
                            {
                                if (bIsNFR)
                                {
                                    notify("licavevalexpirednfr");
                                }
                                else
                                {
                                    notify("licavevalexpired");
                                }

                                set_gp_flag("avevalexpired", true);
                            }
                        }
                        else
                        {
                            // Same seven-day rule as the evaluation branch: the stored flag holds
                            // the clamped day count, so a new warning goes out each time the count
                            // changes.
                            if (bIsPartialExtendedEval == true && bAVEnabled != false && bIsExtendedEval == false && dl <= 7)
                            {
                                m_nEvaluationDaysLeft = dl - 2;

                                if (dl < 0)
                                {
                                    dl = 0;
                                }

                                if (!is_gp_sent("avevalwillexpire", dl))
                                {
                                    if (bIsNFR)
                                    {
                                        notify("licavevalwillexpirenfr");
                                    }
                                    else
                                    {
                                        notify("licavevalwillexpire");
                                    }

                                    set_gp_flag("avevalwillexpire", dl);
                                }
                            }
                        }
                    }

                    // as evals
                    if (edition == Regcount.E_ASAPI)
                    {
                        // AS partial evaluation follows the same pattern for the E_ASAPI edition;
                        // here m_nEvaluationDaysLeft is set only when an expiry notice is about to
                        // go out.
                        if (bIsPartialExtendedEval == true && bASEnabled != false && bIsExtendedEval != false)
                        {
                            if (!is_gp_sent("asevalexpired"))
                            {
                                m_nEvaluationDaysLeft = dl;

                                if (bIsNFR)
                                {
                                    notify("licasevalexpirednfr");
                                }
                                else
                                {
                                    notify("licasevalexpired");
                                }

                                set_gp_flag("asevalexpired", true);
                            }
                        }
                        else
                        {
                            // Warning window and flag handling are the same as for the AV case,
                            // with "asevalwillexpire" holding the last day count warned about.
                            if (bIsPartialExtendedEval == true && bASEnabled != false && bIsExtendedEval == false && dl <= 7)
                            {
                                m_nEvaluationDaysLeft = dl - 2;

                                if (dl < 0)
                                {
                                    dl = 0;
                                }

                                if (!is_gp_sent("asevalwillexpire", dl))
                                {
                                    if (bIsNFR)
                                    {
                                        notify("licasevalwillexpirenfr");
                                    }
                                    else
                                    {
                                        notify("licasevalwillexpire");
                                    }

                                    set_gp_flag("asevalwillexpire", dl);
                                }
                            }
                        }
                    }

                    int regDayLeft = 0;
                    // Runs on every non-evaluation pass; regDayLeft is the number of grace days
                    // Regcount reports once the user limit is exceeded.
                    if (rc.AboveUserLimitGPNotification(out regDayLeft))
                    {
                        Trace.WriteLine(string.Format("AULGPDL: {0}", regDayLeft), CATEGORY);
                        m_nEvaluationDaysLeft = regDayLeft;

                        // The gpstarted flag stores the stage, not true or false. Example: 20 days
                        // left stores 30; when the count falls to 11, the stored 30 no longer
                        // matches 10, so a second start notice goes out. A count of 0 sends the
                        // expired notice once.
                        if ((regDayLeft > 0) && (regDayLeft <= 11))
                        {
                            if (!is_gp_sent("gpstarted", (int)10))
                            {
                                notify("licgpstarted");

                                set_gp_flag("gpstarted", (int)10);
                            }
                        }
                        else if (regDayLeft > 0)
                        {
                            if (!is_gp_sent("gpstarted", (int)30))
                            {
                                notify("licgpstarted");

                                set_gp_flag("gpstarted", (int)30);
                            }
                        }
                        else if (regDayLeft == 0)
                        {
                            if (!is_gp_sent("gpexpired"))
                            {
                                notify("licgpexpired");

                                set_gp_flag("gpexpired", true);
                            }
                        }
                    }
                    else
                    {
                        // Within the user limit, the grace-period flags and the evaluation flags
                        // are reset, so a later excess starts the notices again.
                        Trace.WriteLine(string.Format("NAUL"), CATEGORY);

                        set_gp_flag("gpstarted", false);
                        set_gp_flag("gpexpired", false);
                        set_gp_flag("evalexpired", false);
                        set_gp_flag("evalwillexpire", false);
                    }
                }
            }
        }
        

        /// <summary>
        /// Asks the remote configuration object which plugin group the plugin with id 2 belongs to
        /// and whether that group is enabled.
        /// </summary>
        private bool read_as_enabled()
        {
            RemotingActivator activator = new RemotingActivator();
            SelraNix.ML.MECS.IConfiguration cfg = (SelraNix.ML.MECS.IConfiguration)activator.GetObject(typeof(SelraNix.ML.MECS.IConfiguration));

            Int32 groupid = cfg.GetPluginGroupMembership(2);
            bool bEnabled = cfg.GetPluginGroupEnabled(groupid);

            Trace.WriteLine(string.Format("ASE enabled: {0}", bEnabled?"yes":"no"), CATEGORY);

            return bEnabled;
        }

        /// <summary>
        /// Two-step lookup in the configuration database: the membership rule gives the plugin
        /// group ID, and that group's rule holds ENABLED; a non-bool ENABLED value makes the cast
        /// throw.
        /// </summary>
        private bool read_av_enabled()
        {
            bool bEnabled;

            IRule membership_rule = (IRule)m_cs.Read(string.Format("Rule://{0}/<13>", "plugingroupmembership"));

            string pluginid = (string)membership_rule.GetValue("PLUGINGROUPID");

            membership_rule.Close();

            IRule rule = (IRule)m_cs.Read(string.Format("Rule://{0}/{1}", "plugingroups", pluginid));

            bEnabled = (bool)rule.GetValue("ENABLED");

            rule.Close();

            Trace.WriteLine(string.Format("AV enabled: {0}", bEnabled?"yes":"no"), CATEGORY);

            return bEnabled;
        }

        /// <summary>
        /// True only when the partial-evaluation flag is set and the edition is E_ELMSG or E_ASAPI;
        /// any other edition counts as not partial.
        /// </summary>
        private bool is_partial_evaliation(Regcount rc)
        {
            if (rc.IsFlagSet(Regcount.E_PARTIAL_EVALUATION))
            {
                if (rc.Edition == Regcount.E_ELMSG ||
                    rc.Edition == Regcount.E_ASAPI)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends one templated email to the administrator. It first works out the last license day
        /// for the [LASTLICDAY] token, then gathers mail statistics and fills the tokens. It
        /// returns without sending if the decoder fails for a partial-evaluation key. Send failures
        /// are only traced, so the caller still sets its flag and the notice is not retried.
        /// </summary>
        private void notify(string strTemplate)
        {
            Trace.WriteLine("Template: " + strTemplate, CATEGORY);

            Hashtable hTemplateTokens = new Hashtable();
            // Default base for the last license day; the non-evaluation, non-partial case below
            // adds days to now.
            DateTime dtInstallExpiry = DateTime.Now;

            using (Regcount regcount = new Regcount(m_strSerialKey))
            {
                // Full evaluation: last day = install time plus the evaluation period in days.
                if (regcount.IsEvaluation)
                {
                    dtInstallExpiry = regcount.InstallTime;
                    dtInstallExpiry = dtInstallExpiry.AddDays((double)regcount.EvaluationPeriod);
                }
                else if (is_partial_evaliation(regcount))
                {
                    // Partial evaluation takes its period from the decoded key rather than from
                    // Regcount.
                    GFD.Decoder d = new GFD.Decoder();
                    if (d.Init(76))
                    {
                        if (d.Decode(m_strSerialKey))
                        {
                            dtInstallExpiry = regcount.InstallTime;
                            dtInstallExpiry = dtInstallExpiry.AddDays((double)d.GetEvaluationPeriod());
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    // Otherwise the last day is counted from now; e.g. m_nEvaluationDaysLeft = 3
                    // gives today plus 2 days.
                    dtInstallExpiry = dtInstallExpiry.AddDays((double)(m_nEvaluationDaysLeft - 1));
                }
            }

            int scanned = 0;
            int blocked = 0;

            // Called outside any try block: a remoting failure here leaves notify before sending,
            // reaches ServiceMain's handler, and leaves the caller's flag unset, so the notice is
            // tried again next cycle.
            GetDashboardStatistic(out scanned, out blocked);

            Trace.WriteLine(string.Format("processed {0} blocked {1}", scanned, blocked), CATEGORY);

            // Token keys must match the placeholders in the templates; the two day tokens share
            // one value.
            hTemplateTokens["[LICDAYSLEFT]"] = (int)m_nEvaluationDaysLeft;
            hTemplateTokens["[GPDAYSLEFT]"] = (int)m_nEvaluationDaysLeft;
            hTemplateTokens["[SALES]"] = m_strSalesEmail;
            hTemplateTokens["[PRODUCTNAMESHORT]"] = m_strProductNameShort;
            // "d" is the short date pattern of the current culture.
            hTemplateTokens["[LASTLICDAY]"] = dtInstallExpiry.ToString("d");
            hTemplateTokens["[EVALEXTEND]"] = m_strExtendEvaluationLink;
            hTemplateTokens["[BUYPRODUCT]"] = m_strBuyProductLink;
            hTemplateTokens["[SUBSCRIPTIONDAYS]"] = (int)m_subscriptiondays;
            hTemplateTokens["[MAILTOTAL]"] = (int)scanned;
            hTemplateTokens["[MAILBLOCKED]"] = (int)blocked;
            hTemplateTokens["[LICENSEKEY]"] = m_strSerialKey;

            // The outer handler covers building the notification object, the inner one covers
            // filling and submitting the message; neither rethrows.
            try
            {
                // create notification object
                using (NotificationObject notify = new NotificationObject("http://templates.landetro.com/"+strTemplate))
                {
                    try
                    {
                        // create message
                        MessageEnvelope msg = new MessageEnvelope();

                        // fill in message
                        msg.Sender = m_strAdministratorEmail;
                        // The administrator address is both sender and only recipient, so an empty
                        // MANAGEREMAIL leaves the message without a usable address.
                        msg.AddRecipient(m_strAdministratorEmail);

                        // apply template tokens
                        notify.ResolveTemplates(hTemplateTokens);

                        // submit the notification
                        notify.Submit(msg);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("_notify exception: " + ex.Message, CATEGORY);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Failed to create notification object: " + ex.Message, CATEGORY);
            }
        }

        /// <summary>
        /// A flag counts as sent when the value exists under the licsvc subkey and is a non-zero
        /// number.
        /// </summary>
        private bool is_gp_sent(string val)
        {
            using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(m_strProductRegistryRoot + "\\licsvc"))
            {
                object retval = reg.GetValue(val);
                if (retval == null)
                {
                    return false;
                }

                // The stored value is cast to int, so it must be a DWORD as written by
                // set_gp_flag.
                if ((int)retval == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Staged variant: the flag counts as sent only when the stored number equals _v, so a new
        /// value means a new notice.
        /// </summary>
        private bool is_gp_sent(string val, int _v)
        {
            using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(m_strProductRegistryRoot + "\\licsvc"))
            {
                object retval = reg.GetValue(val);
                if (retval == null)
                {
                    return false;
                }

                return (int)retval == _v;
            }
        }

        /// <summary>
        /// Writes 1 or 0 under the licsvc subkey, opened for writing; is_gp_sent(string) reads it
        /// back.
        /// </summary>
        private void set_gp_flag(string val, bool bSet)
        {
            using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(
                                        m_strProductRegistryRoot + "\\licsvc",true))
            {
                reg.SetValue(val, (bSet ? (int)1 : (int)0));
            }
        }

        /// <summary>
        /// Stores the given number, such as a day count or stage, for is_gp_sent(string, int) to
        /// compare.
        /// </summary>
        private void set_gp_flag(string val, int _v)
        {
            using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(
                m_strProductRegistryRoot + "\\licsvc", true))
            {
                reg.SetValue(val, _v);
            }
        }

        /// <summary>
        /// Reads PFBase from the product's config subkey; if the value is absent the default 32
        /// stays.
        /// </summary>
        private void read_pfbase()
        {
            //--registry base
            using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(
                       m_strProductRegistryRoot + "\\config"))
            {
                object o = reg.GetValue("PFBase");

                if (o == null)
                {
                    return;
                }

                m_PFBase = (int)o;
            }
        }

        /// <summary>
        /// Reads both registry roots from the registrykey section of registrykey.ini in the
        /// application directory, into buffers of 1000 characters.
        /// </summary>
        private void read_registryini()
        {
            //--registry base
            System.Text.StringBuilder product_registry_root_sb = new System.Text.StringBuilder(1000, 1000);
            System.Text.StringBuilder suite_registry_root_sb = new System.Text.StringBuilder(1000, 1000);

            // An absent usekey entry gives an empty product root.
            GetPrivateProfileString("registrykey", "usekey", "", product_registry_root_sb, 1000, m_strApplicationPath + "\\registrykey.ini");
            m_strProductRegistryRoot = product_registry_root_sb.ToString();
            Trace.WriteLine("registry root: " + m_strProductRegistryRoot, CATEGORY);

            GetPrivateProfileString("registrykey", "suitekey", "", suite_registry_root_sb, 1000, m_strApplicationPath + "\\registrykey.ini");
            m_strSuiteRegistryRoot = suite_registry_root_sb.ToString();
            Trace.WriteLine("suite registry root: " + m_strSuiteRegistryRoot, CATEGORY);
        }

        /// <summary>
        /// Reads the ProductPath application setting; read_registryini depends on it.
        /// </summary>
        private void get_application_directory()
        {
            //--application base
            string appname = System.Configuration.ConfigurationSettings.AppSettings["ProductPath"];
            m_strApplicationPath = appname;
            Trace.WriteLine("application path: " + m_strApplicationPath, CATEGORY);
        }

        /// <summary>
        /// Sets the language id used in the links from the first two characters the locale call
        /// returns; any failure falls back to "EN".
        /// </summary>
        private void read_locale_info()
        {
            //--locale
            try
            {
                string myBuffer = new string(' ', 256);
                int length_read = GetLocaleInfo((uint)((int)0x0800), (uint)0x00000003, myBuffer, 256);

                // At least two characters are needed to form the id; shorter results keep the
                // current value.
                if (length_read >= 2)
                {
                    Trace.WriteLine("locale info: " + myBuffer.ToString(), CATEGORY);

                    m_strLanguageId = myBuffer[0].ToString();
                    m_strLanguageId += myBuffer[1].ToString();

                    Trace.WriteLine("using language id: " + m_strLanguageId, CATEGORY);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Failed to read locale info, using EN: " + ex.Message, CATEGORY);
                m_strLanguageId = "EN";
            }
        }

        /// <summary>
        /// Opens the COM rule database under the product root and reads the sales email, redirect
        /// URL, short product name and major version. It returns false if any read or cast throws,
        /// which stops ServiceMain before its loop. The finally block releases the COM objects and
        /// only logs release failures.
        /// </summary>
        private bool ReadRegRdb()
        {
            // Preset so the field holds a value if the database cannot be read.
            m_strSalesEmail = "sales@landetro.com";

            IGFIRULEDB Database = null;
			IGFIRULE Rule = null;
			REGDB mDB;
			string config;

            bool bRetVal = false;

			try 
			{
				// The database is opened with a REGROOT setting pointing at the product registry
				// root.
				mDB = new REGDBClass();
				config = "REGROOT=";
				config += m_strProductRegistryRoot;
				
				((IGFIDB)mDB).Open(1, config);
				
				Database = (IGFIRULEDB)mDB;
				Rule = Database.Read("Rule://WEBSITES/SALES");
				m_strSalesEmail = (string)Rule.GetValue("EMAIL");
				Trace.WriteLine("Sales email: " + m_strSalesEmail, CATEGORY);
				Rule = Database.Read("Rule://WEBSITES/ECOM");
				m_strRedirectURL = (string)Rule.GetValue("URL");
				Trace.WriteLine("URL: " + m_strRedirectURL, CATEGORY);

				Rule = Database.Read("Rule://PRODUCTNAME/<default>");
				m_strProductNameShort = (string)Rule.GetValue("SHORT");
				Trace.WriteLine("Product name short: " + m_strProductNameShort, CATEGORY);
				// MAJORVER is cast to int before conversion, so a non-integer value throws and the
				// method returns false.
				m_strMajorVersion = ((int)Rule.GetValue("MAJORVER")).ToString();
				Trace.WriteLine("Major version: " + m_strMajorVersion, CATEGORY);
                bRetVal = true;
			} 
			catch (Exception ex) 
			{
				Trace.WriteLine("regrdb exception: " + ex.Message, CATEGORY);
                bRetVal = false;
			}
			finally
			{
				// Each release has its own try, so a failure releasing the database does not skip
				// the release of the rule.
				try
				{
                    Marshal.ReleaseComObject(Database);
                }
                catch (InvalidCastException)
                {
					Trace.WriteLine("REGDRB not a COM object", CATEGORY);
                }
                catch (NullReferenceException)
                {
					Trace.WriteLine("REGDRB is null", CATEGORY);
                }
				catch (Exception ex)
				{
					Trace.WriteLine("REGDRB release exception: " + ex.Message, CATEGORY);
				}
				try
				{
                    Marshal.ReleaseComObject(Rule);
                }
                catch (InvalidCastException)
                {
					Trace.WriteLine("REGDRB::Rule not a COM object", CATEGORY);
                }
                catch (NullReferenceException)
                {
					Trace.WriteLine("REGDRB::Rule is null", CATEGORY);
                }
				catch (Exception ex)
				{
					Trace.WriteLine("REGDRB::Rule release exception: " + ex.Message, CATEGORY);
				}
			}
            return bRetVal;
        }

        /// <summary>
        /// Decodes the serial key, adds the maintenance months to the purchase date to get the
        /// expiry date, and returns today minus expiry in whole days. Example: expiry 20 days ahead
        /// gives -20, and 5 days past gives 5. It throws if the decoder cannot be set up or the key
        /// cannot be decoded.
        /// </summary>
        private void GetDaysRelativelyToSubscriptionExpiry(out int days)
        {
            days = 0;

            GFD.Decoder dec = new GFD.Decoder();

            if (dec.Init(76))
            {
                if (dec.Decode(m_strSerialKey))
                {
                    DateTime OriginalSubscription = new DateTime(dec.GetPurchaseYear(),
                                                                    dec.GetPurchasemonth(),
                                                                    dec.GetPurchaseday());

                    // AddMonths clamps to the end of a shorter month, e.g. the 31st plus one month
                    // lands on that month's last day.
                    OriginalSubscription = OriginalSubscription.AddMonths(dec.GetMaintenanceMonths());

                    Trace.WriteLine(string.Format("EXP: {0}/{1}/{2}",
                                OriginalSubscription.Year,
                                OriginalSubscription.Month,
                                OriginalSubscription.Day), CATEGORY);

                    // Both operands are at midnight, so Days is an exact day count.
                    TimeSpan DaysSpan = DateTime.Today - OriginalSubscription;

                    days = DaysSpan.Days;
                }
                else
                {
                    Trace.WriteLine("error: failed to decode key",CATEGORY);
                    // The exception leaves CheckLicense; ServiceMain logs it and retries next
                    // cycle.
                    throw new Exception("failed to decode key");
                }
            }
            else
            {
                Trace.WriteLine("error: failed to init decoder",CATEGORY);
                throw new Exception("failed to init decode");
            }            
        }

        /// <summary>
        /// Fetches dashboard mail statistics through remoting and sums them: processed points give
        /// scanned, while malware, content-filtering and spam points together give blocked.
        /// Example: 3 malware, 2 content and 10 spam counts give blocked = 15.
        /// </summary>
        private void GetDashboardStatistic(out int scanned, out int blocked)
        {
            scanned = 0;
            blocked = 0;

            RemotingActivator activator = new RemotingActivator();
            IRemotingHelper rh = (IRemotingHelper)activator.GetObject(typeof(IRemotingHelper));

            DashboardEmailStatsObj eso = rh.GetDashboardEmailStats(
                DateTime.Today.AddDays(-5),
                MEC.Configuration.Base.REFRESH.MONTHLY,
                false);

            foreach (DashboardEmailCategoryStatsObj catobj in eso.ProcessedPoints)
            {
                scanned += catobj.Count;
            }

            // Malware, content-filtering and spam counts all add into the one blocked total.
            foreach (DashboardEmailCategoryStatsObj catobj in eso.MalwarePoints)
            {
                blocked += catobj.Count;
            }

            foreach (DashboardEmailCategoryStatsObj catobj in eso.ContentFilteringPoints)
            {
                blocked += catobj.Count;
            }

            foreach (DashboardEmailCategoryStatsObj catobj in eso.SpamPoints)
            {
                blocked += catobj.Count;
            }
        }
	}
}

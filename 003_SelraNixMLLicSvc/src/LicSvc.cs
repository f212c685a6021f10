/*
 * Runs a licence-checking plugin inside a service host. Init stores the host, Start opens a worker
 * thread, and Stop signals that thread and waits for it. The worker first collects settings from
 * an app setting, an INI file, the registry, a COM rule database, the OS locale and the
 * configuration service. It then checks the licence at once and again every five minutes. Each
 * check may mail a template-based notice to the administrator, and flags under the product's
 * "licsvc" registry key keep the same notice from being sent twice.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Threading;
using System.Diagnostics;
using System.ServiceProcess;
using System.Text;
using System.Collections;

using Microsoft.Win32;

using MEC.ConfigurationServices;
using SelraNix.ML.NS;
using SelraNix.ML.SVC;
using SelraNix.ML.RCRemoting;

using GFD;

using REGRDBLib;

namespace SelraNix.ML.LicSvc
{
  /// <summary>
  /// Each instance keeps all the settings read by ServiceMain in fields, and CheckLicense and
  /// notify read them on every cycle.
  /// </summary>
  public class LicSvc : MarshalByRefObject /* MarshalByRefObject so that we can configure in .conf */, IServicePlugin
  {
    /// <summary>
    /// Set by Init and used by Start, Stop and the worker thread, so Init must come before Start.
    /// </summary>
    private IServiceHost m_host = null;

    protected Thread m_thread = null;
    /// <summary>
    /// Created in Start; Stop sets it to end the five-minute wait in ServiceMain.
    /// </summary>
    private ManualResetEvent m_shutdownEvent = null;
    /// <summary>
    /// Five minutes in milliseconds, used as the wait between licence checks.
    /// </summary>
    private const int FIVEMIN = 1000*60*5;

    private MEC.ConfigurationServices.ConfigurationService m_cs = null;

    string m_strSuiteRegistryRoot = "";
    string m_strProductRegistryRoot = "";
    string m_strApplicationPath = "";

    // REGRDB-related
    string m_strSalesEmail = "";
    string m_strProductNameShort = "";
    string m_strMajorVersion = "";
    string m_strExtendEvaluationLink = "";
    string m_strBuyProductLink = "";
    string m_strRedirectURL = "";
    /// <summary>
    /// These defaults are part of both links; read_locale_info may replace the language id.
    /// </summary>
    string m_strProductId = "MSEC";
    string m_strLanguageId = "EN";

    /// <summary>
    /// Holds the day count last worked out by CheckLicense; notify puts it into the mail templates
    /// and uses it for the last-day date.
    /// </summary>
    int m_nEvaluationDaysLeft = 0;

    /// <summary>
    /// Keeps 32 unless read_pfbase finds a PFBase value in the registry.
    /// </summary>
    int m_PFBase = 32;

    string m_strSerialKey = "";

    // from General under MgtSec
    string m_strAdministratorEmail = "";

    // usn of the core database, used to track db changes
    int m_nDBUsn;

    private const string CATEGORY = "LicSvc";


    public LicSvc()
    {
      // Loads remoting settings from the running executable's path plus ".config". A failure is
      // only traced, so the object is still built.
      Trace.WriteLine("Initializing remoting", CATEGORY);

      try
      {
	      string remoteURI = Process.GetCurrentProcess().MainModule.FileName;
	      remoteURI += ".config";
        RemotingConfiguration.Configure(remoteURI);
      }
      catch(Exception ex)
      {
        Trace.WriteLine("exception: " + ex.ToString(), CATEGORY);
      }

      Trace.WriteLine("remoting initialized", CATEGORY);
    }

    /**
     * IServicePlugin implementation: Start
     */
    public bool Start()
    {
      // Start needs m_host, so it only works after Init.
      m_host.LogEvent("Starting lic checking service", 1000);
      ThreadStart ts = new ThreadStart (ServiceMain);

      // The event must exist before the thread starts, because ServiceMain waits on it.
      m_shutdownEvent = new ManualResetEvent(false);

      m_thread = new Thread(ts);
      m_thread.Start();

      return true;
    }

    /**
     * IServicePlugin implementation: Init
     */
    public bool Init(IServiceHost host)
    {
      m_host = host;
      return true;
    }
    
    /**
     * IServicePlugin implementation: Stop
     */
    public void Stop()
    {
      m_host.LogEvent("Stopping lic checking service", 3000);
      // Waking the event makes WaitOne return true, and the loop breaks on it. Join waits at most
      // ten seconds and does not stop the thread if it is still busy.
      m_shutdownEvent.Set();
      m_thread.Join(10*1000);
    }

    // <summary>
    // IServicePlugin::GetPluginName
    // </summary>
    public string GetPluginName()
    {
      return "SelraNix.ML.LicSvc.LicSvc";
    }

    // our lifetime should be infinite
    public override Object InitializeLifetimeService() 
    { 
      // A null lease makes the remoted object live for as long as the process does.
      return null; 
    } 


    /// <summary>
    /// The setup steps depend on their order. The INI path needs the application path, ReadRegRdb
    /// and read_pfbase need the product registry root, and the links need the serial key, PFBase,
    /// language, version and redirect URL. If ReadRegRdb returns false, the thread ends before the
    /// loop and no periodic checks run. An exception during setup is only logged, and the loop
    /// still starts.
    /// </summary>
    protected void ServiceMain()
    {
      Trace.WriteLine("ServiceMain()", CATEGORY);
      try
      {
        // get application path
        get_application_directory();
        // get product registry root path
        read_registryini();
        // get product shortname from RegRdb.xml
        // which also provides useful links as well
        if(ReadRegRdb() == false)
          return;

        // get LanguageId
        read_locale_info();

        // read core database
        if(m_cs == null)
          m_cs = MEC.ConfigurationServices.ConfigurationService.CreateInstance();

        // The General rule supplies the serial key and the administrator address. The address is
        // used as both sender and recipient in notify.
        MEC.ConfigurationServices.IRule rule = m_cs.Read("Rule://general/<General>");

        m_strSerialKey = (string)rule.GetValue("SERIAL");
        m_strAdministratorEmail = (string)rule.GetValue("MANAGEREMAIL");

        // PFBase
        read_pfbase();

        // initialize link
        InitializeLinks();

        // this variable is used to track db changes
        // if there were changes, refresh currently selected database
        m_nDBUsn = (int)m_cs.GetDBValue(DBPROPERTIES.PROPERTY_USN);

        // no more reading...
        rule.Close();

        CheckLicense();
      }
      catch(Exception ex)
      {
        Trace.WriteLine("exception: " + ex.ToString(), CATEGORY);
        m_host.LogException("licsvc", ex);
      }

      // Runs until the shutdown event is set. An exception in one check is logged, and the next
      // check still comes five minutes later.
      while(true)
      {
        // check if told to stop
        bool abort = m_shutdownEvent.WaitOne(FIVEMIN, false);

        if (abort) 
        {
          Trace.WriteLine("Stop requested", CATEGORY);
          break;
        }

        // do the lic check
        try
        {
          CheckLicense();
        }
        catch(Exception ex)
        {
          Trace.WriteLine("exception: " + ex.Message, CATEGORY);
          m_host.LogException("licsvc", ex);
        }
      }
    }


    /// <summary>
    /// Builds the extend-evaluation and buy links by appending query parameters to the redirect
    /// URL. Only the buy link carries the serial key. The installation id comes from the ID value
    /// under the product registry root. Called at startup and whenever CheckLicense sees a new USN.
    /// </summary>
    private bool InitializeLinks()
    {
      using(RegistryKey rk = Registry.LocalMachine.OpenSubKey(m_strProductRegistryRoot))
      {
        string strCurrentInstallationId = (string)rk.GetValue("ID");

        m_strExtendEvaluationLink = m_strRedirectURL  +
          "?page=exteval" +
          "&iid=" + strCurrentInstallationId +
          "&pid=" + m_strProductId +
          "&lid=" + m_strLanguageId + // PRMLANG,
          "&vid=" + m_strMajorVersion +
          "&src=1" +   // email
          "&pfb=" + m_PFBase;

        Trace.WriteLine("Extend evaluation link: " + m_strExtendEvaluationLink, CATEGORY);

        m_strBuyProductLink = m_strRedirectURL +
          "?page=shop" +
          "&iid=" + strCurrentInstallationId +
          "&pid=" + m_strProductId +
          "&lid=" + m_strLanguageId + // PRMLANG,
          "&vid=" + m_strMajorVersion +
          "&key=" + m_strSerialKey
          + "&pfb=" + m_PFBase;

        Trace.WriteLine("Buy product link: " + m_strBuyProductLink, CATEGORY);
      }
    
      return true;
    }


    /// <summary>
    /// Rereads the settings when the database USN has changed, then takes one of three licence
    /// branches: evaluation notice, over-user-limit grace period, or neither. Each branch compares
    /// and updates its flags under the licsvc key, so a notice already recorded there is not sent
    /// again.
    /// </summary>
    private void CheckLicense()
    {
      Trace.WriteLine("CheckLicense()", CATEGORY);

      int nNewDBUsn = (int)m_cs.GetDBValue(DBPROPERTIES.PROPERTY_USN);

      // A changed USN means the configuration data was written since the last read, so the serial
      // key, email and links are refreshed. The USN is then stored again.
      if(m_nDBUsn != nNewDBUsn)
      {
        Trace.WriteLine("Refreshing db", CATEGORY);
        // get serial key and admin email
        MEC.ConfigurationServices.IRule rule = m_cs.Read("Rule://general/<General>");

        m_strSerialKey = (string)rule.GetValue("SERIAL");
        m_strAdministratorEmail = (string)rule.GetValue("MANAGEREMAIL");
     
        // refresh links
        InitializeLinks();
        // update USN value
        m_nDBUsn = (int)m_cs.GetDBValue(DBPROPERTIES.PROPERTY_USN);
        // no more reading...
        rule.Close();
      }

      // do license checks
      // 1. check the installtime#licenseinfo if the evaluation has expired
      // 2. check the lastcounteddate#usercount
      int nDaysLeft = 0;

      using(Regcount rc = new Regcount(m_strSerialKey))
      {
        // An invalid key returns early and leaves every flag as it was.
        if(rc.IsLicKeyValid == false)
        {
          Trace.WriteLine("Invalid license key", CATEGORY);
          return;
        }

        if(rc.EvalExpiredNotification(ref nDaysLeft))
        {
          m_nEvaluationDaysLeft = nDaysLeft;
          Trace.WriteLine("EDL: " + nDaysLeft, CATEGORY);
          DateTime today = DateTime.Now.Date;
          DateTime lastCountedTime = rc.InstallTime.Date;
          TimeSpan tsSinceLastCount = today - lastCountedTime;
          // The day count is worked out again from the install date. For example, a 30-day period
          // installed 10 days ago gives 30 - 10 + 1 = 21. The two clamps below keep the result
          // between 0 and the period: installed today gives 31, which becomes 30, and 40 days ago
          // gives -9, which becomes 0.
          nDaysLeft = rc.EvaluationPeriod - tsSinceLastCount.Days + 1;

          if(nDaysLeft < 0)
            nDaysLeft = 0;

          Trace.WriteLine("EDL2: " + nDaysLeft, CATEGORY);

          if(nDaysLeft > rc.EvaluationPeriod)
            nDaysLeft = rc.EvaluationPeriod;

          m_nEvaluationDaysLeft = nDaysLeft;

          bool bIsNFR = false;

          // The decoder only chooses between the NFR and normal template. If Init or Decode fails,
          // bIsNFR stays false and the normal template is sent.
          GFD.Decoder decoder = new GFD.Decoder();

          if(decoder.Init(29))
          {
            if(decoder.Decode(m_strSerialKey))
            {
              bIsNFR = decoder.IsNfr();
            }
            else
            {
              Trace.WriteLine("error: failed to decode key", CATEGORY);
            }
          }
          else
          {
            Trace.WriteLine("error: failed to init decoder", CATEGORY);
          }

          if(nDaysLeft == 0)
          {
            // The expired flag holds rc.LastCountedTime, not a plain 1, so the expired notice is
            // sent again only when that value differs from the stored one.
            if(!is_gp_sent("evalexpired", rc.LastCountedTime))
            {
              if(bIsNFR)
                notify("licevalexpirednfr");
              else
                notify("licevalexpired");

              set_gp_flag("evalexpired", rc.LastCountedTime);
            }
          }
          else if(nDaysLeft == 1)
          {
            // Clearing the expired flag lets a later expiry send its notice again. The will-expire
            // flag stores the day count, so each of days 5 to 1 gets exactly one warning.
            set_gp_flag("evalexpired", false);
            if(!is_gp_sent("evalwillexpire", 1))
            {
              if(bIsNFR)
                notify("licevalwillexpirenfr");
              else
                notify("licevalwillexpire");

              set_gp_flag("evalwillexpire", 1);
            }
          }
          else if(nDaysLeft == 2)
          {
            set_gp_flag("evalexpired", false);
            if(!is_gp_sent("evalwillexpire", 2))
            {
              if(bIsNFR)
                notify("licevalwillexpirenfr");
              else
                notify("licevalwillexpire");

              set_gp_flag("evalwillexpire", 2);
            }
          }
          else if(nDaysLeft == 3)
          {
            set_gp_flag("evalexpired", false);
            if(!is_gp_sent("evalwillexpire", 3))
            {
              if(bIsNFR)
                notify("licevalwillexpirenfr");
              else
                notify("licevalwillexpire");

              set_gp_flag("evalwillexpire", 3);
            }
          }
          else if(nDaysLeft == 4)
          {
            set_gp_flag("evalexpired", false);
            if(!is_gp_sent("evalwillexpire", 4))
            {
              if(bIsNFR)
                notify("licevalwillexpirenfr");
              else
                notify("licevalwillexpire");

              set_gp_flag("evalwillexpire", 4);
            }
          }
          else if(nDaysLeft == 5)
          {
            set_gp_flag("evalexpired", false);
            if(!is_gp_sent("evalwillexpire", 5))
            {
              if(bIsNFR)
                notify("licevalwillexpirenfr");
              else
                notify("licevalwillexpire");

              set_gp_flag("evalwillexpire", 5);
            }
          }
          else
          {
            // With more than five days left, both evaluation flags are reset to 0, so warnings
            // start again if the count later falls into the 1 to 5 range.
            set_gp_flag("evalexpired", false);
            set_gp_flag("evalwillexpire", false);
          }
        }
        else if(rc.AboveUserLimitGPNotification(ref nDaysLeft))
        {
          // A positive count sends the grace-started notice once. A count of 0 sends the
          // grace-expired notice once. Both stay marked until the final else branch clears them.
          m_nEvaluationDaysLeft = nDaysLeft;

          if(nDaysLeft > 0)
          {
            if(!is_gp_sent("gpstarted"))
            {
              notify("licgpstarted");
              set_gp_flag("gpstarted", true);
            }
          }
          else if(nDaysLeft == 0)
          {
            if(!is_gp_sent("gpexpired"))
            {
              notify("licgpexpired");
              set_gp_flag("gpexpired", true);
            }
          }
        }
        else
        {
          // Neither evaluation nor grace applies, so every flag is cleared, and a later evaluation
          // or grace period can notify again.
          set_gp_flag("gpstarted", false);
          set_gp_flag("gpexpired", false);
          set_gp_flag("evalexpired", false);
          set_gp_flag("evalwillexpire", false);
        }
      }
    }

    /// <summary>
    /// Fills a replacement table for the template named by strTemplate and sends it from and to the
    /// administrator address. Errors while creating or sending are only traced, so CheckLicense
    /// still sets its flag afterwards.
    /// </summary>
    private void notify(string strTemplate)
    {
      Trace.WriteLine("Template: " + strTemplate, CATEGORY);

      Hashtable	tReplacements = new Hashtable();

      DateTime lastEvalDay = DateTime.Now;
      using(Regcount rc = new Regcount(m_strSerialKey))
      {
        // For an evaluation key, the last day is the install time plus the period plus one day; a
        // 30-day period installed on the 1st gives the 1st plus 31 days. Otherwise it is now plus
        // m_nEvaluationDaysLeft minus one, so 3 days left gives two days from now.
        if(rc.IsEvaluation)
        {
          lastEvalDay = rc.InstallTime;
          lastEvalDay = lastEvalDay.AddDays(rc.EvaluationPeriod+1);
        }
        else
        {
          lastEvalDay = lastEvalDay.AddDays(m_nEvaluationDaysLeft-1);
        }
      }

      tReplacements["[LICDAYSLEFT]"] = m_nEvaluationDaysLeft;
      // Both the licence and grace placeholders get the same count, because CheckLicense stores
      // whichever count it last worked out in one field.
      tReplacements["[GPDAYSLEFT]"] = m_nEvaluationDaysLeft;
      tReplacements["[SALES]"] = m_strSalesEmail;
      tReplacements["[PRODUCTNAMESHORT]"] = m_strProductNameShort;
      tReplacements["[LASTLICDAY]"] = lastEvalDay.ToString("d");
      tReplacements["[EVALEXTEND]"] = m_strExtendEvaluationLink;
      tReplacements["[BUYPRODUCT]"] = m_strBuyProductLink;

      try
      {
        using(NotificationObject guno = new NotificationObject("http://templates.vendor.example/selranix/" + strTemplate))
        {
          try
          {
            MessageEnvelope me = new MessageEnvelope();

            me.Sender = m_strAdministratorEmail;
            me.AddRecipient(m_strAdministratorEmail);

            guno.ResolveTemplates(tReplacements);
            guno.Submit(me);
          }
          catch(Exception ex)
          {
            Trace.WriteLine("_notify exception: " + ex.Message, CATEGORY);
          }
        }
      }
      catch(Exception exx)
      {
        Trace.WriteLine("Failed to create notification object: " + exx.Message, CATEGORY);
      }
    }

    /// <summary>
    /// A missing value or 0 counts as not sent, and any other number counts as sent. The value is
    /// cast to int, so it must be stored as a DWORD, which is how set_gp_flag writes it.
    /// </summary>
    private bool is_gp_sent(string val)
    {
      using(RegistryKey rk = Registry.LocalMachine.OpenSubKey(m_strProductRegistryRoot + "\\licsvc"))
      {
        object o = rk.GetValue(val);
        if(o == null)
          return false;

        int n = (int)o;
        if(n == 0)
          return false;
        else
          return true;
      }
    }

    /// <summary>
    /// Counts as sent only when the stored number equals _v. For example, a stored 3 matches a
    /// check for day 3 but not for day 2.
    /// </summary>
    private bool is_gp_sent(string val, int _v)
    {
      using(RegistryKey rk = Registry.LocalMachine.OpenSubKey(m_strProductRegistryRoot + "\\licsvc"))
      {
        object o = rk.GetValue(val);
        if(o == null)
          return false;
        int n = (int)o;

        if( n == _v)
          return true;
        else
          return false;
      }
    }

    /// <summary>
    /// Stores true as 1 and false as 0. The key is opened writable under the product root.
    /// </summary>
    private void set_gp_flag(string val, bool bSet)
    {
      using(RegistryKey rk = Registry.LocalMachine.OpenSubKey(m_strProductRegistryRoot + "\\licsvc", true))
      {
        rk.SetValue(val, bSet ? 1 : 0);
      }
    }

    private void set_gp_flag(string val, int _v)
    {
      using(RegistryKey rk = Registry.LocalMachine.OpenSubKey(m_strProductRegistryRoot + "\\licsvc", true))
      {
        rk.SetValue(val, _v);
      }
    }

    /// <summary>
    /// Overrides the default 32 only when a PFBase value exists under the config subkey.
    /// </summary>
    private void read_pfbase()
    {
      using(RegistryKey rk = Registry.LocalMachine.OpenSubKey(m_strProductRegistryRoot + "\\config"))
      {
        object o = rk.GetValue("PFBase");
        if(o == null)
          return;

        m_PFBase = (int)o;
      }
    }

    private void read_registryini()
    {
      // Both buffers hold at most 1000 characters, matching the size passed to the API.
      StringBuilder strReply = new StringBuilder(1000, 1000);
      StringBuilder sb = new StringBuilder(1000, 1000);

      // Reads usekey from the registrykey section of registrykey.ini in the application directory.
      // A missing entry gives an empty string.
      GetPrivateProfileString(
				"registrykey", "usekey", "", 
				strReply, 1000, m_strApplicationPath + "\\registrykey.ini");

      m_strProductRegistryRoot = strReply.ToString();

      Trace.WriteLine("registry root: " + m_strProductRegistryRoot, CATEGORY);

      GetPrivateProfileString(
				"registrykey", "suitekey", "", 
				sb, 1000, m_strApplicationPath + "\\registrykey.ini");

      m_strSuiteRegistryRoot = sb.ToString();

      Trace.WriteLine("suite registry root: " + m_strSuiteRegistryRoot, CATEGORY);
    }


    private void get_application_directory()
    {
      // The ProductPath app setting gives the directory that holds registrykey.ini.
      string a = System.Configuration.ConfigurationSettings.AppSettings["ProductPath"];
      m_strApplicationPath = a;

      Trace.WriteLine("application path: " + m_strApplicationPath, CATEGORY);
    }

    // This method reads the Language ID from
    // the operating system
    private void read_locale_info()
    {
      try
      {
        // A 256-character string is passed as the output buffer, and the native call writes the
        // locale text into it.
        String LCData = new String(' ', 256);

        int iReturnValue;

        iReturnValue = GetLocaleInfo(1024 << 1, 3, LCData, 256);

        // Only the first two characters are kept as the language id, and only when the call
        // reports at least two. Otherwise the earlier value stays.
        if( iReturnValue >= 2 )
        {
          Trace.WriteLine("locale info: " + LCData, CATEGORY);

          m_strLanguageId = LCData[0].ToString();
          m_strLanguageId += LCData[1].ToString();

          Trace.WriteLine("using language id: " + m_strLanguageId, CATEGORY);
      
        }
      }
      catch( Exception e )
      {
        Trace.WriteLine("Failed to read locale info, using EN: " + e.Message, CATEGORY);
        // Any exception resets the language id to EN.
        m_strLanguageId = "EN";
      }
    }


    [DllImport("kernel32", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern
      int GetPrivateProfileString(
      string appName, string keyName, string Default,
      StringBuilder ReturnedString,
      int Size, string FileName);   

    [DllImport("kernel32.dll", EntryPoint = "GetLocaleInfo", CharSet = CharSet.Unicode)]
    private static extern int GetLocaleInfo (
      uint Locale,      
      uint LCType,    
      [In] [MarshalAs(UnmanagedType.LPWStr)] string lpLCData,   
      int cchData                  
      );


    /// <summary>
    /// Reads the sales email, redirect URL, short product name and major version from the rule
    /// database under the product registry root. It returns false on any exception, and ServiceMain
    /// then stops. The sales email is set before opening, so it keeps that value if the read fails.
    /// </summary>
    private bool ReadRegRdb()
    {
      // this is just temporary code
      // in case DefaultRegRdb.xml is incomplete
      m_strSalesEmail = "sales@vendor.example";

      IGFIRULEDB rdb = null;
      IGFIRULE rdbRule = null;

      try
      {
        REGDB regleimst = new REGDBClass();

        string xmlFile = "REGROOT=" + m_strProductRegistryRoot;

        ((IGFIDB)regleimst).Open(1, xmlFile);

        rdb = (IGFIRULEDB)regleimst;
        
        rdbRule = rdb.Read("Rule://WEBSITES/SALES");
        m_strSalesEmail = (string)rdbRule.GetValue("EMAIL");

        Trace.WriteLine("Sales email: " + m_strSalesEmail, CATEGORY);

        rdbRule = rdb.Read("Rule://WEBSITES/ECOM");
        m_strRedirectURL = (string)rdbRule.GetValue("URL");

        Trace.WriteLine("URL: " + m_strRedirectURL, CATEGORY);

        rdbRule = rdb.Read("Rule://PRODUCTNAME/<default>");
        m_strProductNameShort = (string)rdbRule.GetValue("SHORT");

	      Trace.WriteLine("Product name short: " + m_strProductNameShort, CATEGORY);

        // MAJORVER is read as an int and turned into text for the version parameter of both links.
        m_strMajorVersion = ((int)rdbRule.GetValue("MAJORVER")).ToString();

	      Trace.WriteLine("Major version: " + m_strMajorVersion, CATEGORY);



        return true;
      }
      catch(Exception ex)
      {
        Trace.WriteLine("regrdb exception: " + ex.Message, CATEGORY);
        return false;
      }
      finally
      {
        // Each release sits in its own try, so a failure on one object is traced and the second
        // release still runs.
        try
        {
          Marshal.ReleaseComObject(rdb);
        }
        catch(InvalidCastException)
        {
          Trace.WriteLine("REGDRB not a COM object", CATEGORY);
        }
        catch(NullReferenceException)
        {
          Trace.WriteLine("REGDRB is null", CATEGORY);
        }
        catch(Exception ex)
        {
          Trace.WriteLine("REGDRB release exception: " + ex.Message, CATEGORY);
        }
      
        try
        {
          Marshal.ReleaseComObject(rdbRule);
        }
        catch(InvalidCastException)
        {
          Trace.WriteLine("REGDRB::Rule not a COM object", CATEGORY);
        }
        catch(NullReferenceException)
        {
          Trace.WriteLine("REGDRB::Rule is null", CATEGORY);
        }
        catch(Exception ex)
        {
          Trace.WriteLine("REGDRB::Rule release exception: " + ex.Message, CATEGORY);
        }
      }

    }
  }
}

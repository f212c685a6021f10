using System;
using System.Collections;
using System.Text;
using MEC.ConfigurationServices;
using SelraNix.ML.NS;
using SelraNix.ML.SVC;
using MEC.ConfigurationServices.Base;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Diagnostics;
using System.Threading;


namespace SelraNix.ML.PS
{
	/// <summary>
	/// Context holds all data that needs to be passed between the main worker
	/// class PatchSvc, the patchcheck and the jobs that use the patchcheck
	/// component to check for patch updates.
	/// The final part of the job, the notification need access to all data used
	/// or generated in the job. In order to simplify data passing, all data is
	/// wrapped up in an object of the class Context which is accessible from within
	/// all the components of the patch checking service.
	/// </summary>
	internal class Context
	{
		/// <summary>
		/// Category is "PatchSvc"
		/// </summary>
		private const string CATEGORY = "PatchSvc";


		/// <summary>
		/// m_StopEvent is signaled when the service
		/// is stopped and expcted to quit
		/// </summary>
		private ManualResetEvent	m_StopEvent;


		/// <summary>
		/// m_cs is the instance to a SelraNix.ML.CS.ConfigurationSrvice which can
		/// be queried for all configuration information.
		/// </summary>
		private ConfigurationService m_cs = null;

		/// <summary>
		/// m_administrator is the email address of the product administrator that
		/// can be infomed of a new patch
		/// </summary>
		private string m_administrator;

		/// <summary>
		/// m_salesmail is the email address of the product manufacturer that
		/// can be informed of a new patch
		/// </summary>
		private string m_salesemail;

		/// <summary>
		/// m_productnameshort is the name of the product (e.g. MailEssentials, 
		/// MailSecurity, Info...)
		/// </summary>
		private string m_productnameshort;

		/// <summary>
		/// m_registryroot is the path in the registry to the Builds key which 
		/// holds version and buildnumber information (e.g. Management_Agent_v2_Dev1)
		/// This path should be relative to HKLM
		/// </summary>
		private string m_registryroot;

		/// <summary>
		/// m_applicationpath is the path, on disk, that holds the product (e.g.
		/// "C:\Program Files\LANDETRO\MailEssentials").
		/// </summary>
		private string m_applicationpath;

		/// <summary>
		/// m_patchcheckenabled
		/// </summary>
		private bool m_patchcheckenabled;

		/// <summary>
		/// m_interval
		/// </summary>
		private int  m_interval;

		/// <summary>
		/// m_patchlist is an array list of patchentries returned from 
		/// patchcheck::AutoPatchCheck.CheckForPatchUpdates() which can be 
		/// accessed through methods of this object.
		/// </summary>
		private ArrayList m_patchlist = new ArrayList();

		private string m_productid = "0";

		/// <summary>
		/// m_buildnumber is the build number of the installed product
		/// </summary>
		private uint   m_buildnumber = 20050101;

		/// <summary>
		/// Context requires the shutdown event and the configuration service.
		/// </summary>
		/// <param name="StopEvent"></param>
		/// <param name="cs"></param>
		public Context(ManualResetEvent StopEvent,ConfigurationService cs)
		{
			Trace.WriteLine( "registering CS instance", CATEGORY );
			m_StopEvent = StopEvent;

			try
			{
				m_cs = cs;
				Trace.WriteLine( "CS instance created", CATEGORY );
			}
			catch(Exception e)
			{
				Trace.WriteLine( "exception: " + e.ToString(), CATEGORY );
			}
		}


		/// <summary>
		/// ReadConfig() reads all configuration information regarding the patch
		/// checking function and stores them accordingly.
		/// Read() reads all configuration information of the patch check service
		/// and stores the values
		/// </summary>
		public void ReadConfig()
		{
			// get the directory that holds the product
			get_application_directory();

			get_product_id();

			// get the root of the products version/build number information and additional
			// config data as sales mail, product name, manager mail
			ReadRegRdb();

			// get the build number
			read_buildnumber();

			// read the general manager information
			IRule rule = m_cs.Read("Rule://general/<General>");
			m_administrator = (string)rule.GetValue("MANAGEREMAIL");
			rule.Close();

			// read the patch check configuration data
			rule = m_cs.Read("Rule://patchcheck/<patchcheck>");
			m_patchcheckenabled = (bool)rule.GetValue("ENABLERULE");
			m_interval = (int)rule.GetValue("INTERVAL");
			rule.Close();
		}


		private void read_buildnumber()
		{
			RegistryKey hklm	= Registry.LocalMachine;
			RegistryKey ver		= hklm.OpenSubKey( m_registryroot );

			if ( ver != null )
			{
				object build = ver.GetValue( "Build" );
				if ( build != null )
					m_buildnumber = (uint)(int)build;
				ver.Close();
			}
			Trace.WriteLine( "build number: " + m_buildnumber, CATEGORY );
		}


		public string ProductID
		{
			get
			{
				return m_productid;
			}
		}

		/// <summary>
		/// returns the StopEvent passed to the constructor
		/// </summary>
		public ManualResetEvent StopEvent
		{
			get
			{
				return m_StopEvent;
			}
		}

		/// <summary>
		/// returns the email address of the product administrator that
		/// can be infomed of a new patch
		/// </summary>
		public string Administrator
		{
			get
			{
				return m_administrator;
			}
		}

		/// <summary>
		/// returns the email address of the product manufacturer that can be informed
		/// on a new patch
		/// </summary>
		public string SalesEmail
		{
			get
			{
				return m_salesemail;
			}
		}

		/// <summary>
		/// returns the name of the product (e.g. MailEssentials, MailSecurity
		/// Info...)
		/// </summary>
		public string ProductNameShort
		{
			get
			{
				return m_productnameshort;
			}
		}

		/// <summary>
		/// returns the root (path) to the Builds key in the registry which holds 
		/// version and buildnumber information (e.g. Management_Agent_v2_Dev1)
		/// </summary>
		public string RegistryRoot
		{
			get
			{
				return m_registryroot;
			}
		}


		/// <summary>
		/// returns the path to where the product is installed. Use this to find
		/// ini files and alike
		/// </summary>
		public string ApplicationPath
		{
			get
			{
				return m_applicationpath;
			}
		}



		public bool PatchCheckEnabled
		{
			get
			{
				return m_patchcheckenabled;
			}
		}

		public int Interval
		{
			get
			{
				return m_interval;
			}
		}

		/// <summary>
		/// returns the ArrayList that has been filled by the situations object (and 
		/// never filled if checkforpatchupdate() for the situation object fails -
		/// or if the object returns a nil value with number_of_patches
		/// </summary>
		public ArrayList PatchList
		{
			get
			{
				return m_patchlist;
			}
		}



		public uint BuildNumber
		{
			get
			{
				return m_buildnumber;
			}
		}


		// imports GetPrivateProfileString from kernel32.
		[DllImport( "kernel32", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Auto, SetLastError = true )]
		private static extern int GetPrivateProfileString(
			string appName,
				string keyName, 
				string Default, 
				StringBuilder ReturnedString, 
				int Size, 
				string FileName ); 


		private void ReadRegRdb()
		{
			m_salesemail = "sales@landetro.com";
			REGRDBLib.REGDB db = null;
			try
			{
				//
				// Open the key with the product version and buildnumber information
				//
				StringBuilder sb	= new StringBuilder(1000,1000);
				GetPrivateProfileString( "registrykey", 
					"usekey", 
					"", 
					sb, 
					1000, 
					m_applicationpath + "\\registrykey.ini");


				m_registryroot = sb.ToString();
				Trace.WriteLine( "registry root: " + m_registryroot, CATEGORY );

				db = new REGRDBLib.REGDBClass();

				String a = "REGROOT=";
				a += sb.ToString();

				((REGRDBLib.IGFIDB)db).Open( 1, a );
				REGRDBLib.IGFIRULEDB rdb = (REGRDBLib.IGFIRULEDB) db;

				//
				// Read the sales email address
				//
				REGRDBLib.IGFIRULE rule = rdb.Read( "Rule://WEBSITES/SALES" );
				m_salesemail = (string)rule.GetValue( "EMAIL" );
				Trace.WriteLine( "Sales Email: " + m_salesemail, CATEGORY );

				//
				// Read the product name
				//
				rule = rdb.Read( "Rule://PRODUCTNAME/<default>" );
				m_productnameshort = (string)rule.GetValue("SHORT");
				Trace.WriteLine( "Product name short: " + m_productnameshort, CATEGORY );
			}
			catch( Exception e )
			{
				Trace.WriteLine( "exception: " + e.ToString(), CATEGORY );
			}
			finally
			{
				if ( db != null )
					Marshal.ReleaseComObject( db );
			}
		}
	

		/// <summary>
		/// read the path on disk holding the product from the application settings
		/// </summary>
		private void get_application_directory()
		{
			m_applicationpath = System.Configuration.ConfigurationSettings.AppSettings["ProductPath"];
			Trace.WriteLine( "application path: " + m_applicationpath, CATEGORY );
		}

		private void get_product_id()
		{
			m_productid = System.Configuration.ConfigurationSettings.AppSettings["ProductPatchSysId"];
			Trace.WriteLine( "product id: " + m_productid, CATEGORY );
		}
	}
}

/*
 * Exposes monitoring data to remoting clients through a MarshalByRefObject that never expires.
 * Counter queries call into a native library in the sequence InitLogInterface, ReadCountLog,
 * UninitLogInterface. The native call fills a CMonData struct, and only its top-level totals are
 * returned. Log events come from the tail of a text file, split into lines. Failed-mail statistics
 * count files in a folder whose path Init derives from configuration, so Init must run before
 * GetFailedStats.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Text;
using ML.Remoting;

namespace MEC.RemoteMonitor
{
	//We want code only to run in this AppDomain, so don't allow this
	//type to be created remotely.  If some code has a reference to
	//a RemotingMonitor, the CLR infrastructure will create a proxy
	//object; it won't create an instance of RemotingMonitor in this AppDomain
	public class RemotingMonitor : MarshalByRefObject, IRemotingComponent
	{   
		/// <summary>
		/// Trace category that tags every message this class writes.
		/// </summary>
		private const string _cat = "MonitorReader";
		public string	LatestLine;
		public ArrayList	pastLog;
		/// <summary>
		/// Only read by getCount, which returns it unchanged.
		/// </summary>
		public int		count = 10;

		[DllImport("vsmonint.dll")]
		private static extern int InitLogInterface([MarshalAs(UnmanagedType.LPStr)]string lpszBaseDirectory);

		[DllImport("vsmonint.dll")]
		private static extern int ReadCountLog(
			[MarshalAs(UnmanagedType.Struct)]out CMonData rMonitorData);

		/// <summary>
		/// Per-entry record nested in CMonData. C# structs default to sequential layout, so field
		/// order and sizes must match the native struct exactly.
		/// </summary>
		public struct CPlugDat
		{
			/// <summary>
			/// Marshaled as a fixed inline 64-character buffer, so a name holds at most 63
			/// characters plus the terminator.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=64)]
			public	 string	m_szName;
			public	 int	m_lQuar;
			public	 int	m_lProcessed;
			public   int	m_lRules;
			public	 int	m_lCritical;
		};

		/// <summary>
		/// Filled by ReadCountLog. The thirty inline CPlugDat entries, mplist0 through mplist29,
		/// fix the marshaled size, so adding, removing or reordering fields breaks the layout the
		/// native side writes into.
		/// </summary>
		public struct CMonData
		{
			public int		lVer;				// **NEW**  indication of MonInt Struct version
			public	 int	m_lQuar;
			public	 int	m_lProcessed;
			public	 int	m_lRules;
			public	 int	m_lCritical;
			public	 CPlugDat	mplist0;
			public CPlugDat	mplist1;
			public CPlugDat	mplist2;
			public CPlugDat	mplist3;
			public CPlugDat	mplist4;
			public CPlugDat	mplist5;
			public CPlugDat	mplist6;
			public CPlugDat	mplist7;
			public CPlugDat	mplist8;
			public CPlugDat	mplist9;
			public CPlugDat	mplist10;
			public CPlugDat	mplist11;
			public CPlugDat	mplist12;
			public CPlugDat	mplist13;
			public CPlugDat	mplist14;
			public CPlugDat	mplist15;
			public CPlugDat	mplist16;
			public CPlugDat	mplist17;
			public CPlugDat	mplist18;
			public CPlugDat	mplist19;
			public CPlugDat	mplist20;
			public CPlugDat	mplist21;
            public CPlugDat	mplist22;
            public CPlugDat	mplist23;
            public CPlugDat	mplist24;
            public CPlugDat	mplist25;
            public CPlugDat	mplist26;
            public CPlugDat	mplist27;
            public CPlugDat	mplist28;
            public CPlugDat	mplist29;
		};

		[DllImport("vsmonint.dll")]
		private static extern int UninitLogInterface();

		public bool Init(string ConfigDir)
		{
			// Path.Combine throws ArgumentNullException if the ProductPath setting is absent, and
			// that exception leaves Init uncaught.
			productPath			= System.Configuration.ConfigurationSettings.AppSettings["ProductPath"];
			failedMailsPath		= Path.Combine(productPath, "EmailSecurity", "FailedMails");
			
			return true;
		}

		public void UnInit()
		{
		}
		// ***********************************************************
		/// <summary>
		/// Overriding InitializeLifetimeService lets us create an object with an infinite lifetime
		/// </summary>
		public override Object InitializeLifetimeService()
		{
			return null;
		}

		public int getCount()
		{
			return count;
		}

		/// <summary>
		/// Both outputs stay empty strings if initialisation, reading or marshaling fails. Every
		/// failure is traced, never thrown.
		/// </summary>
		public void getUICounters(string path, out string quarantined, out string processed)
		{
			quarantined = "";
			processed = "";
			try 
			{
				Trace.WriteLine("Initialising interface...", _cat);
				int init = InitLogInterface(path);
				if (init != 0)
				{
					Trace.WriteLine("Failed :: InitLogInterface returned " + init, _cat);
					return;
				}

				Trace.WriteLine("Reading counters...", _cat);
				CMonData MonData1;
				int hr = ReadCountLog(out MonData1);
				// The interface is released before the read result is checked, so it is closed
				// whether or not ReadCountLog succeeded.
				UninitLogInterface();
				if (hr != 0)
				{
					Trace.WriteLine("Failed :: ReadCountLog returned " + hr, _cat);
					return;
				}

				Trace.WriteLine("Parsing results...", _cat);
				quarantined = MonData1.m_lQuar.ToString();
				processed = MonData1.m_lProcessed.ToString();
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Failed :: " + ex.Message, _cat);
			}
		}


		/// <summary>
		/// Same native sequence as getUICounters, but returns the raw integers, with -1 in all
		/// three outputs signalling that no data was read.
		/// </summary>
		public void getMonitorData(string path, out int quarantined, out int rules, out int processed)
		{
			quarantined	= -1;
			processed	= -1;
			rules		= -1;
			try 
			{
				Trace.WriteLine("Init interface...", _cat);
				int init = InitLogInterface(path);
				if (init != 0)
				{
					Trace.WriteLine("Failed :: InitLogInterface returned " + init, _cat);
					return;
				}

				Trace.WriteLine("Reading counters...", _cat);
				CMonData MonData1;
				int hr = ReadCountLog(out MonData1);
				UninitLogInterface();
				Trace.WriteLine("UnInit interface...ok", _cat);
				if (hr != 0)
				{
					Trace.WriteLine("Failed :: ReadCountLog returned " + hr, _cat);
					return;
				}

				quarantined = MonData1.m_lQuar;
				processed	= MonData1.m_lProcessed;
				rules		= MonData1.m_lRules;
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Failed :: " + ex.Message, _cat);
			}
		}
		/// <summary>
		/// Reads at most kblength KB from the end of path+name. The two are concatenated directly,
		/// so path must end with a separator. Example: kblength 4 with a 10000-byte file seeks to
		/// byte 5904.
		/// </summary>
		public string [] getLoggedEvents (string path, string name, int kblength)
		{
			int length = kblength * 1024;
			Trace.WriteLine("Requesting logged events...", _cat);

			string [] split;
			try 
			{
				Trace.WriteLine("opening file :" + path+name, _cat);
				StreamReader sr = new StreamReader(path+name, Encoding.Default);
				Trace.WriteLine("encoding :" + sr.CurrentEncoding.EncodingName, _cat);
				if (sr.BaseStream.Length < length)
				{
					string alllog = sr.ReadToEnd();
					split = alllog.Split( new char[]{'\n'} );
				}
				else
				{
					// Seeking the base stream works here because the reader has not buffered
					// anything yet.
					sr.BaseStream.Position = sr.BaseStream.Length - length;
					string alllog = sr.ReadToEnd();
					split = alllog.Split( new char[]{'\n'} );
					// The first piece is blanked because the seek usually lands mid-line, leaving
					// a partial line.
					split[0] = "";
				}

				sr.Close();
				Trace.WriteLine("Logged items read ok.", _cat);
			}
			catch (Exception ex)
			{
				// On any failure the caller still gets a one-element array holding a single space.
				split = new string[1];
				split[0] = " ";

				Trace.WriteLine("Failed : " + ex.Message, _cat);
			}
			return split;
		}

		#region Failed Stats
		/// <summary>
		/// The -1 values mark the cache as never filled, and GetFailedStats checks that before
		/// trusting it.
		/// </summary>
		int					failedTotal_Old = -1;
		int					failedNew_Old = -1;
		DateTime			dtFailedStats = DateTime.Now;

		string				productPath;
		string				failedMailsPath;

		/// <summary>
		/// Also true when dt2 precedes dt1, because a negative span is within 24 hours.
		/// OneMinuteDiff behaves the same way.
		/// </summary>
		private static bool One24Diff(DateTime dt1, DateTime dt2)
		{
			if (( dt2 - dt1).TotalHours <= 24) return true;
			else return false;
		}
		private static bool OneMinuteDiff(DateTime dt1, DateTime dt2)
		{
			if (( dt2 - dt1).TotalMinutes <= 1) return true;
			else return false;
		}

		/// <summary>
		/// Counts .txt files, compared case-insensitively, in the failed-mails folder. Files
		/// written within the last 24 hours also count as new. Results are cached for one minute.
		/// </summary>
		public void GetFailedStats(out int failedTotal, out int failedNew, out string failedPath)
		{	
			failedTotal = 0;
			failedNew	= 0;
			try
			{
				// use cached data as it is very expensive for V3 using xsp and apache
				if (OneMinuteDiff(dtFailedStats, DateTime.Now) && failedTotal_Old >= 0)
				{
					Trace.WriteLine("Returning Cached FailedCounters ", _cat);
					failedTotal	= failedTotal_Old;
					failedNew	= failedNew_Old;
					failedPath	= failedMailsPath;
					return;
				}

				Trace.WriteLine("FailedCounters...", _cat);
				DateTime Now = DateTime.Now;
				DirectoryInfo mydir   = new DirectoryInfo(failedMailsPath);
				FileInfo []   msgfiles = mydir.GetFiles();
				failedTotal = 0;
				failedNew	= 0;
				
				foreach (FileInfo fi in msgfiles)
				{
					if (String.Compare(fi.Extension, ".txt", true) == 0)
					{
						failedTotal++;
						// Example: a file written 23 hours before Now counts as new; one written
						// 25 hours before counts only toward the total.
						if (One24Diff(fi.LastWriteTime, Now)) 
						{
							failedNew++;
						}
					}
				}
				failedTotal_Old	= failedTotal;
				failedNew_Old	= failedNew;
				dtFailedStats	= Now;

				Trace.WriteLine("FailedCounters.. " + failedNew, _cat);

			}
			catch (Exception ex)
			{
				// On failure both counts stay 0 and the cache keeps its previous values. If Init
				// never ran, a null folder path makes DirectoryInfo throw, and that lands here
				// too.
				Trace.WriteLine("FailedCounters Exception: " + ex.Message, _cat);
			}
			// Set after the try block so the out parameter is assigned on every path, including
			// exceptions.
			failedPath	= failedMailsPath;
		}

		#endregion

	}
}

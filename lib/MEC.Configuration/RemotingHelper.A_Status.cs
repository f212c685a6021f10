using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MEC.Configuration.Base;
using MEC.Configuration.Base.ExInfoStore;

namespace MEC.Configuration
{
	/// <summary>
	/// Statuses that other parts push into the helper (EWS scan, multi-node connections, release
	/// check, the web pages' shared cache) and the small settings-file store used by the A_ areas.
	/// </summary>
	public partial class RemotingHelper
	{
		/// <summary>Version of the multi-node (master/slave) protocol this build speaks.</summary>
		private const double A_MultiNodeProtocolVersion = 1.0;

		private static readonly object A_lock = new object();
		private static PROCESS_SCAN_STATUS A_ewsScanStatus = PROCESS_SCAN_STATUS.Idle;
		private static List<string> A_ewsScanningMailboxes = new List<string>();
		private static bool A_isConfigurationConnectionAlive = true;
		private static bool A_isQuarAndReportingConnectionAlive = true;
		private static Release A_latestRelease;
		private static bool A_isNewVersion;
		private static readonly Dictionary<string, object> A_specificCache = new Dictionary<string, object>();

		public double GetMultiNodeProtocolVersion()
		{
			return A_MultiNodeProtocolVersion;
		}

		public PROCESS_SCAN_STATUS EWSScanStatus
		{
			get { return A_ewsScanStatus; }
			set { A_ewsScanStatus = value; }
		}

		public List<string> EWSScanningMailboxes
		{
			get
			{
				lock (A_lock)
					return new List<string>(A_ewsScanningMailboxes);
			}
			set
			{
				lock (A_lock)
					A_ewsScanningMailboxes = value == null ? new List<string>() : new List<string>(value);
			}
		}

		public bool IsConfigurationConnectionAlive
		{
			get { return A_isConfigurationConnectionAlive; }
			set { A_isConfigurationConnectionAlive = value; }
		}

		public bool IsQuarAndReportingConnectionAlive
		{
			get { return A_isQuarAndReportingConnectionAlive; }
			set { A_isQuarAndReportingConnectionAlive = value; }
		}

		/// <summary>True when the last release check found a build newer than the one running.</summary>
		public bool GlobalIsNewVersion
		{
			get { return A_isNewVersion && A_latestRelease != null; }
		}

		/// <summary>The release found by the last release check (null before a check).</summary>
		public Release GlobalLatestVersion
		{
			get { return A_latestRelease; }
		}

		/// <summary>Keeps the result of a release check (CheckNewBuild) for the two members above.</summary>
		internal static void A_SetLatestRelease(Release release, bool isNewVersion)
		{
			A_latestRelease = release;
			A_isNewVersion = isNewVersion;
		}

		public object GetSpecificCache(string key)
		{
			if (key == null)
				return null;
			lock (A_lock)
			{
				object value;
				return A_specificCache.TryGetValue(key, out value) ? value : null;
			}
		}

		public void AddOrUpdateSpecificCache(string key, object value)
		{
			if (string.IsNullOrEmpty(key))
				return;
			lock (A_lock)
				A_specificCache[key] = value;
		}
	}
}

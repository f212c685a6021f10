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
		private const double MultiNodeProtocolVersion = 1.0;

		private static readonly object _stateLock = new object();
		private static PROCESS_SCAN_STATUS _ewsScanStatus = PROCESS_SCAN_STATUS.Idle;
		private static List<string> _ewsScanningMailboxes = new List<string>();
		private static bool _isConfigurationConnectionAlive = true;
		private static bool _isQuarAndReportingConnectionAlive = true;
		private static Release _latestRelease;
		private static bool _isNewVersion;
		private static readonly Dictionary<string, object> _specificCache = new Dictionary<string, object>();

		public double GetMultiNodeProtocolVersion()
		{
			return MultiNodeProtocolVersion;
		}

		public PROCESS_SCAN_STATUS EWSScanStatus
		{
			get { return _ewsScanStatus; }
			set { _ewsScanStatus = value; }
		}

		public List<string> EWSScanningMailboxes
		{
			get
			{
				lock (_stateLock)
					return new List<string>(_ewsScanningMailboxes);
			}
			set
			{
				lock (_stateLock)
					_ewsScanningMailboxes = value == null ? new List<string>() : new List<string>(value);
			}
		}

		public bool IsConfigurationConnectionAlive
		{
			get { return _isConfigurationConnectionAlive; }
			set { _isConfigurationConnectionAlive = value; }
		}

		public bool IsQuarAndReportingConnectionAlive
		{
			get { return _isQuarAndReportingConnectionAlive; }
			set { _isQuarAndReportingConnectionAlive = value; }
		}

		/// <summary>True when the last release check found a build newer than the one running.</summary>
		public bool GlobalIsNewVersion
		{
			get { return _isNewVersion && _latestRelease != null; }
		}

		/// <summary>The release found by the last release check (null before a check).</summary>
		public Release GlobalLatestVersion
		{
			get { return _latestRelease; }
		}

		/// <summary>Keeps the result of a release check (CheckNewBuild) for the two members above.</summary>
		internal static void A_SetLatestRelease(Release release, bool isNewVersion)
		{
			_latestRelease = release;
			_isNewVersion = isNewVersion;
		}

		public object GetSpecificCache(string key)
		{
			if (key == null)
				return null;
			lock (_stateLock)
			{
				object value;
				return _specificCache.TryGetValue(key, out value) ? value : null;
			}
		}

		public void AddOrUpdateSpecificCache(string key, object value)
		{
			if (string.IsNullOrEmpty(key))
				return;
			lock (_stateLock)
				_specificCache[key] = value;
		}
	}
}

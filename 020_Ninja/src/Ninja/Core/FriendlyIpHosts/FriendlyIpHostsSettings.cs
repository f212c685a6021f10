/*
 * Holds friendly IP host settings: whether the IP whitelist is enabled, whether authenticated
 * connections are trusted, and the whitelisted IP ranges. It also carries a version and a
 * ReaderWriterLock that callers use to guard access. Both flags start false and the range
 * collection starts empty.
 */
using System;
using System.Xml.Serialization;
using System.Threading;
using System.Runtime.Serialization;
using Ninja.Core.ConnectionFiltering;

namespace Ninja.Core.FriendlyIpHosts
{
	/// <summary>
	/// Summary description for FriendlyIpHostsSettings.
	/// </summary>
	[Serializable()]
	[NinjaVersion("1.0")]
	public class FriendlyIpHostsSettings: NinjaImporter.NinjaSettings.INinjaSettings
	{
		public FriendlyIpHostsSettings()
		{
			this._currentVersion = VersionUtils.GetVersion(typeof(FriendlyIpHostsSettings));
			this._readerWriterLock = new ReaderWriterLock();
			this._ipRanges = new IpRangeCollection();
		}

		private Version _currentVersion;

		private bool _enableIpWhiteList;
		private bool _TrustAuthenticatedConnections;
		private IpRangeCollection _ipRanges;

        [NonSerialized()]
        private ReaderWriterLock _readerWriterLock;

        /// <summary>
        /// The OnDeserialized attribute makes the formatter call this after the object is
        /// deserialized. The lock field is not serialized and the constructor does not run, so
        /// without this ReaderWriterLock would return null.
        /// </summary>
        [OnDeserialized()]
        private void OnDeserialized(StreamingContext context)
        {
            this._readerWriterLock = new ReaderWriterLock();
        }

		private string _configurationPath = string.Empty;

        #region Properties (5)

        public Version CurrentVersion
        {
        	get
        	{
        		return this._currentVersion;
        	}
        }

        public ReaderWriterLock ReaderWriterLock
        {
        	get
        	{
        		return this._readerWriterLock;
        	}
        }

        public bool IpWhiteListEnabled
        {
        	get
        	{
        		return _enableIpWhiteList;
        	}

        	set
        	{
        		_enableIpWhiteList =  value;
        	}
        }

        public bool TrustAuthenticatedConnections
        {
            get
            {
                return _TrustAuthenticatedConnections;
            }

            set
            {
                _TrustAuthenticatedConnections = value;
            }
        }

        public IpRangeCollection IpRanges
        {
        	get
        	{
        		return _ipRanges;
        	}

        	set
        	{
        		// Null is stored as given, so readers cannot assume a collection is present.
        		_ipRanges =  value;
        	}
        }


        #endregion Properties
	}
}

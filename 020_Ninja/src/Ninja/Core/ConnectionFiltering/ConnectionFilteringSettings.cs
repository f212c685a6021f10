/*
 * Holds the connection filtering configuration: SPF checking with one allow flag per SPF result
 * type, an IP whitelist, RBL server checks, a cache purge interval, and the SMTP code and text
 * used when SPF or RBL rejects a message. A ReaderWriterLock is exposed so callers can guard
 * access; the properties themselves take no lock. The lock is not serialized, so OnDeserialization
 * recreates it after binary deserialization. Clone relies on this when it copies the whole object
 * graph through a BinaryFormatter round trip.
 */
using System;
using System.Threading;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace Ninja.Core.ConnectionFiltering
{
	/// <summary>
	/// Summary description for ConnectionFilteringSettings.
	/// </summary>
	[Serializable()]
	[NinjaVersion("1.0")]
	public class ConnectionFilteringSettings: NinjaImporter.NinjaSettings.INinjaSettings, IDeserializationCallback
	{
		public ConnectionFilteringSettings()
		{
			// The version comes from the class's NinjaVersion attribute at construction. A
			// deserialized or cloned instance keeps the stored value instead, because
			// deserialization does not run this constructor.
			this._currentVersion = VersionUtils.GetVersion(typeof(ConnectionFilteringSettings));
			// SPF checking starts off. When it is enabled, Pass, SoftFail, Neutral and None
			// results are allowed, Unknown and unknown-mechanism results are not, and HardFail
			// keeps its false default because it is not set here.
			this._enableSpfCheck = false;
			this._allowTypePass = true;
			this._allowTypeSoftFail = true;
			this._allowTypeNeutral = true;
			this._allowTypeUnknown = false;
			this._allowTypeNone = true;
			this._allowTypeUnknownMech = false;
			// The lock, IP ranges and RBL servers are created here, so a newly built instance has
			// a lock and two empty collections rather than nulls.
			this._readerWriterLock = new ReaderWriterLock();
			this._ipRanges = new IpRangeCollection();
			this._rblServerCollection = new RBLServerCollection();

			// Each error text begins with its code, so changing a code alone leaves the text still
			// showing the previous one.
			this._spfSmtpErrorCode = "550";
			this._spfSmtpErrorText = "550 Message rejected because SPF check failed";

			this._rblSmtpErrorCode = "550";
			this._rblSmtpErrorText = "550 Message rejected because of RBL policy";
		}

		private bool _enableSpfCheck;
		private Version _currentVersion;
		
		private bool _allowTypePass;
		private bool _allowTypeHardFail;
		private bool _allowTypeSoftFail;
		private bool _allowTypeNeutral;
		private bool _allowTypeUnknown;
		private bool _allowTypeNone;
		private bool _allowTypeUnknownMech;
		
		private bool _enableIpWhiteList;
		private IpRangeCollection _ipRanges;
		
		private bool _enableRblCheck;
		private RBLServerCollection _rblServerCollection;

		/// <summary>
		/// Not set in the constructor, so it starts at the enum's zero value.
		/// </summary>
		private TimeToPurgeCacheRecordsAfter _purgeRecordsAfter;

        [NonSerialized()]
        private ReaderWriterLock _readerWriterLock;

		private string _configurationPath = string.Empty;

		private string _spfSmtpErrorCode;
		private string _spfSmtpErrorText;
		private string _rblSmtpErrorCode;
		private string _rblSmtpErrorText;
        #region Properties (19)

        public Version CurrentVersion
        {
        	get
        	{
        		return this._currentVersion;
        	}
        }

        public bool SpfCheckEnabled
        {
        	get
        	{
        		return this._enableSpfCheck;
        	}

        	set
        	{
        		this._enableSpfCheck =  value;
        	}
        }

        public bool AllowTypePass
        {
        	get
        	{
        		return this._allowTypePass;
        	}

        	set
        	{
        		this._allowTypePass =  value;
        	}
        }

        public bool AllowTypeHardFail
        {
        	get
        	{
        		return this._allowTypeHardFail;
        	}

        	set
        	{
        		this._allowTypeHardFail =  value;
        	}
        }

        public bool AllowTypeSoftFail
        {
        	get
        	{
        		return this._allowTypeSoftFail;
        	}

        	set
        	{
        		this._allowTypeSoftFail =  value;
        	}
        }

        public bool AllowTypeNeutral
        {
        	get
        	{
        		return this._allowTypeNeutral;
        	}

        	set
        	{
        		this._allowTypeNeutral =  value;
        	}
        }

        public bool AllowTypeUnknown
        {
        	get
        	{
        		return this._allowTypeUnknown;
        	}

        	set
        	{
        		this._allowTypeUnknown =  value;
        	}
        }

        public bool AllowTypeNone
        {
        	get
        	{
        		return this._allowTypeNone;
        	}

        	set
        	{
        		this._allowTypeNone =  value;
        	}
        }

        public bool AllowTypeUnMech
        {
        	get
        	{
        		return _allowTypeUnknownMech;
        	}

        	set
        	{
        		_allowTypeUnknownMech =  value;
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

        public IpRangeCollection IpRanges
        {
        	get
        	{
        		return _ipRanges;
        	}

        	set
        	{
        		_ipRanges =  value;
        	}
        }

        public RBLServerCollection RBLServers
        {
        	get
        	{
        		return this._rblServerCollection;
        	}
        	set
        	{
				// A null assignment is ignored and keeps the current collection, unlike IpRanges,
				// whose setter stores null.
				if(value != null)
					_rblServerCollection = value;
        	}
        }

        public bool RblCheckEnabled
        {
        	get
        	{
        		return this._enableRblCheck;
        	}

        	set
        	{
        		this._enableRblCheck =  value;
        	}
        }
		
		/// <summary>
		/// Gets or sets amount of time in hours to purge the cache records
		/// </summary>
		public TimeToPurgeCacheRecordsAfter PurgeRecordsAfter
		{
			get
			{
				return _purgeRecordsAfter;
			}
			set
			{
				_purgeRecordsAfter = value;
			}
		}

		/// <summary>
		/// Gets or sets SPF Smtp Error Code
		/// </summary>
		public string SpfSmtpErrorCode
		{
			get
			{
				return this._spfSmtpErrorCode;
			}
			set
			{
				this._spfSmtpErrorCode = value;
			}
		}

		/// <summary>
		/// Gets or sets SPF SMTP Error Text
		/// </summary>
		public string SpfSmtpErrorText
		{
			get
			{
				return this._spfSmtpErrorText;
			}
			set
			{
				this._spfSmtpErrorText = value;
			}
		}

		/// <summary>
		/// Gets or sets RBL SMTP Error Code
		/// </summary>
		public string RblSmtpErrorCode
		{
			get
			{
				return this._rblSmtpErrorCode;
			}
			set
			{
				this._rblSmtpErrorCode = value;
			}
		}

		/// <summary>
		/// Gets or sets RBL SMTP Error Text
		/// </summary>
		public string RblSmtpErrorText
		{
			get
			{
				return _rblSmtpErrorText;
			}
			set
			{
				this._rblSmtpErrorText = value;
			}
		}

        #endregion Properties
		
		/// <summary>
		/// Method to deep clone the ConnectionFilteringSetting 
		/// object(This object).
		/// </summary>
		public object Clone()
		{
			//memory stream.
			object retval = null;

			// Deep copy by round trip: serialize this object, rewind, and deserialize a new graph.
			// Collections are therefore copied rather than shared with this instance.
			MemoryStream stream = new MemoryStream();
			
			try
			{
				// The null surrogate selector means default serialization is used, and the Clone
				// state marks the stream as a clone for any member that inspects the streaming
				// context.
				BinaryFormatter formatter = new BinaryFormatter(null, new StreamingContext(StreamingContextStates.Clone));

				formatter.Serialize(stream, this);
				// Rewinding is required, because deserializing from the end of the stream would
				// fail.
				stream.Seek(0, SeekOrigin.Begin);

				// The result is an untyped object that the caller must cast. The copy's lock comes
				// from OnDeserialization, not from this instance.
				retval = formatter.Deserialize(stream);
			}
			finally
			{
				//close the memory stream.
				stream.Close();
			}

			return retval;
		}


        #region IDeserializationCallback Members

        /// <summary>
        /// gets called during deserialization 
        /// for specifying what to do with a RWL-object
        /// after deserialization
        /// </summary>
        /// <param name="sender">sender of event</param>
        public void OnDeserialization(object sender)
        {
            // Runs after the whole graph is binary deserialized. Without it ReaderWriterLock would
            // return null, since the field is not serialized and the constructor is skipped.
            this._readerWriterLock = new ReaderWriterLock();
        }

        #endregion
	}
}

/*
 * Holds grey listing options: an on/off switch, a whitelist threshold count, reply and decay
 * intervals, a cache persistence interval kept as text, the last cache save time, and an SMTP
 * error code and response text.
 */
using System;
using System.Xml.Serialization;

namespace Ninja.Core.ConnectionFiltering
{
	/// <summary>
	/// Summary description for GreyListingSettings.
	/// </summary>
	[Serializable()]
	public class GreyListingSettings: NinjaImporter.NinjaSettings.INinjaSettings
	{
		/// <summary>
		/// Leaves every count and interval at zero and the feature disabled; once a value is set,
		/// the positive-only setters cannot bring it back to zero.
		/// </summary>
		public GreyListingSettings()
		{
		}

		/// <summary>
		/// Writes the fields directly, so unlike the property setters it stores zero or negative
		/// values exactly as given.
		/// </summary>
		public GreyListingSettings(int whiteListThreshold, int replyInterval,
			int whiteListItemDecay, int greyListItemDecay, bool greyListingEnabled)
		{
			this._whiteListThresholdCount = whiteListThreshold;
			this._replyInterval = replyInterval;
			this._whiteListItemDecay = whiteListItemDecay;
			this._greyListItemDecay = greyListItemDecay;
			this._greyListingEnabled = greyListingEnabled;
		}

		private string _greyListingCachePersistantsInterval = string.Empty;

        public string GreyListingCachePersistantsInterval
        {
        	get
        	{
        		return this._greyListingCachePersistantsInterval;
        	}

        	set
        	{
        		this._greyListingCachePersistantsInterval =  value;
        	}
        }

        private bool _greyListingEnabled;
		
        public bool GreyListingEnabled
        {
        	get
        	{
        		return this._greyListingEnabled;
        	}

        	set
        	{
        		this._greyListingEnabled =  value;
        	}
        }

        private int _whiteListThresholdCount = 0;
		
        public int WhiteListThresholdCount
        {
        	get
        	{
        		return this._whiteListThresholdCount;
        	}

        	set
        	{
        		// Non-positive values are ignored silently: setting 0 or -5 keeps the previous
        		// count. The three interval setters below follow the same rule.
        		if(value > 0)
                {
                    this._whiteListThresholdCount = value;
                }
        	}
        }

        private int _replyInterval;
        public int ReplyInterval
        {
        	get
        	{
        		return this._replyInterval;
        	}

        	set
        	{
        		if(value > 0)
                {
                    this._replyInterval = value;
                }
        	}
        }

        private int _whiteListItemDecay;
        public int WhiteListItemDecayInterval
        {
        	get
        	{
        		return this._whiteListItemDecay;
        	}

        	set
        	{
        		if(value > 0)
                {
                    this._whiteListItemDecay = value;
                }
        	}
        }

        private int _greyListItemDecay;
		
        public int GreyListItemDecayInterval
        {
        	get
        	{
        		return this._greyListItemDecay;
        	}

        	set
        	{
        		if(value > 0)
                {
                    this._greyListItemDecay = value;
                }
        	}
        }
		
		/// <summary>
		/// Starts at DateTime.MinValue until a save time is assigned.
		/// </summary>
		private DateTime _lastSerialized = DateTime.MinValue;
		
		/// <summary>
		/// Gets or sets the last serialization date of the 
		/// web list cache or grey list cache.
		/// </summary>
		public DateTime LastTimeCacheSerialized
		{
			get
			{
				return this._lastSerialized.ToUniversalTime();
			}
			set
			{
				// Values are normalised to UTC on the way in, so the getter's second conversion
				// leaves an assigned value unchanged.
				this._lastSerialized = value.ToUniversalTime();
			}
		}
		
		string _errorCode = string.Empty;

		/// <summary>
		/// Gets or sets SMTP Error code
		/// </summary>
		public string SMTPErrorCode
		{
			get
			{
				return this._errorCode;
			}
			set
			{
                // Null is ignored but an empty string is accepted, so the code can be cleared.
                if (value != null)
                    this._errorCode = value;
			}
		}

		string _smtpResponseText = string.Empty;

		/// <summary>
		/// Gets or sets smtp response text
		/// </summary>
		public string SMTPResponseText
		{
			get{return this._smtpResponseText;}
			set
			{
				// Both null and empty are ignored, so once set, the response text cannot be
				// cleared through this property.
				if(value != null && value != string.Empty)
					this._smtpResponseText = value;
			}
		}
	}
}

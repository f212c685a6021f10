/*
 * Holds plugin-wide disclaimer options: an enable switch, duplicate blocking, a template id, and
 * token handling (whether tokens are used, the token text, what to do when it is found and whether
 * to remove it). Apart from the enable switch, the same settings also appear per policy in
 * DisclaimersPolicy. A ReaderWriterLock is handed out for callers, and the properties do no
 * locking themselves.
 */
using System;
using System.Threading;
using System.Runtime.Serialization;

namespace Ninja.Plugins.Disclaimers
{
	/// <summary>
	/// Summary description for DisclaimersGlobalSettings.
	/// </summary>
	[Serializable()]
	[Ninja.Core.NinjaVersion("1.0")]
	public class DisclaimersGlobalSettings
	{
		public DisclaimersGlobalSettings()
		{
			// Everything starts off: disclaimers, duplicate blocking, tokens and token removal are
			// disabled, the token is empty rather than null, and the found-token action is
			// OnlyDisclaim.
			this._readerWriterLock = new ReaderWriterLock();

			this._enableDisclaimers = false;
			this._blockDuplicates = false;
			this._tokensEnabled = false;
			this._tokenFoundAction = TokenFoundAction.OnlyDisclaim;
			this._token = string.Empty;
			this._removeTokenFound = false;
		}

		private bool _enableDisclaimers;
		private bool _blockDuplicates;
		private Guid _template;
		private bool _tokensEnabled;
		private TokenFoundAction _tokenFoundAction;
		private string _token;
		private bool _removeTokenFound;
        [NonSerialized()]
        private ReaderWriterLock _readerWriterLock;

        /// <summary>
        /// Recreates the lock after deserialization, because the field is marked NonSerialized and
        /// deserialization skips the constructor.
        /// </summary>
        [OnDeserialized()]
        private void OnDeserialized(StreamingContext context)
        {
            this._readerWriterLock = new ReaderWriterLock();
        }

        public ReaderWriterLock ReaderWriterLock
        {
        	get
        	{
        		return this._readerWriterLock;
        	}
        }

        public bool EnableDisclaimers
        {
        	get
        	{
        		return this._enableDisclaimers;
        	}

        	set
        	{
        		this._enableDisclaimers =  value;
        	}
        }

        public bool BlockDuplicates
        {
        	get
        	{
        		return this._blockDuplicates;
        	}

        	set
        	{
        		this._blockDuplicates =  value;
        	}
        }

        public Guid Template
        {
        	get
        	{
        		return this._template;
        	}

        	set
        	{
        		this._template =  value;
        	}
        }

        public bool TokensEnabled
        {
        	get
        	{
        		return this._tokensEnabled;
        	}

        	set
        	{
        		this._tokensEnabled =  value;
        	}
        }

        public TokenFoundAction TokenFoundAction
        {
        	get
        	{
        		return this._tokenFoundAction;
        	}

        	set
        	{
        		this._tokenFoundAction =  value;
        	}
        }

        public string Token
        {
        	get
        	{
        		return this._token;
        	}

        	set
        	{
        		// No check is made, so null is stored as given and replaces the empty default.
        		this._token =  value;
        	}
        }

        public bool RemoveTokenFound
        {
        	get
        	{
        		return this._removeTokenFound;
        	}

        	set
        	{
        		this._removeTokenFound =  value;
        	}
        }
	}
}

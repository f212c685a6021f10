/*
 * A disclaimers policy that adds per-policy duplicate blocking, processing order, template id and
 * token handling to the Policy base class. The token settings match those in
 * DisclaimersGlobalSettings, but here nothing is initialised. Every flag therefore starts false,
 * Token starts null rather than empty, and the other fields take their type defaults.
 */
using System;
using System.ComponentModel;
using Ninja.Core;
using Ninja.Core.Policies;

namespace Ninja.Plugins.Disclaimers
{
	/// <summary>
	/// Summary description for DisclaimersPolicy.
	/// </summary>
	[Serializable()]
	[NinjaVersion("1.0")]
	[Description("Disclaimers")]
	public sealed class DisclaimersPolicy: Policy
	{
		/// <summary>
		/// Sets nothing here, so any other initial state comes from the base class.
		/// </summary>
		public DisclaimersPolicy()
		{
		}
		
		/// <summary>
		/// Gets the current version of the rule.
		/// </summary>
		public override Version CurrentVersion
		{
			get
			{
				// A new Version is built on each call. Its value matches the 1.0 in the attribute
				// but is not read from it, so changing one does not change the other.
				return new Version("1.0");
			}
		}
		
		private bool _blockDuplicates;
        private ProcessingOrder _processingOrder;
        private Guid _template;
        private bool _tokensEnabled;
        private TokenFoundAction _tokenFoundAction;
        private string _token;
        private bool _removeTokenFound;
		

        #region Properties (7)

		/// <summary>
		/// Gets or sets whether to enable disclaimers blocking of duplicate. 
		/// </summary>
		public bool BlockDuplicates
		{
			get
			{
				return this._blockDuplicates;
			}
			set
			{
				this._blockDuplicates = value;
			}
		}

        public ProcessingOrder ProcessingOrder
        {
        	get
        	{
        		return this._processingOrder;
        	}

        	set
        	{
        		// No validation; any ProcessingOrder value is accepted.
        		this._processingOrder =  value;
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

        #endregion Properties
	}
}

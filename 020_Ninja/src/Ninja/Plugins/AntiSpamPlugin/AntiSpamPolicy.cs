/*
 * Stores one antispam policy: spam score thresholds, quarantine, redirect, allowed and blocked
 * folder options, subject tagging, spoof handling, a list of rules and the order in which rule
 * stages run. Construction sets the version, an empty rule list, the default stage order and a
 * default name. When asked, it then copies every setting from a template policy read from
 * configuration. String settings reject null, and the stage-order array must keep its length.
 * AntiSpamPolicyComparer sorts policies by ascending ID.
 */
using System;
using System.Collections;
using System.ComponentModel;

using Ninja.Core.Policies;
using Ninja.Core.ComponentModel;

namespace Ninja.Plugins.AntiSpamPlugin
{
	/// <summary>
	/// Summary description for AntiSpamPolicy.
	/// </summary>
	[Serializable]
    [Description("Antispam")]
	[Ninja.Core.NinjaVersion("1.0")]
	public sealed class AntiSpamPolicy : Policy
	{
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AntiSpamPolicy"/> class.
        /// </summary>
        /// <remarks>This constructor doesn't load the default values form the config file.</remarks>
        public AntiSpamPolicy() : this( false ) {}

        /// <summary>
        /// Initializes a new instance of the <see cref="AntiSpamPolicy"/> class.
        /// </summary>
        /// <param name="loadDefaultValues">if set to <c>true</c> default values are loaded from the configuration file into this instance.</param>
        public AntiSpamPolicy(bool loadDefaultValues)
        {
        	// Taken from this type through VersionUtils; CurrentVersion returns it.
        	_currentVersion = Ninja.Core.VersionUtils.GetVersion( typeof( AntiSpamPolicy ) );

        	_rules = new AntiSpamRulesCollection();
        	// Enum.GetValues returns the members sorted by value, and RulePipelineElements has
        	// implicit values 0 to 13. The pipeline therefore starts as all 14 stages in
        	// declaration order, from AllowedSendersGlobal to CustomDeletePolicy. That length of
        	// 14 is what the RulesPipeline setter later insists on.
        	_rulesPipeline = (RulePipelineElements[])Enum.GetValues( typeof( RulePipelineElements ) );

			// Set before the template is applied, so a loaded template's Name replaces this
			// default.
			_name = "Antispam Policy";

			if( loadDefaultValues )
			{
                AntiSpamPolicy p = null;
                // Any exception from the configuration lookup is swallowed. The as cast also
                // yields null when the stored object is not an AntiSpamPolicy. In both cases the
                // instance keeps the constructor defaults.
                try
                {
                    p = Ninja.Core.NinjaConfigurationManager.GetConfiguration("AntiSpamPolicyDefaultValues") as AntiSpamPolicy;
                }
                catch(Exception) {}

                if (p != null)
			    {
                    Initialize(p);
			    }
			}
        }

        #endregion

        /// <summary>
        /// Copies the template's settings through this policy's own setters, so their checks apply.
        /// A null template string makes a setter throw ArgumentNullException, and a pipeline whose
        /// length is not 14 throws ArgumentException. Only the configuration lookup is inside the
        /// constructor's try, so these exceptions escape the constructor.
        /// </summary>
        private void Initialize( AntiSpamPolicy policy )
        {
            Name = policy.Name;
            Enabled = policy.Enabled;
            // Assigns the template's array reference itself, so both policies share one
            // stage-order array until one of them is given a new array.
            RulesPipeline = policy.RulesPipeline;

            // Appends the template's rule objects, which this policy then shares, to the rule list
            // the constructor left empty. The result holds them in the template's order, and Add
            // throws on a null rule.
            foreach( AntiSpamRuleBase rule in policy.Rules )
                Rules.Add( rule );

            QuarantineThreshold = policy.QuarantineThreshold;
            DeleteThreshold = policy.DeleteThreshold;
            AutomaticWhitelistingEnabled = policy.AutomaticWhitelistingEnabled;
            QuarantineFolderEnabled = policy.QuarantineFolderEnabled;
            QuarantineFolder = policy.QuarantineFolder;
            MarkAsRead = policy.MarkAsRead;
            DeleteQuarantinedMessages = policy.DeleteQuarantinedMessages;
            NumDaysToDeleteMessages = policy.NumDaysToDeleteMessages;
            PrependToSubject = policy.PrependToSubject;
            TextToPrependToSubject = policy.TextToPrependToSubject;
            RedirectMessages = policy.RedirectMessages;
            RedirectMailbox = policy.RedirectMailbox;
            RedirectFolder = policy.RedirectFolder;
            AllowMessagesFromContacts = policy.AllowMessagesFromContacts;
            AllowedFolderEnabled = policy.AllowedFolderEnabled;
            AllowedFolder = policy.AllowedFolder;
            BlockedFolderEnabled = policy.BlockedFolderEnabled;
            BlockedFolder = policy.BlockedFolder;
            DeleteMessagesFromBlockedSenders = policy.DeleteMessagesFromBlockedSenders;
            UseOutlookForms = policy.UseOutlookForms;
            TreatMismatchedSenderAsSpoofed = policy.TreatMismatchedSenderAsSpoofed;
            SpoofedHandling = policy.SpoofedHandling;
        }

        #region Properties

        /// <summary>
        /// No range check; any int is stored as given.
        /// </summary>
        public int QuarantineThreshold
		{
			get{ return _quarantineThreshold; }
			set
			{
				if( _quarantineThreshold == value )
					return;
				_quarantineThreshold = value;
			}
		}
		
		public int DeleteThreshold
		{
			get{ return _deleteThreshold; }
			set
			{
				if( _deleteThreshold == value )
					return;
				_deleteThreshold = value;
			}
		}
		
		public bool AutomaticWhitelistingEnabled
		{
			get{ return _automaticWhitelistingEnabled; }
			set
			{
                if (_automaticWhitelistingEnabled == value)
					return;
				_automaticWhitelistingEnabled = value;
			}
		}

		public bool QuarantineFolderEnabled
		{
			get{ return _quarantineFolderEnabled; }
			set
			{
				if( _quarantineFolderEnabled == value )
					return;
				_quarantineFolderEnabled = value;
			}
		}
		
		/// <summary>
		/// Current values start as String.Empty and the setter never stores null, so the equality
		/// check cannot match null and assigning null always throws. RedirectMailbox,
		/// RedirectFolder, AllowedFolder, BlockedFolder and TextToPrependToSubject follow the same
		/// rule.
		/// </summary>
		public string QuarantineFolder
		{
			get{ return _quarantineFolder; }
			set
			{
				if( _quarantineFolder == value )
					return;
				if( value == null )
					throw new ArgumentNullException();
				_quarantineFolder = value;
			}
		}
		
		public bool MarkAsRead
		{
			get{ return _markAsRead; }
			set
			{
				if( _markAsRead == value )
					return;
				_markAsRead = value;
			}
		}

		public bool DeleteQuarantinedMessages
		{
			get{ return _deleteQuarantinedMessages; }
			set
			{
				if( _deleteQuarantinedMessages == value )
					return;
				_deleteQuarantinedMessages = value;
			}
		}
		
		/// <summary>
		/// Accepts any int, zero and negatives included.
		/// </summary>
		public int NumDaysToDeleteMessages
		{
			get{ return _numDaysToDeleteMessages; }
			set
			{
				if( _numDaysToDeleteMessages == value )
					return;
				_numDaysToDeleteMessages = value;
			}
		}

		public bool PrependToSubject
		{
			get{ return _prependToSubject; }
			set
			{
				if( _prependToSubject == value )
					return;
				_prependToSubject = value;
			}
		}

		public string TextToPrependToSubject
		{
			get{ return _textToPrependToSubject; }
			set
			{
				if( _textToPrependToSubject == value )
					return;
				if( value == null )
					throw new ArgumentNullException();
				_textToPrependToSubject = value;
			}
		}

		public bool RedirectMessages
		{
			get{ return _redirectMessages; }
			set
			{
				if( _redirectMessages == value )
					return;
				_redirectMessages = value;
			}
		}
		
		public string RedirectMailbox
		{
			get{ return _redirectMailbox; }
			set
			{
				if( _redirectMailbox == value )
					return;
				if( value == null )
					throw new ArgumentNullException();
				_redirectMailbox = value;
			}
		}
		
		public string RedirectFolder
		{
			get{ return _redirectFolder; }
			set
			{
				if( _redirectFolder == value )
					return;
				if( value == null )
					throw new ArgumentNullException();
				_redirectFolder = value;
			}
		}

		public bool AllowMessagesFromContacts
		{
			get{ return _allowMessagesFromContacts; }
			set
			{
				if( _allowMessagesFromContacts == value )
					return;
				_allowMessagesFromContacts = value;
			}
		}

		public bool AllowedFolderEnabled
		{
			get{ return _allowedFolderEnabled; }
			set
			{
				if( _allowedFolderEnabled == value )
					return;
				_allowedFolderEnabled = value;
			}
		}

		public string AllowedFolder
		{
			get{ return _allowedFolder; }
			set
			{
				if( _allowedFolder == value )
					return;
				if( value == null )
					throw new ArgumentNullException();
				_allowedFolder = value;
			}
		}

		public bool BlockedFolderEnabled
		{
			get{ return _blockedFolderEnabled; }
			set
			{
				if( _blockedFolderEnabled == value )
					return;
				_blockedFolderEnabled = value;
			}
		}

		public string BlockedFolder
		{
			get{ return _blockedFolder; }
			set
			{
				if( _blockedFolder == value )
					return;
				if( value == null )
					throw new ArgumentNullException();
				_blockedFolder = value;
			}
		}
		
		public bool DeleteMessagesFromBlockedSenders
		{
			get{ return _deleteMessagesFromBlockedSenders; }
			set
			{
				if( _deleteMessagesFromBlockedSenders == value )
					return;
				_deleteMessagesFromBlockedSenders = value;
			}
		}

        public bool UseOutlookForms
        {
            get { return _useOutlookForms; }
            set
            {
                if (_useOutlookForms == value)
                    return;
                _useOutlookForms = value;
            }
        }

		public bool TreatMismatchedSenderAsSpoofed
		{
			get{ return _treatMismatchedSenderAsSpoofed; }
			set
			{
				if( _treatMismatchedSenderAsSpoofed == value )
					return;
				_treatMismatchedSenderAsSpoofed = value;
			}
		}

		public AntiSpamRuleActions SpoofedHandling
		{
			get{ return _spoofedHandling; }
			set
			{
				if( _spoofedHandling == value )
					return;
				_spoofedHandling = value;
			}
		}


		//
		// ***** Internal rules pipeline-related code
		//

		private RulePipelineElements[] _rulesPipeline;
		/// <summary>
		/// The getter hands out the live array, so callers can reorder stages in place without
		/// going through the setter.
		/// </summary>
		public RulePipelineElements[] RulesPipeline
		{
			get{ return _rulesPipeline; }
			set
			{
				// This is a reference comparison: assigning the same array returns at once. A
				// different array must be non-null and the same length as the current one, 14
				// unless it was replaced earlier. Only the length is checked; the order and the
				// elements are taken as given.
				if( _rulesPipeline == value )
					return;
				if( value == null )
					throw new ArgumentNullException( "value", "Attempted to set AntiSpam Rules Pipeline array to null" );
				if( value.Length != _rulesPipeline.Length )
					throw new ArgumentException( "The rules pipeline array is fixed-size and cannot be changed.", "value" );
				_rulesPipeline = value;
			}
		}


		// Inner Rules Collection containing all of the Policy's Rules
		private AntiSpamRulesCollection _rules;
		/// <summary>
		/// The setter replaces the whole collection without any checks.
		/// </summary>
		public AntiSpamRulesCollection Rules
		{
			get { return _rules; }
			set { _rules = value; }
		}
		
		#endregion

        private string _quarantineFolder = String.Empty;
		private int _quarantineThreshold;

        private string _textToPrependToSubject = String.Empty;
		private int _deleteThreshold;

        private bool _automaticWhitelistingEnabled;

		private bool _quarantineFolderEnabled;
		private bool _markAsRead;
		private bool _deleteQuarantinedMessages;
		private int _numDaysToDeleteMessages;
		private bool _prependToSubject;
		private bool _redirectMessages;
        private string _redirectMailbox = String.Empty, _redirectFolder = String.Empty;
		private bool _allowMessagesFromContacts;
		private bool _allowedFolderEnabled;
        private string _allowedFolder = String.Empty;
		private bool _blockedFolderEnabled;
        private string _blockedFolder = String.Empty;
		private bool _deleteMessagesFromBlockedSenders;
		private bool _useOutlookForms;
		
		private bool _treatMismatchedSenderAsSpoofed;
		private AntiSpamRuleActions _spoofedHandling;

        private Version _currentVersion;
		#region IVersionable Members

		/// <summary>
		/// Returns the version captured in the constructor, or after binary deserialization the
		/// stored value.
		/// </summary>
		public override Version CurrentVersion
		{
			get{ return _currentVersion; }
		}

		#endregion

		#region Nested Serialization Classes

		/// <summary>
		/// The members have no explicit values, so declaration order gives them 0 to 13 and also
		/// fixes the default pipeline order. Reordering or inserting members changes both the
		/// defaults and the numbers that are stored. Each Description attribute holds the stage's
		/// display text.
		/// </summary>
		public enum RulePipelineElements
		{
			[Description("Allowed Senders (Global)")]
			AllowedSendersGlobal,
			[Description("Allowed Senders (Policy)")]
			AllowedSendersPolicy,
			[Description("Allowed Senders (Personal)")]
			AllowedSendersPersonal,

			[Description("Blocked Senders (Global)")]
			BlockedSendersGlobal,
			[Description("Blocked Senders (Policy)")]
			BlockedSendersPolicy,
			[Description("Blocked Senders (Personal)")]
			BlockedSendersPersonal,
			
			[Description("Blocked Character Sets (Global)")]
			BlockedCharacterSetsGlobal,
			[Description("Blocked Character Sets (Policy)")]
			BlockedCharacterSetsPolicy,
			
			[Description("Custom Allow (Global)")]
			CustomAllowGlobal,
			[Description("Custom Allow (Policy)")]
			CustomAllowPolicy,
			
			[Description("Custom Quarantine (Global)")]
			CustomQuarantineGlobal,
			[Description("Custom Quarantine (Policy)")]
			CustomQuarantinePolicy,

			[Description("Custom Delete (Global)")]
			CustomDeleteGlobal,
			[Description("Custom Delete (Policy)")]
			CustomDeletePolicy
		}

		#endregion
	}

	/// <summary>
	/// Orders policies by ascending ID. Both arguments are cast to AntiSpamPolicy, so another type
	/// throws InvalidCastException and null throws NullReferenceException.
	/// </summary>
	public class AntiSpamPolicyComparer : IComparer
	{
		public int Compare(
			Object O1,
			Object O2)
		{
			// The IDs are compared rather than subtracted, so extreme values still order
			// correctly. For example, int.MinValue against 1 gives -1, where subtraction would
			// overflow to a positive result.
			int i_Col1 = ((AntiSpamPolicy)O1).ID;
			int i_Col2 = ((AntiSpamPolicy)O2).ID;

			if (i_Col1 < i_Col2)
			{
				return -1;
			}
			else if (i_Col1 > i_Col2)
			{
				return 1;
			}
			return 0;
		}


		/// <summary>
		///    <para>Initializes a new instance of the AntiSpamPolicyComparer class.</para>
		/// </summary>
		public AntiSpamPolicyComparer()
		{
		}

	}
}

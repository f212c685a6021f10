/*
 * Defines the object model that XmlSerializer fills from an exported anti-spam section. A
 * top-level settings object holds global settings and a policy collection; the global settings own
 * flags, trusted hosts, rules and a name-keyed collection of engine records. Constructors set
 * every default and create every collection, so elements missing from the XML leave those defaults
 * in place rather than nulls. Locks and regex objects are marked NonSerialized and exist only on
 * constructed instances (the global settings' lock also on deserialized ones). Rule classes
 * derive from an abstract base that supplies a generated Id and a name, and each derived rule must
 * supply a version and an action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Practices.EnterpriseLibrary.Common;
using Ninja.Core;
using Ninja.Core.Collections;

namespace Ninja.Plugins.AntiSpamPlugin
{
	#region AntiSpam plugin Settings

	#region AntiSpam Rules

	/// <summary>
	/// Settings for a rule.
	/// The rules determine the action to take on a message.
	/// </summary>
	[Serializable]
	public abstract class AntiSpamRuleBase
	{
		#region Class Members

        /// <summary>
        /// Field initializers run on construction, so XmlSerializer, which calls the parameterless
        /// constructor, gets a fresh lock object; binary deserialization runs no constructor and
        /// leaves this field and _regex null.
        /// </summary>
        [NonSerialized]
        protected object _regexSyncRoot = new object();
        
        /// <summary>
        /// Reached only through a get-only property, so XmlSerializer never writes or restores it;
        /// every construction, deserialization included, draws a new Guid, and a rule's Id does not
        /// survive an XML round trip.
        /// </summary>
        private Guid _id;

		/// <summary>
		/// Name of this rule.
		/// </summary>
		protected string _name;

		/// <summary>
		/// Regex which is used to match the rule. 
		/// This is used by derived classes.
		/// </summary>
		[NonSerialized]
		protected Regex _regex;

        #endregion

		#region .ctors
		public AntiSpamRuleBase(string name)
		{
			_name = name;
            _id = Guid.NewGuid();
		}

        /// <summary>
        /// Parameterless constructor is just here for serialization purpose.
        /// </summary>
        public AntiSpamRuleBase()
        {
            // Also assigns a Guid, so every instance has an Id whichever constructor ran; _name
            // stays null until a derived constructor or the serializer sets it.
            _id = Guid.NewGuid();
        }
		#endregion

		#region Properties
        /// <summary>
        /// Every rule has a unique ID
        /// </summary>
        public Guid Id
        {
            get
            {
                return _id;
            }
        }

		/// <summary>
		/// This is the name of this rule 
		/// </summary>
		public virtual string Name
		{
			get
			{
				return _name;
			}
			// Virtual so derived rules may change how the name is stored; the base keeps it
			// exactly as given, null included.
			set
			{
				_name = value;
			}
        }

        /// <summary>
        /// Returns the version of this class.
        /// </summary>
        public abstract Version CurrentVersion
        {
            get;
        }

        /// <summary>
        /// Gets or sets the action to take if the rule regex found a match.
        /// </summary>
        public abstract AntiSpamRuleActions Action
        {
            // Each derived rule decides whether the setter is honoured; AllowedSenderRule ignores
            // it.
            get;
            set;
        }

		#endregion
	}	

	/// <summary>
	/// Settings for Allow Sender by Email Alias Address.
	/// </summary>
	[Serializable]
	[Description("Allowed Sender")]
	public class AllowedSenderRule : AntiSpamRuleBase
	{
		#region Class Members

        private UniqueStringCollection _allowedSendersList;
        /// <summary>
        /// Starts as Allow and, because the Action setter ignores its argument, never changes.
        /// </summary>
        private AntiSpamRuleActions _action;
        /// <summary>
        /// Set once in Initialize; CurrentVersion has no setter, so XmlSerializer skips it.
        /// </summary>
        private Version _currentVersion;

		#endregion

		#region .ctors
		/// <summary>
		/// Creates the rule with the given name.
		/// </summary>
		/// <param name="name"></param>
		public AllowedSenderRule(string name)
            : base(name)
		{
            // Named rules get the same empty list, version and Allow action as the default
            // constructor.
            Initialize();
		}

        /// <summary>
        /// Default constructor
        /// </summary>
        public AllowedSenderRule()
        {
            Initialize();
            // Set after Initialize; XmlSerializer assigns a serialized Name only after the
            // constructor returns, so this default survives only when the XML has no Name element.
            this._name = "Allowed Sender Rule";
        }
		#endregion

        #region Methods

        /// <summary>
        /// Shared by both constructors so the sender list is never null and the action always
        /// starts as Allow.
        /// </summary>
        private void Initialize()
        {
            _allowedSendersList = new UniqueStringCollection();
            _currentVersion = VersionUtils.GetVersion(typeof(AllowedSenderRule));
            _action = AntiSpamRuleActions.Allow;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the version of this class.
        /// </summary>
        public override Version CurrentVersion
        {
            get
            {
                return _currentVersion;
            }
        }

        public override AntiSpamRuleActions Action
        {
            get
            {
                return _action;
            }
            set
            {
                // Ignores value: the action stays Allow, so any value read from XML or assigned by
                // code is discarded.
                _action = AntiSpamRuleActions.Allow;
            }
        }

        /// <summary>
        /// No setter, so the list created in Initialize is the only instance; callers add to it
        /// rather than replace it.
        /// </summary>
        public UniqueStringCollection AllowedSendersList
        {
            get
            {
                return _allowedSendersList;
            }
        }

        #endregion
	}

	#endregion

	#region AntiSpam Engine

    /// <summary>
    /// Plain record of one engine; every field has a public getter and setter, so XmlSerializer
    /// writes and restores all six.
    /// </summary>
    [Serializable]
    public class AntiSpamEngineInfo
    {
        #region Class Members

        /// <summary>
        /// This name is also the key under which the engine is stored when added to
        /// AntiSpamEngineInfoCollection.
        /// </summary>
        private string _name;
        private string _displayName;
        private string _type;
        private string _version;
        private bool _enabled;
        private int _priority;
        #endregion

        #region .ctors
        /// <summary>
        /// Required for serialization
        /// </summary>
        public AntiSpamEngineInfo()      
        {
        }

        public AntiSpamEngineInfo(string name, string displayName, string type, string version, bool enabled)
        {
            _name = name;
            _displayName = displayName;
            _type = type;
            _version = version;
            _enabled = enabled;
            // Priority is not a constructor argument and starts at 0 until set through the
            // property.
            _priority = 0;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Anti-spam Engine name. The name string which corresponds with the engine plugin in Ninja.Core.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// The display name of the anti-spam engine
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        /// <summary>
        ///  The type information of the anti-spam engine plugin in Ninja.Core.
        /// </summary>
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public int Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        #endregion
    }

    #endregion

    #region AntiSpam Engine Collection

    [Serializable]
    public class AntiSpamEngineInfoCollection: DataCollection
    {
        #region .ctors
        /// <summary>
        /// Normal constructor
        /// </summary>
        public AntiSpamEngineInfoCollection():base()
        {
        }

        /// <summary>
        /// Constructor needed for serialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected AntiSpamEngineInfoCollection(SerializationInfo info, StreamingContext context):base(info, context)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the <see cref="T:AntiSpamEngineInfo"/> with the given index.
        /// </summary>
        public AntiSpamEngineInfo this[int index]
        {
            get
            {
                // A direct cast, so a stored item of another type throws InvalidCastException; the
                // name indexer below uses as and returns null instead.
                return (AntiSpamEngineInfo)this.BaseGet(index);
            }
            set
            {
                this.BaseSet(index, value);
            }
        }

        /// <summary>
        /// Gets the <see cref="T:AntiSpamEngineInfo"/> with the given name.
        /// </summary>
        /// <param name="name">Name of antispam engine.</param>
        public AntiSpamEngineInfo this[string name]
        {
            get
            {
                return (this.BaseGet(name) as AntiSpamEngineInfo);
            }
            set
            {
                this.BaseSet(name, value);
            }
        }
        #endregion

        #region Methods
        /// <summary>
		/// Adds a <see cref="AntiSpamEngineInfo"/> to the end of the collection.
		/// </summary>
		/// <param name="antispamEngineInfo">The AntiSpamEngineInfo to be added to the end of the collection.</param>
        public void Add(AntiSpamEngineInfo antispamEngineInfo)
        {
            // Stores the engine under its Name, the same key the string indexer looks up.
            this.BaseAdd(antispamEngineInfo.Name, antispamEngineInfo);
        }

        /// <summary>
        /// Copies the entire <see cref="T:AntiSpamEngineInfo"/> to a one-dimensional <see cref="T:AntiSpamEngineInfo"/>
        /// array, starting at the specified index of the target array.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="T:AntiSpamEngineInfo"/> that is the destination of the 
        /// elements copied from <see cref="T:AntiSpamEngineInfo"/>.  The array must have zero-based indexing.</param>
        /// <param name="index">The zero-based index in <paramref name="array"/> at which copying begins.</param>
        public void CopyTo(AntiSpamEngineInfo[] array, int index)
        {
            // Writes items in enumeration order starting at index; the array needs room for every
            // item after index, or SetValue throws IndexOutOfRangeException part way through, with
            // earlier slots already written.
            IEnumerator enumerator = this.GetEnumerator();
            while (enumerator.MoveNext())
            {
                array.SetValue(enumerator.Current, index++);
            }
        }
        #endregion
    }
	#endregion

	#region AntiSpam Global Settings

    /// <summary>
    /// Global Settings for AntiSpam
    /// </summary>
    [Serializable]
    public class AntiSpamGlobalSettings
    {
        #region Class Members
        /// <summary>
        /// Created in the constructor and after binary deserialization, never taken by this class;
        /// callers reach it through the ReaderWriterLock property to coordinate access.
        /// </summary>
        [NonSerialized]
        private ReaderWriterLock _readerWriterLock;

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            _readerWriterLock = new ReaderWriterLock();
        }
        #region Internal Settings
        /// <summary>
        /// Flag to determine whether the message should be scanned or not.
        /// </summary>
        private bool _enableSpamFiltering;

        private bool _addXHeaders;

        /// <summary>
        /// Flag to determine whether to filter bounced messages or not.
        /// </summary>
        private bool _filterBounceMessages;

        /// <summary>
        /// Specifies whether to scan trusted hosts or not
        /// </summary>
        private bool _trustedHostsEnabled;
        
        /// <summary>
        /// Collection of trusted hosts.
        /// </summary>
        private TrustedHostsCollection _trustedHosts;

        /// <summary>
        /// Collection of antisapm rules.
        /// </summary>
        private AntiSpamRulesCollection _rules;

        /// <summary>
        /// Collection of anti-spam engines.
        /// </summary>
        private AntiSpamEngineInfoCollection _engines;

        /// <summary>
        /// Version of this class.
        /// </summary>
        private Version _currentVersion;
        #endregion

        #endregion

        #region .ctors
        /// <summary>
        /// Default constructor
        /// </summary>
        public AntiSpamGlobalSettings()
        {
            // Defaults: filtering and X-headers on, bounce filtering and trusted-host scanning
            // off, all three collections empty; XmlSerializer replaces only members present in the
            // XML, so any missing element keeps these values.
            _currentVersion = VersionUtils.GetVersion(typeof(AntiSpamGlobalSettings));
            _readerWriterLock = new ReaderWriterLock();
            _enableSpamFiltering = true;
            _addXHeaders = true;
            _filterBounceMessages = false;
            _trustedHostsEnabled = false;
            _trustedHosts = new TrustedHostsCollection();
            _rules = new AntiSpamRulesCollection();
            _engines = new AntiSpamEngineInfoCollection();
        }
        #endregion

        #region Properties
        public ReaderWriterLock ReaderWriterLock
        {
            get
            {
                return _readerWriterLock;
            }
        }

        /// <summary>
        /// Gets the version of this class.
        /// </summary>
        public Version CurrentVersion
        {            
            // Get-only, so XML output carries no version and a deserialized object reports the
            // version computed by its own constructor.
            get
            {
                return _currentVersion;
            }
        }

        /// <summary>
        /// Determines whether to add X-headers to messages or not.
        /// </summary>
        public bool AddXHeaders
        {
            get
            {
                return _addXHeaders;
            }
            set
            {
                _addXHeaders = value;
            }
        }

        /// <summary>
        /// Determines whether to scan messages or not.
        /// </summary>
        public bool EnableSpamFiltering
        {
            get
            {
                return _enableSpamFiltering;
            }
            set
            {
                _enableSpamFiltering = value;
            }
        }

        /// <summary>
        /// Determines whether to scan bounced messages or not.
        /// </summary>
        public bool FilterBounceMessages
        {
            get
            {
                return _filterBounceMessages;
            }
            set
            {
                _filterBounceMessages = value;
            }
        }

        /// <summary>
        /// Gets the rules collection.
        /// </summary>
        public AntiSpamRulesCollection Rules
        {
            get
            {                
                return _rules;
            }
            // Unlike TrustedHosts, Rules and Engines can be replaced wholesale, null included, and
            // later readers then see that value.
            set
            {
                _rules = value;
            }
        }

        /// <summary>
        /// Collection of trusted mail hosts.
        /// </summary>
        public TrustedHostsCollection TrustedHosts
        {
            // No setter, so the collection built in the constructor is always the one returned.
            get
            {
                return _trustedHosts;
            }
        }

        /// <summary>
        /// Gets or sets the value indicating whether to filter trusted hosts or not.
        /// </summary>
        public bool TrustedHostsEnabled
        {
            get
            {
                return _trustedHostsEnabled;
            }
            set
            {
                _trustedHostsEnabled = value;
            }
        }

        /// <summary>
        /// Collection of all AntiSpam Engines available on the server
        /// </summary>
        public AntiSpamEngineInfoCollection Engines
        {
            get
            {
                return _engines;
            }
            set
            {
                _engines = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Top-level anti-spam object; it implements INinjaSettings, so when the loader has no
    /// converter for its root it can cast this object straight to the result.
    /// </summary>
    [Serializable]
    public class AntiSpamPluginSettings: NinjaImporter.NinjaSettings.INinjaSettings
    {
        #region Class Members
        AntiSpamGlobalSettings _globalSettings;
        PolicyCollection _policies;
        #endregion

        #region .ctors
        /// <summary>
        /// Default constructor
        /// </summary>
        public AntiSpamPluginSettings()
        {
            // Both members are created here, so a section missing either element still yields
            // non-null policies and global settings.
            _policies = new PolicyCollection();
            _globalSettings = new AntiSpamGlobalSettings();
        }

        #endregion

        #region Properties
        public AntiSpamGlobalSettings GlobalSettings
        {
            get
            {
                return _globalSettings;
            }
            set
            {
                // Lets the serializer or a caller swap in a whole new global settings object,
                // dropping the defaults built in the constructor.
                _globalSettings = value;
            }
        }

        /// <summary>
        /// Gets the policy collection.
        /// </summary>
        public PolicyCollection Policies
        {
            get
            {
                return _policies;
            }
            set
            {
                _policies = value;
            }
        }
        #endregion

    }
	#endregion

	#endregion
}

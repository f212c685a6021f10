/*
 * Holds the antivirus plugin's global configuration: scan limits, the enabled flag, a temp path,
 * the action for infected items and for each other scan outcome, replacement text, notifications
 * and the engine list. The settings are plain fields behind properties. The class carries a
 * ReaderWriterLock for callers to guard access, but no code here takes it. Clone makes a deep copy
 * by serializing to memory and reading the object back. OnDeserialization then gives the copy its
 * own new lock, because the lock field is not serialized.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Xml.Serialization;

using Ninja.Core.ComponentModel;
using Ninja.Core;


namespace Ninja.Plugins.AVPlugin
{
	#region Enums
	/// <summary>
	/// The explicit values are not in declaration order: DeleteAndNotifySender is 9, after
	/// TagMessageSubject at 8. Binary serialization, as used by Clone, records the number, so
	/// existing members must keep their values. Zero is NoAction, which is also what an unset field
	/// of this type holds.
	/// </summary>
	public enum AntiVirusProcessingActions // for virus infected
	{
		NoAction = 0,
		DeleteSilently = 1,
		DeleteAndNotifyRecipient = 2,
		DeleteAndNotifySender = 9,
		BackupToFolder = 3,
		AddXHeaderAndPass = 4,
		QuarantineMessage = 5,
		DeleteQuietly = 6,
		QuarantineMessageAlternateFolder = 7,
		TagMessageSubject = 8
	}

	/// <summary>
	/// Matches AntiVirusProcessingActions for 0 to 7 and for 9. Value 8, however, is
	/// AddXHeaderAndDeleteSilently here and TagMessageSubject there, so casting between the two
	/// enums by number changes that action.
	/// </summary>
	public enum AntiVirusExceptionActions // for all other scan results
	{
		NoAction = 0,
		DeleteSilently = 1,
		DeleteAndNotifyRecipient = 2,
		DeleteAndNotifySender = 9,
		BackupToFolder = 3,
		AddXHeaderAndPass = 4,
		QuarantineMessage = 5,
		DeleteQuietly = 6,
		QuarantineMessageAlternateFolder = 7,
		AddXHeaderAndDeleteSilently = 8
	}
	#endregion

	/// <summary>
	/// Summary description for AntiVirusGlobalSettings.
	/// </summary>
	[Serializable]
	[NinjaVersion("1.0")]
	public class AntiVirusGlobalSettings : ICloneable, IDeserializationCallback
	{
		#region Properties
		/// <summary>
		/// Excluded from XML serialization, and the NonSerialized field keeps it out of binary
		/// serialization too, so a cloned or deserialized instance gets a new lock from
		/// OnDeserialization.
		/// </summary>
		[XmlIgnore]
		public ReaderWriterLock ReaderWriterLock
		{
			get { return _rwLock; }
			set { _rwLock = value; }
		}
		
		public string TempPath
		{
			get{ return _tmpPath; }
			set{ _tmpPath = value; }
		}
		
		/// <summary>
		/// Set only in the constructor, from this type through VersionUtils. Binary deserialization
		/// does not run the constructor, so a deserialized instance reports the version stored with
		/// it.
		/// </summary>
		public Version CurrentVersion
		{
			get{ return _currentVersion; }
		}
		
		public uint MaxNestedArchives
		{
			get{ return _maxNestedArchives; }
			set{ _maxNestedArchives = value; }
		}
		
		public MaxNestedArchiveLimitAction MaxNestedArchiveLimitAction
		{
			get{ return _maxNestedArchiveLimitAction; }
			set{ _maxNestedArchiveLimitAction = value; }
		}

		public MaxArchiveSizeExceededAction MaxArchiveSizeExceededAction
		{
			get{ return _maxArchiveSizeExceededAction; }
			set{ _maxArchiveSizeExceededAction = value; }
		}

		public uint MaxScanSize
		{
			get{ return _maxScanSize; }
			set{ _maxScanSize = value; }
		}
			
		public bool AntivirusPluginEnabled
		{
			get { return _antivirusPluginEnabled; }
			set { _antivirusPluginEnabled = value; }
		}

		public AntiVirusProcessingActions IndividualInfectedItemAction
		{
			get{ return _individualInfectedItemAction; }
			set
			{
                if (_individualInfectedItemAction == value) return;
                _individualInfectedItemAction = value;
			}
		}
		
		public AntiVirusExceptionActions UnableToCleanItemAction
		{
			get{ return _unableToCleanItemAction; }
			set
			{
                if (_unableToCleanItemAction == value) return;
                _unableToCleanItemAction = value;
			}
		}

		public bool ReplaceItemWithText
		{
			get{ return _replaceItemWithText; }
			set
			{
				if( _replaceItemWithText == value ) return;
				_replaceItemWithText = value;
			}
		}
		
		/// <summary>
		/// A null value is stored as String.Empty. For example, assigning null while the value is
		/// empty fails the equality check and then stores the empty string, so this setter never
		/// leaves the field null.
		/// </summary>
		public string ReplacementText
		{
			get{ return _replacementText; }
			set
			{
				if( _replacementText == value ) return;
				if( value == null ) value = String.Empty;
				_replacementText = value;
			}
		}

		public AntiVirusExceptionActions CorruptCompressedFilesAction
		{
			get{ return _corruptCompressedFilesAction; }
			set
			{
                if (_corruptCompressedFilesAction == value) return;
               _corruptCompressedFilesAction = value;
			}
		}
		
		public AntiVirusExceptionActions EncryptedCompressedFilesAction
		{
			get{ return _encryptedCompressedFilesAction; }
			set
			{
                if (_encryptedCompressedFilesAction == value) return;
                _encryptedCompressedFilesAction = value;
			}
		}
		
		public AntiVirusExceptionActions EncryptedMessagesAction
		{
			get{ return _encryptedMessagesAction; }
			set
			{
                if (_encryptedMessagesAction == value) return;
                _encryptedMessagesAction = value;
			}
		}
		
		public AntiVirusExceptionActions SignedMessagesAction
		{
			get{ return _signedMessagesAction; }
			set
			{
                if (_signedMessagesAction == value) return;
                _signedMessagesAction = value;
			}
		}
		
		public AntiVirusExceptionActions AntivirusEngineErrorAction
		{
			get{ return _antivirusEngineErrorAction; }
			set
			{
                if (_antivirusEngineErrorAction == value) return;
                _antivirusEngineErrorAction = value;
			}
		}

		public bool EnableNotifications
		{
			get{ return _enableNotifications; }
			set
			{
                if (_enableNotifications == value) return;
                _enableNotifications = value;
			}
		}

		public ArrayList Notifications
		{
			get{ return _notifications; }
			set{ _notifications = value; }
		}
		
		public bool ReplaceTopLevelArchive
		{
			get{ return _replaceTopLevelArchive; }
			set{ _replaceTopLevelArchive = value; }
		}

		public AntivirusEngineInfoCollection Engines
		{
			get{ return _engines; }
			set{ _engines = value; }
		}

		#endregion

		#region Constructor & Data
		/// <summary>
		/// Creates the lock and empty notification and engine collections. Every other field keeps
		/// its default, so all actions start as NoAction (0), the limits at 0, the flags at false
		/// and ReplacementText at the empty string.
		/// </summary>
		public AntiVirusGlobalSettings()
		{
			_currentVersion = VersionUtils.GetVersion(typeof(AntiVirusGlobalSettings));
			_rwLock = new ReaderWriterLock();
			_notifications = new ArrayList();
			_engines = new AntivirusEngineInfoCollection();
		}

        private string _replacementText = String.Empty;
		#endregion

		#region ICloneable Members

		/// <summary>
		/// Serializes this object into a memory stream with a Clone streaming context, rewinds and
		/// deserializes it. The result therefore shares no objects with the source, Notifications
		/// and Engines included. Anything they hold must be serializable, or Serialize throws; the
		/// stream is closed either way and the exception propagates.
		/// </summary>
		public object Clone()
		{
			object rObj = null;
			MemoryStream ms = new MemoryStream();
			
			try
			{
				BinaryFormatter bf = new BinaryFormatter( null, new StreamingContext( StreamingContextStates.Clone ) );
				bf.Serialize( ms, this );
				ms.Seek (0, SeekOrigin.Begin);
				rObj= bf.Deserialize (ms);
			}
			finally { ms.Close(); }
			return rObj;
		}

		#endregion
		
		#region IDeserializationCallback Members

		/// <summary>
		/// The binary formatter calls this after the whole object graph is rebuilt; without it the
		/// unserialized lock field would be null in every clone.
		/// </summary>
		public void OnDeserialization(object sender)
		{
			_rwLock = new ReaderWriterLock();
		}

		#endregion

        /// <summary>
        /// Returns the same flag as AntivirusPluginEnabled.
        /// </summary>
        public Boolean IsEnabled()
        {
            return _antivirusPluginEnabled;
        }
        #region State
        private bool _antivirusPluginEnabled;
        private UInt32 _maxScanSize;
        private MaxArchiveSizeExceededAction _maxArchiveSizeExceededAction;
        private MaxNestedArchiveLimitAction _maxNestedArchiveLimitAction;
        private UInt32 _maxNestedArchives;

        private Version _currentVersion;
        private string _tmpPath;

        [NonSerialized] private ReaderWriterLock _rwLock;

        private AntiVirusProcessingActions _individualInfectedItemAction;
        private AntiVirusExceptionActions _unableToCleanItemAction;
        private bool _replaceItemWithText;
        private AntiVirusExceptionActions _corruptCompressedFilesAction;
        private AntiVirusExceptionActions _encryptedCompressedFilesAction;
        private AntiVirusExceptionActions _encryptedMessagesAction;
        private AntiVirusExceptionActions _signedMessagesAction;
        private AntiVirusExceptionActions _antivirusEngineErrorAction;
        private Boolean _enableNotifications;
        private ArrayList _notifications;
		private bool _replaceTopLevelArchive;
        private AntivirusEngineInfoCollection _engines;
        #endregion

    }
}

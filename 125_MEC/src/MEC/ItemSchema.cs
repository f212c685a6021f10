/*
 * Defines, as static readonly strings and ints, the keys and flag values by which mail items,
 * their parts, threats, repository settings and action modules name their properties. Most keys
 * are built by concatenating a namespace prefix with a path, and most PROPID_ keys are paired with
 * a PROPNAME_ short name. The class holds no instance state and has no methods. All values are
 * fixed when the type is first initialized, in the order the fields are written.
 */
namespace MEC
{
	/// <summary>
	/// The fields are static readonly rather than const, so they are not compile-time constants:
	/// they cannot be used as switch case labels or attribute arguments, and other assemblies read
	/// them at run time instead of copying the text in at build time.
	/// </summary>
	public class ItemSchema
	{
		/// <summary>
		/// Base prefix for the PROPID_, PROP_REPOSITORY and MES_ACTIONS_ keys. Static initializers
		/// run top to bottom, so this field must stay above the first field that concatenates it.
		/// If it were moved below, those fields would read a null, which string concatenation
		/// drops, leaving for example just item/size.
		/// </summary>
		public static readonly string PROP_NAMESPACE			= "http://schemas.landetro.com/selranix/"; 
		/// <summary>
		/// Same text as PROP_REP_NAMESPACE except for its missing trailing slash, but the two are
		/// built separately, so changing PROP_NAMESPACE changes only this one.
		/// </summary>
		public static readonly string PROP_REPOSITORY			= PROP_NAMESPACE + "repository";
		
		/// <summary>
		/// Item keys follow one pattern: PROPID_X is the prefix plus item/ and a lower-case path,
		/// and PROPNAME_X is a Pascal-case short name. For example, ItemSize gives the prefix
		/// followed by item/size, with the short name ItemSize.
		/// </summary>
		public static readonly string PROPID_ItemSourceId				= PROP_NAMESPACE + "item/sourceid"; 
		public static readonly string PROPNAME_ItemSourceId				= "ItemSourceId";
		public static readonly string PROPID_ItemScanResult				= PROP_NAMESPACE + "item/scanresult"; 
		public static readonly string PROPNAME_ItemScanResult			= "ItemScanResult";
		public static readonly string PROPID_ItemThreatReport			= PROP_NAMESPACE + "item/threatreport"; 
		public static readonly string PROPNAME_ItemThreatReport			= "ItemThreatReport";
		public static readonly string PROPID_ItemRawDataFile			= PROP_NAMESPACE + "item/rawdatafile"; 
		public static readonly string PROPNAME_ItemRawDataFile			= "ItemRawDataFile";
		public static readonly string PROPID_ItemSubject				= PROP_NAMESPACE + "item/subject"; 
		public static readonly string PROPNAME_ItemSubject				= "ItemSubject";
		public static readonly string PROPID_ItemSize					= PROP_NAMESPACE + "item/size"; 
		public static readonly string PROPNAME_ItemSize					= "ItemSize";
		
		public static readonly string PROPID_ItemServerName				= PROP_NAMESPACE + "item/servername"; 
		public static readonly string PROPNAME_ItemServerName			= "ItemServerName";
		public static readonly string PROPID_ItemDatabaseName			= PROP_NAMESPACE + "item/databasename"; 
		public static readonly string PROPNAME_ItemDatabaseName			= "ItemDatabaseName";
		public static readonly string PROPID_ItemMailboxName			= PROP_NAMESPACE + "item/mailboxname"; 
		public static readonly string PROPNAME_ItemMailboxName			= "ItemMailboxName";
		public static readonly string PROPID_ItemFolderName				= PROP_NAMESPACE + "item/foldername"; 
		public static readonly string PROPNAME_ItemFolderName			= "ItemFolderName";
		/// <summary>
		/// The path segment here is messageurlname while the short name is ItemUrlName, so the two
		/// halves of a pair do not always match word for word.
		/// </summary>
		public static readonly string PROPID_ItemUrlName				= PROP_NAMESPACE + "item/messageurlname"; 
		public static readonly string PROPNAME_ItemUrlName				= "ItemUrlName";

		/// <summary>
		/// Sender, sent-representing and received-by each come as a triple of name, address type
		/// and e-mail address keys with parallel paths, so adding a fourth field to one group means
		/// adding it to the others by hand.
		/// </summary>
		public static readonly string PROPID_ItemSenderName				= PROP_NAMESPACE + "item/sendername"; 
		public static readonly string PROPNAME_ItemSenderName			= "ItemSenderName";
		public static readonly string PROPID_ItemSenderAddrType			= PROP_NAMESPACE + "item/senderaddrtype"; 
		public static readonly string PROPNAME_ItemSenderAddrType		= "ItemSenderAddrType";
		public static readonly string PROPID_ItemSenderEmailAddress		= PROP_NAMESPACE + "item/senderemailaddress"; 
		public static readonly string PROPNAME_ItemSenderEmailAddress	= "ItemSenderEmailAddress";
		
		public static readonly string PROPID_ItemSentRepresentingName			= PROP_NAMESPACE + "item/sentrepresentingname"; 
		public static readonly string PROPNAME_ItemSentRepresentingName			= "ItemSentRepresentingName";
		public static readonly string PROPID_ItemSentRepresentingAddrType		= PROP_NAMESPACE + "item/sentrepresentingaddrtype"; 
		public static readonly string PROPNAME_ItemSentRepresentingAddrType		= "ItemSentRepresentingAddrType";
		public static readonly string PROPID_ItemSentRepresentingEmailAddress	= PROP_NAMESPACE + "item/sentrepresentingemailaddress"; 
		public static readonly string PROPNAME_ItemSentRepresentingEmailAddress	= "ItemSentRepresentingEmailAddress";

		public static readonly string PROPID_ItemReceivedByName					= PROP_NAMESPACE + "item/receivedbyname"; 
		public static readonly string PROPNAME_ItemReceivedByName				= "ItemReceivedByName";
		public static readonly string PROPID_ItemReceivedByAddrType				= PROP_NAMESPACE + "item/receivedbyaddrtype"; 
		public static readonly string PROPNAME_ItemReceivedByAddrType			= "ItemReceivedByAddrType";
		public static readonly string PROPID_ItemReceivedByEmailAddress			= PROP_NAMESPACE + "item/receivedbyemailaddress"; 
		public static readonly string PROPNAME_ItemReceivedByEmailAddress		= "ItemReceivedByEmailAddress";

		/// <summary>
		/// To and Cc each have separate display and address keys; no Bcc keys are defined in this
		/// class.
		/// </summary>
		public static readonly string PROPID_ItemDisplayTo				= PROP_NAMESPACE + "item/displayto"; 
		public static readonly string PROPNAME_ItemDisplayTo			= "ItemDisplayTo";
		public static readonly string PROPID_ItemAddrTo					= PROP_NAMESPACE + "item/addrto"; 
		public static readonly string PROPNAME_ItemAddrTo				= "ItemAddrTo";
		public static readonly string PROPID_ItemDisplayCc				= PROP_NAMESPACE + "item/displaycc"; 
		public static readonly string PROPNAME_ItemDisplayCc			= "ItemDisplayCc";
		public static readonly string PROPID_ItemAddrCc					= PROP_NAMESPACE + "item/addrcc"; 
		public static readonly string PROPNAME_ItemAddrCc				= "ItemAddrCc";

		/// <summary>
		/// These whole-timestamp keys and the date-part and time-part keys further down are
		/// distinct keys, and nothing in this class derives one from the other.
		/// </summary>
		public static readonly string PROPID_ItemDeliveryTime			= PROP_NAMESPACE + "item/deliverytime"; 
		public static readonly string PROPNAME_ItemDeliveryTime			= "ItemDeliveryTime";
		public static readonly string PROPID_ItemSubmitTime				= PROP_NAMESPACE + "item/submittime"; 
		public static readonly string PROPNAME_ItemSubmitTime			= "ItemSubmitTime";

		/// <summary>
		/// Paired with the nested ItemMultiPartType enum, whose underlying type is uint and whose
		/// members start at 1. A default or zeroed value is therefore 0, which matches no named
		/// member.
		/// </summary>
		public static readonly string PROPID_ItemMultiPartType			= PROP_NAMESPACE + "item/multiparttype"; 
		public static readonly string PROPNAME_ItemMultiPartType		= "ItemMultiPartType";
		// values of PROPID_ItemMultiPartType (1 = mail not split into parts)
		public enum ItemMultiPartType : uint { Uni = 1, Multi = 2, MultiAll = 3 }

		public static readonly string PROPID_ItemRawBagFile				= PROP_NAMESPACE + "item/rawbagfile"; 
		public static readonly string PROPNAME_ItemRawBagFile			= "ItemRawBagFile";
		/// <summary>
		/// ItemIdShort and ItemId are separate keys, but the path item/id is a prefix of
		/// item/idshort, so a lookup by string prefix on ItemId's key would match both.
		/// </summary>
		public static readonly string PROPID_ItemIdShort				= PROP_NAMESPACE + "item/idshort"; 
		public static readonly string PROPNAME_ItemIdShort				= "ItemIdShort";
		public static readonly string PROPID_ItemId						= PROP_NAMESPACE + "item/id"; 
		public static readonly string PROPNAME_ItemId					= "ItemId";
		public static readonly string PROPID_ItemPartCount				= PROP_NAMESPACE + "item/partcount"; 
		public static readonly string PROPNAME_ItemPartCount			= "ItemPartCount";

		/// <summary>
		/// The ItemTopThreat keys mirror the threat/ keys at item level, and the PartTopThreat keys
		/// further down do the same for parts, though the part set has no plug-in id key.
		/// </summary>
		public static readonly string PROPID_ItemTopThreatPlugInId		= PROP_NAMESPACE + "item/topthreatpluginid"; 
		public static readonly string PROPNAME_ItemTopThreatPlugInId	= "ItemTopThreatPlugInId";
		public static readonly string PROPID_ItemTopThreatPlugInDisplayName		= PROP_NAMESPACE + "item/topthreatplugindisplayname"; 
		public static readonly string PROPNAME_ItemTopThreatPlugInDisplayName	= "ItemTopThreatPlugInDisplayName";
		public static readonly string PROPID_ItemTopThreatDetail				= PROP_NAMESPACE + "item/topthreatdetail"; 
		public static readonly string PROPNAME_ItemTopThreatDetail				= "ItemTopThreatDetail";
		public static readonly string PROPID_ItemTopThreatError					= PROP_NAMESPACE + "item/topthreaterror"; 
		public static readonly string PROPNAME_ItemTopThreatError				= "ItemTopThreatError";

		public static readonly string PROPID_ItemDeliveryDatePart		= PROP_NAMESPACE + "item/deliverydatepart"; 
		public static readonly string PROPNAME_ItemDeliveryDatePart		= "ItemDeliveryDatePart";
		public static readonly string PROPID_ItemDeliveryTimePart		= PROP_NAMESPACE + "item/deliverytimepart"; 
		public static readonly string PROPNAME_ItemDeliveryTimePart		= "ItemDeliveryTimePart";
		public static readonly string PROPID_ItemSubmitDatePart			= PROP_NAMESPACE + "item/submitdatepart"; 
		public static readonly string PROPNAME_ItemSubmitDatePart		= "ItemSubmitDatePart";
		public static readonly string PROPID_ItemSubmitTimePart			= PROP_NAMESPACE + "item/submittimepart"; 
		public static readonly string PROPNAME_ItemSubmitTimePart		= "ItemSubmitTimePart";

		public static readonly string PROPID_ItemSourceClassId		= PROP_NAMESPACE + "item/sourceclassid"; 
		public static readonly string PROPNAME_ItemSourceClassId	= "ItemSourceClassId";

		/// <summary>
		/// Its short name ItemMessageId is also used by LANDETRO_PROPNAME_ItemMessageId under a
		/// different namespace, so code that looks keys up by short name alone cannot tell the two
		/// apart.
		/// </summary>
		public static readonly string PROPID_ItemMessageId			= PROP_NAMESPACE + "item/messageid"; 
		public static readonly string PROPNAME_ItemMessageId		= "ItemMessageId";

		public static readonly string PROPID_ItemStructure			= PROP_NAMESPACE + "item/structure"; 
		public static readonly string PROPNAME_ItemStructure		= "ItemStructure";

		public static readonly string PROPID_ItemScanDirection		= PROP_NAMESPACE + "item/scandirection"; 
		public static readonly string PROPNAME_ItemScanDirection	= "ItemScanDirection";

		public static readonly string PROPID_ItemTopThreatParentPlugInId		= PROP_NAMESPACE + "item/topthreatparentpluginid"; 
		public static readonly string PROPNAME_ItemTopThreatParentPlugInId		= "ItemTopThreatParentPlugInId";

		public static readonly string PROPID_ItemScanDateTime		= PROP_NAMESPACE + "item/scandatetime"; 
		public static readonly string PROPNAME_ItemScanDateTime		= "ItemScanDateTime";

		/// <summary>
		/// Unlike its neighbours, this short name drops the Item prefix, and the module and action
		/// keys that follow sit under dashboard/ rather than item/.
		/// </summary>
		public static readonly string PROPID_DashScanResult = PROP_NAMESPACE + "item/dashboardscanresult"; 
		public static readonly string PROPNAME_DashScanResult = "DashScanResult";

		public static readonly string PROPID_DashScanModule = PROP_NAMESPACE + "dashboard/module"; 
		public static readonly string PROPNAME_DashScanModule = "DashScanModule";

		public static readonly string PROPID_DashScanAction = PROP_NAMESPACE + "dashboard/action"; 
		public static readonly string PROPNAME_DashScanAction = "DashScanAction";

		public static readonly string PROPID_ItemUniqueEmailId		= PROP_NAMESPACE + "item/uniqueemailid"; 
		public static readonly string PROPNAME_ItemUniqueEmailId	= "ItemUniqueEmailId";

		public static readonly string PROPID_ItemPassThroughQuarantine		= PROP_NAMESPACE + "item/passthroughquarantine"; 
		public static readonly string PROPNAME_ItemPassThroughQuarantine	= "ItemPassThroughQuarantine";

		/// <summary>
		/// The reporting keys use a reporting/ segment under the same prefix; the short names keep
		/// the full Reporting word.
		/// </summary>
		public static readonly string PROPID_ReportingPluginId		= PROP_NAMESPACE + "reporting/pluginid"; 
		public static readonly string PROPNAME_ReportingPluginId	= "ReportingPluginId";

		public static readonly string PROPID_ReportingBlockReason		= PROP_NAMESPACE + "reporting/blockreason"; 
		public static readonly string PROPNAME_ReportingBlockReason		= "ReportingBlockReason";

		public static readonly string PROPID_ReportingFailedQueueTries		= PROP_NAMESPACE + "reporting/failedqueuetries"; 
		public static readonly string PROPNAME_ReportingFailedQueueTries	= "ReportingFailedQueueTries";

		/// <summary>
		/// Part keys live under part/ and name properties of a single part rather than of the whole
		/// item; PartIndex and PartRawDataFile mirror item-level keys such as ItemRawDataFile.
		/// </summary>
		public static readonly string PROPID_PartFileName			= PROP_NAMESPACE + "part/filename"; 
		public static readonly string PROPNAME_PartFileName			= "PartFileName";
		public static readonly string PROPID_PartContentType		= PROP_NAMESPACE + "part/contenttype"; 
		public static readonly string PROPNAME_PartContentType		= "PartContentType";
		public static readonly string PROPID_PartDisplayName		= PROP_NAMESPACE + "part/displayname"; 
		public static readonly string PROPNAME_PartDisplayName		= "PartDisplayName";
		public static readonly string PROPID_PartContentLength		= PROP_NAMESPACE + "part/contentlength"; 
		public static readonly string PROPNAME_PartContentLength	= "PartContentLength";
		public static readonly string PROPID_PartContentCodePage	= PROP_NAMESPACE + "part/contentcodepage"; 
		public static readonly string PROPNAME_PartContentCodePage	= "PartContentCodePage";
		public static readonly string PROPID_PartEncoding			= PROP_NAMESPACE + "part/encoding"; 
		public static readonly string PROPNAME_PartEncoding			= "PartEncoding";
		public static readonly string PROPID_PartRendering			= PROP_NAMESPACE + "part/rendering"; 
		public static readonly string PROPNAME_PartRendering		= "PartRendering";
		public static readonly string PROPID_PartIndex				= PROP_NAMESPACE + "part/index"; 
		public static readonly string PROPNAME_PartIndex			= "PartIndex";
		public static readonly string PROPID_PartRawDataFile		= PROP_NAMESPACE + "part/rawdatafile"; 
		public static readonly string PROPNAME_PartRawDataFile		= "PartRawDataFile";

		public static readonly string PROPID_PartTopThreatPlugInDisplayName		= PROP_NAMESPACE + "part/topthreatplugindisplayname"; 
		public static readonly string PROPNAME_PartTopThreatPlugInDisplayName	= "PartTopThreatPlugInDisplayName";
		public static readonly string PROPID_PartTopThreatDetail				= PROP_NAMESPACE + "part/topthreatdetail"; 
		public static readonly string PROPNAME_PartTopThreatDetail				= "PartTopThreatDetail";
		public static readonly string PROPID_PartTopThreatError					= PROP_NAMESPACE + "part/topthreaterror"; 
		public static readonly string PROPNAME_PartTopThreatError				= "PartTopThreatError";

		
		/// <summary>
		/// Threat keys live under threat/; the item and part top-threat keys above reuse their
		/// plug-in, detail and error names with a different path segment.
		/// </summary>
		public static readonly string PROPID_ThreatPlugInId				= PROP_NAMESPACE + "threat/pluginid"; 
		public static readonly string PROPNAME_ThreatPlugInId			= "ThreatPlugInId";
		public static readonly string PROPID_ThreatPlugInDisplayName	= PROP_NAMESPACE + "threat/plugindisplayname"; 
		public static readonly string PROPNAME_ThreatPlugInDisplayName	= "ThreatPlugInDisplayName";
		public static readonly string PROPID_ThreatPriority				= PROP_NAMESPACE + "threat/priority"; 
		public static readonly string PROPNAME_ThreatPriority			= "ThreatPriority";
		public static readonly string PROPID_ThreatInfringedRuleId		= PROP_NAMESPACE + "threat/infringedruleid"; 
		public static readonly string PROPNAME_ThreatInfringedRuleId	= "ThreatInfringedRuleId";
		public static readonly string PROPID_ThreatDetail				= PROP_NAMESPACE + "threat/detail"; 
		public static readonly string PROPNAME_ThreatDetail				= "ThreatDetail";
		public static readonly string PROPID_ThreatError				= PROP_NAMESPACE + "threat/error"; 
		public static readonly string PROPNAME_ThreatError				= "ThreatError";

		/// <summary>
		/// Kept apart from the block above but under the same threat/ segment;
		/// ItemTopThreatParentPlugInId is its item-level counterpart.
		/// </summary>
		public static readonly string PROPID_ThreatParentPlugInId		= PROP_NAMESPACE + "threat/parentpluginid"; 
		public static readonly string PROPNAME_ThreatParentPlugInId		= "ThreatParentPlugInId";
		
		// Repository specific properties
		public static readonly string PROP_REP_NAMESPACE			= "http://schemas.landetro.com/selranix/repository/"; 
		/// <summary>
		/// PROP_REP_NAMESPACE is a literal rather than being built from PROP_NAMESPACE, so these
		/// two keys keep their own prefix text even if PROP_NAMESPACE changes. Here the field name
		/// UPDATEBLOCKS and the path isblocking differ.
		/// </summary>
		public static readonly string PROP_REP_SRCFOLDER			= PROP_REP_NAMESPACE + "srcfolder"; 
		public static readonly string PROP_REP_UPDATEBLOCKS			= PROP_REP_NAMESPACE + "isblocking"; 

		/// <summary>
		/// Has no PROPNAME_ partner. LANDETRO_PROPID_RegistryRoot below ends in the same Regroot
		/// segment but under another namespace, so the two are different keys.
		/// </summary>
		public static readonly string PROPID_RegistryRoot				= (PROP_NAMESPACE + "Regroot"); 

		/// <summary>
		/// A second, independent prefix for the LANDETRO_PROPID_ keys; it shares no text with
		/// PROP_NAMESPACE and is not derived from it.
		/// </summary>
		public static readonly string LANDETRO_PROP_NAMESPACE = "http://middleman/"; 
		public static readonly string LANDETRO_PROPID_RegistryRoot				= LANDETRO_PROP_NAMESPACE + "Regroot"; 
		public static readonly string LANDETRO_PROPNAME_RegistryRoot				= "RegistryRoot"; 
		public static readonly string LANDETRO_PROPID_MiddleManFolder			= LANDETRO_PROP_NAMESPACE + "MidManDir"; 
		public static readonly string LANDETRO_PROPNAME_MiddleManFolder			= "MiddleManFolder"; 
		/// <summary>
		/// The short names here are spelled out in full, such as ReceiverLogFile and
		/// TransmitterLogFile, while the id segments are abbreviated, such as RxLogs and TxLogs.
		/// </summary>
		public static readonly string LANDETRO_PROPID_RxLogFile					= LANDETRO_PROP_NAMESPACE + "RxLogs"; 
		public static readonly string LANDETRO_PROPNAME_RxLogFile				= "ReceiverLogFile"; 
		public static readonly string LANDETRO_PROPID_TxLogFile					= LANDETRO_PROP_NAMESPACE + "TxLogs"; 
		public static readonly string LANDETRO_PROPNAME_TxLogFile				= "TransmitterLogFile"; 
		public static readonly string LANDETRO_PROPID_RecoveryLogFile			= LANDETRO_PROP_NAMESPACE + "RecoveryLogs"; 
		public static readonly string LANDETRO_PROPNAME_RecoveryLogFIle			= "RecoveryLogFile"; 
		public static readonly string LANDETRO_PROPID_NumberOfQueues				= LANDETRO_PROP_NAMESPACE + "NumQueues"; 
		public static readonly string LANDETRO_PROPNAME_NumberOfQueues			= "NumberOfQueues"; 
		public static readonly string LANDETRO_PROPID_QueueNameBase				= LANDETRO_PROP_NAMESPACE + "qname_base"; 
		public static readonly string LANDETRO_PROPNAME_QueueNameBase			= "QueueNameBase"; 
		public static readonly string LANDETRO_PROPID_QueueNameRecovery			= LANDETRO_PROP_NAMESPACE + "qname_recovery"; 
		public static readonly string LANDETRO_PROPNAME_QueueNameRecovery		= "QueueNameRecovery"; 
		public static readonly string LANDETRO_PROPID_RecoveryEnable				= LANDETRO_PROP_NAMESPACE + "recovery_enable"; 
		public static readonly string LANDETRO_PROPNAME_RecoveryEnable			= "RecoveryEnable"; 

		/// <summary>
		/// Same item/messageid path as PROPID_ItemMessageId, but under LANDETRO_PROP_NAMESPACE,
		/// which gives a different full key with an identical short name.
		/// </summary>
		public static readonly string LANDETRO_PROPID_ItemMessageId			= LANDETRO_PROP_NAMESPACE + "item/messageid"; 
		public static readonly string LANDETRO_PROPNAME_ItemMessageId		= "ItemMessageId";

		// ACTIONS MODULE SPECIFIC PROPS
		public static readonly string MES_ACTIONS_DEFINITIONS_NAMESPACE = PROP_NAMESPACE + "actions/"; 

		/// <summary>
		/// Each action value is a single bit, so several can be combined with bitwise OR and tested
		/// with AND. For example, MES_ACTION_DELETE | MES_ACTION_TAG_SUBJECT is 0x0021, and 0x0021
		/// &amp; MES_ACTION_SAVE_TO_FOLDER is 0. The twelve flags use each bit from 0x0001 to
		/// 0x0800 exactly once.
		/// </summary>
		public static readonly int MES_ACTION_DELETE				= 0x0001; 
		public static readonly int MES_ACTION_SAVE_TO_FOLDER		= 0x0002; 
		public static readonly int MES_ACTION_MOVE_TO_EXCHANGE_FOLDER =	0x0004; 
		public static readonly int MES_ACTION_FORWARD_EMAIL			= 0x0008; 
		public static readonly int MES_ACTION_MOVE_TO_JUNK			= 0x0010; 
		public static readonly int MES_ACTION_TAG_SUBJECT			= 0x0020; 
		/// <summary>
		/// Declared out of bit order: this value is 0x0400, between 0x0200 and 0x0800, so every bit
		/// up to 0x0800 is taken and a new flag needs 0x1000 or above.
		/// </summary>
		public static readonly int MES_ACTION_ADD_BLOCK_REPORT		= 0x0400; 
		public static readonly int MES_ACTION_WRITE_CSV_RECORD		= 0x0040;
		public static readonly int MES_ACTION_SEND_FAKE_NDR			= 0x0080;
		public static readonly int MES_ACTION_WHITELISTED			= 0x0100;
		public static readonly int MES_ACTION_MOVE_TO_INBOX			= 0x0200;
		public static readonly int MES_ACTION_MOVE_TO_QUARANTINE	= 0x0800;
		
		/// <summary>
		/// The config keys end in a slash and nest: GLOBAL_ACTION's key is a prefix of the details,
		/// logfile, forward and move keys, so a prefix match on it also catches those.
		/// </summary>
		public static readonly string MES_ACTIONS_PROP_CURRENT_ACTION = MES_ACTIONS_DEFINITIONS_NAMESPACE + "config/currentaction/"; 
		public static readonly string MES_ACTIONS_PROP_ACTIONING_MODULE_NAME = MES_ACTIONS_DEFINITIONS_NAMESPACE + "config/modulename/"; 
		public static readonly string MES_ACTIONS_PROP_ACTIONING_MODULE_ID = MES_ACTIONS_DEFINITIONS_NAMESPACE + "config/moduleid/"; 
		public static readonly string MES_ACTIONS_PROP_TRIGGER_GLOBAL_ACTION = MES_ACTIONS_DEFINITIONS_NAMESPACE + "config/triggerglobalaction/"; 
		public static readonly string MES_ACTIONS_PROP_GLOBAL_ACTION = MES_ACTIONS_DEFINITIONS_NAMESPACE + "config/globalaction/"; 
		public static readonly string MES_ACTIONS_PROP_GLOBAL_ACTION_DETAILS = MES_ACTIONS_DEFINITIONS_NAMESPACE + "config/globalaction/details/"; 
		public static readonly string MES_ACTIONS_PROP_GLOBAL_ACTION_LOG_FILE = MES_ACTIONS_DEFINITIONS_NAMESPACE + "config/globalaction/logfile/"; 
		public static readonly string MES_ACTIONS_PROP_GLOBAL_ACTION_FRWD_SUBJECT = MES_ACTIONS_DEFINITIONS_NAMESPACE + "config/globalaction/forward/subject/"; 
		public static readonly string MES_ACTIONS_PROP_GLOBAL_ACTION_FRWD_RECIPIENT = MES_ACTIONS_DEFINITIONS_NAMESPACE + "config/globalaction/forward/recipient/"; 
		public static readonly string MES_ACTIONS_PROP_GLOBAL_ACTION_FRWD_SENDER = MES_ACTIONS_DEFINITIONS_NAMESPACE + "config/globalaction/forward/sender/"; 
		public static readonly string MES_ACTIONS_PROP_GLOBAL_ACTION_MOVE_FOLDER = MES_ACTIONS_DEFINITIONS_NAMESPACE + "config/globalaction/move/folder/"; 

		// MailProperties action module and below
		public static readonly string MES_ACTIONS_PROP_MAIL_SENDER = MES_ACTIONS_DEFINITIONS_NAMESPACE + "mailprops/sender/"; 
		/// <summary>
		/// This key is a prefix of MAIL_RECIPIENT_CATEGORIZATION's key (recipients/ then
		/// recipients/mc/), so a prefix test for the list also matches the categorization key.
		/// </summary>
		public static readonly string MES_ACTIONS_PROP_MAIL_RECIPIENT_LIST = MES_ACTIONS_DEFINITIONS_NAMESPACE + "mailprops/recipients/"; 
		public static readonly string MES_ACTIONS_PROP_MAIL_RECIPIENT_CATEGORIZATION = MES_ACTIONS_DEFINITIONS_NAMESPACE + "mailprops/recipients/mc/"; 
		public static readonly string MES_ACTIONS_PROP_MAIL_MESSAGE_ID = MES_ACTIONS_DEFINITIONS_NAMESPACE + "mailprops/messageid/"; 
		public static readonly string MES_ACTIONS_PROP_MAIL_SUBJECT = MES_ACTIONS_DEFINITIONS_NAMESPACE + "mailprops/subject/"; 
		public static readonly string MES_ACTIONS_PROP_MAIL_BLOCK_REPORT = MES_ACTIONS_DEFINITIONS_NAMESPACE + "mailprops/blockreport/"; 
		public static readonly string MES_ACTIONS_PROP_MAIL_ADD_BLOCK_REPORT = MES_ACTIONS_DEFINITIONS_NAMESPACE + "mailprops/addblockreport/"; 

		public static readonly string MES_ACTIONS_MAIL_ISTREAM = MES_ACTIONS_DEFINITIONS_NAMESPACE + "mail/istream/"; 
		
		public static readonly string MES_ACTIONS_MAIL_GFIMIME = MES_ACTIONS_DEFINITIONS_NAMESPACE + "mail/gfimime/"; 
		
		public static readonly string MES_ACTIONS_PROP_ALK = MES_ACTIONS_DEFINITIONS_NAMESPACE + "props/alk/"; 
		
		/// <summary>
		/// These keys are full literals outside PROP_NAMESPACE, under separate cdo and mes paths,
		/// so they neither end in a slash nor change when the prefix fields change.
		/// </summary>
		public static readonly string LANDETRO_MTA_IMessage = "http://schemas.landetro.com/cdo/imessage"; 
		public static readonly string LANDETRO_MVEXCH_FOLDERNAME = "http://schemas.landetro.com/mes/mvexch/folder"; 
		public static readonly string LANDETRO_MVEXCH_SERVER = "http://schemas.landetro.com/mes/mvexch/server"; 
		public static readonly string LANDETRO_MVEXCH_EMLPATH = "http://schemas.landetro.com/mes/mvexch/emlpath"; 
		
		public static readonly string LANDETRO_MTASMTP_RecipientList = "http://schemas.landetro.com/cdo/mtasmtpenvelope/recipientlist"; 
		public static readonly string LANDETRO_MTASMTP_MC_Recipients = "http://schemas.landetro.com/cdo/mtasmtpenvelope/mc/recipients"; 
		/// <summary>
		/// Plain ints 0, 1 and 2 rather than an enum, so nothing limits stored values to this set.
		/// The value 0, RCPTMIXED, is also what an unset int field holds.
		/// </summary>
		public static readonly int LANDETRO_MTAMC_RCPTMIXED = 0; 
		public static readonly int LANDETRO_MTAMC_RCPTLOCAL = 1; 
		public static readonly int LANDETRO_MTAMC_RCPTREMOTE	= 2; 

		/// <summary>
		/// These keys are separate from MES_ACTIONS_PROP_GLOBAL_ACTION_MOVE_FOLDER and
		/// LANDETRO_MVEXCH_FOLDERNAME, so a folder stored under one key is not seen under the
		/// others.
		/// </summary>
		public static readonly string MES_ACTIONS_MVEXCH_PROP_FOLDER = MES_ACTIONS_DEFINITIONS_NAMESPACE + "mvexch/folder/"; 
		public static readonly string MES_ACTIONS_MOVE2FOLDER_PROP_FOLDER = MES_ACTIONS_DEFINITIONS_NAMESPACE + "movetofolder/folder/"; 
		
		/// <summary>
		/// These forward keys are distinct from the global-action forward keys under
		/// config/globalaction/forward/, even though both sets name a subject and a recipient or
		/// sender.
		/// </summary>
		public static readonly string MES_ACTIONS_FORWARD_PROP_SUBJECT = MES_ACTIONS_DEFINITIONS_NAMESPACE + "forward/subject/"; 
		public static readonly string MES_ACTIONS_FORWARD_PROP_SMTP_TO = MES_ACTIONS_DEFINITIONS_NAMESPACE + "forward/smtpto/"; 
		public static readonly string MES_ACTIONS_FORWARD_PROP_SMTP_FROM = MES_ACTIONS_DEFINITIONS_NAMESPACE + "forward/smtpfrom/"; 
		
		/// <summary>
		/// Each tag-subject option has its own key, and PREPEND, APPEND and TAGPOS are independent
		/// entries, so nothing in this class makes them agree with one another.
		/// </summary>
		public static readonly string MES_ACTIONS_TAGSUBJECT_PROP_PREPEND = MES_ACTIONS_DEFINITIONS_NAMESPACE + "tagsubject/prepend/"; 
		public static readonly string MES_ACTIONS_TAGSUBJECT_PROP_APPEND = MES_ACTIONS_DEFINITIONS_NAMESPACE + "tagsubject/append/"; 
		public static readonly string MES_ACTIONS_TAGSUBJECT_PROP_TAGPOS = MES_ACTIONS_DEFINITIONS_NAMESPACE + "tagsubject/tagpos/"; 
		public static readonly string MES_ACTIONS_TAGSUBJECT_PROP_TAG = MES_ACTIONS_DEFINITIONS_NAMESPACE + "tagsubject/tagtext/"; 
		public static readonly string MES_ACTIONS_TAGSUBJECT_PROP_XHEADER = MES_ACTIONS_DEFINITIONS_NAMESPACE + "tagsubject/xheader/"; 
		
		/// <summary>
		/// Unlike the config keys above, the fakendr and logcsv keys have no trailing slash.
		/// Appending a suffix to one of them gives fakendr/senderX rather than fakendr/sender/X.
		/// </summary>
		public static readonly string MES_ACTIONS_SENDNDR_PROP_TEMPLATE_PATH = MES_ACTIONS_DEFINITIONS_NAMESPACE + "fakendr/templatepath"; 
		public static readonly string MES_ACTIONS_SENDNDR_PROP_SENDER = MES_ACTIONS_DEFINITIONS_NAMESPACE + "fakendr/sender"; 
		public static readonly string MES_ACTIONS_SENDNDR_PROP_RECIPIENT = MES_ACTIONS_DEFINITIONS_NAMESPACE + "fakendr/recipient"; 
		public static readonly string MES_ACTIONS_SENDNDR_PROP_LOCAL_RECIPIENTS = MES_ACTIONS_DEFINITIONS_NAMESPACE + "fakendr/localrecipients"; 
		
		public static readonly string MES_ACTIONS_WRITECSV_PROP_LOG_FILE = MES_ACTIONS_DEFINITIONS_NAMESPACE + "logcsv/logfile"; 
		public static readonly string MES_ACTIONS_WRITECSV_PROP_MAX_FILE_SIZE = MES_ACTIONS_DEFINITIONS_NAMESPACE + "logcsv/maxfilesize"; 
		public static readonly string MES_ACTIONS_WRITECSV_PROP_ACTION_STRING = MES_ACTIONS_DEFINITIONS_NAMESPACE + "logcsv/actionstring"; 

		// DKIM...
		public static readonly string PROPID_DKIM_SIGNED	= PROP_NAMESPACE + "dkim/signed";
		/// <summary>
		/// The short name DkimSigned does not follow the Item prefix pattern, and its key sits
		/// under dkim/ rather than item/.
		/// </summary>
		public static readonly string PROPNAME_DKIM_SIGNED	= "DkimSigned";
	}
}

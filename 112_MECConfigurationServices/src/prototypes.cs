/*
 * Declares the shared shapes of the configuration services. ResultTable holds a list of ResultRow
 * objects, and each row maps column names to values. A run of const-only structs gives names to
 * strings for rule types, rule IDs and value keys. A set of interfaces describes a rule store:
 * IRuleDb creates, reads, writes, deletes and enumerates IRule objects through IEnumRules. Each
 * rule exposes scalar values, list values through IRuleValueList and its user IDs through
 * IEnumUsers. Every object a store type hands out carries its own Close method; IRuleDb itself has
 * none.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MEC.ConfigurationServices
{
	#region Row Definitions for Table data-type
	
	/// <summary>
	/// Serializable so a table can go through runtime serialization. ResultRow is marked too,
	/// because that serializer needs every object it reaches to be serializable. Each column value
	/// stored in a row must also be serializable, or serialization throws at run time.
	/// </summary>
	[Serializable]
	public class ResultTable
	{
		/// <summary>
		/// Starts as an empty list, so a new table reports zero rows rather than null; only the
		/// setter can make it null.
		/// </summary>
		List<ResultRow> rows = new List<ResultRow>();
		/// <summary>
		/// Returns the live list, not a copy, so callers add and remove rows in place. Assigning
		/// replaces the whole list, null included, and later readers then see that null.
		/// </summary>
		public List<ResultRow> Rows
		{
			get { return rows; }
			set { rows = value; }
		}
	}
	
	/// <summary>
	/// Carries no schema, so two rows of the same table may hold different column sets.
	/// </summary>
	[Serializable]
	public class ResultRow
	{
		/// <summary>
		/// Uses the default string comparer, so keys are case-sensitive: "Name" and "NAME" are two
		/// columns. Add throws on an existing key, while assigning through the indexer overwrites
		/// it; values may be null.
		/// </summary>
		Dictionary<string, object> columns = new Dictionary<string, object>();
		/// <summary>
		/// Exposes the dictionary itself, so edits through it change the row. The setter swaps in
		/// the caller's dictionary as given, comparer included.
		/// </summary>
		public Dictionary<string, object> Columns
		{
			get { return columns; }
			set { columns = value; }
		}
	}
	
		#endregion

	#region DBPROPERTIES
	//This is done to make the generated code more readable.
	public struct DBPROPERTIES
	{
		/// <summary>
		/// The only integer constant in the file, and IRuleDb.GetDBValue is the only member here
		/// that takes an integer ID. Like every const here, its value is compiled into the code
		/// that uses it, so changing it means rebuilding those assemblies.
		/// </summary>
		public const int PROPERTY_USN					= 1;
	}
	#endregion DBPROPERTIES
	#region RULETYPES
	//This is done to make the generated code more readable.
	public struct RULETYPES
	{
		public const string URLPREFIX = "Rule://";
		public const string SEP = "/";
		public const string ATTACHCHECKING = "attachauth";
		public const string GENERAL = "general";
		public const string VIRUSSCAN = "virusscan";
		public const string EMAILEXPLOIT = "emailexploit";
		public const string EWS = "ews";
		public const string GLOBALSETTINGS = "globalsettings";
		/// <summary>
		/// RULETYPES.SED and RULEID.SED both hold "sed", and RULETYPES.EXCHENV and RULEID.EXCHENV
		/// both hold "exchenv". For those two, a bare string can't tell a type from an ID.
		/// </summary>
		public const string SED = "sed";
		public const string TROJANENGINE = "trojanengine";
		public const string DEQ = "deq";
		public const string HTMSCRIPTREMOVER = "htmscriptremover";
		public const string AUTOUPDATE = "autoupdate";
		public const string PATCHCHECK = "patchcheck";
		public const string SCANPLUGINS = "scanplugins";
		public const string VSE_PLUGINS = "vse_plugins";
		public const string SMTPSINKS = "smtpsinks";
		public const string CONTENTCHECKING = "contentchecking";
		public const string EXCHENV = "exchenv";
		public const string LDAPSETTINGS = "ldapsettings";
		public const string QUARDIRHARVEST = "quardirharvest";
		public const string VSE = "vse";
		public const string ADVANCEDFILTERING = "advancedfiltering";
		public const string PLUGINGROUPS = "plugingroups";
		public const string PLUGINGROUPMEMBERSHIP = "plugingroupmembership";
		public const string REPORTINGAUTOPURGE = "reportingautopurge";
	}
	#endregion RULETYPES
	#region GLOBALSETTINGS
	//This is done to make the generated code more readable.
	public struct GLOBALSETTINGS
	{
		public const string LOGOCCURENCE = "LOGOCCURENCE";
	}
	#endregion GLOBALSETTINGS
	#region SCANPLUGINS
	//This is done to make the generated code more readable.
	public struct SCANPLUGINS
	{
		/// <summary>
		/// SCANPLUGIN names the group. The other members carry a SCANPLUGIN_ prefix only in C#;
		/// their strings start with PLUGIN_, so the stored key never equals the member name.
		/// </summary>
		public const string SCANPLUGIN = "SCANPLUGIN";
		public const string SCANPLUGIN_PLUGIN_ID = "PLUGIN_ID";
		public const string SCANPLUGIN_PLUGIN_DISPLAYNAME = "PLUGIN_DISPLAYNAME";
		public const string SCANPLUGIN_THREATPRIORITY = "PLUGIN_THREATPRIORITY";
		public const string SCANPLUGIN_PLUGIN_PARENT_ID = "PLUGIN_PARENT_ID";
		public const string SCANPLUGIN_PLUGIN_USE_PARENT_ID = "PLUGIN_USE_PARENT_ID";
		public const string SCANPLUGIN_PLUGIN_USE_PARENT_DN = "PLUGIN_USE_PARENT_DN";
		public const string SCANPLUGIN_PLUGIN_SRC_CLASSID_1 = "PLUGIN_SRC_CLASSID_1";
	}
	#endregion SCANPLUGINS
	#region VSE_PLUGINS
	//This is done to make the generated code more readable.
	public struct VSE_PLUGINS
	{
		/// <summary>
		/// The VSE_PLUGIN_ prefix exists only in the member names. The strings are bare field names
		/// such as "PLUGINDLL" and "CONCURRENT".
		/// </summary>
		public const string VSE_PLUGIN = "VSE_PLUGIN";
		public const string VSE_PLUGIN_PLUGINNAME = "PLUGINNAME";
		public const string VSE_PLUGIN_PLUGINDLL = "PLUGINDLL";
		public const string VSE_PLUGIN_REPOSITORYID = "REPOSITORYID";
		public const string VSE_PLUGIN_CONCURRENT = "CONCURRENT";
		public const string VSE_PLUGIN_PLUGININDEX = "PLUGININDEX";
		public const string VSE_PLUGIN_PLUGINRULEID = "PLUGINRULEID";
	}
	#endregion VSE_PLUGINS
	#region GENERAL
	//This is done to make the generated code more readable.
	public struct GENERAL
	{
		/// <summary>
		/// SERIAL through SERIAL7 are eight numbered keys, and the three names after them are
		/// aliases for the first three.
		/// </summary>
		public const string SERIAL					= "SERIAL";
		public const string SERIAL1					= "SERIAL1";
		public const string SERIAL2					= "SERIAL2";
		public const string SERIAL3					= "SERIAL3";
		public const string SERIAL4					= "SERIAL4";
		public const string SERIAL5					= "SERIAL5";
		public const string SERIAL6					= "SERIAL6";
		public const string SERIAL7					= "SERIAL7";
		/// <summary>
		/// SERIAL_AVAPI, SERIAL_GATEWAY and SERIAL_ISAWEBFILTER hold the same strings as SERIAL,
		/// SERIAL1 and SERIAL2. Writing through either name touches the same key, and an alias and
		/// its original can't be separate cases of one switch.
		/// </summary>
		public const string SERIAL_AVAPI			= "SERIAL";
		public const string SERIAL_GATEWAY			= "SERIAL1";
		public const string SERIAL_ISAWEBFILTER		= "SERIAL2";
		public const string SMTPSERVER				= "SMTPSERVER";
		/// <summary>
		/// From here the member names and stored strings diverge: ENABLELOG is stored as
		/// "LOGENABLE" and ENABLESMTPLOG as "LOGSMTPSERVER". Code matching raw keys must use the
		/// string, not the member name.
		/// </summary>
		public const string ENABLELOG				= "LOGENABLE";
		public const string ENABLEPOP3LOG			= "LOGPOP3ENABLE";
		public const string ENABLEPOP3LOGRETR		= "LOGPOP3RETREIVEL";
		public const string ENABLESMTPLOG			= "LOGSMTPSERVER";
		public const string ENABLEDIALUPLOG			= "LOGDIALUP";
		public const string MANAGEREMAIL			= "MANAGEREMAIL";
		public const string MANAGEREMAILTYPE		= "MANAGEREMAILTYPE";
		public const string SMTPPORT				= "SMTPPORT";
		public const string IGNOREMANAGERS			= "IGNOREMANAGERS";
		public const string SENDTOUSER				= "SENDTOUSER";
		public const string USEREMAILTYPE			= "USEREMAILTYPE";
		public const string SENDTOPUBLICFOLDER		= "SENDTOPUBLICFOLDER";
		public const string QUARANTINEOPTION		= "QUARANTINEOPTION";
		public const string MAXFILESIZEKB			= "MAXFILESIZEKB";
		public const string USEHTMLDOWNLOAD			= "USEHTMLDOWNLOAD";
		public const string APRVMAILMODE			= "APRVMAILMODE";
		public const string LOCALDOMAIN				= "LOCALDOMAIN";
		public const string ALWAYSUSEHTMLDOWNLOAD	= "ALWAYSUSEHTMLDOWNLOAD";
		public const string ENABLEREPORTS			= "ENABLEREPORTS";
		public const string UIMODE					= "UIMODE";
		public const string RSSENABLED				= "RSSENABLED";
		public const string RSSOPMLGUID				= "RSSOPMLGUID";
		public const string PICKUPDIRECTORYPATH		= "PICKUPDIRECTORYPATH";
		public const string REPLAYDIRECTORYPATH		= "REPLAYDIRECTORYPATH";
		public const string ENABLEQUARAUDIT			= "ENABLEQUARAUDIT";
		public const string QUARAUDITFNAME			= "QUARAUDITFNAME";
		public const string QUARPUBLICURL			= "QUARPUBLICURL";
	}
	#endregion GENERAL
	#region GLOBALPROPERTIES
	//This is done to make the generated code more readable.
	public struct GLOBALPROPERTIES
	{
		/// <summary>
		/// Keys shared across rule types. ENABLE stores "ENABLERULE", the same string as the ENABLE
		/// members of EMAILEXPLOIT, CONTENTCHECKING and ADVANCEDFILTERING and the ENABLERULE
		/// members of SMTPSINKS and AUTOUPDATE.
		/// </summary>
		public const string RECORDID				= "RECORDID";
		public const string RULETYPE				= "RULETYPE";
		public const string ENABLE					= "ENABLERULE";
		public const string ACTION_BLOCK			= "BLOCK";
		public const string ACTION_NOTIFYUSER		= "NOTIFYUSER";
		/// <summary>
		/// The member is ACTION_NOTIFYMANAG, but the string is the full "NOTIFYMANAGER", equal to
		/// the NOTIFYMANAGER members of EMAILEXPLOIT, CONTENTCHECKING and ADVANCEDFILTERING.
		/// </summary>
		public const string ACTION_NOTIFYMANAG		= "NOTIFYMANAGER";
		public const string ACTION_LOGFILE			= "LOGFILE";
		public const string ACTION_LOG				= "LOG";
		public const string ACTION_TYPE				= "ACTIONTYPE";
		public const string ACTION_MOVETOFOLDER		= "MOVETOFOLDER";
		public const string DISPLAYNAME				= "DISPLAYNAME";
	}
	#endregion GLOBALPROPERTIES
	#region QUARDIRHARVEST
	//This is done to make the generated code more readable.
	public struct QUARDIRHARVEST
	{
		/// <summary>
		/// Here and in EWS, VSE, REPORTINGAUTOPURGE, LDAPSETTINGS and PLUGINGROUPS, ENABLED stores
		/// "ENABLED". That is a different key from the "ENABLERULE" used elsewhere, so the two are
		/// not interchangeable.
		/// </summary>
		public const string ENABLED					= "ENABLED";
		public const string LOG						= "LOG";
		public const string LOGFILE					= "LOGFILE";
	}
	#endregion QUARDIRHARVEST
	#region EXCHENV
	//This is done to make the generated code more readable.
	public struct EXCHENV
	{
		/// <summary>
		/// Every member's string equals its name, so each key reads the same in code and in stored
		/// data.
		/// </summary>
		public const string MODEXCH					= "MODEXCH";
		public const string MODEROLE				= "MODEROLE";
		public const string ISMAILBOXSERVER			= "ISMAILBOXSERVER";
		public const string ISHUBTRANSPORTSERVER	= "ISHUBTRANSPORTSERVER";
		public const string ISEDGESERVER			= "ISEDGESERVER";
		public const string ISUNIFIEDMESSAGINGSERVER	= "ISUNIFIEDMESSAGINGSERVER";
		public const string ISCLIENTACCESSSERVER	= "ISCLIENTACCESSSERVER";
	}
	#endregion EXCHENV
	#region SMTPSINKS
	//This is done to make the generated code more readable.
	public struct SMTPSINKS
	{
		public const string DISPLAYNAME				= "DISPLAYNAME";
		public const string ENABLERULE				= "ENABLERULE";
		public const string BINDINGGUID				= "BINDINGGUID";
		public const string EVENTGUID				= "EVENTGUID";
		public const string SINKCLASS				= "SINKCLASS";
		public const string PRIORITY				= "PRIORITY";
		public const string RULE					= "RULE";
	}
	#endregion SMTPSINKS
	#region RULEID
	//This is done to make the generated code more readable.
	public struct RULEID
	{
		/// <summary>
		/// Rule IDs come in several shapes: bracketed names such as "&lt;General&gt;", bare words
		/// such as "avx", and bracketed numbers such as "&lt;1&gt;". The exact string, with its
		/// brackets and case, is the ID.
		/// </summary>
		public const string GENERAL						= "<General>";
		public const string VIRUSSCAN					= "<Virus Scan>";
		/// <summary>
		/// AVX is "avx" while AUTODL_AVX is "AVX", and SED is "sed" while AUTODL_SED is "SED".
		/// Under ordinal comparison each pair is two different strings.
		/// </summary>
		public const string AVX							= "avx";
		public const string MCAFEE						= "MCAFEE";
		/// <summary>
		/// EMAILEXPLOIT and EWS both hold "default", so the string alone can't tell the two apart.
		/// </summary>
		public const string EMAILEXPLOIT				= "default";
		public const string EWS							= "default";
		public const string AUTODL_GLOBAL				= "<global>";
		public const string AUTODL_NAI					= "NAI";
		public const string AUTODL_AVIRA				= "Avira";
		public const string AUTODL_AVX					= "AVX";
		public const string AUTODL_EMAILEXPLOIT			= "EED";
		public const string AUTODL_TROJANENGINE			= "TDE";
		public const string AUTODL_SED					= "SED";
		public const string SED							= "sed";
		public const string TROJANENGINE				= "<trojanengine>";
		/// <summary>
		/// The DEQ_ IDs reuse numbers that the GROUPMEMBER IDs also use: "&lt;1&gt;", "&lt;2&gt;",
		/// "&lt;4&gt;" and "&lt;6&gt;" each appear twice. For example, DEQ_PASSWORDCHK and
		/// GROUPMEMBERATTCHECK are both "&lt;1&gt;", so they can't be separate cases of one switch.
		/// </summary>
		public const string DEQ_PASSWORDCHK				= "<1>";
		public const string DEQ_CORRUPTCHK				= "<2>";
		public const string DEQ_RECURSIVECHK			= "<3>";
		public const string DEQ_FILESSIZECHK			= "<4>";
		public const string DEQ_FILESCOUNTCHK			= "<5>";
		public const string DEQ_SCANWITHINARCH			= "<6>";
		public const string HTMSCRIPTREMOVER			= "<htmscriptremover1>";
		public const string PATCHCHECK					= "<patchcheck>";
		public const string EXCHENV						= "exchenv";
		public const string REPORTINGAUTOPURGE			= "<AutoPurge>";
		public const string GROUPANTIMALWARE			= "<AntiMalware>";
		public const string GROUPCONTENTFILTERING		= "<ContentFiltering>";
		public const string GROUPMEMBERADVANCEDFILTERING	= "<20>";
		public const string GROUPMEMBERATTCHECK			= "<1>";
		public const string GROUPMEMBERCONTCHECK		= "<2>";
		public const string GROUPMEMBERDEQ				= "<4>";
		public const string GROUPMEMBEREMAILEXPLOIT		= "<15>";
		public const string GROUPMEMBERHTMLSCRIPT		= "<11>";
		public const string GROUPMEMBERTROJAN			= "<13>";
		public const string GROUPMEMBERVSE				= "<6>";
	}
	#endregion RULEID
	#region ATTACHMENT
	//This is done to make the generated code more readable.
	public struct ATTACHMENT
	{
		public const string PRIORITY				= "PRIORITY";
		public const string EXCLUDE					= "EXCLUDE";
		/// <summary>
		/// MAXATTACHSIZE stores "BLOCKATTSIZE", ATTCHECKMODE stores "ATTACHFILTER" and ATTACHLIST
		/// stores "ATTACHEX". The last equals CONTENTCHECKING.ATTACHEX.
		/// </summary>
		public const string MAXATTACHSIZE			= "BLOCKATTSIZE";
		public const string ATTCHECKMODE			= "ATTACHFILTER";
		public const string ATTACHLIST				= "ATTACHEX";
		public const string CHECKATTACHEX			= "CHKATTACHEX";
		public const string CHECKSIZE				= "CHKATTACHSIZE";
		public const string CHECKINBOUND			= "CHKINBOUND";
		public const string CHECKOUTBOUND			= "CHKOUTBOUND";
		public const string SCANINTERNAL			= "SCANINTERNAL";
		public const string SCANFTPHTTP				= "SCANFTPHTTP";
		public const string AUTOSANITIZE			= "AUTOSANITIZE";
		public const string CHKFILETYPESIZE			= "CHKFILETYPESIZE";
		public const string MAXFILETYPESIZE			= "MAXFILETYPESIZE";
		public const string CHECKTYPE				= "CHECKTYPE";
	}
	#endregion ATTACHMENT
	#region EMAILEXPLOIT
	//This is done to make the generated code more readable.
	public struct EMAILEXPLOIT
	{
		public const string DISPLAYNAME				= "DISPLAYNAME";
		public const string ENABLE					= "ENABLERULE";
		public const string SCANINBOUND				= "SCANINBOUND";
		public const string SCANOUTBOUND			= "SCANOUTBOUND";
		public const string ACTIONTYPE				= "ACTIONTYPE";
		public const string NOTIFYUSER				= "NOTIFYUSER";
		public const string NOTIFYMANAGER			= "NOTIFYMANAGER";
		public const string LOG						= "LOG";
		public const string LOGFILE					= "LOGFILE";
		public const string BLOCK					= "BLOCK";
		public const string DISABLEDEXPLOITLIST		= "DISABLEDEXPLOITLIST";
		/// <summary>
		/// Both members hold "DISABLEDEXPLOITLIST", so either name reaches the same key.
		/// </summary>
		public const string DISABLEDEXPLOITLIST_DISABLEDEXPLOITLIST = "DISABLEDEXPLOITLIST";
		/// <summary>
		/// AVPATH and ERPCOUNT recur with the same strings in VIRUSSCAN and SED.
		/// </summary>
		public const string AVPATH					= "AVPATH";
		public const string ERPCOUNT				= "ERPCOUNT";
	}
	#endregion EMAILEXPLOIT
	#region DEQ
	//This is done to make the generated code more readable.
	public struct DEQ
	{
		public const string MAXCOMPRFILES			= "MAXCOMPRFILES";
		public const string MAXRECURSION			= "MAXRECURSION";
		public const string MAXARCHIVESIZE			= "MAXARCHIVESIZE";
		public const string AUTOSANITIZE			= "AUTOSANITIZE";
		public const string ENABLEEXCLUSIONS		= "ENABLEEXCLUSIONS";
		public const string EXCLUSIONS				= "EXCLUSIONS";
		/// <summary>
		/// "ENTRY" is also the string of HTMLSCRIPTREMOVER's HTMSCRIPTWL_ENTRY and
		/// HTMSCRIPTEXCLUSIONS_ENTRY.
		/// </summary>
		public const string EXCLUSIONS_ENTRY		= "ENTRY";
	}
	#endregion DEQ
	#region VIRUSSCAN
	//This is done to make the generated code more readable.
	public struct VIRUSSCAN
	{
		/// <summary>
		/// SCANINTERNAL, SCANFTPHTTP and AUTOSANITIZE share their strings with the members of the
		/// same names in ATTACHMENT and CONTENTCHECKING.
		/// </summary>
		public const string SCANINTERNAL			= "SCANINTERNAL";
		public const string MACROOPTION				= "WORDMACRO";
		/// <summary>
		/// These store "SCANIN" and "SCANOUT", while the members of the same names in EMAILEXPLOIT
		/// and HTMLSCRIPTREMOVER store "SCANINBOUND" and "SCANOUTBOUND". The struct, not the member
		/// name, decides the key.
		/// </summary>
		public const string SCANINBOUND				= "SCANIN";
		public const string SCANOUTBOUND			= "SCANOUT";
		public const string SCANFTPHTTP				= "SCANFTPHTTP";
		public const string AVPATH					= "AVPATH";
		public const string ERPCOUNT				= "ERPCOUNT";
		public const string ENABLESANDBOX			= "ENABLESANDBOX";
		public const string AUTOSANITIZE			= "AUTOSANITIZE";
		public const string ENABLECRAWLING			= "ENABLECRAWLING";
		public const string ENABLECLOUD				= "ENABLECLOUD";
		public const string CLOUDSENDFILES			= "CLOUDSENDFILES";
	}
	#endregion VIRUSSCAN
	#region EWS
	//This is done to make the generated code more readable.
	public struct EWS
	{
		public const string ENABLED					= "ENABLED";
		public const string URLTYPE					= "URLTYPE";
		public const string URL						= "URL";
		public const string SCHEDULETYPE			= "SCHEDULETYPE";
		public const string SCHEDULEDAY				= "SCHEDULEDAY";
		public const string SCHEDULETIME			= "SCHEDULETIME";
		public const string STOPSCANNINGHRS			= "STOPSCANNINGHRS";
		public const string SIMULTANEOUSMAILBOXES	= "SIMULTANEOUSMAILBOXES";
		public const string SCANPUBLICFOLDERS		= "SCANPUBLICFOLDERS";
		public const string EWSEXCLUSIONLIST		= "EWSEXCLUSIONLIST";
		/// <summary>
		/// Holds the same string as EWSEXCLUSIONLIST, so either name reaches the same key.
		/// </summary>
		public const string EWSEXCLUSIONLIST_EWSEXCLUSIONLIST = "EWSEXCLUSIONLIST";
	}
	#endregion EWS
	#region HTMLSCRIPTREMOVER
	//This is done to make the generated code more readable.
	public struct HTMLSCRIPTREMOVER
	{
		public const string SECLEVEL				= "SECLEVEL";
		public const string SCANINBOUND				= "SCANINBOUND";
		public const string SCANOUTBOUND			= "SCANOUTBOUND";
		public const string EXTIMEOUTENABLED		= "EXTIMEOUTENABLED";
		public const string EXTIMEOUT				= "EXTIMEOUT";
		public const string EXSPF					= "EXSPF";
		public const string HTMSCRIPTWL				= "HTMSCRIPTWL";
		public const string HTMSCRIPTWL_ENTRY		= "ENTRY";
		public const string HTMSCRIPTEXCLUSIONS		= "HTMSCRIPTEXCLUSIONS";
		public const string HTMSCRIPTEXCLUSIONS_ENTRY	= "ENTRY";
	}
	#endregion HTMLSCRIPTREMOVER
	#region AUTOUPDATE
	//This is done to make the generated code more readable.
	public struct AUTOUPDATE
	{
		public const string CHECKUPDATES			= "CHECKUPDATES";
		public const string PREFERREDSITE			= "PREFERREDSITE";
		public const string ENABLERULE				= "ENABLERULE";
		public const string COMPONENTID				= "COMPONENTID";
		public const string REPID					= "REPID";
		public const string BASENAME				= "BASENAME";
		public const string FLAGS					= "FLAGS";
		public const string INTERVAL				= "INTERVAL";
		public const string ENABLENOTIFYONSUCCESS	= "ENABLENOTIFYONSUCCESS";
		public const string PROXYENABLED			= "PROXYENABLED";
		public const string PROXYSERVER				= "PROXYSERVER";
		public const string PROXYPORT				= "PROXYPORT";
		public const string PROXYAUTHENABLED		= "PROXYAUTHENABLED";
		public const string PROXYUSER				= "PROXYUSER";
		public const string PROXYPW					= "PROXYPW";
		public const string URLLIST					= "URLLIST";
		/// <summary>
		/// The URLLIST_ prefix exists only in C#; the strings are bare names such as "SERVER" and
		/// "PATH".
		/// </summary>
		public const string URLLIST_SERVER			= "SERVER";
		public const string URLLIST_PATH			= "PATH";
		public const string URLLIST_USER			= "USER";
		public const string URLLIST_PW				= "PW";
	}
	#endregion AUTOUPDATE
	#region VSE
	//This is done to make the generated code more readable.
	public struct VSE
	{
		public const string ENABLED					= "ENABLED";
		public const string STOPSCANENGINE			= "STOPSCANENGINE";
		public const string SCANTHRESHOLD			= "SCANTHRESHOLD";
	}
	#endregion VSE
	#region REPORTINGAUTOPURGE
	//This is done to make the generated code more readable.
	public struct REPORTINGAUTOPURGE
	{
		public const string ENABLED					= "ENABLED";
		public const string RETENTIONPERIOD			= "RETENTIONPERIOD";
	}
	#endregion REPORTINGAUTOPURGE
	#region LDAPSETTINGS
	//This is done to make the generated code more readable.
	public struct LDAPSETTINGS
	{
		public const string ENABLED					= "ENABLED";
		public const string SERVER					= "SERVER";
		public const string PORT					= "PORT";
		public const string BASEDN					= "BASEDN";
		public const string SSL						= "SSL";
		public const string ANONYMOUS				= "ANONYMOUS";
		/// <summary>
		/// "USER" is also the string of AUTOUPDATE.URLLIST_USER.
		/// </summary>
		public const string USER					= "USER";
		public const string PASSWORD				= "PASSWORD";
	}
	#endregion LDAPSETTINGS
	#region PATCHCHECK
	//This is done to make the generated code more readable.
	public struct PATCHCHECK
	{
		/// <summary>
		/// Same string as AUTOUPDATE.INTERVAL.
		/// </summary>
		public const string INTERVAL				= "INTERVAL";
	}
	#endregion PATCHCHECK
	#region PLUGINGROUPS
	//This is done to make the generated code more readable.
	public struct PLUGINGROUPS
	{
		public const string PLUGINGROUPNAME			= "PLUGINGROUPNAME";
		public const string ENABLED					= "ENABLED";
	}
	#endregion PLUGINGROUPS
	#region PLUGINGROUPMEMBERSHIP
	//This is done to make the generated code more readable.
	public struct PLUGINGROUPMEMBERSHIP
	{
		/// <summary>
		/// "PLUGINID" differs from SCANPLUGINS' "PLUGIN_ID" by the underscore, so the two keys
		/// never match.
		/// </summary>
		public const string PLUGINID				= "PLUGINID";
		public const string PLUGINGROUPID			= "PLUGINGROUPID";
	}
	#endregion PLUGINGROUPMEMBERSHIP
		#region IEnumRules
	
	/// <summary>
	/// Extends the non-generic IEnumerator, so a caller steps with MoveNext and reads the current
	/// item only after MoveNext returns true. It does not extend IDisposable, so a using block
	/// can't end it; Close has to be called directly.
	/// </summary>
	public interface IEnumRules : IEnumerator
	{
		
		/// <summary>
		/// Typed as IRule, while the inherited Current is typed object.
		/// </summary>
		IRule CurrentRule { get; }
	
	
		
		void Close();
	
	}
	#endregion IEnumRules
	#region IEnumUsers
	
	/// <summary>
	/// Same stepping pattern as IEnumRules, yielding user ID strings through CurrentUser. It also
	/// has its own Close rather than IDisposable.
	/// </summary>
	public interface IEnumUsers : IEnumerator
	{
		
		string CurrentUser { get; }
	
	
		
		void Close();
	
	}
	#endregion IEnumUsers
	#region IRule
	
	/// <summary>
	/// A rule holds scalar values by string key through GetValue and SetValue, list values through
	/// GetValueEx and SetValueEx, and user IDs through AddUser, DeleteUser and EnumUsers.
	/// </summary>
	public interface IRule
	{
		
		void AddUser(string strUserID);
		
		void DeleteUser(string strUserID);
	
		
		IEnumUsers EnumUsers();
	
		/// <summary>
		/// Returns object, so the caller casts or converts the result itself.
		/// </summary>
		object GetValue(string strValueID);
	
		void SetValue(string strValueID,object Value);
		
		/// <summary>
		/// Takes and returns IRuleValueList, whose values are addressed by key and position rather
		/// than by key alone.
		/// </summary>
		void SetValueEx(string strValueID,IRuleValueList Value);
	
		IRuleValueList GetValueEx(string strValueID);
	
		void Close();
	
	}
	#endregion IRule
	#region IRuleDb
	
	/// <summary>
	/// GetNewRule and Read take a rule ID string and hand out IRule objects. Write takes a rule and
	/// a flag, Delete takes an ID, and EnumRules takes a user ID and a rule type string.
	/// </summary>
	public interface IRuleDb
	{
	
		IRule GetNewRule(string strRuleID);
		
		IEnumRules EnumRules(string strUserID,string strRuleType);
		
		IRule Read(string strRuleID);
		
		void Write(IRule rule,bool bFailIfExists);
		
		void Delete(string strRuleID);
	
		/// <summary>
		/// Takes an integer ID and returns object, which the caller must cast.
		/// </summary>
		object GetDBValue(int iValueID);
	
		void TriggerUSNUpdate();
	
	}
	#endregion IRuleDb
	#region IRuleValueList
	
	/// <summary>
	/// A keyed, positioned list. AddValue takes a key and a value; GetValue, SetValue and FindValue
	/// also take a position; DeleteValue takes only a position; Count reports the size.
	/// </summary>
	public interface IRuleValueList
	{
	
		void AddValue(string strValueID,object Value);
	
		void DeleteValue(int Index);
		
		/// <summary>
		/// Returns an int with no out parameter, so any not-found signal has to be carried in that
		/// int.
		/// </summary>
		int FindValue(string strValueID,int Index,object Value);
	
		object GetValue(string strValueID,int Index);
		
		void SetValue(string strValueID,int Index,object Value);
	
		int Count { get; }
	
		void Close();
	
	}
	#endregion IRuleValueList
	#region SED
	//This is done to make the generated code more readable.
	public struct SED
	{
		/// <summary>
		/// "SECURITYLEVEL" here and "SECLEVEL" in HTMLSCRIPTREMOVER are different strings.
		/// </summary>
		public const string SECURITYLEVEL			= "SECURITYLEVEL";
		public const string DISABLEDSEDLIST			= "DISABLEDSEDLIST";
		public const string SKIPATTCHKIFEXEAPPR		= "SKIPATTCHKIFEXEAPPR";
		public const string AVPATH					= "AVPATH";
		public const string ERPCOUNT				= "ERPCOUNT";
	}
	#endregion SED
	#region CONTENTCHECKING
	//This is done to make the generated code more readable.
	public struct CONTENTCHECKING
	{
		/// <summary>
		/// Shares many strings with ADVANCEDFILTERING, such as DISPLAYNAME, PRIORITY, EXCLUDE and
		/// the action keys. Its direction keys are "INBOUND" and "OUTBOUND", not the "SCANINBOUND"
		/// and "SCANOUTBOUND" of EMAILEXPLOIT.
		/// </summary>
		public const string DISPLAYNAME				= "DISPLAYNAME";
		public const string ENABLE					= "ENABLERULE";
		public const string EXCLUDE					= "EXCLUDE";
		public const string PRIORITY				= "PRIORITY";
		public const string INBOUND					= "INBOUND";
		public const string OUTBOUND				= "OUTBOUND";
		public const string SCANINTERNAL			= "SCANINTERNAL";
		public const string SCANFTPHTTP				= "SCANFTPHTTP";
		public const string CHKSUBJECT				= "CHKSUBJECT";
		public const string WHOLEWORDSUBJ			= "WHOLEWORDSUBJ";
		public const string CHKBODY					= "CHKBODY";
		public const string WHOLEWORD				= "WHOLEWORD";
		public const string ATTCHECKINGMODE			= "ATTCHECKINGMODE";
		public const string CHKPGP					= "CHKPGP";
		public const string ACTIONTYPE				= "ACTIONTYPE";
		public const string NOTIFYUSER				= "NOTIFYUSER";
		public const string NOTIFYMANAGER			= "NOTIFYMANAGER";
		public const string LOG						= "LOG";
		public const string LOGFILE					= "LOGFILE";
		public const string MOVETOFOLDER			= "MOVETOFOLDER";
		public const string BLOCK					= "BLOCK";
		public const string ATTACHEX				= "ATTACHEX";
		/// <summary>
		/// ATTACHEX_ATTACHEX, SUBJECT_SUBJECT and BODY_BODY repeat the strings of ATTACHEX, SUBJECT
		/// and BODY.
		/// </summary>
		public const string ATTACHEX_ATTACHEX		= "ATTACHEX";
		public const string SUBJECT					= "SUBJECT";
		public const string SUBJECT_SUBJECT			= "SUBJECT";
		/// <summary>
		/// SUBJECT_OPERAND and BODY_OPERAND both store "OPERAND", so the same key sits under both
		/// the subject and body names.
		/// </summary>
		public const string SUBJECT_OPERAND			= "OPERAND";
		public const string BODY					= "BODY";
		public const string BODY_BODY				= "BODY";
		public const string BODY_OPERAND			= "OPERAND";
		public const string AUTOSANITIZE			= "AUTOSANITIZE";
		public const string CHKDISPLAYNAME			= "CHKDISPLAYNAME";
	}
	#endregion CONTENTCHECKING
	#region ADVANCEDFILTERING
	//This is done to make the generated code more readable.
	public struct ADVANCEDFILTERING
	{
		/// <summary>
		/// CHKSUBJECT and CHKBODY share strings with CONTENTCHECKING, while CHKHEADERS,
		/// CHKATTACHNAME and CHKATTACHCONTENT appear only here.
		/// </summary>
		public const string DISPLAYNAME				= "DISPLAYNAME";
		public const string PRIORITY				= "PRIORITY";
		public const string EXCLUDE					= "EXCLUDE";
		public const string ENABLE					= "ENABLERULE";
		public const string INBOUND					= "INBOUND";
		public const string OUTBOUND				= "OUTBOUND";
		public const string SCANINTERNAL			= "SCANINTERNAL";
		public const string CHKHEADERS				= "CHKHEADERS";
		public const string CHKSUBJECT				= "CHKSUBJECT";
		public const string CHKBODY					= "CHKBODY";
		public const string CHKATTACHNAME			= "CHKATTACHNAME";
		public const string CHKATTACHCONTENT		= "CHKATTACHCONTENT";
		/// <summary>
		/// STARTSWITH, ENDSWITH, CONTAINS, MATCHESEXACTLY and MATCHESREGEX are five separate keys,
		/// each storing its own name.
		/// </summary>
		public const string STARTSWITH				= "STARTSWITH";
		public const string ENDSWITH				= "ENDSWITH";
		public const string CONTAINS				= "CONTAINS";
		public const string MATCHESEXACTLY			= "MATCHESEXACTLY";
		public const string MATCHESREGEX			= "MATCHESREGEX";
		public const string SEARCHSTRING			= "SEARCHSTRING";
		public const string ACTIONTYPE				= "ACTIONTYPE";
		public const string NOTIFYUSER				= "NOTIFYUSER";
		public const string NOTIFYMANAGER			= "NOTIFYMANAGER";
		public const string LOG						= "LOG";
		public const string LOGFILE					= "LOGFILE";
		public const string MOVETOFOLDER			= "MOVETOFOLDER";
		public const string BLOCK					= "BLOCK";
		public const string AUTOSANITIZE			= "AUTOSANITIZE";
	}
	#endregion ADVANCEDFILTERING
}

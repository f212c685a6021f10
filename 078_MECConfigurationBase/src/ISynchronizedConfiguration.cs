/*
 * Defines a WCF service contract, using the System.ServiceModel attributes, for exchanging
 * configuration between nodes that the operation names call master and slave. Each settings area
 * gets its own named operations. Most areas have an int size query and a fetch taking a ChunkSize
 * from the master, a parameterless Send...ToMaster, and Add, Update or Delete operations in
 * ToMaster and ToSlave pairs that share one contract type. A few support operations test the link
 * or ask about a module, naming it with the Module enum declared below, so that enum travels over
 * the wire as a parameter.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using MEC.TicketManager.Base;

namespace MEC.Configuration.Base
{
    /// <summary>
    /// None of the OperationContract attributes here sets IsOneWay, so every call, including the
    /// void ones, is request-reply: the caller waits for the reply, and a fault raised by the
    /// service comes back to it. WCF rejects two operations with the same name in one contract, so
    /// a new overload would need its own Name value. A method added here without OperationContract
    /// is not exposed at all.
    /// </summary>
    [ServiceContract]
    public interface ISynchronizedConfiguration
    {
        #region Support Methods
        /// <summary>
        /// Has no input and no result; the service is shown to be reachable only by the call
        /// returning without a fault or communication exception.
        /// </summary>
        [OperationContract]
        void TestConnection();
        /// <summary>
        /// Both module queries take a Module value, and an alias arrives as its target's number, so
        /// asking with DEQRule is the same as asking with DecompressionEngine (13).
        /// </summary>
        [OperationContract]
        DateTime GetModuleTimestamp(Module module);
        [OperationContract]
        bool IsModuleEnabled(Module module);
        [OperationContract]
        bool IsSMTPMode();
        #endregion

        #region HtmlSanitizerObj
        /// <summary>
        /// The sanitizer settings travel as one HtmlSanitizerObjContract. There is only an update
        /// pair and a fetch without a ChunkSize, with no size query, Send, or Add and Delete
        /// operations.
        /// </summary>
        [OperationContract]
        void UpdateToMasterHtmlSanitizerSettings(HtmlSanitizerObjContract contract);
        [OperationContract]
        void UpdateToSlaveHtmlSanitizerSettings(HtmlSanitizerObjContract contract);
        [OperationContract]
        HtmlSanitizerObjContract GetHtmlSanitizerFromMaster();
        #endregion

        #region GlobalWhitelist
        /// <summary>
        /// This region shows the full set that most list regions repeat: a size query and a
        /// ChunkSize fetch on the master, a parameterless Send...ToMaster, and Add, Delete and
        /// Update pairs for each direction, all nine carrying GWContract. The size query and the
        /// fetch are separate round trips, so an entry added on the master between them is not
        /// reflected in a size already read.
        /// </summary>
        [OperationContract]
        int GetGlobalWhitelistSizeFromMaster();
        [OperationContract]
        GWContract GetGlobalWhitelistFromMaster(ChunkSize cs);
        /// <summary>
        /// Takes no list and returns nothing, so what gets sent is chosen by the implementing side,
        /// not by the caller.
        /// </summary>
        [OperationContract]
        void SendGlobalWhitelistToMaster();
        [OperationContract]
        void AddToMasterGlobalWhitelist(GWContract gwlContract);
        [OperationContract]
        void AddToSlaveGlobalWhitelist(GWContract gwlContract);
        [OperationContract]
        void DeleteFromMasterGlobalWhitelist(GWContract gwlContract);
        [OperationContract]
        void DeleteFromSlaveGlobalWhitelist(GWContract gwlContract);
        [OperationContract]
        void UpdateToMasterGlobalWhitelist(GWContract psContract);
        [OperationContract]
        void UpdateToSlaveGlobalWhitelist(GWContract psContract);
        #endregion

        #region GlobalBlacklist
        /// <summary>
        /// Same nine operations as the global whitelist, carried by GBContract.
        /// </summary>
        [OperationContract]
        int GetGlobalBlacklistSizeFromMaster();
        [OperationContract]
        GBContract GetGlobalBlacklistFromMaster(ChunkSize cs);
        [OperationContract]
        void SendGlobalBlacklistToMaster();
        [OperationContract]
        void AddToMasterGlobalBlacklist(GBContract gblContract);
        [OperationContract]
        void AddToSlaveGlobalBlacklist(GBContract gblContract);
        [OperationContract]
        void DeleteFromMasterGlobalBlacklist(GBContract gblContract);
        [OperationContract]
        void DeleteFromSlaveGlobalBlacklist(GBContract gblContract);
        [OperationContract]
        void UpdateToMasterGlobalBlacklist(GBContract psContract);
        [OperationContract]
        void UpdateToSlaveGlobalBlacklist(GBContract psContract);
        #endregion

        #region AutoWhitelist
        /// <summary>
        /// Same nine-operation shape, carried by AWContract.
        /// </summary>
        [OperationContract]
        int GetAutoWhitelistSizeFromMaster();
        [OperationContract]
        AWContract GetAutoWhitelistFromMaster(ChunkSize cs);
        [OperationContract]
        void SendAutoWhitelistToMaster();
        [OperationContract]
        void AddToMasterAutoWhitelist(AWContract awlContract);
        [OperationContract]
        void AddToSlaveAutoWhitelist(AWContract awlContract);
        [OperationContract]
        void DeleteFromMasterAutoWhitelist(AWContract awlContract);
        [OperationContract]
        void DeleteFromSlaveAutoWhitelist(AWContract awlContract);
        [OperationContract]
        void UpdateToMasterAutoWhitelist(AWContract psContract);
        [OperationContract]
        void UpdateToSlaveAutoWhitelist(AWContract psContract);
        #endregion

        #region PersonalWhitelist
        /// <summary>
        /// Same nine-operation shape, carried by PWContract.
        /// </summary>
        [OperationContract]
        int GetPersonalWhitelistSizeFromMaster();
        [OperationContract]
        PWContract GetPersonalWhitelistFromMaster(ChunkSize cs);
        [OperationContract]
        void SendPersonalWhitelistToMaster();
        [OperationContract]
        void AddToMasterPersonalWhitelist(PWContract pblContract);
        [OperationContract]
        void AddToSlavePersonalWhitelist(PWContract pblContract);
        [OperationContract]
        void DeleteFromMasterPersonalWhitelist(PWContract pblContract);
        [OperationContract]
        void DeleteFromSlavePersonalWhitelist(PWContract pblContract);
        [OperationContract]
        void UpdateToMasterPersonalWhitelist(PWContract psContract);
        [OperationContract]
        void UpdateToSlavePersonalWhitelist(PWContract psContract);
        #endregion

        #region PersonalBlacklist
        /// <summary>
        /// Same nine-operation shape, carried by PBContract.
        /// </summary>
        [OperationContract]
        int GetPersonalBlacklistSizeFromMaster();
        [OperationContract]
        PBContract GetPersonalBlacklistFromMaster(ChunkSize cs);
        [OperationContract]
        void SendPersonalBlacklistToMaster();
        [OperationContract]
        void AddToMasterPersonalBlacklist(PBContract pblContract);
        [OperationContract]
        void AddToSlavePersonalBlacklist(PBContract pblContract);
        [OperationContract]
        void DeleteFromMasterPersonalBlacklist(PBContract pblContract);
        [OperationContract]
        void DeleteFromSlavePersonalBlacklist(PBContract pblContract);
        [OperationContract]
        void UpdateToMasterPersonalBlacklist(PBContract psContract);
        [OperationContract]
        void UpdateToSlavePersonalBlacklist(PBContract psContract);
        #endregion

        #region KeywordFiltering
        /// <summary>
        /// Only the rule, KFContract, has a size query, a fetch and Update operations. The
        /// attachment, subject, body and user items each have just Add and Delete pairs with their
        /// own contract types and no fetch of their own, so this contract offers no way to change
        /// one of them in place.
        /// </summary>
        [OperationContract]
        int GetKeywordFilteringSizeFromMaster();
        [OperationContract]
        KFContract GetKeywordFilteringFromMaster(ChunkSize cs);
        [OperationContract]
        void SendKeywordFilteringToMaster();
        [OperationContract]
        void AddToMasterKeywordFilteringRule(KFContract kfContract);
        [OperationContract]
        void AddToSlaveKeywordFilteringRule(KFContract kfContract);
        [OperationContract]
        void UpdateToMasterKeywordFilteringRule(KFContract kfContract);
        [OperationContract]
        void UpdateToSlaveKeywordFilteringRule(KFContract kfContract);
        [OperationContract]
        void DeleteFromMasterKeywordFilteringRule(KFContract kfContract);
        [OperationContract]
        void DeleteFromSlaveKeywordFilteringRule(KFContract kfContract);
        [OperationContract]
        void AddToMasterKeywordFilteringAttachment(KFAttContract kfaContract);
        [OperationContract]
        void AddToSlaveKeywordFilteringAttachment(KFAttContract kfaContract);
        [OperationContract]
        void DeleteFromMasterKeywordFilteringAttachment(KFAttContract kfaContract);
        [OperationContract]
        void DeleteFromSlaveKeywordFilteringAttachment(KFAttContract kfaContract);
        [OperationContract]
        void AddToMasterKeywordFilteringSubject(KFSubjContract kfsContract);
        [OperationContract]
        void AddToSlaveKeywordFilteringSubject(KFSubjContract kfsContract);
        [OperationContract]
        void DeleteFromMasterKeywordFilteringSubject(KFSubjContract kfsContract);
        [OperationContract]
        void DeleteFromSlaveKeywordFilteringSubject(KFSubjContract kfsContract);
        [OperationContract]
        void AddToMasterKeywordFilteringBody(KFBodyContract kfbContract);
        [OperationContract]
        void AddToSlaveKeywordFilteringBody(KFBodyContract kfbContract);
        [OperationContract]
        void DeleteFromMasterKeywordFilteringBody(KFBodyContract kfbContract);
        [OperationContract]
        void DeleteFromSlaveKeywordFilteringBody(KFBodyContract kfbContract);
        [OperationContract]
        void AddToMasterKeywordFilteringUser(KFUserContract kfuContract);
        [OperationContract]
        void AddToSlaveKeywordFilteringUser(KFUserContract kfuContract);
        [OperationContract]
        void DeleteFromMasterKeywordFilteringUser(KFUserContract kfuContract);
        [OperationContract]
        void DeleteFromSlaveKeywordFilteringUser(KFUserContract kfuContract);
        #endregion

        #region AttachmentFiltering
        /// <summary>
        /// Built like the keyword region: AFContract rules get size, fetch, Send and Add, Update
        /// and Delete pairs, while attachment and user items have only Add and Delete pairs.
        /// </summary>
        [OperationContract]
        int GetAttachmentFilteringSizeFromMaster();
        [OperationContract]
        AFContract GetAttachmentFilteringFromMaster(ChunkSize cs);
        [OperationContract]
        void SendAttachmentFilteringToMaster();
        [OperationContract]
        void AddToMasterAttachmentFilteringRule(AFContract afContract);
        [OperationContract]
        void AddToSlaveAttachmentFilteringRule(AFContract afContract);
        [OperationContract]
        void UpdateToMasterAttachmentFilteringRule(AFContract afContract);
        [OperationContract]
        void UpdateToSlaveAttachmentFilteringRule(AFContract afContract);
        [OperationContract]
        void DeleteFromMasterAttachmentFilteringRule(AFContract afContract);
        [OperationContract]
        void DeleteFromSlaveAttachmentFilteringRule(AFContract afContract);
        [OperationContract]
        void AddToMasterAttachmentFilteringAttachment(AFAttContract afaContract);
        [OperationContract]
        void AddToSlaveAttachmentFilteringAttachment(AFAttContract afaContract);
        [OperationContract]
        void DeleteFromMasterAttachmentFilteringAttachment(AFAttContract afaContract);
        [OperationContract]
        void DeleteFromSlaveAttachmentFilteringAttachment(AFAttContract afaContract);
        [OperationContract]
        void AddToMasterAttachmentFilteringUser(AFUserContract afuContract);
        [OperationContract]
        void AddToSlaveAttachmentFilteringUser(AFUserContract afuContract);
        [OperationContract]
        void DeleteFromMasterAttachmentFilteringUser(AFUserContract afuContract);
        [OperationContract]
        void DeleteFromSlaveAttachmentFilteringUser(AFUserContract afuContract);
        #endregion

        #region DecompressionEngine
        /// <summary>
        /// DEContract rules get the full rule set; their exclusions are handled by a separate fetch
        /// and Add and Delete pairs, with no update.
        /// </summary>
        [OperationContract]
        int GetDecompressionEngineSizeFromMaster();
        [OperationContract]
        DEContract GetDecompressionEngineFromMaster(ChunkSize cs);
        [OperationContract]
        void SendDecompressionEngineToMaster();
        [OperationContract]
        void AddToMasterDecompressionEngineRule(DEContract afContract);
        [OperationContract]
        void AddToSlaveDecompressionEngineRule(DEContract afContract);
        [OperationContract]
        void UpdateToMasterDecompressionEngineRule(DEContract afContract);
        [OperationContract]
        void UpdateToSlaveDecompressionEngineRule(DEContract afContract);
        [OperationContract]
        void DeleteFromMasterDecompressionEngineRule(DEContract afContract);
        [OperationContract]
        void DeleteFromSlaveDecompressionEngineRule(DEContract afContract);
        /// <summary>
        /// Exclusions are fetched per rule, keyed by the rule's display name string instead of a
        /// ChunkSize, and come back together as one List in a single reply.
        /// </summary>
        [OperationContract]
        List<DEExclusionContract> GetDecompressionEngineExclusionFromMaster(string ruleDisplayName);
        [OperationContract]
        void AddToMasterDecompressionEngineExclusion(DEExclusionContract deeContract);
        [OperationContract]
        void AddToSlaveDecompressionEngineExclusion(DEExclusionContract deeContract);
        [OperationContract]
        void DeleteFromMasterDecompressionEngineExclusion(DEExclusionContract deeContract);
        [OperationContract]
        void DeleteFromSlaveDecompressionEngineExclusion(DEExclusionContract deeContract);
        #endregion

        #region AdvancedFiltering
        /// <summary>
        /// ACFContract rules get the full rule set and ACFUserContract items only Add and Delete
        /// pairs; in Module this area is AdvancedContentFiltering (15), also reachable as
        /// AdvancedFiltering and ContentFiltering.
        /// </summary>
        [OperationContract]
        int GetAdvancedFilteringSizeFromMaster();
        [OperationContract]
        ACFContract GetAdvancedFilteringFromMaster(ChunkSize cs);
        [OperationContract]
        void SendAdvancedFilteringToMaster();
        [OperationContract]
        void AddToMasterAdvancedFilteringRule(ACFContract afContract);
        [OperationContract]
        void AddToSlaveAdvancedFilteringRule(ACFContract afContract);
        [OperationContract]
        void UpdateToMasterAdvancedFilteringRule(ACFContract afContract);
        [OperationContract]
        void UpdateToSlaveAdvancedFilteringRule(ACFContract afContract);
        [OperationContract]
        void DeleteFromMasterAdvancedFilteringRule(ACFContract afContract);
        [OperationContract]
        void DeleteFromSlaveAdvancedFilteringRule(ACFContract afContract);
        [OperationContract]
        void AddToMasterAdvancedFilteringUser(ACFUserContract afuContract);
        [OperationContract]
        void AddToSlaveAdvancedFilteringUser(ACFUserContract afuContract);
        [OperationContract]
        void DeleteFromMasterAdvancedFilteringUser(ACFUserContract afuContract);
        [OperationContract]
        void DeleteFromSlaveAdvancedFilteringUser(ACFUserContract afuContract);
        #endregion

        #region LocalDomain
        /// <summary>
        /// Seven operations and no Update pair, so through this contract a local domain entry can
        /// only be added or deleted.
        /// </summary>
        [OperationContract]
        int GetLocalDomainSizeFromMaster();
        [OperationContract]
        LDContract GetLocalDomainFromMaster(ChunkSize cs);
        [OperationContract]
        void SendLocalDomainToMaster();
        [OperationContract]
        void AddToMasterLocalDomain(LDContract ldContract);
        [OperationContract]
        void AddToSlaveLocalDomain(LDContract ldContract);
        [OperationContract]
        void DeleteFromMasterLocalDomain(LDContract ldContract);
        [OperationContract]
        void DeleteFromSlaveLocalDomain(LDContract ldContract);
        #endregion

        #region PerimeterSMTPServer
        /// <summary>
        /// Full nine-operation shape with PSContract, including the Update pairs.
        /// </summary>
        [OperationContract]
        int GetPerimeterSMTPSizeFromMaster();
        [OperationContract]
        PSContract GetPerimeterSMTPFromMaster(ChunkSize cs);
        [OperationContract]
        void SendPerimeterSMTPToMaster();
        [OperationContract]
        void AddToMasterPerimeterSMTP(PSContract psContract);
        [OperationContract]
        void AddToSlavePerimeterSMTP(PSContract psContract);
        [OperationContract]
        void DeleteFromMasterPerimeterSMTP(PSContract psContract);
        [OperationContract]
        void DeleteFromSlavePerimeterSMTP(PSContract psContract);
        [OperationContract]
        void UpdateToMasterPerimeterSMTP(PSContract psContract);
        [OperationContract]
        void UpdateToSlavePerimeterSMTP(PSContract psContract);
        #endregion

        #region SMTPUser
        /// <summary>
        /// Seven operations with no Update pair, like the local domain region.
        /// </summary>
        [OperationContract]
        int GetSMTPUserSizeFromMaster();
        [OperationContract]
        SUContract GetSMTPUserFromMaster(ChunkSize cs);
        [OperationContract]
        void SendSMTPUserToMaster();
        [OperationContract]
        void AddToMasterSMTPUser(SUContract psContract);
        [OperationContract]
        void AddToSlaveSMTPUser(SUContract psContract);
        [OperationContract]
        void DeleteFromMasterSMTPUser(SUContract psContract);
        [OperationContract]
        void DeleteFromSlaveSMTPUser(SUContract psContract);
        #endregion

        #region TicketManager
        /// <summary>
        /// TMContract has only Add pairs, with no Update or Delete. GetTemplateNamesFromMaster
        /// lists the templates as plain name strings, and each template is fetched on its own by a
        /// TemplateName value, with no size query or chunking.
        /// </summary>
        [OperationContract]
        int GetTicketManagerSizeFromMaster();
        [OperationContract]
        TMContract GetTicketManagerFromMaster(ChunkSize cs);
        [OperationContract]
        void SendTicketManagerToMaster();
        [OperationContract]
        void AddToMasterTicketManager(TMContract tmContract);
        [OperationContract]
        void AddToSlaveTicketManager(TMContract tmContract);
        [OperationContract]
        IList<string> GetTemplateNamesFromMaster();
        [OperationContract]
        TEMContract GetTemplateManagerFromMaster(TemplateName templateName);
        [OperationContract]
        void AddToMasterTemplateManager(TEMContract tmContract);
        [OperationContract]
        void AddToSlaveTemplateManager(TEMContract tmContract);
        #endregion

        #region GeneralSettings
        /// <summary>
        /// GeneralSettingsSyncContract rules get the full rule set; this region also holds a
        /// second, separately named set of operations for local domain rules.
        /// </summary>
        [OperationContract]
        int GetGeneralSettingsSizeFromMaster();
        [OperationContract]
        GeneralSettingsSyncContract GetGeneralSettingsFromMaster(ChunkSize cs);
        [OperationContract]
        void SendGeneralSettingsToMaster();
        [OperationContract]
        void AddToMasterGeneralSettingsRule(GeneralSettingsSyncContract gsContract);
        [OperationContract]
        void AddToSlaveGeneralSettingsRule(GeneralSettingsSyncContract gsContract);
        [OperationContract]
        void UpdateToMasterGeneralSettingsRule(GeneralSettingsSyncContract gsContract);
        [OperationContract]
        void UpdateToSlaveGeneralSettingsRule(GeneralSettingsSyncContract gsContract);
        [OperationContract]
        void DeleteFromMasterGeneralSettingsRule(GeneralSettingsSyncContract gsContract);
        [OperationContract]
        void DeleteFromSlaveGeneralSettingsRule(GeneralSettingsSyncContract gsContract);
        /// <summary>
        /// These seven operations reuse LDContract from the LocalDomain region but are distinct
        /// service operations. Each call reaches only the operation it names, and the payload type
        /// alone does not tell which set a value belongs to.
        /// </summary>
        [OperationContract]
        int GetLocalDomainRuleSizeFromMaster();
        [OperationContract]
        LDContract GetLocalDomainRuleFromMaster(ChunkSize cs);
        [OperationContract]
        void SendLocalDomainRuleToMaster();
        [OperationContract]
        void AddToMasterLocalDomainRule(LDContract gsContract);
        [OperationContract]
        void AddToSlaveLocalDomainRule(LDContract gsContract);
        [OperationContract]
        void DeleteFromMasterLocalDomainRule(LDContract gsContract);
        [OperationContract]
        void DeleteFromSlaveLocalDomainRule(LDContract gsContract);

        #endregion

        #region Autoupdate
        /// <summary>
        /// Five operations: size, chunked fetch, Send and an Update pair. There is no Add or
        /// Delete, so through this contract the autoupdate data is only replaced, never created or
        /// removed.
        /// </summary>
        [OperationContract]
        int GetAutoupdateSizeFromMaster();
        [OperationContract]
        AutoupdateContract GetAutoupdateFromMaster(ChunkSize cs);
        [OperationContract]
        void SendAutoupdateToMaster();
        [OperationContract]
        void UpdateToMasterAutoupdateRule(AutoupdateContract gsContract);
        [OperationContract]
        void UpdateToSlaveAutoupdateRule(AutoupdateContract gsContract);
        #endregion

        #region PluginGroup
        /// <summary>
        /// Same five-operation, update-only shape as Autoupdate, carried by PluginGroupContract.
        /// </summary>
        [OperationContract] 
        int GetPluginGroupSizeFromMaster();
        [OperationContract] 
        PluginGroupContract GetPluginGroupFromMaster(ChunkSize cs);
        [OperationContract] 
        void SendPluginGroupToMaster();
        [OperationContract] 
        void UpdateToMasterPluginGroupRule(PluginGroupContract gsContract);
        [OperationContract]
        void UpdateToSlavePluginGroupRule(PluginGroupContract gsContract);
        #endregion
        
        #region Antispam
        /// <summary>
        /// Same five-operation shape, carried by AntispamContract.
        /// </summary>
        [OperationContract]
        int GetAntispamSizeFromMaster();
        [OperationContract]
        AntispamContract GetAntispamFromMaster(ChunkSize cs);
        [OperationContract]
        void SendAntispamToMaster();
        [OperationContract]
        void UpdateToMasterAntispamRule(AntispamContract gsContract);
        [OperationContract]
        void UpdateToSlaveAntispamRule(AntispamContract gsContract);
        #endregion

        #region AccessControl

        /// <summary>
        /// No size query, chunking or Send: the rules come back from one parameterless fetch as a
        /// single AccessControlContract, and changes go through Add, Update and Delete pairs.
        /// </summary>
        [OperationContract]
        AccessControlContract GetAccessControlRulesFromMaster();
        [OperationContract]
        void AddToMasterAccessControlRule(AccessControlContract acContract);
        [OperationContract]
        void AddToSlaveAccessControlRule(AccessControlContract acContract);
        [OperationContract]
        void UpdateToMasterAccessControlRule(AccessControlContract acContract);
        [OperationContract]
        void UpdateToSlaveAccessControlRule(AccessControlContract acContract);
        [OperationContract]
        void DeleteFromMasterAccessControlRule(AccessControlContract gsContract);
        [OperationContract]
        void DeleteFromSlaveAccessControlRule(AccessControlContract gsContract);
        #endregion

        #region VirusScanList

        /// <summary>
        /// The virus scan list, the scanners and their priority each have only an update pair and
        /// an unchunked fetch, so each is exchanged whole in one call.
        /// </summary>
        [OperationContract]
        void UpdateToMasterVirusScanList(VSLContract vslContract);
        [OperationContract]
        void UpdateToSlaveVirusScanList(VSLContract vslContract);
        [OperationContract]
        VSLContract GetVirusScanListFromMaster();

        #endregion

        #region VirusScan

        [OperationContract]
        void UpdateToMasterVirusScan(VSContract vsContract);
        [OperationContract]
        void UpdateToSlaveVirusScan(VSContract vsContract);
        /// <summary>
        /// Unlike its neighbours, this fetch returns a List of VSContract, so all scanner entries
        /// come back in one reply rather than as one object.
        /// </summary>
        [OperationContract]
        List<VSContract> GetAllVirusScanFromMaster();

        #endregion

        #region VirusScanListPriority

        [OperationContract]
        void UpdateToMasterVirusScanListPriority(VSLPriorityContract vslpContract);
        [OperationContract]
        void UpdateToSlaveVirusScanListPriority(VSLPriorityContract vslpContract);
        [OperationContract]
        VSLPriorityContract GetVirusScanListPriorityListFromMaster();

        #endregion

        #region Trojan

        /// <summary>
        /// Trojan and email exploit settings use the same shape of an update pair plus a whole
        /// fetch.
        /// </summary>
        [OperationContract]
        void UpdateToMasterTrojan(TRContract trContract);
        [OperationContract]
        void UpdateToSlaveTrojan(TRContract trContract);
        [OperationContract]
        TRContract GetTrojanFromMaster();
        #endregion

        #region EmailExploit

        [OperationContract]
        void UpdateToMasterEmailExploit(EEContract eeContract);
        [OperationContract]
        void UpdateToSlaveEmailExploit(EEContract eeContract);
        [OperationContract]
        EEContract GetEmailExploitFromMaster();
        #endregion

        #region EmailExploitList

        /// <summary>
        /// The exploit list has only an Add pair and a fetch; no operation here deletes or updates
        /// an entry.
        /// </summary>
        [OperationContract]
        void AddToMasterEmailExploitList(EELContract eelContract);
        [OperationContract]
        void AddToSlaveEmailExploitList(EELContract eelContract);
        [OperationContract]
        EELContract GetEmailExploitListFromMaster();
        #endregion
    }
    /// <summary>
    /// Members without an initializer take the previous member's value plus one, so GlobalWhiteList
    /// through Antispam are 0 to 24. Inserting a member among the implicitly numbered ones shifts
    /// every later number up to the next explicit initializer, so any stored or compared number
    /// would then name a different module. Because GetModuleTimestamp and IsModuleEnabled take this
    /// type, both ends of the service need the same members.
    /// </summary>
    public enum Module
    {
        GlobalWhiteList,
        GlobalBlacklist,
        AutoWhitelist,
        PersonalWhitelist,
        PersonalBlacklist,
        KeywordFiltering,
        KeywordFiltering_Attachment,
        KeywordFiltering_Subject,
        KeywordFiltering_Body,
        KeywordFiltering_User,
        AttachmentFiltering,
        AttachmentFiltering_Attachment,
        AttachmentFiltering_User,
        DecompressionEngine,
        DecompressionEngine_Exclusion,
        AdvancedContentFiltering,
        AdvancedContentFiltering_User,
        LocalDomain,
        PerimeterSMTPServer,
        SMTPUser,
        TicketManager,
        GeneralSettings,
        Autoupdate,
        PluginGroup,
        Antispam,
        /// <summary>
        /// Jumps to 40, so HtmlWhiteList is 41 and HtmlExclusions 42, and no member has a value
        /// from 33 to 39.
        /// </summary>
        HtmlSanitizer = 40,
        HtmlWhiteList,
        HtmlExclusions,
        /// <summary>
        /// Resets the count to 25, right after Antispam (24), so declaration order and numeric
        /// order differ: AccessControl through EmailExploitList are 26 to 32 although they are
        /// declared after the HTML members.
        /// </summary>
        TemplateManager = 25,
        AccessControl,
        VirusScanList,
        VirusScan,
        VirusScanListPriority,
        Trojan,
        EmailExploit,
        EmailExploitList,
        /// <summary>
        /// Every member from here on is an alias that shares its target's number; for example,
        /// AttachmentExtList and AttachmentFiltering_Attachment are both 11. The runtime cannot
        /// tell aliases apart, and Enum.ToString on such a value may return either name, so compare
        /// values, not strings.
        /// </summary>
        AdvancedFiltering = AdvancedContentFiltering,
        AdvancedFilteringUser = AdvancedContentFiltering_User,
        Attachment = AttachmentFiltering,
        AttachmentExtList = AttachmentFiltering_Attachment,
        AttachmentUsers = AttachmentFiltering_User,
        ContentChecking = KeywordFiltering,
        ContentCheckingAttachment = KeywordFiltering_Attachment,
        ContentCheckingRuleUser = KeywordFiltering_User,
        /// <summary>
        /// ContentFiltering is 15, the advanced area, while the keyword area's alias is
        /// ContentChecking, 5.
        /// </summary>
        ContentFiltering = AdvancedContentFiltering,
        ContentFiltering_DecompressionEngine = DecompressionEngine,
        DEQRule = DecompressionEngine,
        DEQRuleException = DecompressionEngine_Exclusion,
        /// <summary>
        /// The explicit 43 follows HtmlExclusions. Without it, the member would take
        /// DEQRuleException plus one, which is 15, and collide with AdvancedContentFiltering.
        /// </summary>
        MailIntelligence = 43

    }
}

/*
 * WCF service contract for a client: saving environment data, reading configuration settings,
 * editing personal and global allow and block lists, and reporting messages as spam or legitimate.
 * Spam and legitimate reports each come in two overloads, one taking message properties with a
 * streamBodyFinished flag and one taking raw byte chunks with a ClientAccessChunkStat status.
 * HandShake, GetBuildVersion and GetContextValue are simple queries.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using MEC.Configuration.Base;

namespace MEC.Configuration.Base
{
    [ServiceContract]
    public interface IClientAccessService
    {
        [OperationContract]
        ClientAccessResult SaveEnvironmentData(EnvironmentData data);
        [OperationContract]
        ClientAccessResult AddToPersonalWhitelist(string whitelistedEmail);
        [OperationContract]
        ClientAccessResult AddToPersonalBlocklist(string blocklistedEmail);
        [OperationContract]
        OutlookPluginConfigurationSettings GetConfigurationSettings();
        [OperationContract]
        ClientAccessResult AddToGlobalBlocklist(string blocklistedEmail);
        [OperationContract]
        ClientAccessResult AddToGlobalWhitelist(string whitelistedEmail);
        [OperationContract]
        int GetContextValue();
        /// <summary>
        /// Overloaded methods carry explicit Name values because a WCF contract needs a unique
        /// operation name for each method, so changing a Name changes the wire contract that
        /// clients call.
        /// </summary>
        [OperationContract(Name = "AddToSpamProps")]
        ClientAccessResult AddToSpam(Guid identifier, string subject, string body, List<ClientAttachment> attachments, bool streamBodyFinished);
        [OperationContract(Name = "AddToSpamFull")]
        ClientAccessResult AddToSpam(byte[] chunk, ClientAccessChunkStat status);
        [OperationContract(Name = "AddToLegitProps")]
        ClientAccessResult AddToLegit(Guid identifier, string subject, string body, List<ClientAttachment> attachments, bool streamBodyFinished);
        [OperationContract(Name = "AddToLegitFull")]
        ClientAccessResult AddToLegit(byte[] chunk, ClientAccessChunkStat status);
        [OperationContract]
        string GetBuildVersion();
        [OperationContract]
        bool HandShake();
        /// <summary>
        /// List overloads take several addresses in one call and use the "List" suffixed names to
        /// stay distinct from the single-address operations.
        /// </summary>
        [OperationContract(Name = "AddToPersonalWhitelistList")]
        ClientAccessResult AddToPersonalWhitelist(List<string> whitelistedEmails);
        [OperationContract(Name = "AddToPersonalBlocklistList")]
        ClientAccessResult AddToPersonalBlocklist(List<string> blocklistedEmails);
        [OperationContract]
        ClientAccessResult DelFromPersonalWhitelist(string whitelistedEmail);
        [OperationContract(Name = "DelFromPersonalWhitelistList")]
        ClientAccessResult DelFromPersonalWhitelist(List<string> whitelistedEmails);
        [OperationContract]
        ClientAccessResult DelFromPersonalBlocklist(string blocklistedEmail);
        [OperationContract(Name = "DelFromPersonalBlocklistList")]
        ClientAccessResult DelFromPersonalBlocklist(List<string> blocklistedEmails);
    }
}

/*
 * Objects that the Outlook add-in service (client access) exchanges with the add-in and with the
 * remoting server: the add-in's feature switches, one attachment of a message reported as spam
 * or not spam, and the add-in's environment.
 */
using System;
using System.Runtime.Serialization;

namespace MEC.Configuration.Base
{
    [Serializable]
    [DataContract]
    public class OutlookPluginConfigurationSettings
    {
        [DataMember] public bool IsLicensed { get; set; }
        [DataMember] public int ContextValue { get; set; }
        [DataMember] public bool IsAddToSpamEnabled { get; set; }
        [DataMember] public bool IsMoveToJunkEnabled { get; set; }
        [DataMember] public bool IsAddSenderToPBLEnabled { get; set; }
        [DataMember] public bool IsAddDomainToPBLEnabled { get; set; }
        [DataMember] public bool IsAddToLegitEnabled { get; set; }
        [DataMember] public bool IsMoveToInboxEnabled { get; set; }
        [DataMember] public bool IsAddSenderToPWLEnabled { get; set; }
        [DataMember] public bool IsAddDomainToPWLEnabled { get; set; }
        [DataMember] public bool IsAddToGlobalWLEnabled { get; set; }
        [DataMember] public bool IsAddToGlobalBLEnabled { get; set; }
        [DataMember] public bool IsAddEmailToDiscussionEnabled { get; set; }
        [DataMember] public bool IsOutlookJunkSettingToME { get; set; }
        [DataMember] public bool IsOutlookContactsToMEPWL { get; set; }
        [DataMember] public bool IsOverrideOutlookJunkEnabled { get; set; }
        [DataMember] public bool IsShowConsoleButton { get; set; }
    }

    [Serializable]
    [DataContract]
    public class ClientAttachment
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public long Size { get; set; }
    }

    [Serializable]
    [DataContract]
    public class EnvironmentData
    {
        [DataMember] public string OS { get; set; }
        [DataMember] public string OutlookBitness { get; set; }
        [DataMember] public string OutlookVersion { get; set; }
    }
}

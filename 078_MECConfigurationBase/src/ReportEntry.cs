/*
 * One scanned message as written to the reporting database, locally or through IReporting on the
 * central reporting host: id, sender and recipients (each marked local or not), size, direction,
 * scan time, server and the threats found.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MEC.Configuration.Base
{
    [Serializable]
    [DataContract]
    [KnownType(typeof(SpamThreatInfo))]
    [KnownType(typeof(MalwareThreatInfo))]
    public class ReportEntry
    {
        public ReportEntry()
        {
            Recipients = new List<ReportingEmailAddress>();
            Threats = new List<IThreatInfo>();
        }

        [DataMember] public Guid Id { get; set; }
        [DataMember] public string MessageId { get; set; }
        [DataMember] public string Subject { get; set; }
        [DataMember] public long Size { get; set; }
        [DataMember] public ReportingEmailAddress Sender { get; set; }
        [DataMember] public List<ReportingEmailAddress> Recipients { get; set; }
        [DataMember] public DateTime ScanDateTime { get; set; }
        [DataMember] public MessageDirection Direction { get; set; }
        [DataMember] public string ServerName { get; set; }
        [DataMember] public List<IThreatInfo> Threats { get; set; }
    }

    [Serializable]
    [DataContract]
    public class ReportingEmailAddress
    {
        public ReportingEmailAddress(string address, bool isLocal)
        {
            Address = address;
            IsLocal = isLocal;
        }

        [DataMember] public string Address { get; set; }
        [DataMember] public bool IsLocal { get; set; }
    }

    /// <summary>A threat found by an anti-spam filter.</summary>
    [Serializable]
    [DataContract]
    public class SpamThreatInfo : IThreatInfo
    {
        [DataMember] public string BlockReason { get; set; }
        [DataMember] public bool IsTopThreat { get; set; }
        [DataMember] public ReportingAntispamPluginId PluginId { get; set; }

        public int NativePluginId
        {
            get { return (int)PluginId; }
            set { PluginId = (ReportingAntispamPluginId)value; }
        }
    }

    /// <summary>A threat found by an email security (malware) engine.</summary>
    [Serializable]
    [DataContract]
    public class MalwareThreatInfo : IThreatInfo
    {
        [DataMember] public string BlockReason { get; set; }
        [DataMember] public bool IsTopThreat { get; set; }
        [DataMember] public ReportingMalwarePluginId PluginId { get; set; }

        public int NativePluginId
        {
            get { return (int)PluginId; }
            set { PluginId = (ReportingMalwarePluginId)value; }
        }
    }
}

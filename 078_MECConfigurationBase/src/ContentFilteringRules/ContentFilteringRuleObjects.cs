/*
 * Keyword-filtering (ContentChecking), attachment-filtering and decompression-engine rules as the
 * configuration UI and the REST API hand them to the remoting server and the multi-node sync.
 * ActionType is the rule table's ACTIONTYPE value.
 */
using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base.ContentFilteringRules
{
    [Serializable]
    public class ContentChecking
    {
        public ContentChecking()
        {
            ID = Guid.NewGuid().ToString("B");
            OldDisplayName = String.Empty;
            Users = new List<RuleUsers>();
            AttachmentList = new List<CCAttachment>();
            SubjectList = new List<CCSubject>();
            BodyList = new List<CCBody>();
        }

        public string ID { get; set; }
        public string DisplayName { get; set; }
        public string OldDisplayName { get; set; }
        public int Priority { get; set; }
        public bool Enabled { get; set; }
        public bool ExcludeUsers { get; set; }
        public List<RuleUsers> Users { get; set; }
        public bool Inbound { get; set; }
        public bool Outbound { get; set; }
        public bool ScanInternal { get; set; }
        public bool ScanFtpHttp { get; set; }
        public bool CheckSubject { get; set; }
        public bool CheckBody { get; set; }
        public bool CheckDisplayName { get; set; }
        public bool CheckPGP { get; set; }
        public bool WholeWord { get; set; }
        public bool WholeWordSubject { get; set; }
        public int AttachmentCheckingMode { get; set; }
        public List<CCAttachment> AttachmentList { get; set; }
        public List<CCSubject> SubjectList { get; set; }
        public List<CCBody> BodyList { get; set; }
        public int ActionType { get; set; }
        public bool Block { get; set; }
        public bool AutoSanitize { get; set; }
        public bool NotifyUser { get; set; }
        public bool NotifyManager { get; set; }
        public bool Log { get; set; }
        public string LogFile { get; set; }
        public string MoveToFolder { get; set; }
    }

    [Serializable]
    public class AttachmentFiltering
    {
        public AttachmentFiltering()
        {
            ID = Guid.NewGuid().ToString("B");
            OldDisplayName = String.Empty;
            Users = new List<RuleUsers>();
            AttachmentList = new List<AFAttachment>();
        }

        public string ID { get; set; }
        public string DisplayName { get; set; }
        public string OldDisplayName { get; set; }
        public int Priority { get; set; }
        public bool Enabled { get; set; }
        public bool ExcludeUsers { get; set; }
        public List<RuleUsers> Users { get; set; }
        public bool CheckInbound { get; set; }
        public bool CheckOutbound { get; set; }
        public bool ScanInternal { get; set; }
        public bool ScanFtpHttp { get; set; }
        public bool CheckAttachEx { get; set; }
        public int AttachmentCheckingMode { get; set; }
        public List<AFAttachment> AttachmentList { get; set; }
        public bool CheckSize { get; set; }
        public int MaxAttachmentSize { get; set; }
        public int CheckType { get; set; }
        public bool CheckFileTypeSize { get; set; }
        public int MaxFileTypeSize { get; set; }
        public int ActionType { get; set; }
        public bool Block { get; set; }
        public bool AutoSanitize { get; set; }
        public bool NotifyUser { get; set; }
        public bool NotifyManager { get; set; }
        public bool Log { get; set; }
        public string LogFile { get; set; }
        public string MoveToFolder { get; set; }
    }

    [Serializable]
    public class DecompressionEngine
    {
        public string DisplayName { get; set; }
        public bool Enabled { get; set; }
        public int MaxArchiveSize { get; set; }
        public int MaxCompressFiles { get; set; }
        public int MaxRecursion { get; set; }
        public bool EnableExclusions { get; set; }
        public int ActionType { get; set; }
        public bool Block { get; set; }
        public bool AutoSanitize { get; set; }
        public bool NotifyUser { get; set; }
        public bool NotifyManager { get; set; }
        public bool Log { get; set; }
        public string LogFile { get; set; }
        public string MoveToFolder { get; set; }
    }
}

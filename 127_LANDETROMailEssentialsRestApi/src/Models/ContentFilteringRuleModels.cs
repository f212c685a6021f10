// The content-filtering rules as the content-filtering routes read and write them (keyword, attachment and advanced
// rules), with their keyword conditions and the bodies and results of the bulk routes.
using System.Collections.Generic;

namespace LANDETRO.MailEssentials.RestApi.Models
{
    public class KeywordModel
    {
        public string Words { get; set; }
        public int Operand { get; set; }
        public int Index { get; set; }
    }

    public class KeywordFilteringRuleDetailModel
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public bool Enabled { get; set; }
        public int Priority { get; set; }
        public bool Inbound { get; set; }
        public bool Outbound { get; set; }
        public bool ScanInternal { get; set; }
        public bool ScanFtpHttp { get; set; }
        public bool CheckSubject { get; set; }
        public bool CheckBody { get; set; }
        public bool CheckDisplayName { get; set; }
        public bool CheckPgp { get; set; }
        public bool WholeWordSubject { get; set; }
        public bool WholeWord { get; set; }
        public int AttachmentCheckingMode { get; set; }
        public int ActionType { get; set; }
        public bool Block { get; set; }
        public bool AutoSanitize { get; set; }
        public bool NotifyUser { get; set; }
        public bool NotifyManager { get; set; }
        public bool Log { get; set; }
        public string LogFile { get; set; }
        public string MoveToFolder { get; set; }
        public bool ExcludeUsers { get; set; }
        public List<KeywordModel> SubjectKeywords { get; set; }
        public List<KeywordModel> BodyKeywords { get; set; }
        public List<string> AttachmentTypes { get; set; }
        public List<string> Users { get; set; }
    }

    public class AttachmentFilteringRuleDetailModel
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public bool Enabled { get; set; }
        public int Priority { get; set; }
        public bool CheckInbound { get; set; }
        public bool CheckOutbound { get; set; }
        public bool ScanInternal { get; set; }
        public bool ScanFtpHttp { get; set; }
        public int MaxAttachSize { get; set; }
        public bool CheckSize { get; set; }
        public bool CheckFileTypeSize { get; set; }
        public int MaxFileTypeSize { get; set; }
        public int AttcheckMode { get; set; }
        public bool CheckAttachEx { get; set; }
        public int CheckType { get; set; }
        public int ActionType { get; set; }
        public bool Block { get; set; }
        public bool AutoSanitize { get; set; }
        public bool NotifyUser { get; set; }
        public bool NotifyManager { get; set; }
        public bool Log { get; set; }
        public string LogFile { get; set; }
        public string MoveToFolder { get; set; }
        public bool ExcludeUsers { get; set; }
        public List<string> FileTypes { get; set; }
        public List<string> Users { get; set; }
    }

    public class AdvancedFilteringRuleDetailModel
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string OldDisplayName { get; set; }
        public bool Enabled { get; set; }
        public int Priority { get; set; }
        public bool Inbound { get; set; }
        public bool Outbound { get; set; }
        public bool ScanInternal { get; set; }
        public bool CheckHeaders { get; set; }
        public bool CheckSubject { get; set; }
        public bool CheckBody { get; set; }
        public bool CheckAttachmentName { get; set; }
        public bool CheckAttachmentContent { get; set; }
        public bool StartsWith { get; set; }
        public bool EndsWith { get; set; }
        public bool Contains { get; set; }
        public bool MatchesExactly { get; set; }
        public bool MatchesRegex { get; set; }
        public string SearchString { get; set; }
        public int ActionType { get; set; }
        public bool Block { get; set; }
        public bool AutoSanitize { get; set; }
        public bool NotifyUser { get; set; }
        public bool NotifyManager { get; set; }
        public bool Log { get; set; }
        public string LogFile { get; set; }
        public string MoveToFolder { get; set; }
        public bool ExcludeUsers { get; set; }
        public List<string> Users { get; set; }
    }

    public class BulkToggleRequest
    {
        public List<string> RuleIds { get; set; }
    }

    public class BulkDeleteRequest
    {
        public List<string> RuleIds { get; set; }
    }

    public class BulkOperationResult
    {
        public int TotalRequested { get; set; }
        public int Successful { get; set; }
        public int Failed { get; set; }
        public List<BulkOperationError> Errors { get; set; }
    }

    public class BulkOperationError
    {
        public string RuleId { get; set; }
        public string RuleName { get; set; }
        public string Error { get; set; }
    }
}

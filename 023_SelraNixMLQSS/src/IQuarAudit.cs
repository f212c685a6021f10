/*
 * Declares the audit operation codes and the contract for an audit log that records a user, time,
 * operation and details, and can return or delete the log.
 */
namespace SelraNix.ML.QSS {
    public enum AuditOperation {
        Approve = 0x01,
        Scan = 0x02,
        Delete = 0x03,
        DeleteAndNotify = 0x04,
        SanitizeAndApprove = 0x05,
        /// <summary>
        /// Unknown is 0, the default value of any AuditOperation left unassigned.
        /// </summary>
        Unknown = 0x00,
        Download = 0x06, /// 項目被下載到用戶端
        DownloadAttachment = 0x07, /// 項目附加檔案被下載到用戶端
        View = 0x08, /// 用戶端檢視隔離區	
    }

    public interface IQuarAudit {
        bool Enabled { get; }

        bool AddEntry(string user, System.DateTime dt, AuditOperation operation, string details);

        string AuditFile { get; }

        bool DeleteLog();

        bool GetLog(out System.IO.StreamReader s);
    }
}

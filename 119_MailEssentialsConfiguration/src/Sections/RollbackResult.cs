/*
 * Holds the outcome of a rollback: a success flag and message, counts of restored and unchanged
 * keys, error and warning lists, the restored key/value table and the backup history id it came
 * from.
 */
using System.Collections;
using System.Collections.Generic;

namespace MailEssentials.Configuration.Sections
{
    /// <summary>
    /// Represents the result of a rollback operation
    /// </summary>
    public class RollbackResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public int KeysRestored { get; set; }
        public int KeysUnchanged { get; set; }
        public List<string> Errors { get; set; }
        public List<string> Warnings { get; set; }
        public Hashtable RestoredConfig { get; set; }
        public int BackupHistoryId { get; set; }
        
        public RollbackResult()
        {
            Errors = new List<string>();
            Warnings = new List<string>();
            RestoredConfig = new Hashtable();
        }
    }
}

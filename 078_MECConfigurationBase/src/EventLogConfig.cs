/*
 * Carries one event's log settings and text, and derives a short subject line from the log text.
 */
namespace MEC.Configuration.Base
{
    using System;
    using System.Diagnostics;


    /// <summary>
    /// Object to be used for Handling the notification of events.
    /// </summary>
    [Serializable()]
    public class EventLogConfig
    {
        private string subject = null;

        public int EventID { get; set; }
        public string TemplateID { get; set; }
        public EventLogEntryType EntryType { get; set; }
        public bool IsLoggingEnabled { get; set; }
        public bool IsNotificationEnabled { get; set; }
        public string Log { get; set;}
        public string Subject
        {
            get
            {
                // Computed on the first read and then cached: it takes Log up to the first "<br/>"
                // and applies the 500-to-499 character cutoff, so "Disk full<br/>details" gives
                // "Disk full". Log must be set before this read, and later changes to Log do not
                // change the cached subject.
                if (subject == null)
                {
                    int breakpos = this.Log.IndexOf("<br/>");
                    subject = breakpos >= 0 ? this.Log.Substring(0, breakpos) : this.Log;
                    subject = subject.Length >= 500 ? subject.Substring(0, 496) + "..." : subject;
                    return subject;
                }
                return subject;
            }
        }
        public DateTime Date { get; set; }
        public string DateString => Date.ToString();
    }
}

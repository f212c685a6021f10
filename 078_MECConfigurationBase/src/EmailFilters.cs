/*
 * Holds the criteria for filtering logged emails: a scan date range, sender, recipient and subject
 * text, a set of module numbers and an action category. Text criteria stay non-null and read back
 * in upper case, and the date bounds can also be fetched as fixed-format strings.
 */
using System;
using System.Linq;


namespace MEC.Configuration.Base
{
    [Serializable]
    public class EmailFilters
    {
        /// <summary>
        /// Both bounds are DateTime.MinValue until the constructor or a property sets them.
        /// </summary>
        private DateTime dtFromScanDate = DateTime.MinValue;
        private DateTime dtToScanDate = DateTime.MinValue;

        private string subject = String.Empty;
        private string sender = String.Empty;
        private string recipient = String.Empty;

        /// <summary>
        /// Only ScanDateFromString and ScanDateToString write these fields, and each call
        /// overwrites them.
        /// </summary>
        private string fromScanDate = String.Empty;
        private string toScanDate = String.Empty;

        private int[] modules = { };
        /// <summary>
        /// -1 is the action category when none is given.
        /// </summary>
        private int actionCat = -1;

        public EmailFilters()
        {
        }

        /// <summary>
        /// A null sender, recipient or subject becomes an empty string, so the upper-casing getters
        /// can call ToUpper. The modules array is stored as passed.
        /// </summary>
        public EmailFilters(DateTime fromScanDate, DateTime toScanDate, string filterSender, string filterRecipient, string filterSubject, int[] modules,int filterActionCat)
        {
            this.dtFromScanDate = fromScanDate;
            this.dtToScanDate = toScanDate;
            this.sender = filterSender ?? String.Empty;
            this.recipient = filterRecipient ?? String.Empty;
            this.subject = filterSubject ?? String.Empty;
            this.modules = modules;
            this.actionCat = filterActionCat;
        }
        /// <summary>
        /// Subject
        /// </summary>
        public string Subject
        {
            // The getter upper-cases the stored value with the current culture and writes it back,
            // so the field itself holds the upper-case form from then on; for example, setting
            // "Invoice" and then reading it returns and keeps "INVOICE".
            get { this.subject = this.subject.ToUpper(); return this.subject; }
            set { if (value != null) { this.subject = value; } }
        }
        /// <summary>
        /// Sender
        /// </summary>
        public string Sender
        {
            get { this.sender = this.sender.ToUpper(); return this.sender; }
            set { if (value != null) { this.sender = value; } }
        }
        /// <summary>
        /// Recipient
        /// </summary>
        public string Recipient
        {
            get { this.recipient = this.recipient.ToUpper(); return this.recipient; }
            set { if (value != null) { this.recipient = value; } }
        }
        /// <summary>
        /// Scan date from 
        /// </summary>
        public DateTime ScanDateFrom
        {
            get { return this.dtFromScanDate; }
            set { this.dtFromScanDate = value; }
        }

        /// <summary>
        /// Scan date from (string)
        /// </summary>
        public string ScanDateFromString()
        {
            // Formats the date in year-month-day order with a 24-hour clock, caches the text in
            // fromScanDate and returns it.
            this.fromScanDate = this.dtFromScanDate.ToString("yyyy-MM-dd HH:mm:ss");
            return this.fromScanDate;

        }

        /// <summary>
        /// Scan date to 
        /// </summary>
        public DateTime ScanDateTo
        {
            get { return this.dtToScanDate; }
            set { this.dtToScanDate = value; }
        }

        /// <summary>
        /// Scan date to (string)
        /// </summary>
        public string ScanDateToString()
        {
            this.toScanDate = this.dtToScanDate.ToString("yyyy-MM-dd HH:mm:ss");
            return this.toScanDate;

        }

        /// <summary>
        /// ScanModule 
        /// </summary>
        public int[] Modules
        {
            get { return this.modules; }
            // A null value is ignored, so the previous array is kept; before any assignment that
            // is the empty array.
            set { if (value != null) { this.modules = value; } }
        }

        /// <summary>
        /// ScanActionCat 
        /// </summary>
        public int ActionCat
        {
            get { return this.actionCat; }
            set {  this.actionCat = value; }
        }
    }
}

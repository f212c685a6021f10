/*
 * Holds one scanned message's log record: id, message id, scan and received timestamps, addresses,
 * subject, DKIM flag and scan outcome as enum-typed fields plus an int action. Field-backed
 * strings start empty and ignore null assignments. The Sender, Recipient and Subject getters
 * shorten long stored values without changing the field. Several properties carry the Indexable
 * marker; this class does not read it.
 */
using System;

namespace MEC.Configuration.Base
{
    [Serializable]
    public class EmailLog
    {
        private int id;

        private DateTime scanDateTime;

        private DateTime receivedDateTime;
        private string messageId = string.Empty;
        private string sender = string.Empty;

        private string recipient = string.Empty;

        private string subject = string.Empty;

        private SCANRESULT scanResult;

        private SCANDIRECTION scanDirection;

        /// <summary>
        /// The starting ScanAction is -1 until a value is assigned. Unlike the other scan fields,
        /// it is a plain int rather than an enum.
        /// </summary>
        private int scanAction = -1;

        private SCANACTIONCAT scanActionCat;

        private SCANMODULE scanModule;

        private string guid = String.Empty;
        
        private bool isDkimSigned;

        public EmailLog()
        {
        }
        /// <summary>
        /// Id (integer)
        /// </summary>
        public int Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>
        /// MessageId (string)
        /// </summary>
        public string MessageId
        {
            get { return this.messageId;}
            // A null assignment is ignored and the empty-string default is kept, so MessageId is
            // never null.
            set { if (value != null) { messageId = value; } }
        }
        /// <summary>
        /// ScanDateTime (datetime)
        /// </summary>
        [Indexable]
        public DateTime ScanDateTime
        {
            get { return this.scanDateTime; }
            set { this.scanDateTime = value; }
        }

        /// <summary>
        /// ReceivedDateTime (datetime)
        /// </summary>
        [Indexable]
        public DateTime ReceivedDateTime
        {
            get { return this.receivedDateTime; }
            set { this.receivedDateTime = value; }
        }

        /// <summary>
        /// Sender (string)
        /// </summary>
        [Indexable]
        public string Sender
        {
            // A value of 500 characters or more is cut to its first 496 characters plus "...",
            // which gives 499. For example, a 600-character sender reads back as 499 characters,
            // while a 499-character one comes back whole.
            get { return this.sender.Length >= 500 ? this.sender.Substring(0, 496) + "..." : this.sender; }
            set { if (value != null) { sender = value; } }
        }

        /// <summary>
        /// Recipient (string)
        /// </summary>
        [Indexable]
        public string Recipient
        {
            // Uses the same 500-character cutoff and 499-character result as Sender.
            get { return this.recipient.Length >= 500 ? this.recipient.Substring(0, 496) + "..." : this.recipient; }
            set { if (value != null) { recipient = value; } }
        }

        /// <summary>
        /// Subject (string)
        /// </summary>
        [Indexable]
        public string Subject
        {
            get { return this.subject.Length >= 500 ? this.subject.Substring(0, 496) + "..." : this.subject; }            
            set { if (value != null) { subject = value; } }
        }


        /// <summary>
        /// Scan Result Url (string)
        /// </summary>
        public string ScanResultIcon { get; set; }

        /// <summary>
        /// ScanResult (int)
        /// </summary>
        public SCANRESULT ScanResult
        {
            // ScanResult is stored as given. ScanResultString and ScanResultIcon are set
            // separately and are not derived from it.
            get { return this.scanResult; }            
            set { this.scanResult = value; }
        }

        
        /// <summary>
        /// ScanResult String (string)
        /// </summary>
        public string ScanResultString { get; set; }

        /// <summary>
        /// ScanDirection (int)
        /// </summary>
        public SCANDIRECTION ScanDirection
        {
            get { return this.scanDirection; }
            set { this.scanDirection = value; }
        }

        /// <summary>
        /// ScanAction (int)
        /// </summary>
        public int ScanAction
        {
            get { return this.scanAction; }
            set { this.scanAction = value; }
        }

        /// <summary>
        /// ScanActionCat  (int)
        /// </summary>
        [Indexable]
        public SCANACTIONCAT ScanActionCat
        {
            get { return this.scanActionCat; }
            set { this.scanActionCat = value; }
        }

        /// <summary>
        /// ScanModule  (int)
        /// </summary>
        public SCANMODULE ScanModule
        {
            set { this.scanModule = value; }
            get { return this.scanModule; }
        }

        ///<Summary>
        ///Guid Value (String)
        ///</Summary>
        public string Guid
        {
            // The Guid is held as a string. A null value is ignored, so it stays empty until a
            // non-null value is set.
            get { return this.guid; }
            set { if (value != null) { this.guid = value; } }
        }

        /// <summary>
        /// Unlike the field-backed strings, this auto-property, ScanResultIcon and ScanResultString
        /// all start as null.
        /// </summary>
        public string OpenEmailURL { get; set; }

        public bool IsDkimSigned
        {
            get { return isDkimSigned; }
            set { isDkimSigned = value; }
        }
    }
}

/*
 * Turns the facts about one scanned item or part into schema-keyed values for a scan engine's
 * property bag. A caller fills a PropertyBagData, passes it to the PropertyBagBuilder constructor,
 * and reads back one PropertyBagValue per property, each pairing a schema URI with its value. All
 * values are fixed at construction, since every setter on the builder is private. The source id
 * and source class id are not taken from the data; they are chosen from its scan mode.
 */
using System;
using CalnoNor;

namespace MEC.ExInfoStore
{
    /// <summary>
    /// Exposes sixteen read-only pairs; the schema URIs are private constants, so they are
    /// reachable only through these properties.
    /// </summary>
    internal class PropertyBagBuilder
    {
        private const string SCHEMA_SOURCECLASSID = "http://schemas.landetro.com/selranix/item/sourceclassid";
        private const string SCHEMA_SOURCEID = "http://schemas.landetro.com/selranix/item/sourceid";
        private const string SCHEMA_SUBJECT = "http://schemas.landetro.com/selranix/item/subject";
        private const string SCHEMA_CONTENTYPE = "http://schemas.landetro.com/selranix/part/contenttype";
        private const string SCHEMA_CONTENTLENGTH = "http://schemas.landetro.com/selranix/part/contentlength";
        private const string SCHEMA_FILENAME = "http://schemas.landetro.com/selranix/part/filename";
        private const string SCHEMA_MESSAGEID = "http://schemas.landetro.com/selranix/item/messageid";
        private const string SCHEMA_SENDERTYPE = "http://schemas.landetro.com/selranix/item/senderaddrtype";
        private const string SCHEMA_SENDER = "http://schemas.landetro.com/selranix/item/senderemailaddress";
        private const string SCHEMA_RECIPIENTS = "http://schemas.landetro.com/selranix/item/addrto";
        private const string SCHEMA_MULTIPARTTYPE = "http://schemas.landetro.com/selranix/item/multiparttype";
        private const string SCHEMA_DELIVERY_TIME = "http://schemas.landetro.com/selranix/item/deliverytime";
        private const string SCHEMA_FOLDER_NAME = "http://schemas.landetro.com/selranix/item/foldername";
        private const string SCHEMA_DATABASE_NAME = "http://schemas.landetro.com/selranix/item/databasename";
        private const string SCHEMA_MESSAGE_URL = "http://schemas.landetro.com/selranix/item/messageurlname";
        private const string SCHEMA_MAILBOX_NAME = "http://schemas.landetro.com/selranix/item/mailboxname";

        /// <summary>
        /// data must not be null, since its ScanMode is read first. Value-type fields such as
        /// ContentLength, MultiPartType and DeliveryTime are boxed into the Object slot; reference
        /// fields, null ones included, are stored as they are.
        /// </summary>
        internal PropertyBagBuilder(PropertyBagData data)
        {
            // ItemContent mode gives both source values the unsigned number 4; every other
            // SCAN_MODE value, such as AttachmentsOnly, gives 5.
            if (data.ScanMode == SCAN_MODE.ItemContent)
            {
                this.SourceID = new PropertyBagValue(SCHEMA_SOURCEID, 4u);
                this.SourceClassID = new PropertyBagValue(SCHEMA_SOURCECLASSID, 4u);
            }
            else
            {
                this.SourceID = new PropertyBagValue(SCHEMA_SOURCEID, 5u);
                this.SourceClassID = new PropertyBagValue(SCHEMA_SOURCECLASSID, 5u);
            }

            this.Subject = new PropertyBagValue(SCHEMA_SUBJECT, data.Subject);
            this.ConentType = new PropertyBagValue(SCHEMA_CONTENTYPE, data.ContentType);
            this.ContentLength = new PropertyBagValue(SCHEMA_CONTENTLENGTH, data.ContentLength);
            this.Filename = new PropertyBagValue(SCHEMA_FILENAME, data.FileName);
            this.MessageID = new PropertyBagValue(SCHEMA_MESSAGEID, data.MessageID);
            this.SenderType = new PropertyBagValue(SCHEMA_SENDERTYPE, data.SenderType);
            this.Sender = new PropertyBagValue(SCHEMA_SENDER, data.Sender);
            this.Recipients = new PropertyBagValue(SCHEMA_RECIPIENTS, data.Recipients);
            this.MultiPartType = new PropertyBagValue(SCHEMA_MULTIPARTTYPE, data.MultiPartType);
            this.DeliveryTime = new PropertyBagValue(SCHEMA_DELIVERY_TIME, data.DeliveryTime);
            this.FolderName = new PropertyBagValue(SCHEMA_FOLDER_NAME,data.FolderName);
            this.DatabaseName = new PropertyBagValue(SCHEMA_DATABASE_NAME, data.DatabaseName);
            this.ItemUrlName = new PropertyBagValue(SCHEMA_MESSAGE_URL, data.ItemUrlName);
            this.MailboxName = new PropertyBagValue(SCHEMA_MAILBOX_NAME, data.MailboxName);
        }

        internal PropertyBagValue SourceID { get; private set; }
        internal PropertyBagValue SourceClassID { get; private set; }
        internal PropertyBagValue Subject { get; private set; }
        internal PropertyBagValue ConentType { get; private set; }
        internal PropertyBagValue ContentLength { get; private set; }
        internal PropertyBagValue Filename { get; private set; }
        internal PropertyBagValue MessageID { get; private set; }
        internal PropertyBagValue SenderType { get; private set; }
        internal PropertyBagValue Sender { get; private set; }
        internal PropertyBagValue Recipients { get; private set; }
        internal PropertyBagValue MultiPartType { get; private set; }
        internal PropertyBagValue DeliveryTime { get; private set; }
        internal PropertyBagValue FolderName { get; private set; }
        internal PropertyBagValue DatabaseName { get; private set; }
        internal PropertyBagValue ItemUrlName { get; private set; }
        internal PropertyBagValue MailboxName { get; private set; }
    }

    /// <summary>
    /// Plain input record for PropertyBagBuilder with no validation. Unset fields keep their
    /// defaults: null for strings and objects, zero for the numbers, and DateTime.MinValue for
    /// DeliveryTime.
    /// </summary>
    internal class PropertyBagData
    {
        internal SCAN_MODE ScanMode { get; set; }
        internal String Subject { get; set; }
        internal String ContentType { get; set; }
        internal UInt32 ContentLength { get; set; }
        internal String FileName { get; set; }
        /// <summary>
        /// These four are typed as object, so whatever value and type the caller supplies passes
        /// unchanged into the matching bag value.
        /// </summary>
        internal object MessageID { get; set; }
        internal object SenderType { get; set; }
        internal object Sender { get; set; }
        internal object Recipients { get; set; }
        internal UInt32 MultiPartType { get; set; }
        internal DateTime DeliveryTime { get; set; }
        internal string FolderName { get; set; }
        internal string DatabaseName { get; set; }
        internal string ItemUrlName { get; set; }
        internal string MailboxName { get; set; }
    }

    /// <summary>
    /// One property-bag entry: a schema URI as the key and a value of any type.
    /// </summary>
    internal class PropertyBagValue
    {
        /// <summary>
        /// Leaves Schema and Value null; both can be set afterwards through their internal setters.
        /// </summary>
        internal PropertyBagValue()
        {
        }

        internal PropertyBagValue(String schema, Object value)
        {
            this.Schema = schema;
            this.Value = value;
        }

        internal String Schema { get; set; }
        internal Object Value { get; set; }
    }
}

/*
 * Scans each attachment of one Exchange item with the scan engine reached through the Sync
 * caller's ItemSourceContext. It then hard-deletes the item, strips infected attachments or adds a
 * threat report, depending on the engine's result bits. Scan binds the item with extra MAPI
 * properties, adds a ScanStatus to ScanTracking for every attachment and passes each one to
 * CallScan, which sets flags on that status. UpdateItem then applies those flags to the item and
 * removes temporary report files. ScanTracking is replaced on every Scan call, so calls on one
 * instance must not overlap.
 */
using MEC.ConfigurationServices;
using Microsoft.Exchange.WebServices.Data;
using System;
using MailEssentials.Utilities.NativeWrappers;
using System.Collections.Generic;
using System.IO;
using MEC.NotificationServices;

namespace MEC.ExInfoStore
{
    /// <summary>
    /// Attachment AV Scan module
    /// </summary>
    class AttachmentAVScan
    {
        /// <summary>
        /// Supplies ItemSourceContext, ProductDir and ScanLocation through the Caller property;
        /// CallScan and GetLocation dereference it.
        /// </summary>
        private Sync caller;

        /// <summary>
        /// Filled on first use by DefaultAddress and then reused.
        /// </summary>
        private string administrator = String.Empty;
        /// <summary>
        /// Starts empty and is only read through ThreatReportFilePath.
        /// </summary>
        private string threatReportFilePath = String.Empty;

        internal AttachmentAVScan(Sync caller)
        {
            this.caller = caller;
        }

        /// <summary>
        /// Returns true when any step failed, whether binding, one attachment or the final update,
        /// and false when every attachment was scanned and the item was updated or deleted.
        /// </summary>
        internal bool Scan(ExchangeService service, ItemId itemId, FolderId folderId)
        {
            // Bind the email message to get all the needed properties
            Item item = null;

            // CallScan and UpdateItem find entries in this list by attachment Id, so it must be
            // reset before the loop adds to it.
            ScanTracking = new List<ScanStatus>();

            // These defaults are kept if binding throws before the properties are read: empty
            // strings, "EX" as address type and the current time.
            object messageId = String.Empty;
            object senderType = "EX";
            object sender = String.Empty;
            object recipientType = "EX";
            object recipents = String.Empty;
            object deliveryDate = System.DateTime.Now;

            bool faulted = false;

            try
            {
                try
                {
                    Log.Info("Attachment Scan <<<");

                    // All six extended properties go into the single Item.Bind below, so no
                    // further server round trip is needed to read them.
                    var MessageID = new ExtendedPropertyDefinition(0x1035 /*PR_INTERNET_MESSAGE_ID*/, MapiPropertyType.String);
                    var Sender = new ExtendedPropertyDefinition(0x0C1F /*PR_SENDER_EMAIL_ADDRESS*/, MapiPropertyType.String);
                    var SenderType = new ExtendedPropertyDefinition(0x0C1E /*PR_SENDER_ADDRTYPE*/, MapiPropertyType.String);
                    var Recipients = new ExtendedPropertyDefinition(0x0076 /*PR_RECEIVED_BY_EMAIL_ADDRESS*/, MapiPropertyType.String);
                    var RecipientType = new ExtendedPropertyDefinition(0x0075 /*PR_RECEIVED_BY_ADDRTYPE*/, MapiPropertyType.String);
                    var DeliveryTime = new ExtendedPropertyDefinition(0x0E06 /*PR_MESSAGE_DELIVERY_TIME*/, MapiPropertyType.SystemTime);
                    var extPropSet = new ExtendedPropertyDefinition[] { MessageID, Sender, SenderType, Recipients, RecipientType, DeliveryTime };

                    var itemPropSet = new PropertySet(ItemSchema.Subject, ItemSchema.Attachments);
                    itemPropSet.AddRange(extPropSet);

                    Log.Info("AttachmentAVScan::Scan:: Item PropertySet defined. Trying to bind with item");

                    item = Item.Bind(service, itemId, itemPropSet);

                    Log.Info("AttachmentAVScan::Scan:: Binding with item succesful!");

                    // When a property is missing the out value comes back null, so each value is
                    // put back to its default right after it is read.
                    item.TryGetProperty(MessageID, out messageId);

                    if (messageId == null)
                    {
                        messageId = String.Empty;
                    }

                    item.TryGetProperty(SenderType, out senderType);

                    if (senderType == null)
                    {
                        senderType = "EX";
                    }

                    item.TryGetProperty(Sender, out sender);

                    if (sender == null)
                    {
                        sender = String.Empty;
                    }

                    item.TryGetProperty(RecipientType, out recipientType);

                    if (recipientType == null)
                    {
                        recipientType = "EX";
                    }

                    item.TryGetProperty(Recipients, out recipents);

                    if (recipents == null)
                    {
                        recipents = String.Empty;
                    }

                    // A null delivery date is left as it is here and replaced with the current
                    // time for each attachment.
                    item.TryGetProperty(DeliveryTime, out deliveryDate);
                }
                catch (Exception ex)
                {
                    // If Bind worked but a property read threw, item is not null and scanning
                    // still goes ahead with the values read so far.
                    faulted = true;
                    string itemSubject = item != null ? item.Subject : String.Empty;
                    Utilities.NotifyItemFail(itemSubject, GetLocation(service, folderId), ex.Message);

                    Log.Error(String.Format("AttachmentAVScan::Scan:: Failure when getting item props: {0}", ex));
                    Log.InfoFailure(String.Format("Scan mailbox {0} :: Failure when getting item props for item with subject: {1}", service.ImpersonatedUserId, itemSubject));
                }

                // Item is only null when Bind itself threw, so faulted is true here.
                if (item == null)
                {
                    return faulted;
                }

                // Each attachment has its own try block, so one failure marks the result as
                // faulted without stopping the others or skipping UpdateItem.
                foreach (Attachment att in item.Attachments)
                {
                    try
                    {
                        // All string fields get a non-null value, with empty strings in place of
                        // missing data, before the builder reads them.
                        var propBagData = new PropertyBagData();

                        propBagData.ScanMode = SCAN_MODE.AttachmentsOnly;
                        propBagData.Subject = item.Subject;

                        if (propBagData.Subject == null)
                        {
                            propBagData.Subject = String.Empty;
                        }

                        propBagData.ContentType = att.ContentType;

                        if (propBagData.ContentType == null)
                        {
                            propBagData.ContentType = String.Empty;
                        }

                        propBagData.FileName = att.Name;

                        if (propBagData.FileName == null)
                        {
                            propBagData.FileName = String.Empty;
                        }

                        propBagData.MessageID = messageId;

                        if (propBagData.MessageID == null)
                        {
                            propBagData.MessageID = String.Empty;
                        }

                        // SenderType needs no null check because the bind step already replaced
                        // null with "EX".
                        propBagData.SenderType = senderType;
                        propBagData.Sender = sender;

                        if (propBagData.Sender == null)
                        {
                            propBagData.Sender = String.Empty;
                        }

                        propBagData.Recipients = recipents;

                        if (propBagData.Recipients == null)
                        {
                            propBagData.Recipients = String.Empty;
                        }

                        propBagData.MultiPartType = (uint)0;

                        if (deliveryDate == null)
                        {
                            propBagData.DeliveryTime = System.DateTime.Now;
                        }
                        else
                        {
                            // Convert.ToDateTime unboxes the SystemTime property value read from
                            // the item.
                            propBagData.DeliveryTime = System.Convert.ToDateTime(deliveryDate);
                        }

                        // The folder path is only descriptive, so a failure leaves it empty
                        // instead of failing the attachment. The path is rebuilt with server calls
                        // for every attachment.
                        try
                        {
                            propBagData.FolderName = GetFolderPath(service, folderId);
                        }
                        catch
                        {
                            propBagData.FolderName = String.Empty;
                        }

                        propBagData.DatabaseName = String.Empty;
                        propBagData.ItemUrlName = String.Empty;
                        // The scan is tagged with the impersonated mailbox, not with the recipient
                        // read from the item.
                        propBagData.MailboxName = service.ImpersonatedUserId.Id;

                        var builder = new PropertyBagBuilder(propBagData);

                        // The status is added before CallScan so CallScan can find it by Id. If
                        // CallScan throws, the entry keeps its starting values.
                        ScanTracking.Add(new ScanStatus(att.Id, false));

                        CallScan(builder, att, item);
                    }
                    catch (Exception ex)
                    {
                        faulted = true;
                        Utilities.NotifyItemFail(item.Subject, GetLocation(service, folderId), ex.Message);

                        Log.Error(String.Format("AttachmentAVScan::Scan:: Failure when loading attachment: {0}", ex));
                        Log.InfoFailure(String.Format("Scan mailbox {0} :: Failure when loading attachment for item with subject: {1}", service.ImpersonatedUserId, item.Subject));
                    }
                }

                // Runs even when some attachments failed, so results from the ones that were
                // scanned are still applied.
                UpdateItem(item);

                Log.Info(String.Format("AttachmentAVScan::Scan:: >>> Returning Faulted: {0}", faulted));

                return faulted;
            }
            catch (Exception ex)
            {
                // Catches exceptions thrown by UpdateItem (Delete or Update) and anything else
                // outside the inner blocks, and always reports the item as faulted.
                Utilities.NotifyItemFail(item.Subject, GetLocation(service, folderId), ex.Message);

                Log.Error(String.Format("AttachmentAVScan::Scan:: Failure when Updating item or generic failure: {0}", ex));
                Log.InfoFailure(String.Format("Scan mailbox {0} :: Failure when Updating item or generic failure for item with subject: {1}", service.ImpersonatedUserId, item.Subject));

                return true;
            }
        }

        /// <summary>
        /// Loads the attachment bytes into memory, serializes its metadata into a COM property bag
        /// and sends both streams to the scan engine. It then turns the result bits into flags on
        /// the attachment's ScanStatus. Engine failures are thrown to Scan.
        /// </summary>
        private void CallScan(PropertyBagBuilder propBagBuilder, Attachment attachment, Item item)
        {
            uint scanResult = 0;
            uint ret;
            MemoryStream memoryStream = null;
            ManagedIStream managedIStream = null;
            IPersistStream persistStream = null;
            MemoryStream binFileAttachment = null;
            ManagedIStream rawMessageManagedIStream = null;

            try
            {
                // File attachments are loaded as raw content and item attachments as MIME. Any
                // other kind leaves binFileAttachment null, so the scan is skipped and only
                // logged.
                if (attachment is FileAttachment)
                {
                    FileAttachment fileAttachment = attachment as FileAttachment;
                    binFileAttachment = new MemoryStream();
                    fileAttachment.Load(binFileAttachment);

                    Log.Info("AttachmentAVScan::CallScan:: Attachment is a File Attachment. Successfully load to stream.");
                }
                else
                    if (attachment is ItemAttachment)
                    {
                        ItemAttachment itemAttachment = attachment as ItemAttachment;
                        itemAttachment.Load(new PropertyDefinitionBase[] { ItemSchema.MimeContent });
                        binFileAttachment = new MemoryStream();

                        binFileAttachment.Write(itemAttachment.Item.MimeContent.Content, 0, itemAttachment.Item.MimeContent.Content.Length);
                        // Writing leaves the position at the end, so the stream is rewound before
                        // it is wrapped for the engine.
                        binFileAttachment.Seek(0, SeekOrigin.Begin);

                        Log.Info("AttachmentAVScan::CallScan:: Attachment is an Exchange Item Attachment. Successfully load to stream.");
                    }
                    else
                    {
                        Log.Error("AttachmentAVScan::CallScan:: Attachment is NOT recognized!");
                    }

                // Empty attachments are not scanned, and their ScanStatus keeps its starting
                // values.
                if (binFileAttachment != null && binFileAttachment.Length > 0)
                {
                    // The engine reads the attachment through this wrapper around the same
                    // MemoryStream, which is why the position is set to the start.
                    rawMessageManagedIStream = new ManagedIStream(binFileAttachment);
                    binFileAttachment.Position = 0;

                    // Each builder field is written under its schema name. ContentLength is taken
                    // from the loaded stream, so a 2048-byte attachment writes the long value
                    // 2048.
                    IPropertyBag propBag = PropertyBag.CreatePropertyBag();
                    object value = propBagBuilder.SourceClassID.Value;
                    propBag.Write(propBagBuilder.SourceClassID.Schema, ref value);
                    value = propBagBuilder.SourceID.Value;
                    propBag.Write(propBagBuilder.SourceID.Schema, ref value);
                    value = propBagBuilder.ConentType.Value;
                    propBag.Write(propBagBuilder.ConentType.Schema, ref value);
                    value = binFileAttachment.Length;
                    propBag.Write(propBagBuilder.ContentLength.Schema, ref value);
                    value = propBagBuilder.Filename.Value;
                    propBag.Write(propBagBuilder.Filename.Schema, ref value);
                    value = propBagBuilder.Subject.Value;
                    propBag.Write(propBagBuilder.Subject.Schema, ref value);
                    value = propBagBuilder.MessageID.Value;
                    propBag.Write(propBagBuilder.MessageID.Schema, ref value);
                    value = propBagBuilder.SenderType.Value;
                    propBag.Write(propBagBuilder.SenderType.Schema, ref value);
                    value = propBagBuilder.Sender.Value;
                    propBag.Write(propBagBuilder.Sender.Schema, ref value);
                    value = propBagBuilder.Recipients.Value;
                    propBag.Write(propBagBuilder.Recipients.Schema, ref value);
                    value = propBagBuilder.MultiPartType.Value;
                    propBag.Write(propBagBuilder.MultiPartType.Schema, ref value);
                    value = propBagBuilder.FolderName.Value;
                    propBag.Write(propBagBuilder.FolderName.Schema, ref value);
                    value = propBagBuilder.DeliveryTime.Value;
                    propBag.Write(propBagBuilder.DeliveryTime.Schema, ref value);
                    value = propBagBuilder.MailboxName.Value;
                    propBag.Write(propBagBuilder.MailboxName.Schema, ref value);

                    // The bag is saved with IPersistStream into a second stream, which becomes the
                    // metadata argument of ProcessItem.
                    memoryStream = new MemoryStream();
                    managedIStream = new ManagedIStream(memoryStream);
                    persistStream = (IPersistStream)propBag;
                    persistStream.Save(managedIStream, true);

                    // Call the scanner
                    ret = Caller.ItemSourceContext.ProcessItem(managedIStream, rawMessageManagedIStream, out scanResult);

                    // Looks up the entry Scan added for this attachment; the Id match ignores
                    // case.
                    ScanStatus scanStatus = ScanTracking.Find(delegate(ScanStatus x)
                    {
                        return x.ID.Equals(attachment.Id, StringComparison.InvariantCultureIgnoreCase);
                    });

                    // A failing HRESULT is thrown so Scan's per-attachment catch marks the item as
                    // faulted.
                    if (ItemSourceContext.FAILED(ret))
                    {
                        // Scan Failed!
                        throw new Exception(String.Format("AttachmentAVScan::CallScan:: Scan Engine Failed with HR: {0}", ret));
                    }
                    else
                    {
                        // The bits are tested one at a time in rising order, so a later bit
                        // overwrites earlier flags. For example, 17 (1 and 16) first sets
                        // DeleteParentItem, then bit 16 clears it and sets DeleteAttachment and
                        // AddSecurityNotice, so the item is kept. For 24, the ScanFailed flags are
                        // replaced by Quarantine.
                        if ((scanResult & 1u) == 1u)
                        {
                            // Remove item from queue, DO NOT forward it on
                            scanStatus.IsMalware = true;
                            scanStatus.DeleteParentItem = true;
                            scanStatus.AddSecurityNotice = false;
                            Log.Info("AttachmentAVScan::CallScan:: Scan Result: RemoveFromQueue");
                        }

                        if ((scanResult & 2u) == 2u)
                        {
                            // Infected part has been cleaned.  Continue with processing.
                            scanStatus.IsMalware = true;
                            scanStatus.DeleteParentItem = false;
                            scanStatus.DeleteAttachment = true;
                            scanStatus.AddSecurityNotice = false;
                            Log.Info("AttachmentAVScan::CallScan:: Scan Result: ModifyContent");
                        }

                        if ((scanResult & 4u) == 4u)
                        {
                            // Infected part has been removed.  Continue with processing.
                            scanStatus.IsMalware = true;
                            scanStatus.DeleteParentItem = false;
                            scanStatus.DeleteAttachment = true;
                            scanStatus.AddSecurityNotice = false;
                            Log.Info("AttachmentAVScan::CallScan:: Scan Result: RemovePart");
                        }

                        if ((scanResult & 8u) == 8u)
                        {
                            // Scan Failed
                            scanStatus.IsMalware = false;
                            scanStatus.DeleteParentItem = false;
                            scanStatus.DeleteAttachment = false;
                            scanStatus.AddSecurityNotice = false;
                            Log.Info("AttachmentAVScan::CallScan:: Scan Result: ScanFailed");
                        }

                        if ((scanResult & 16u) == 16u)
                        {
                            scanStatus.IsMalware = true;
                            scanStatus.DeleteParentItem = false;
                            scanStatus.DeleteAttachment = true;
                            scanStatus.AddSecurityNotice = true;
                            Log.Info("AttachmentAVScan::CallScan:: Scan Result: Quarantine");
                        }

                        // Only bit 16 sets AddSecurityNotice, so only quarantined attachments get
                        // a report file.
                        if (scanStatus.AddSecurityNotice)
                        {
                            // Save the raw message to file for threat report.
                            try
                            {
                                // Builds a unique name such as Temp\<guid>.rep under ProductDir;
                                // FileMode.Create overwrites any file that already exists.
                                string rf = Path.Combine(Caller.ProductDir, "Temp", Guid.NewGuid().ToString());
                                rf = Path.ChangeExtension(rf, "rep");

                                using (FileStream rfStream = new FileStream(rf, FileMode.Create))
                                {
                                    // The engine may have moved the position of the shared stream,
                                    // so it is rewound before copying the full attachment bytes
                                    // into the report.
                                    binFileAttachment.Position = 0;
                                    binFileAttachment.CopyTo(rfStream);
                                    rfStream.Flush();

                                    scanStatus.ThreatReport = rf;
                                }
                            }
                            catch (Exception ex)
                            {
                                // If the report cannot be written, no notice is attached, but
                                // DeleteAttachment stays set and the attachment is still removed.
                                scanStatus.AddSecurityNotice = false;
                                Log.Error(String.Format("AttachmentAVScan::CallScan:: Failure when generating threat report: {0}", ex));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(String.Format("AttachmentAVScan::CallScan:: Failure when scanning attachments: {0}", ex));
                // Logs, then rethrows so Scan's per-attachment handler reports the failure.
                throw ex;
            }
            finally
            {
                // Each IStream wrapper is disposed before the MemoryStream it wraps.
                if (managedIStream != null)
                {
                    managedIStream.Dispose();
                }

                if (memoryStream != null)
                {
                    memoryStream.Dispose();
                }

                if (rawMessageManagedIStream != null)
                {
                    rawMessageManagedIStream.Dispose();
                }

                if (binFileAttachment != null)
                {
                    binFileAttachment.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds text for failure notices. It gives "Public Folder Top/Inbox" for public-folder
        /// scans, or "Mailbox: &lt;impersonated id&gt; Top/Inbox" otherwise. Any error returns an
        /// empty string.
        /// </summary>
        private string GetLocation(ExchangeService service, FolderId folderId)
        {
            string location = String.Empty;

            try
            {
                string path = GetFolderPath(service, folderId);

                if (Caller.ScanLocation == SCAN_LOCATION.PublicFolder)
                {
                    location = String.Format("{0} {1}",
                                                                "Public Folder",
                                                                path);
                }
                else
                {
                    location = String.Format("{0}: {1} {2}",
                                                "Mailbox",
                                                service.ImpersonatedUserId.Id,
                                                path);
                }
            }
            catch (Exception)
            {
            }

            return location;
        }

        /// <summary>
        /// Walks from the item's folder up to the root and drops the trailing slash. For example,
        /// "Inbox/" and then "Top/Inbox/" become "Top/Inbox".
        /// </summary>
        private string GetFolderPath(ExchangeService service, FolderId folderId)
        {
            string folderPath = String.Empty;

            BuildFolderPath(service, folderId, String.Empty, ref folderPath);

            if (folderPath.EndsWith("/"))
            {
                folderPath = folderPath.Substring(0, folderPath.Length - 1);
            }

            return folderPath;
        }

        /// <summary>
        /// Binds each folder, puts its display name in front of the path, then repeats with its
        /// parent. It stops when there is no parent, when the parent is the folder just visited, or
        /// when a bind throws. On a throw the partial path is kept.
        /// </summary>
        private void BuildFolderPath(ExchangeService service, FolderId parentFolderId, string childFolderId, ref string folderPath)
        {
            try
            {
                // Retrieve access to folder
                Folder folder = Folder.Bind(service, parentFolderId);

                // Folders with a blank display name add no segment, so no empty "//" parts appear.
                if (!String.IsNullOrWhiteSpace(folder.DisplayName))
                {
                    folderPath = String.Format("{0}/{1}", folder.DisplayName, folderPath);
                }

                // Build Link
                if (folder.ParentFolderId != null && folder.ParentFolderId.UniqueId != childFolderId)
                {
                    BuildFolderPath(service, folder.ParentFolderId, parentFolderId.UniqueId, ref folderPath);
                }
            }
            catch (Exception ex)
            {
                Log.Error(String.Format("AttachmentAVScan::CallScan:: Failure Build Folder Path: {0}", ex));
            }
        }

        /// <summary>
        /// Works through the attachments from last to first so RemoveAt(i) does not shift the
        /// indexes still to be visited. A DeleteParentItem status stops the loop and turns any
        /// pending update into a hard delete. Report files are deleted afterwards even if Delete or
        /// Update throws.
        /// </summary>
        private void UpdateItem(Item item)
        {
            bool updateItem = false;
            bool deleteItem = false;

            // Items with no tracked attachments are neither saved nor deleted.
            if (ScanTracking.Count > 0)
            {
                for (int i = (item.Attachments.Count - 1); i >= 0; i--)
                {
                    ScanStatus scanStatus = ScanTracking.Find(delegate(ScanStatus x)
                    {
                        return x.ID.Equals(item.Attachments[i].Id, StringComparison.InvariantCultureIgnoreCase);
                    });

                    // Attachments added by AddFileAttachment go after the loop's starting index
                    // and are never visited. Attachments that failed before tracking have no entry
                    // and are skipped.
                    if (scanStatus == null)
                    {
                        continue;
                    }

                    if (scanStatus.DeleteParentItem)
                    {
                        // We are forced to delete whole item
                        deleteItem = true;
                        updateItem = false;
                        break;
                    }
                    else
                    {
                        if (scanStatus.DeleteAttachment)
                        {
                            item.Attachments.RemoveAt(i);
                            updateItem = true;
                        }

                        if (scanStatus.AddSecurityNotice)
                        {
                            // Uploads the report file from its temporary path under the name given
                            // by ThreatReportName.
                            item.Attachments.AddFileAttachment(scanStatus.ThreatReportName, scanStatus.ThreatReport);

                            updateItem = true;
                        }
                    }
                }

                try
                {
                    if (deleteItem)
                    {
                        Log.Info(String.Format("AttachmentAVScan::CallScan:: Item with subject [{0}] will be deleted", item.Subject));

                        // HardDelete removes the item permanently instead of moving it to Deleted
                        // Items.
                        item.Delete(DeleteMode.HardDelete);

                        Log.Info("AttachmentAVScan::CallScan:: Item deleted!");
                    }

                    if (updateItem)
                    {
                        // AlwaysOverwrite saves the removed attachments and added reports even if
                        // the item changed on the server since it was bound.
                        item.Update(ConflictResolutionMode.AlwaysOverwrite);

                        Log.Info(String.Format("AttachmentAVScan::CallScan:: Item with subject [{0}] successfully updated with Security Notice", item.Subject));
                    }
                }
                finally
                {
                    // Cleaning up on uploaded Threat Report
                    foreach (ScanStatus scanStatus in ScanTracking)
                    {
                        try
                        {
                            // File.Exists returns false for a null or empty path, so statuses
                            // without a report are skipped.
                            if (System.IO.File.Exists(scanStatus.ThreatReport))
                            {
                                Log.Info(String.Format("AttachmentAVScan::CallScan:: Deleting temp file: {0}", scanStatus.ThreatReport));

                                System.IO.File.Delete(scanStatus.ThreatReport);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(String.Format("AttachmentAVScan::CallScan:: Failure when deleting temp file: {0} with error: {1}", scanStatus.ThreatReport, ex));
                        }
                    }
                }
            }
        }

        private Sync Caller
        {
            get
            {
                return caller;
            }
        }

        /// <summary>
        /// Looks up the administrator on first use and then reuses it; an empty lookup result is
        /// retried on the next read.
        /// </summary>
        private string DefaultAddress
        {
            get
            {
                if (String.IsNullOrEmpty(administrator))
                {
                    administrator = Utilities.GetAdministrator();
                }

                return String.Format("[SMTP: {0}]", administrator);
            }
        }

        /// <summary>
        /// Replaced by each Scan call and shared with CallScan and UpdateItem during that call.
        /// </summary>
        private List<ScanStatus> ScanTracking { get; set; }

        private string ThreatReportFilePath
        {
            get
            {
                return threatReportFilePath;
            }
        }
    }
}

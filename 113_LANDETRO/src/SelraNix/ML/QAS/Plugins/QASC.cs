/*
 * Rewrites a queued mail message on disk according to action bits kept in a per-item property
 * table. Init resolves the queue directory into a field that later code joins with raw-data file
 * names, so Init must run before ProcessItem. ProcessItem reads the action mask and loads the raw
 * file through the COM MIME interfaces. It then either adds two X-headers or rebuilds the Subject
 * from a tag and a block report, saves the message back into the same file, and clears the handled
 * bits. Two private helpers gather forwarding details from an item and submit a copy of the raw
 * file as a new message.
 */
using System;
using System.Text;
using System.IO;
using MEC;
using MEC.QAS;
using MailEssentials.Utilities.NativeWrappers;
using MailEssentials.Utilities.NativeWrappers.Mime;
using MEC.NotificationServices;
using System.Diagnostics;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using LANDETRO.MimeCOM;

namespace SelraNix.ML.QAS.Plugins
{
    /// <summary>
    /// Init and ProcessItem catch every exception, trace it and return false, so the host learns of
    /// a failure only from the boolean result.
    /// </summary>
    public class TaggingPlugin : IPlugin
    {
        #region data

        private const string traceCategory = "MEC.QAS.Tagging";

        private string m_sSettingsDir;
        /// <summary>
        /// After a successful Init this always ends in a backslash, because raw-data file names are
        /// appended to it by plain string concatenation.
        /// </summary>
        private string m_sMiddleQueue;
        /// <summary>
        /// Product install path from app settings, used only as the base for the default queue
        /// directory.
        /// </summary>
        private string m_sProductPath;

        #endregion

        #region constructor / destructor

        public TaggingPlugin()
        {
            m_sSettingsDir = "";
        }

        #endregion

        #region IPlugin members

        /// <summary>
        /// When the queue path setting is missing or empty, the queue defaults to a MiddleQueue
        /// subfolder of the product path. If the product path is missing as well, Path.Combine
        /// throws ArgumentNullException, which is caught and returned as false.
        /// </summary>
        public bool Init(IHost Host)
        {
            try
            {
                Trace.WriteLine("Initializing Tagging Plugin...", traceCategory);

                m_sSettingsDir = Host.GetSettingsDir();
                m_sProductPath = System.Configuration.ConfigurationManager.AppSettings["ProductPath"];
                m_sMiddleQueue = System.Configuration.ConfigurationManager.AppSettings["AntispamMiddleQueuePath"];
                if (string.IsNullOrEmpty(m_sMiddleQueue))
                {
                    m_sMiddleQueue = Path.Combine(m_sProductPath, "MiddleQueue");
                }
                // Example: C:\Q becomes C:\Q\, so a raw file named m1 resolves to C:\Q\m1 rather
                // than C:\Qm1.
                if (!m_sMiddleQueue.EndsWith(@"\"))
                {
                    m_sMiddleQueue = m_sMiddleQueue + @"\";
                }

                Trace.WriteLine("SettingsDir: " + m_sSettingsDir, traceCategory);
                Trace.WriteLine("ProductPath: " + m_sProductPath, traceCategory);
                Trace.WriteLine("MiddleQueueDir: " + m_sMiddleQueue, traceCategory);

                Trace.WriteLine("Init complete", traceCategory);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: {0}", ex.ToString()), traceCategory);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Returns true when no handled action is set or the rewrite succeeds. Returns false when
        /// the raw file name is missing or any step throws, and in those cases the action bits in
        /// the item stay as they were.
        /// </summary>
        public bool ProcessItem(Item item, Hashtable infringedRules, ref PluginFlags flags)
        {
            try
            {

                Trace.WriteLine("==========================", traceCategory);
                Trace.WriteLine("=====Listing all item properties=====", traceCategory);
                // This loop is diagnostic only. Arrays format as their type name, so a string[]
                // also logs its length, and a string[,] logs its total length and the lower and
                // upper bounds of each dimension.
                IDictionaryEnumerator properties = item.Properties.GetEnumerator();
                while (properties.MoveNext())
                {                    
                    Trace.WriteLine(string.Format("key: {0} ", properties.Key), traceCategory);                    
                    if (properties.Value is string[])
                    {
                        Trace.WriteLine(string.Format("value: [{0}][count: {1}]", properties.Value, ((string[])properties.Value).Length), traceCategory);
                    }
                    else if (properties.Value is string[,])
                    {
                        var values = (string[,])properties.Value;
                        Trace.WriteLine(string.Format("value: [{0}][count: {1}, {2}, {3}, {4}, {5}]",
                            properties.Value,
                            values.Length,
                            values.GetLowerBound(0),
                            values.GetUpperBound(0),
                            values.GetLowerBound(1),
                            values.GetUpperBound(1)), traceCategory);
                    }
                    else
                    {
                        Trace.WriteLine(string.Format("value: [{0}]", properties.Value), traceCategory);    
                    }
                    
                }
                Trace.WriteLine("=====End of Listing all item properties=====", traceCategory);

                // Convert.ToInt32 turns a missing (null) property into 0, which takes the early
                // return below.
                int nCurrentAction = Convert.ToInt32(item.Properties[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION]);

                // If neither handled bit is set, the item and the flags argument are left
                // untouched and success is reported.
                if ((nCurrentAction & (ItemSchema.MES_ACTION_TAG_SUBJECT | ItemSchema.MES_ACTION_ADD_BLOCK_REPORT)) == 0)
                {
                    Trace.WriteLine("Tagging and/or block report addition is not enabled", traceCategory);
                    return true;
                }

                bool addTag = (nCurrentAction & ItemSchema.MES_ACTION_TAG_SUBJECT) == ItemSchema.MES_ACTION_TAG_SUBJECT;

                string messageID = Convert.ToString(item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_MESSAGE_ID]);
                flags = PluginFlags.None;

                Trace.WriteLine(string.Format("Processing Email {0} [{1}]", messageID, nCurrentAction), traceCategory);
                Trace.WriteLine("Applying TAGGING action ...", traceCategory);

                string sRawDataFile = Convert.ToString(item.Properties[ItemSchema.PROPID_ItemRawDataFile]);
                Trace.WriteLine("sRawDataFile: "+ sRawDataFile, traceCategory);
                // Without a raw file name there is nothing to rewrite, so this fails and leaves
                // the action bits set.
                if (string.IsNullOrEmpty(sRawDataFile))
                {
                    Trace.WriteLine("ERROR: Raw data filename not found!", traceCategory);
                    return false;
                }

                string rawDataFile = m_sMiddleQueue + sRawDataFile;

                // InitW fills nTmpDir, which is then passed to CreateMimeMessage and released by
                // Uninit in the finally block below.
                var nTmpDir = IntPtr.Zero;
                MimeFactory.InitW(Path.GetTempPath(), ref nTmpDir);

                IMimeMessage rtpMsg = MimeFactory.CreateMimeMessage(nTmpDir);

                // Defaults: the tag is placed before the subject, the Subject header is edited
                // instead of adding X-headers, and no block report is added unless the properties
                // below say otherwise.
                bool addTagPrepend = true;
                bool addTagXHeader = false;
                bool addBlockReport = false;
                bool forwardSubject = false;
                string blockReport = string.Empty;
                string forwardSubjectValue = string.Empty;

                if ((nCurrentAction & ItemSchema.MES_ACTION_ADD_BLOCK_REPORT) != 0)
                {
                    addBlockReport = true;
                    // If the block report property is absent, this line throws and the outer catch
                    // returns false.
                    blockReport = item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_BLOCK_REPORT].ToString();
                }

                if (item.Properties[ItemSchema.MES_ACTIONS_TAGSUBJECT_PROP_TAGPOS] != null)
                {
                    // The property must hold a boxed int, because this is an unboxing cast. 0
                    // prepends the tag and any other value appends it.
                    int nTagPosition = (int)item.Properties[ItemSchema.MES_ACTIONS_TAGSUBJECT_PROP_TAGPOS];
                    addTagPrepend = nTagPosition == 0;
                }
                if (item.Properties[ItemSchema.MES_ACTIONS_TAGSUBJECT_PROP_XHEADER] != null)
                {
                    // Any positive value selects X-header mode, in which the subject is left
                    // alone.
                    int nTagType = (int)item.Properties[ItemSchema.MES_ACTIONS_TAGSUBJECT_PROP_XHEADER];
                    addTagXHeader = nTagType > 0;
                }

                // Both the ordinary subject and the forward subject are built from these starting
                // values. A missing subject property makes this line throw.
                string origSubject = item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_SUBJECT].ToString();
                string subject = origSubject;

                // The forward subject is edited alongside the main subject only when its key is
                // present.
                if (item.Properties.ContainsKey(ItemSchema.MES_ACTIONS_FORWARD_PROP_SUBJECT))
                {
                    forwardSubject = true;
                    forwardSubjectValue = item.Properties[ItemSchema.MES_ACTIONS_FORWARD_PROP_SUBJECT].ToString();
                }

                try
                {
                // FileMode.Open needs an existing file. The same stream is read by Load and then
                // overwritten by Save.
                using (Stream rtpStream = new FileStream(rawDataFile, FileMode.Open))
                {
                    using (ManagedIStream mStream = new ManagedIStream(rtpStream))
                    {
                        //load the message from stream
                        rtpMsg.Load(mStream);

                        // Casting a COM import object to another interface queries the same object
                        // for that interface.
                        IMimeEntity entity = (IMimeEntity)rtpMsg;

                        // In X-header mode the tag and the block report go into two headers, and
                        // neither the Subject header nor the item's subject properties change.
                        // Convert.ToString turns a missing property into an empty header value.
                        if (addTagXHeader)
                        {
                            // Add X-Headers
                            Trace.WriteLine("Creating XHeader.", traceCategory);
                            entity.SetHeader("X-GFIME-SPAM", Convert.ToString(item.Properties[ItemSchema.MES_ACTIONS_TAGSUBJECT_PROP_TAG]));
                            entity.SetHeader("X-GFIME-SPAM-REASON", Convert.ToString(item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_BLOCK_REPORT]));
                        }
                        else
                        {
                            if (addTag)
                            {
                                // Applying tagging
                                string sTag = string.Empty;
                                if (item.Properties[ItemSchema.MES_ACTIONS_TAGSUBJECT_PROP_TAG] != null)
                                {
                                    sTag = item.Properties[ItemSchema.MES_ACTIONS_TAGSUBJECT_PROP_TAG].ToString();
                                }

                                // Example with tag T, subject Hello and block report R: prepending
                                // gives '[T] - Hello', appending gives 'Hello - [T]', and the
                                // block report step then yields '[T] - Hello - R'. A missing tag
                                // gives '[] - Hello'.
                                if (addTagPrepend)
                                {
                                    Trace.WriteLine("Prepending tag to subject", traceCategory);
                                    subject = string.Format("[{0}] - {1}", sTag, origSubject);

                                    if (forwardSubject)
                                    {
                                        forwardSubjectValue = string.Format("[{0}] - {1}", sTag, forwardSubjectValue);
                                    }
                                }
                                else
                                {
                                    Trace.WriteLine("Appending tag to subject", traceCategory);
                                    subject = string.Format("{1} - [{0}]", sTag, origSubject);

                                    if (forwardSubject)
                                    {
                                        forwardSubjectValue = string.Format("{1} - [{0}]", sTag, forwardSubjectValue);
                                    }
                                }
                            }

                            // The block report is appended whether or not tagging ran. With
                            // tagging off, Hello becomes 'Hello - R'.
                            if (addBlockReport)
                            {
                                subject = string.Format("{0} - {1}", subject, blockReport);

                                if (forwardSubject)
                                {
                                    forwardSubjectValue = string.Format("{0} - {1}", forwardSubjectValue, blockReport);
                                }
                            }

                            // The subject is written both to the MIME header and back into the
                            // item, so the item property matches the saved header.
                            entity.SetHeader("Subject", subject);
                            item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_SUBJECT] = subject;

                            Trace.WriteLine("Original Subject: " + origSubject, traceCategory);
                            Trace.WriteLine("Tagged Subject: " + subject, traceCategory);

                            if (forwardSubject)
                            {
                                item.Properties[ItemSchema.MES_ACTIONS_FORWARD_PROP_SUBJECT] = forwardSubjectValue;

                                Trace.WriteLine("Tagged Forward Subject: " + forwardSubjectValue, traceCategory);
                            }
                        }

                        // Resizing the stream to zero before Save leaves only the newly saved
                        // message in the file, with no trailing bytes from the loaded content when
                        // the new message is shorter.
                        mStream.SetSize(0);
                        rtpMsg.Save(mStream, false);

                        Trace.WriteLine("Rtp Saved.", traceCategory);

                    }//using (ManagedIStream mStream = new ManagedIStream(rtpStream))
                }
                }
                finally
                {
                    // This runs even when loading or saving throws, pairing with the InitW call
                    // above.
                    MimeFactory.Uninit(nTmpDir);
                }

                Trace.WriteLine("Removing actions from the current actions flag...", traceCategory);

                // XOR clears these bits because they are known to be set: the early return
                // guarantees at least one of them, and the branches match addTag and
                // addBlockReport to the mask. With both bits set the last branch clears both, and
                // with only the tag bit set only that bit flips. X-header mode clears the bits
                // too.
                if (addBlockReport && !addTag)
                {
                    nCurrentAction ^= ItemSchema.MES_ACTION_ADD_BLOCK_REPORT;
                }
                else if (!addBlockReport && addTag)
                {
                    nCurrentAction ^= ItemSchema.MES_ACTION_TAG_SUBJECT;
                }
                else
                {
                    nCurrentAction ^= ItemSchema.MES_ACTION_ADD_BLOCK_REPORT;
                    nCurrentAction ^= ItemSchema.MES_ACTION_TAG_SUBJECT;
                }
                // Writing the reduced mask back removes the handled actions from the item.
                item.Properties[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION] = nCurrentAction;
                Trace.WriteLine(string.Format("Setting Current Action property {0}", nCurrentAction), traceCategory);

            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR: " + ex.ToString(), traceCategory);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only traces. No MIME state is held between calls, because the factory is set up and
        /// released inside each ProcessItem call.
        /// </summary>
        public bool Uninit()
        {
            Trace.WriteLine("QASCPlugin uninitialized.", traceCategory);

            return true;
        }

        #endregion

        #region private members

        /// <summary>
        /// Submits a copy of the raw file with the forward subject. The old message id moves to
        /// Old-Message-ID and Message-ID is emptied. Any exception is traced by its message only,
        /// and the method returns false.
        /// </summary>
        private bool SendMail(SendMailInfoClass fwd)
        {
            FileStream oFS = null;

            try
            {
                Trace.WriteLine("Creating message object...", traceCategory);
                using (MessageObject msg = new MessageObject())
                {
                    oFS = new FileStream(fwd.RawDataFullPath, FileMode.Open);
                    // The file is copied in 5120-byte chunks. A short read is treated as the last
                    // chunk and copied into an exact-size array, since Write takes a whole array.
                    // For example, a 12000-byte file is written as 5120, 5120, then a 1760-byte
                    // array.
                    var buffer = new byte[5120];  // 512 * 10
                    int bytesRead = 1;
                    while (bytesRead > 0)
                    {
                        bytesRead = oFS.Read(buffer, 0, 5120);
                        if (bytesRead <= 0)
                        {
                            break;
                        }
                        if (bytesRead != 5120)
                        {
                            var tempBytes = new byte[bytesRead];
                            Array.Copy(buffer, tempBytes, bytesRead);
                            msg.Write(tempBytes);
                            break;
                        }
                        msg.Write(buffer);
                    }
                    msg.Flush();
                    msg["Subject"] = fwd.FwdSubject;
                    msg["Old-Message-ID"] = fwd.MessageId;
                    msg["Message-ID"] = "";
                    // GetCurrentActionProperties sets ALK to an empty string when the item has
                    // none, so in that case no property is added.
                    if (fwd.ALK.Length > 0)
                    {
                        msg.AddProperty("ALK", fwd.ALK);
                    }
                    MessageEnvelope me = new MessageEnvelope();
                    // The builder only feeds the trace line. A null Recipients array throws here,
                    // and the method returns false.
                    StringBuilder sbReceipients = new StringBuilder(fwd.Recipients.Length * 20);
                    foreach (string sRcpt in fwd.Recipients)
                    {
                        me.AddRecipient(sRcpt);
                        if (sbReceipients.Length != 0) sbReceipients.Append(", ");
                        sbReceipients.Append(sRcpt);
                    }
                    Trace.WriteLine(string.Format("Sending mail from {0} to {1}...", fwd.Sender, sbReceipients), traceCategory);
                    me.Sender = fwd.Sender;
                    msg.Submit(me);
                    Trace.WriteLine("Email sent successfully", traceCategory);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message, traceCategory);
                return false;
            }
            finally
            {
                // The file stream is opened inside the using block but closed here, so it is
                // closed even when the message object throws.
                if (oFS != null) oFS.Close();
            }
        }


        /// <summary>
        /// Fills a SendMailInfoClass for SendMail. Returns null if the sender, recipient list,
        /// subject or raw file name property is null, or if any cast or read throws.
        /// </summary>
        private SendMailInfoClass GetCurrentActionProperties(Item item)
        {
            try
            {
                SendMailInfoClass fwd = new SendMailInfoClass();

                Trace.WriteLine("Getting the sender...", traceCategory);
                if (item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_SENDER] == null)
                {
                    Trace.WriteLine("ERROR: Original sender not found!", traceCategory);
                    return null;
                }
                else
                {
                    Array arrOrigSender = (Array)item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_SENDER];
                    // Each trimmed entry containing '@' is appended to Sender with no separator.
                    // For example, [" Name ", " a@x "] yields "a@x". A non-string entry throws.
                    foreach (string sFrom in arrOrigSender)
                    {
                        if (sFrom.IndexOf('@') > -1)
                            fwd.Sender += sFrom.Trim();
                    }
                    Trace.WriteLine("Original sender: " + fwd.Sender, traceCategory);
                }

                Trace.WriteLine("Getting the original recipients list...", traceCategory);
                if (item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_RECIPIENT_LIST] == null)
                {
                    Trace.WriteLine("ERROR: Original recipients not found!", traceCategory);
                    return null;
                }
                else
                {
                    Trace.WriteLine("Building recipient list ...", traceCategory);
                    // The list must be a string[,]. foreach visits every element of both
                    // dimensions and keeps only those containing '@'. A null element throws, and
                    // the method returns null.
                    var arrOrigRcpt = (string[,])item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_RECIPIENT_LIST];
                    var listRecipients = new List<string>();
                    foreach (string sRecipient in arrOrigRcpt)
                    {
                        if (sRecipient.Contains('@'))
                        {
                            listRecipients.Add(sRecipient);
                            Trace.WriteLine(string.Format("Added recipient: [{0}]", sRecipient), traceCategory);
                        }
                    }
                    fwd.Recipients = listRecipients.ToArray();
                    Trace.WriteLine(string.Format("Number of recipients in list [{0}]...", fwd.Recipients.Length), traceCategory);
                }

                Trace.WriteLine("Getting the subject...", traceCategory);
                if (item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_SUBJECT] == null)
                {
                    Trace.WriteLine("ERROR: Forward subject not found!", traceCategory);
                    return null;
                }
                else
                {
                    fwd.FwdSubject = Convert.ToString(item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_SUBJECT]);
                    Trace.WriteLine("Forward subject: " + fwd.FwdSubject, traceCategory);
                }

                Trace.WriteLine("Getting raw data filename...", traceCategory);
                if (item.Properties[ItemSchema.PROPID_ItemRawDataFile] == null)
                {
                    Trace.WriteLine("ERROR: Raw data filename not found!", traceCategory);
                    return null;
                }
                else
                {
                    string sRawFilename = Convert.ToString(item.Properties[ItemSchema.PROPID_ItemRawDataFile]);
                    Trace.WriteLine("Raw filename = <" + sRawFilename + ">", traceCategory);
                    fwd.RawDataFullPath = m_sMiddleQueue + sRawFilename;
                }
                // The message id is optional, because Convert.ToString turns a missing value into
                // an empty string.
                fwd.MessageId = Convert.ToString(item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_MESSAGE_ID]);
                Trace.WriteLine("Checking ALK value...", traceCategory);
                if (item.Properties[ItemSchema.MES_ACTIONS_PROP_ALK] != null)
                {
                    fwd.ALK = Convert.ToString(item.Properties[ItemSchema.MES_ACTIONS_PROP_ALK]);
                    Trace.WriteLine("ALK value: " + fwd.ALK, traceCategory);
                }
                else
                {
                    fwd.ALK = "";
                }

                return fwd;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR: " + ex.Message, traceCategory);
                return null;
            }
        }

        #endregion
    }

    #region Utility Class

    /// <summary>
    /// Carrier that GetCurrentActionProperties fills and SendMail reads. Recipients stays null
    /// until the recipient list is built.
    /// </summary>
    class SendMailInfoClass
    {
        public string[] Recipients = null;
        public string MessageId = "";
        public string Sender = "";
        public string FwdSubject = "";
        public string RawDataFullPath = "";
        public string ALK = "";
    }

    #endregion
}

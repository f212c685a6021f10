/*
 * Handles a mail item whose current-action flags ask for a move to the inbox or the junk folder.
 * It rewrites the item's raw MIME file and resubmits it as a new message. Init works out the
 * middle-queue directory once. ProcessItem uses that directory to find the raw data file named in
 * the item's properties, and GetCurrentActionProperties gathers sender, recipients and path from
 * the same properties. SendMail streams the rewritten file into a MessageObject and submits it
 * with a fresh envelope. After a successful send, the handled action bits are cleared from the
 * item; on any failure it returns false and the flags are left as they were.
 */
using System;
using System.Collections;
using System.Text;
using System.Diagnostics;
using MEC;
using MEC.QAS;
using MailEssentials.Utilities.NativeWrappers;
using MailEssentials.Utilities.NativeWrappers.Mime;
using MEC.NotificationServices;
using System.IO;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;

namespace SelraNix.ML.QAS.Plugins
{
    /// <summary>
    /// Holds state only in the path fields set by Init. ProcessItem and GetCurrentActionProperties
    /// both read m_sMiddleQueue, so Init must succeed before any item is processed.
    /// </summary>
    public class MoveToInboxPlugin : IPlugin
    {
        private const string CATEGORY = "QAS.MoveToInbox";
        private const string sclHeader = "X-MS-Exchange-Organization-SCL";
        private const string sclValue = "9";
        private const string moveToJunkHeader = "X-LANDETRO-MOVETOJUNK";
        private const string moveToJunkValue = "1";
        /// <summary>
        /// Chunk size in bytes that SendMail uses when copying the raw file into the message
        /// object.
        /// </summary>
        private const int SIZE = 5120;

        private string m_sSettingsDir; //plugin settings directory
        /// <summary>
        /// Middle queue directory, ending with a backslash after a successful Init. Raw data file
        /// names in item properties are relative to it.
        /// </summary>
        private string m_sMiddleQueue;
        private string m_sProductPath;

        public MoveToInboxPlugin()
        {
            m_sSettingsDir = string.Empty;
            m_sProductPath = string.Empty;
        }


        #region IPlugin Members

        /// <summary>
        /// Returns false if anything throws. For example, if no middle queue path is configured and
        /// ProductPath is also missing, Path.Combine receives null and throws.
        /// </summary>
        public bool Init(IHost Host)
        {
            try
            {
                Trace.WriteLine("Initializing Move To Inbox Plugin...", CATEGORY);
                m_sSettingsDir = Host.GetSettingsDir();

                //Get the middle queue path
                
                m_sProductPath = ConfigurationManager.AppSettings["ProductPath"];
                m_sMiddleQueue = ConfigurationManager.AppSettings["AntispamMiddleQueuePath"];
                if (string.IsNullOrEmpty(m_sMiddleQueue))
                {
                    // Fallback under the product path, e.g. ProductPath C:\App gives
                    // C:\App\MiddleQueue.
                    m_sMiddleQueue = Path.Combine(m_sProductPath, "MiddleQueue");
                }

                // The trailing separator matters because GetCurrentActionProperties joins this
                // directory to file names by plain string concatenation rather than Path.Combine.
                if (!m_sMiddleQueue.EndsWith("\\"))
                {
                    m_sMiddleQueue += "\\";
                }
                Trace.WriteLine("SettingsDir: " + m_sSettingsDir, CATEGORY);
                Trace.WriteLine("ProductPath: " + m_sProductPath, CATEGORY);
                Trace.WriteLine("MiddleQueueDir: " + m_sMiddleQueue, CATEGORY);
                
                Trace.WriteLine("Init complete", CATEGORY);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("Error: {0}",ex.ToString()), CATEGORY);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true both when no relevant action is set and when the message was resubmitted.
        /// Returns false when the raw file name is missing, gathering or sending fails, or an
        /// exception occurs. The flags argument is never changed.
        /// </summary>
        public bool ProcessItem(Item item, Hashtable infringedRules, ref PluginFlags flags)
        {
            try
            {
                Trace.WriteLine("==========================", CATEGORY);
                Trace.WriteLine("=====Listing all item properties=====", CATEGORY);
                // Writes every item property to the trace. Arrays are shown with their lengths,
                // and two-dimensional ones also with the lower and upper bound of each dimension.
                IDictionaryEnumerator iter = item.Properties.GetEnumerator();
                while (iter.MoveNext())
                {
                    Trace.WriteLine(String.Format("key: {0} ", iter.Key), CATEGORY);
                    if (iter.Value is string[])
                    {
                        Trace.WriteLine(String.Format("value: [{0}][count: {1}]", iter.Value, ((string[])iter.Value).Length), CATEGORY);
                    }
                    else if (iter.Value is string[,])
                    {
                        string[,] value = (string[,])iter.Value;
                        Trace.WriteLine(String.Format("value: [{0}][count: {1}, {2}, {3}, {4}, {5}]", iter.Value, value.Length, value.GetLowerBound(0), value.GetUpperBound(0), value.GetLowerBound(1), value.GetUpperBound(1)), CATEGORY);
                    }
                    else
                    {
                        Trace.WriteLine(String.Format("value: [{0}]", iter.Value), CATEGORY);
                    }
                }
                Trace.WriteLine("=====End of Listing all item properties=====", CATEGORY);

                //----------------------------------------------------------------
                //0. Check for actions
                int intActionFlags = Convert.ToInt32(item.Properties[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION]);
                // Nothing to do unless at least one of the two action bits is set. Returning true
                // here reports success without touching the item.
                if (((intActionFlags & (ItemSchema.MES_ACTION_MOVE_TO_INBOX | ItemSchema.MES_ACTION_MOVE_TO_JUNK)) == 0))
                {
                    Trace.WriteLine("Actions Move To Inbox and/or Move to Junk Folder is not enabled", CATEGORY);
                    return true;
                }

                bool bMoveToInbox = ((intActionFlags & ItemSchema.MES_ACTION_MOVE_TO_INBOX) == ItemSchema.MES_ACTION_MOVE_TO_INBOX);
                bool bMoveToJunk = ((intActionFlags & ItemSchema.MES_ACTION_MOVE_TO_JUNK) == ItemSchema.MES_ACTION_MOVE_TO_JUNK);
                Trace.WriteLine(String.Format("Action Flags MOVE TO INBOX is [{0}]   MOVE TO JUNK is [{1}]", bMoveToInbox, bMoveToJunk), CATEGORY);


                //1. Get mail message id for trace purposes only
                string messageId = Convert.ToString(item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_MESSAGE_ID]);
                Trace.WriteLine(string.Format("Processing Email {0} [{1}]", messageId, intActionFlags), CATEGORY);

                //2. Apply actions
                Trace.WriteLine("Applying actions ...", CATEGORY);

                //2.1 Get Raw Data 
                string sRawDataFile = Convert.ToString(item.Properties[ItemSchema.PROPID_ItemRawDataFile]);
                Trace.WriteLine("sRawDataFile: " + sRawDataFile, CATEGORY);

                if (String.IsNullOrEmpty(sRawDataFile))
                {
                    Trace.WriteLine("ERROR: Raw data filename not found!", CATEGORY);
                    return false;
                }

                // Resolves the stored name against the middle queue. If the stored name were
                // rooted, Path.Combine would return it unchanged.
                sRawDataFile = Path.Combine(this.m_sMiddleQueue, sRawDataFile); //relative to middleQueue

                //2.2 Load Mime messages using Mimecom
                IntPtr token = IntPtr.Zero;
                // Initialises the MIME library with the temp directory. The token it fills must be
                // released by Uninit in the finally block, even when loading or saving throws.
                MimeFactory.InitW(Path.GetTempPath(), ref token);
                try
                {

                LANDETRO.MimeCOM.IMimeMessage msg = (LANDETRO.MimeCOM.IMimeMessage)MimeFactory.CreateMimeMessage(token);

                // FileMode.Open without an access argument opens the file for reading and writing.
                // This lets the same stream be overwritten with the modified message.
                using (var fStream = new System.IO.FileStream(sRawDataFile, System.IO.FileMode.Open))
                {
                    using (var managedStream = new ManagedIStream(fStream))
                    {
                        msg.Load(managedStream);

                        LANDETRO.MimeCOM.IMimeEntity Mime = (LANDETRO.MimeCOM.IMimeEntity)msg;

                        // Only the junk action changes the content, by adding a marker header.
                        // With move-to-inbox alone, the message is saved back without new headers.
                        if (bMoveToJunk)
                        {
                            Trace.WriteLine("Creating LANDETRO-X-Header for MoveToJunk action...", CATEGORY);
                            Mime.SetHeader(moveToJunkHeader, moveToJunkValue);
                        }

                        // Sizes the stream to zero before saving, so the saved message replaces
                        // the original content instead of writing over only its first bytes.
                        managedStream.SetSize(0);

                        msg.Save(managedStream, false);

                        Trace.WriteLine("Rtp Saved.", CATEGORY);
                    }
                }
                }
                finally
                {
                    MimeFactory.Uninit(token);
                }

                //2.3 Send mime message with modified properties
                Trace.WriteLine("Sending using Notification Services", CATEGORY);
                
                // Gathers sender, recipients, raw path and ALK from the item. SendMail then reads
                // back the file just rewritten above.
                SendMailInfoClass forwardInfo = GetCurrentActionProperties(item);
                if ((forwardInfo == null) || (!SendMail(forwardInfo)))
                {
                    return false;
                }

                //3. Remove actions from the current action actions flag
                Trace.WriteLine("Removing actions from the current actions flag...", CATEGORY);

                // XOR clears the bit here because it runs only when the bit is known to be set.
                // For flags holding this bit plus one other, only the other remains.
                if(bMoveToInbox)
                {
                    intActionFlags ^= ItemSchema.MES_ACTION_MOVE_TO_INBOX;
                }

                Trace.WriteLine(string.Format("Action Flags after remove MOVE TO INBOX: {0}", intActionFlags), CATEGORY);

                if (bMoveToJunk)
                {
                    intActionFlags ^= ItemSchema.MES_ACTION_MOVE_TO_JUNK;
                }

                Trace.WriteLine(string.Format("Action Flags after remove MOVE TO JUNK: {0}", intActionFlags), CATEGORY);

                // Stores the reduced flags so the item no longer carries the actions just applied.
                item.Properties[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION] = intActionFlags;
                Trace.WriteLine(String.Format("Setting Current Action property {0}", intActionFlags), CATEGORY);
            }//try         
            catch(Exception ex)
            {
                Trace.WriteLine("ERROR: " + ex.ToString(), CATEGORY);
                return false;
            }

            return true;
        }

        public bool Uninit()
        {
            Trace.WriteLine("QASCPlugin uninitialized.", CATEGORY);
            return true;
        }
        #endregion
        /// <summary>
        /// Copies the file at RawDataFullPath into a new MessageObject. It blanks Message-ID while
        /// keeping the previous id under Old-Message-ID, and adds ALK as a property when it is
        /// non-empty. It then submits the message to every recipient from the stored sender, and on
        /// any exception logs only its message and returns false.
        /// </summary>
        private bool SendMail(SendMailInfoClass fwd)
        {
            FileStream fs = null;

            try
            {
                Trace.WriteLine("Creating message object...", CATEGORY);
                //read the raw data into a bytestream
                using (MessageObject msg = new MessageObject())
                {
                    fs = new FileStream(fwd.RawDataFullPath, FileMode.Open);
                    byte[] arr = new byte[SIZE];
                    // Starts at 1 so the loop body runs at least once.
                    int readBytes = 1;
                    while (readBytes > 0)
                    {
                        readBytes = fs.Read(arr, 0, SIZE);
                        if (readBytes <= 0)
                            break;
                        // A read shorter than SIZE is taken as the last chunk: only the bytes read
                        // are copied, and the loop ends. For example, a 12000-byte file is written
                        // as 5120, 5120 and 1760 bytes.
                        if (readBytes != SIZE)
                        {
                            byte[] arr2 = new byte[readBytes];
                            Array.Copy(arr, arr2, readBytes);
                            msg.Write(arr2);
                            break;
                        }
                        msg.Write(arr);
                    }
                    msg.Flush();

                    msg["Old-Message-ID"] = fwd.MessageId; //save the old message id
                    msg["Message-ID"] = string.Empty; // set message id to empty so a new one will be generated

                    if (fwd.ALK.Length > 0)
                    {
                        msg.AddProperty("ALK", fwd.ALK);
                    }

                    MessageEnvelope env = new MessageEnvelope();

                    // Reserves about 20 characters per recipient. The joined string is used only
                    // for the trace line.
                    StringBuilder sbRecips = new StringBuilder(fwd.Recipients.Length * 20);
                    foreach (string strRecip in fwd.Recipients)
                    {
                        env.AddRecipient(strRecip);
                        if (sbRecips.Length != 0)
                            sbRecips.Append(", ");
                        sbRecips.Append(strRecip);
                    }

                    Trace.WriteLine(string.Format("Sending mail from {0} to {1}...", fwd.Sender, sbRecips), CATEGORY);
                    env.Sender = fwd.Sender;
                    //send the message
                    msg.Submit(env);
                    Trace.WriteLine("Email sent successfully", CATEGORY);
                }
            }
            catch(System.Exception exc)
            {
                Trace.WriteLine(exc.Message, CATEGORY);
                return false;
            }
            finally
            {
                // The stream is closed in finally so it is released on both success and failure.
                // The MessageObject is disposed separately by its using block.
                if (fs != null)
                {
                    fs.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// Returns null when the sender list, recipient list or raw file name property is absent,
        /// or when any step throws, such as a failed cast. Otherwise it returns a filled
        /// SendMailInfoClass.
        /// </summary>
        private SendMailInfoClass GetCurrentActionProperties(Item item)
        {
            try
            {
                SendMailInfoClass temp = new SendMailInfoClass();

                //03. Get Sender
                Trace.WriteLine("Getting the sender...", CATEGORY);
                
                if(item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_SENDER] == null)
                {
                    Trace.WriteLine("ERROR: Original sender not found!", CATEGORY);
                    return null;
                }

                Array SenderArrayObj = (Array)item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_SENDER];
                // Each sender entry containing '@' is trimmed and appended, and entries without
                // one are skipped. If no entry qualifies, Sender stays empty.
                foreach(string strParsedSender in SenderArrayObj)
                {
                    if (strParsedSender.IndexOf('@') > -1)
                    {
                        temp.Sender += strParsedSender.Trim();
                    }
                }
                Trace.WriteLine("Original sender: " + temp.Sender, CATEGORY);

                Trace.WriteLine("Getting the original recipients list...", CATEGORY);
                if (item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_RECIPIENT_LIST] == null)
                {
                    Trace.WriteLine("ERROR: Original recipients not found!", CATEGORY);
                    return null;
                }

                Trace.WriteLine("Building recipient list ...", CATEGORY);
                // The cast needs a two-dimensional string array; any other type throws and ends in
                // null. foreach then visits every cell in row-major order and keeps each one
                // containing '@'.
                string[,] recArray = (string[,])item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_RECIPIENT_LIST];

                List<string> lstRecipients = new List<string>();
                    foreach (string rec in recArray)
                    {
                        if (rec.Contains('@'))
                        {
                            lstRecipients.Add(rec);
                            Trace.WriteLine(string.Format("Added recipient: [{0}]", rec), CATEGORY);
                        }
                    }
                temp.Recipients = lstRecipients.ToArray();
                Trace.WriteLine(string.Format("Number of recipients in list [{0}]...", temp.Recipients.Length), CATEGORY);

                //05. Get raw data filename to modify
                Trace.WriteLine("Getting raw data filename...", CATEGORY);
                if (item.Properties[ItemSchema.PROPID_ItemRawDataFile] == null)
                {
                    Trace.WriteLine("ERROR: Raw data filename not found!", CATEGORY);
                    return null;
                }

                string rawFilename = Convert.ToString(item.Properties[ItemSchema.PROPID_ItemRawDataFile]);
                Trace.WriteLine("Raw filename = <" + rawFilename + ">", CATEGORY);
                // Relies on the trailing backslash added in Init, and yields the same file that
                // ProcessItem rewrote.
                temp.RawDataFullPath = m_sMiddleQueue + rawFilename;

                //06. Get the mail message id
                temp.MessageId = Convert.ToString(item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_MESSAGE_ID]);

                //07. Get Header Data
                Trace.WriteLine("Checking ALK value...", CATEGORY);
                // ALK is optional. An empty string tells SendMail not to add the property.
                if (item.Properties[ItemSchema.MES_ACTIONS_PROP_ALK] != null)
                {
                    temp.ALK = Convert.ToString(item.Properties[ItemSchema.MES_ACTIONS_PROP_ALK]);
                    Trace.WriteLine("ALK value: " + temp.ALK, CATEGORY);
                }
                else
                {
                    temp.ALK = string.Empty;
                }

                return temp;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR: " + ex.Message, CATEGORY);
                return null;
            }
        }
    }

    /// <summary>
    /// Carries the values GetCurrentActionProperties gathers for SendMail. Recipients stays null
    /// until it is assigned.
    /// </summary>
    class SendMailInfoClass
    {
        public string[] Recipients = null;
        public string MessageId = "";
        public string Sender = "";
        public string FwdSubject = "";
        public string RawDataFullPath = "";
        public string ALK = "";

        public SendMailInfoClass()
        {
        }
    }  
}

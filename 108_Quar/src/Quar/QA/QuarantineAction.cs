/*
 * Quarantine-action plugin: for each mail item whose current-action bitmask has the
 * move-to-quarantine bit set, it checks the sender, the recipients and the raw message file in the
 * middle queue, then handles the message and clears that bit. Init must run first, because it
 * finds the middle-queue folder, loads the pre-quarantine mode, folder and address table, and
 * creates the host resubmission helper. ProcessItem sends the message straight on when disk space
 * is low, and copies it to the pre-quarantine folder when the address rules ask for it. Otherwise
 * it tries IsSavedOnHost and falls back to the local quarantine store. IsSavedOnHost pushes the
 * message over a certificate-secured net.tcp channel when centralization settings mark the
 * quarantine status as Host; those settings come from a property that looks for changes at most
 * once a minute. After a failed host submission, the next success starts a background resubmission
 * check.
 */
using System;
using System.ServiceModel;
using System.Text;
using MEC;
using System.IO;

using ESE;
using MEC.ConfigurationServices;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using MEC.QAS;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Configuration;
using System.Threading;
using SelraNix.ML.Quar;
using System.Linq;
using System.Net.NetworkInformation;
using System.ServiceModel.Security;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using MEC.Configuration;
using MEC.Configuration.Base;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Security.Cryptography;
using System.Security.Principal;
using MailEssentials.Utilities.WCF;

namespace Quar.QA
{
    public class QuarantineAction : IPlugin
    {
        static string _cat = "QuarQA";
        /// <summary>
        /// Bit in the current-action mask that asks for quarantine. Each handling path removes it
        /// by subtraction, which is the same as clearing it only because ProcessItem first checks
        /// that the bit is set.
        /// </summary>
        const int MES_ACTION_MOVE_TO_QUARANTINE =          0x000000800;
        /// <summary>
        /// Property keys under the actions namespace for plugin id, process time and email id.
        /// ProcessItem reads them into the local record, and IsSavedOnHost reads them again from
        /// the item properties.
        /// </summary>
        readonly string MES_ACTIONS_QUARANTINE_PROP_PLUGIN_ID = MEC.ItemSchema.MES_ACTIONS_DEFINITIONS_NAMESPACE + "quarantine/pluginid";
        readonly string MES_ACTIONS_QUARANTINE_PROP_PROCESS_TIME = MEC.ItemSchema.MES_ACTIONS_DEFINITIONS_NAMESPACE + "quarantine/processtime";
        readonly string MES_ACTIONS_QUARANTINE_PROP_EMAIL_ID = MEC.ItemSchema.MES_ACTIONS_DEFINITIONS_NAMESPACE + "quarantine/emailid";
        /// <summary>
        /// Folder holding raw message files; the item's raw-data file name is resolved relative to
        /// it.
        /// </summary>
        private string m_sMiddleQueue;

        /// <summary>
        /// Pre-quarantine mode loaded by Init. Zero or less turns it off, 1 diverts when any
        /// recipient is in quarPreEmailsArr, and 2 diverts when any recipient is not in it.
        /// </summary>
        private int quarSave;
        /// <summary>
        /// Folder that receives pre-quarantined copies; Init creates it when the mode is on.
        /// </summary>
        private string quarpreDir;
        /// <summary>
        /// Address table looked up with lower-cased recipient addresses; only whether a key is
        /// present matters here.
        /// </summary>
        private Dictionary<string, int> quarPreEmailsArr;
        HostResubmission hostResubmission;

        /// <summary>
        /// Starts true so that the first successful host submission starts no resubmission thread.
        /// Any failed attempt sets it false and the next success sets it back to true.
        /// </summary>
        private bool isLastHostSubmissionSuccess = true;

        private IRuleDb _ruleDB;
        public IRuleDb RuleDB
        {
            get
            {
                // Fetched through RemotingActivator on first read and cached from then on.
                if (_ruleDB == null)
                {
                    RemotingActivator ra = new RemotingActivator();
                    _ruleDB = (IRuleDb)ra.GetObject(typeof(IRuleDb));
                }
                return _ruleDB;
            }
        }


        public bool isStopping = false;
        /// <summary>
        /// Counts ProcessItem calls that reach the disk check, so free space is measured again on
        /// every tenth such call.
        /// </summary>
        private ulong counter;
        /// <summary>
        /// Last free-space value returned by GetDiskFreeSpace for the quarantine database drive;
        /// compared with 512 and 1024.
        /// </summary>
        private int freespace;
        private IQuar q;
        /// <summary>
        /// Set while free space is below 512, and reset by the next check that finds more.
        /// </summary>
        private volatile bool quarantineStopped;
        /// <summary>
        /// Characters trimmed from both ends of the email id.
        /// </summary>
        private char[] _trimC = { '{', '}' };

        public bool Init(IHost Host)
        {
            string ProductPath = ConfigurationManager.AppSettings["ProductPath"];
            m_sMiddleQueue = ConfigurationManager.AppSettings["AntispamMiddleQueuePath"];

            // Example: with no middle-queue setting and ProductPath C:\P, the folder becomes
            // C:\P\MiddleQueue.
            if (string.IsNullOrEmpty(m_sMiddleQueue))
            {
                m_sMiddleQueue = System.IO.Path.Combine(ProductPath, "MiddleQueue");
            }

            try
            {
                // Fills quarSave, quarpreDir and quarPreEmailsArr from the "QuarPre" settings
                // through ref arguments.
                SelraNix.ML.Quar.QuarHelp.QuarSave("QuarPre", ref quarSave, ref quarpreDir, ref quarPreEmailsArr);
                if (quarSave > 0 && !Directory.Exists(quarpreDir))
                {
                    Directory.CreateDirectory(quarpreDir);
                }
                // Created here so that IsSavedOnHost can later run its CheckForResubmission on a
                // new thread.
                hostResubmission = new HostResubmission(this);
            }
            catch (Exception e)
            {
                // A failure while loading settings, creating the folder or building the helper
                // makes Init return false.
                error(e.ToString());
                return false;
            }

            return true;
        }

        public bool ProcessItem(Item item, Hashtable infringedRules, ref PluginFlags flags)
        {
            bool needpreQuar = false;

            try
            {
                int currentActions = Convert.ToInt32(item.Properties[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION]);
                // Items without the quarantine bit pass through untouched and report success.
                if ((currentActions & MES_ACTION_MOVE_TO_QUARANTINE) != MES_ACTION_MOVE_TO_QUARANTINE)
                {
                    return true;
                }

                // With MS365 pass-through set, the bit is cleared and nothing is stored locally or
                // on a host.
                if (ItemHelpers.IsMs365PassThroughQuarantine(item))
                {
                    debug("MS365 quarantine pass-through is set; skipping local quarantine save");
                    currentActions -= MES_ACTION_MOVE_TO_QUARANTINE;
                    item.Properties[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION] = currentActions;
                    return true;
                }

                string emailid = Convert.ToString(item.Properties[MES_ACTIONS_QUARANTINE_PROP_EMAIL_ID]);
                if (!string.IsNullOrEmpty(emailid))
                {
                    // Braces are stripped from the email id. An id shorter than 34 characters
                    // afterwards is blanked, so the record then gets an empty itemid.
                    emailid = emailid.Trim(_trimC);
                    if (emailid.Length < 34)
                        emailid = string.Empty;
                }

                string messageid = Convert.ToString(item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_MESSAGE_ID]);
                debug(emailid + " - " + messageid);


                string sendString = null;
                // A missing sender property fails the item. The loop below keeps the last entry
                // that contains '@' or is exactly "<>", trimmed, so sendString stays null when no
                // entry matches.
                if (item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_SENDER] == null)
                {
                    debug("Empty Sender");
                    return false;
                }

                Array sendarr = (Array)item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_SENDER];
                foreach (string str in sendarr)
                {
                    debug("Sender Value: " + str);
                    if (str.IndexOf('@') > -1)
                    {
                        sendString = str.Trim();
                    }
                    else if (str.Equals("<>"))
                    {
                        sendString = str.Trim();
                    }
                    debug("Sender Value after trim: " + sendString);
                }

                string subject = Convert.ToString(item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_SUBJECT]);
                string rawMsgBSFileName = null;
                // Each early false return from here on leaves the quarantine bit set on the item.
                if (item.Properties[ItemSchema.PROPID_ItemRawDataFile] == null)
                {
                    debug("Invalid RawData Property");
                    return false;
                }

                rawMsgBSFileName = item.Properties[ItemSchema.PROPID_ItemRawDataFile].ToString();

                rawMsgBSFileName = (Path.Combine(m_sMiddleQueue, rawMsgBSFileName));
                // The raw file must exist in the middle queue before anything is stored or sent.
                if (!File.Exists(rawMsgBSFileName))
                {
                    debug("File not Found " + rawMsgBSFileName);
                    return false;
                }

                DateTime nowtime = DateTime.Now;
                DateTime prctime = Convert.ToDateTime(item.Properties[MES_ACTIONS_QUARANTINE_PROP_PROCESS_TIME]);
                // Process time, block report and plugin id are read before the recipient check. If
                // the block report property is absent, ToString throws and the general catch
                // returns false.
                string blockreport = item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_BLOCK_REPORT].ToString();
                int pid = Convert.ToInt32(item.Properties[MES_ACTIONS_QUARANTINE_PROP_PLUGIN_ID]);

                if (item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_RECIPIENT_LIST] == null)
                {
                    debug("No Recipients");
                    return false;

                }

                Array recipients = (Array)item.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_RECIPIENT_LIST];

                {
                    List<string> emailList = new List<string>();

                    {
                        // Only entries with '@' after the first character count. Each is trimmed,
                        // joined into a "; "-separated string and added to the list. Example: "
                        // a@x ", "bad", "b@y" give "a@x; b@y".
                        StringBuilder sbrecipient = new StringBuilder(15 * recipients.Length);
                        foreach (string str in recipients)
                        {
                            if (str.IndexOf('@') > 0)
                            {
                                string tmpstring = str.Trim();
                                debug("Quar " + tmpstring);
                                if (sbrecipient.Length == 0)
                                    sbrecipient.Append(tmpstring);
                                else
                                    sbrecipient.AppendFormat("; {0}", tmpstring);

                                emailList.Add(tmpstring);

                                // Any single recipient can set needpreQuar, and nothing clears it
                                // again. Example: with mode 2 and table {a@x}, recipients a@x and
                                // B@y set it, because b@y is not in the table.
                                if (quarSave > 0)
                                {
                                    if (quarPreEmailsArr.ContainsKey(tmpstring.ToLowerInvariant()))
                                    {
                                        if (quarSave == 1) needpreQuar = true;
                                    }
                                    else if (quarSave == 2)
                                    {
                                        needpreQuar = true;
                                    }
                                }
                            }
                        }

                        // counter starts at 0, so the first call measures. A cached value of zero
                        // or less also forces a new measurement.
                        if ((counter++ % 10 == 0) || (freespace <= 0))
                        {
                            freespace = SelraNix.ML.Quar.QuarHelp.GetDiskFreeSpace(SelraNix.ML.Quar.Config.GetDBDrive());
                        }
                        // Below 512 the message is not stored. The raw file is sent whole to the
                        // parsed sender and recipient list, the bit is cleared and true is
                        // returned.
                        if (freespace < 512)
                        {
                            warning("Out of Disk Space");

                            if (!quarantineStopped)
                            {
                                quarantineStopped = true;
                            }

                            using (FileStream fs = new FileStream(rawMsgBSFileName, FileMode.Open, FileAccess.Read))
                            {
                                SelraNix.ML.Quar.SendMail.SendWholeEMail(fs, sendString, emailList.ToArray());
                                fs.Close();
                                fs.Dispose();
                            }

                            currentActions -= MES_ACTION_MOVE_TO_QUARANTINE;
                            item.Properties[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION] = currentActions;
                            return true;
                        }

                        // Both branches reset quarantineStopped; values from 512 to 1024 only add
                        // a warning.
                        if (freespace <= 1024)
                        {
                            warning("Low Disk Space");
                            quarantineStopped = false;
                        }
                        else
                        {
                            quarantineStopped = false;
                        }

                        string recstr = sbrecipient.ToString();
                        string qasname = Environment.MachineName.ToUpperInvariant();

                        // The record uses the values gathered above and the upper-cased machine
                        // name as server name; emailid is attached after creation.
                        QuarItemProps props = QuarItemProps.CreateQuarItemProps(
                                                                                messageid, recstr, sendString,
                                                                                  subject, blockreport, pid,
                                                                                  prctime, nowtime, qasname);


                        props.itemid = emailid;

                        {
                            using (FileStream fs = new FileStream(rawMsgBSFileName, FileMode.Open, FileAccess.Read))
                            {
                                // The raw stream is copied into a new GUID-named file under
                                // quarpreDir, and CreateNew throws if that name exists. Returning
                                // here clears the bit and skips both the host and the local store.
                                if (needpreQuar)
                                {
                                    {
                                        string tostr = Guid.NewGuid() + ".txt";
                                        debug("PreQuar Saving Email to " + tostr);

                                        using (FileStream tostream = new FileStream(Path.Combine(quarpreDir, tostr), FileMode.CreateNew))
                                        {
                                            SelraNix.ML.Quar.QuarHelp.CopyStream(fs, tostream);
                                        }
                                        currentActions -= MES_ACTION_MOVE_TO_QUARANTINE;
                                        item.Properties[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION] = currentActions;
                                        fs.Close();
                                        return true;

                                    }
                                }
                                else
                                {
                                    // The stream is closed before the path is passed on, because
                                    // IsSavedOnHost opens the file again by path.
                                    fs.Close();
                                }

                                // The local quarantine proxy is fetched once and kept until Uninit
                                // drops it.
                                if (q == null)
                                {
                                    q = GetQuarInstance();
                                }
                                // The local store is used only when IsSavedOnHost returns false:
                                // when the status is not Host, or when host submission failed.
                                if (!IsSavedOnHost(rawMsgBSFileName, item.Properties, null, false))
                                {
                                    q.AddQuarItem(emailList.ToArray(), props, rawMsgBSFileName);
                                }
                            }

                            emailList = null;
                            recipients = null;
                            debug("Quar OK");
                            // On this path the bit is cleared after whichever store took the
                            // message.
                            currentActions -= MES_ACTION_MOVE_TO_QUARANTINE;
                            item.Properties[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION] = currentActions;
                        }
                    }
                }
            }
            catch (JetException e)
            {
                // Database engine errors are logged with their own prefix. Both catches report
                // failure and leave the bit set.
                error("QA ProcessItem:" + e);
                return false;
            }

            catch (Exception e)
            {
                error(e.ToString());
                return false;
            }
            return true;
        }

        private ChannelFactory<IQuarantine> factory;
        private IRemotingHelper remoteHelper;

        private void EnsureChannelFactoryOpened()
        {

            // A new factory is built only when none exists or the current one is not Opened. A
            // factory closed by IsSavedOnHost after a settings change is therefore rebuilt for the
            // new host.
            if (factory == null || factory.State != System.ServiceModel.CommunicationState.Opened)
            {
                string endpoint = "";
                if (CentralizationSettings.QuarantineSettings.RemotePort == "0")
                {
                    endpoint = string.Format("net.tcp://{0}/Quarantine", CentralizationSettings.QuarantineSettings.RemoteServer);
                }
                else
                {
                    endpoint = string.Format("net.tcp://{0}:{1}/Quarantine", CentralizationSettings.QuarantineSettings.RemoteServer, CentralizationSettings.QuarantineSettings.RemotePort);
                }
                Trace.WriteLine(String.Format("Endpoint: {0}", endpoint), _cat);

                // The expected service DNS identity uses the same subject name as the client
                // certificate looked up below.
                var epa = new System.ServiceModel.EndpointAddress(new Uri(endpoint), new DnsEndpointIdentity("LANDETROMailEssentials"));

                // Transport security with a client certificate, streamed transfer, ten-minute send
                // and receive timeouts, and message size and reader quotas at Int32.MaxValue.
                var binding = new NetTcpBinding()
                {
                    MaxReceivedMessageSize = 2147483647,
                    Security = new NetTcpSecurity()
                    {
                        Mode = SecurityMode.Transport,
                        Transport = new TcpTransportSecurity()
                        {
                            ClientCredentialType = TcpClientCredentialType.Certificate
                        }
                    },
                    TransferMode = TransferMode.Streamed,
                    ReaderQuotas = new System.Xml.XmlDictionaryReaderQuotas()
                    {
                        MaxArrayLength = Int32.MaxValue,
                        MaxBytesPerRead = Int32.MaxValue,
                        MaxDepth = Int32.MaxValue,
                        MaxNameTableCharCount = Int32.MaxValue,
                        MaxStringContentLength = Int32.MaxValue
                    },
                    SendTimeout = new TimeSpan(0, 10, 0),
                    ReceiveTimeout = new TimeSpan(0, 10, 0)
                };

                factory = new System.ServiceModel.ChannelFactory<IQuarantine>(binding);
                factory.Endpoint.Address = epa;
                // The client certificate is found by subject name in LocalMachine\My. The server
                // certificate is accepted if it is peer-trusted or chain-trusted against
                // local-machine stores.
                factory.Credentials.ClientCertificate.SetCertificate(StoreLocation.LocalMachine, StoreName.My, X509FindType.FindBySubjectName, "LANDETROMailEssentials");
                factory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.PeerOrChainTrust;
                factory.Credentials.ServiceCertificate.Authentication.TrustedStoreLocation = StoreLocation.LocalMachine;
                // Open can throw; IsSavedOnHost's outer catch turns that into false.
                factory.Open();
            }
        }

        /// <summary>
        /// Returns true only when the message reached host quarantine, and false otherwise, in
        /// which case ProcessItem stores it locally. With prePopulatedQuarItem set, filePath and
        /// itemProps are ignored and that item is sent as it is.
        /// </summary>
        public bool IsSavedOnHost(string filePath = null, System.Collections.Hashtable itemProps = null, QuarantineItem prePopulatedQuarItem = null, bool isFromResubmission = false)
        {
            try
            {
                // On a settings change the factory is closed, so EnsureChannelFactoryOpened sees a
                // non-Opened state and rebuilds it. On the first call Previous is null, so this
                // block runs with no factory to close.
                if (CentralizationSettings != PreviousCentralizationSettings)
                {
                    Trace.WriteLine("Quar host changed. Closing connection...", _cat);
                    if (factory != null)
                    {
                        factory.Close();
                    }
                    PreviousCentralizationSettings = CentralizationSettings;
                    Trace.WriteLine("Quar host changed. Closing connection...ok. Re-initializing.", _cat);
                }

                if (CentralizationSettings.QuarantineSettings.Status == CentralizationStatus.Host)
                {
                    EnsureChannelFactoryOpened();

                    // The channel is disposed after each call while the factory is reused.
                    using (var proxy = factory.GetClientChannel(factory.Endpoint.Address, null))
                    {
                        IQuarantine q = proxy.Channel;
                        QuarantineItem qm = new QuarantineItem();

                        if (prePopulatedQuarItem != null)
                        {
                            qm = prePopulatedQuarItem;
                        }

                        try
                        {
                            if (prePopulatedQuarItem == null)
                            {
                                // The whole raw file is copied into a memory buffer sized from the
                                // file length, and that buffer becomes the item Content.
                                using (FileStream fs = File.OpenRead(filePath))
                                {
                                    using (MemoryStream ms = new MemoryStream((int)fs.Length))
                                    {
                                        fs.CopyTo(ms);
                                        ms.Position = 0;

                                        ThreatReport tr = new ThreatReport();
                                        tr.threat.AddthreatRow(Convert.ToInt32(itemProps[MES_ACTIONS_QUARANTINE_PROP_PLUGIN_ID]),
                                            String.Empty, itemProps[ItemSchema.MES_ACTIONS_PROP_MAIL_BLOCK_REPORT].ToString(),
                                            String.Empty, String.Empty, false);

                                        try
                                        {
                                            Trace.WriteLine("Adding item ...", _cat);
                                            {
                                                string sender = null;

                                                #region get sender and recipient info

                                                // Same sender rule as ProcessItem: the last entry
                                                // containing '@' or equal to "<>" wins, and the
                                                // sender stays null when none matches.
                                                if (itemProps[ItemSchema.MES_ACTIONS_PROP_MAIL_SENDER] != null)
                                                {
                                                    Array sendarr = (Array)itemProps[ItemSchema.MES_ACTIONS_PROP_MAIL_SENDER];
                                                    foreach (string str in sendarr)
                                                    {
                                                        debug("Sender Value: " + str);
                                                        if (str.IndexOf('@') > -1)
                                                        {
                                                            sender = str.Trim();
                                                        }
                                                        else if (str.Equals("<>"))
                                                        {
                                                            sender = str.Trim();
                                                        }
                                                    }
                                                }

                                                #endregion
                                                var qea = new QuarantineEmailAddress();
                                                qea.Address = sender;
                                                qea.Type = AddressType.Recipient;
                                                var serverName = Environment.MachineName.ToUpper();

                                                qm.MessageId = itemProps[ItemSchema.MES_ACTIONS_PROP_MAIL_MESSAGE_ID].ToString();
                                                qm.Sender = qea;
                                                qm.Subject = itemProps[ItemSchema.MES_ACTIONS_PROP_MAIL_SUBJECT].ToString();
                                                // Guid.Parse throws when the email id property is
                                                // not a GUID; the catch below then marks failure and
                                                // returns false.
                                                qm.Id = Guid.Parse(itemProps[MES_ACTIONS_QUARANTINE_PROP_EMAIL_ID].ToString());
                                                qm.Direction = SCANDIRECTION.INBOUND;
                                                // DeliveryTime and ScanTime both take the item's
                                                // process time.
                                                qm.DeliveryTime = Convert.ToDateTime(itemProps[MES_ACTIONS_QUARANTINE_PROP_PROCESS_TIME]);
                                                qm.ScanTime = qm.DeliveryTime;
                                                qm.ScanResult = 0;
                                                qm.Size = 0;
                                                qm.SourceClassId = Convert.ToInt32(itemProps[MES_ACTIONS_QUARANTINE_PROP_PLUGIN_ID]);
                                                qm.SourceId = qm.SourceClassId;
                                                qm.Content = ms;
                                                qm.Type = ItemType.Malware;
                                                qm.MultiPartType = 0;
                                                qm.PartCount = 0;
                                                qm.ThreatsPlugin = Convert.ToInt32(itemProps[MES_ACTIONS_QUARANTINE_PROP_PLUGIN_ID]);
                                                qm.ThreatsDetail = itemProps[ItemSchema.MES_ACTIONS_PROP_MAIL_BLOCK_REPORT].ToString();
                                                qm.ServerName = serverName;

                                                // The recipient list may mix numbers with addresses.
                                                // A non-address entry is parsed into type, and a
                                                // failed parse sets it to 0. Addresses that follow
                                                // type 1 become Recipient; all others, including
                                                // those before any number, become Others. Example:
                                                // "1","a@x","2","b@x" gives a@x Recipient and b@x
                                                // Others. Addresses are lower-cased.
                                                Array recipients = (Array)itemProps[ItemSchema.MES_ACTIONS_PROP_MAIL_RECIPIENT_LIST];
                                                int type = 0;
                                                foreach (string str in recipients)
                                                {
                                                    if (str.IndexOf('@') > 0)
                                                    {
                                                        string tmpstring = str.Trim();
                                                        debug("Quar " + tmpstring);
                                                        if (type == 1)
                                                        {
                                                            QuarantineEmailAddress qer = new QuarantineEmailAddress();
                                                            qer.Type = AddressType.Recipient;
                                                            qer.Address = tmpstring.ToLowerInvariant();
                                                            qm.Recipients.Add(qer);
                                                        }
                                                        else
                                                        {
                                                            QuarantineEmailAddress qea1 = new QuarantineEmailAddress();
                                                            qea1.Type = AddressType.Others;
                                                            qea1.Address = tmpstring.ToLowerInvariant();
                                                            qm.Recipients.Add(qea1);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        int.TryParse(str, out type);
                                                    }
                                                }
                                                // The buffer is rewound so the service reads the
                                                // content from its start.
                                                ms.Position = 0;
                                                q.Add(qm);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            // A failure while building or sending a new item marks
                                            // the last submission as failed and returns false at
                                            // once.
                                            isLastHostSubmissionSuccess = false;
                                            Trace.WriteLine(String.Format("Error: {0}", e), _cat);
                                            return false;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //Resubmission
                                q.Add(qm);
                            }
                        }
                        catch (Exception e)
                        {
                            // Other failures in the channel block are logged and rethrown to the
                            // outer catch, which also marks failure and returns false.
                            Trace.WriteLine(String.Format("Error: {0}", e), _cat);
                            throw;
                        }
                    }
                }
                else
                {
                    // Any status other than Host returns false without changing the success flag.
                    return false;
                }
            }
            catch (Exception e)
            {
                isLastHostSubmissionSuccess = false;
                Trace.WriteLine("Error: Failed to save on host - " + e, _cat);
                return false;
            }
            // Reached only on success. If the previous submission failed, a new thread runs
            // CheckForResubmission, unless this call is itself a resubmission.
            if (!isLastHostSubmissionSuccess && !isFromResubmission)
            {
                //Start a thread to check if any quarantined items need to be resubmitted back to host quarantine
                Thread t = new Thread(new ThreadStart(hostResubmission.CheckForResubmission));
                t.Start();
            }
            isLastHostSubmissionSuccess = true;
            return true;
        }

        private DateTime lastModifedCheck = DateTime.MinValue;

        /// <summary>
        /// True when any address the name resolves to is also one of this machine's addresses;
        /// blank input or any resolution error gives false.
        /// </summary>
        public bool IsLocalMachine(string hostNameOrAddress)
        {
            if (string.IsNullOrWhiteSpace(hostNameOrAddress))
                return false;

            try
            {
                IPAddress[] hosts = Dns.GetHostAddresses(hostNameOrAddress);
                IPAddress[] localIPs = Dns.GetHostAddresses(Dns.GetHostName());

                return hosts.Any(hostIP => localIPs.Contains(hostIP));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The helper is activated on first use. It is asked for a last-modified time at most once
        /// a minute, and settings are reloaded when none are cached or that time has changed.
        /// Between checks the cached object is returned.
        /// </summary>
        public CentralizationObj CentralizationSettings
        {
            get
            {
                if (remoteHelper == null)
                {
                    RemotingActivator ra = new RemotingActivator();
                    remoteHelper = (IRemotingHelper)ra.GetObject(typeof(IRemotingHelper));
                }

                // On the first read lastModifedCheck is MinValue, so the check always happens.
                bool checkTime = (DateTime.Now - lastModifedCheck).TotalMinutes >= 1.0;
                DateTime? lastModified = null;

                if (checkTime)
                {
                    // The check time is recorded before the remote call, so a call that throws
                    // still delays the next check by a minute.
                    lastModifedCheck = DateTime.Now;
                    lastModified = remoteHelper.GetCentralizationLastModified();
                }

                // && binds before ||: settings are reloaded when nothing is cached, or when a
                // check ran and the timestamp differs from the stored one.
                if (centralizationSettings == null || checkTime && lastModified != centralizationLastModified)
                {
                    centralizationLastModified = lastModified;
                    centralizationSettings = remoteHelper.GetCentralizationSettings();
                }

                return centralizationSettings;
            }
        }

        private DateTime? centralizationLastModified = null;
        private CentralizationObj centralizationSettings = null;
        /// <summary>
        /// The settings object IsSavedOnHost last connected with; a different object makes it close
        /// the factory.
        /// </summary>
        public CentralizationObj PreviousCentralizationSettings { get; set; }
        public bool Uninit()
        {
            // Dropping the local proxy means a later ProcessItem fetches a new one through
            // GetQuarInstance.
            isStopping = true;
            q = null;
            return true;
        }

        public static IQuar GetQuarInstance()
        {
            // Uses a new activator on each call; ProcessItem caches the result in q.
            RemotingActivator ra = new RemotingActivator();
            return (IQuar)ra.GetObject(typeof(IQuar));
        }

        private static void debug(string msg)
        {
            // Logging helpers write to Trace under the "QuarQA" category; error and warning add a
            // prefix to the message.
            Trace.WriteLine(msg, _cat);
        }

        private static void error(string msg)
        {
            Trace.WriteLine("error:" + msg, _cat);
        }

        private static void warning(string msg)
        {
            Trace.WriteLine("warning:" + msg, _cat);
        }
    }
}

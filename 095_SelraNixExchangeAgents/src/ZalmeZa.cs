using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Net;
using System.Globalization;
using System.IO;
using SelraNix.ExchangeAgents;
using Microsoft.Exchange.Data.Transport.Routing;
using Microsoft.Exchange.Data.Transport.Email;
using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Common;
using GFISCANSLib;
using MEC.ExchangeAgents.Base;
using MailEssentials.Dkim;
using MEC.Configuration.Base;
using MEC.ManagedPropertyBag;
using System.Net.Sockets;
using System.Runtime.Remoting;

namespace SelraNix.ExchangeAgents
{
    public class ZalmeZa : RoutingAgent
    {
        const string CATEGORY = "ZalmeZa";
        private const string GuidProperty = "{9B87EB21-9F4C-49cf-950E-A08E39AF3DE6}";
        private const string AuthenticatedProperty = "{F8BBCD59-0692-4311-ACDB-D7E4A14F4D41}";
       
        [Flags]
        public enum CoreFlags: int
        {
            RemoveFromQueue =   0x00000001,
            ModifyContent =     0x00000002,
            RemovePart =        0x00000004,
            ScanFailed =        0x00000008,
            Quarantine =        0x00000010,
        };

        Settings m_settings;
        ItemSourceContext m_itemsourcecontext2;
        ItemSourceContext m_itemsourcecontext4;
        List<MELocalDomain> m_domains;

        public ZalmeZa( SmtpServer server, ItemSourceContext itemsourcecontext2, ItemSourceContext itemsourcecontext4, Settings settings )
        {
            this.OnRoutedMessage += new RoutedMessageEventHandler(RoutedMessage);
            this.m_itemsourcecontext2 = itemsourcecontext2;
            this.m_itemsourcecontext4 = itemsourcecontext4;
            this.m_settings = settings;
        }



        static MELocalDomain FindMatchingDomain(List<MELocalDomain> domains, string senderDomain)
        {
            if (string.IsNullOrEmpty(senderDomain) || domains == null)
                return null;

            foreach (MELocalDomain d in domains)
            {
                if (d == null)
                    continue;
                if (string.Equals(d.Entry, senderDomain, StringComparison.OrdinalIgnoreCase))
                    return d;
            }
            return null;
        }

        void RoutedMessage(RoutedMessageEventSource source, QueuedMessageEventArgs e)
        {
            string mid = "";

            try
            {
                mid = e.MailItem.Message.MessageId;
                IRemotingHelper remotingHelper = null;

                Trace.WriteLine("Processing message: " + mid, CATEGORY);
                if (true)
                {
                    Trace.WriteLine("InboundDeliveryMethod: " + e.MailItem.InboundDeliveryMethod.ToString(), CATEGORY);
                    Trace.WriteLine("MapiMessageClass: " + e.MailItem.Message.MapiMessageClass, CATEGORY);
                }

                m_domains = m_domains ?? new List<MELocalDomain>();


                var rem = new MEC.RemotingActivator();
                object obj;
                if (rem.TryGetObject(typeof(IRemotingHelper), out obj))
                {
                    remotingHelper = obj as IRemotingHelper;

                    if (remotingHelper != null)
                    {
                        try
                        {
                            var settings = remotingHelper.GetDomainDKIMSettings();
                            if (settings != null)
                                m_domains = settings;
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(string.Format("warning: Failed to read DKIM/local domain settings (continuing): {0}", ex.Message), CATEGORY);

                            if (ex is RemotingException || ex is SocketException)
                                remotingHelper = null;
                        }
                    }
                    else
                    {
                        Trace.WriteLine("warning: IRemotingHelper resolved but could not be cast; DKIM/local domain settings unavailable (continuing).", CATEGORY);
                    }
                }
                else
                {
                    Trace.WriteLine("warning: IRemotingHelper not available; DKIM/local domain settings unavailable (continuing).", CATEGORY);
                }
                ScanStatus bStatus = new ScanStatus();
                RoutedMessageInternal(source, e, out bStatus);
                Trace.WriteLine( string.Format("Scan status : {0}",bStatus ), CATEGORY );


                if( !bStatus.IsRejectedAfterScan)
                {
                    string senderDomain = e.MailItem.FromAddress.DomainPart;
                    Trace.WriteLine(string.Format("sender domain : {0}", senderDomain), CATEGORY);

                    MELocalDomain matchedDomain = string.IsNullOrEmpty(senderDomain) ? null : FindMatchingDomain(m_domains, senderDomain.ToLower());
                    if (matchedDomain != null && matchedDomain.DkimEnabled)
                    {

                        Trace.WriteLine("Domain is enabled for Dkim", CATEGORY);
                        MimeKitDkimSigner signer = new MimeKitDkimSigner();
                        DkimSigningOptions options = DkimSigningOptions.FromMELocalDomain(matchedDomain);
                        using (System.IO.Stream normalized = signer.NormalizeMimeContent(e.MailItem.GetMimeReadStream()))
                        {
                            System.IO.Stream msgstr = e.MailItem.GetMimeWriteStream();
                            normalized.Position = 0;

                            byte[] displayTxtBuffer = new byte[8192];
                            int dBytesRead;
                            while ((dBytesRead = normalized.Read(displayTxtBuffer, 0, displayTxtBuffer.Length)) > 0)
                            {
                                msgstr.Write(displayTxtBuffer, 0, dBytesRead);
                            }

                            msgstr.Flush();
                            msgstr.Close();
                            msgstr = null;
                        }

                        using (System.IO.Stream signed = signer.Sign(e.MailItem.GetMimeReadStream(), options))
                        {
                            System.IO.Stream msgstr01 = e.MailItem.GetMimeWriteStream();
                            Trace.WriteLine("DKIM signed", CATEGORY);
                            signed.Position = 0;

                            byte[] displayTxtBuffer01 = new byte[8192];
                            int dBytesRead01;
                            while ((dBytesRead01 = signed.Read(displayTxtBuffer01, 0, displayTxtBuffer01.Length)) > 0)
                            {
                                msgstr01.Write(displayTxtBuffer01, 0, dBytesRead01);
                            }

                            msgstr01.Flush();
                            msgstr01.Close();
                            msgstr01 = null;
                        }

                        if (e.MailItem.Properties.ContainsKey(GuidProperty))
                        {
                            try
                            {
                                ReportDkimSigned(remotingHelper, (Guid)e.MailItem.Properties[GuidProperty]);
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine("warning: Failed to report the DKIM signed status to the Dashboard: " + ex.Message, CATEGORY);
                            }
                        }
                        

                    }

                }

                if (bStatus.ShouldScan == true && bStatus.ScanSucceeded == true)
                {
                    using (System.IO.Stream mime = e.MailItem.GetMimeReadStream())
                        ArchiveMailAfter(mime, bStatus.SourceId, e);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format( "error: Processing message: {0}. exception details: {1}", mid, ex.ToString()), CATEGORY);
            }
        }

        void RoutedMessageInternal(RoutedMessageEventSource source, QueuedMessageEventArgs e, out ScanStatus scanStatus)
        {
            uint sourceid = 2;
            uint sourceclassid = 10;
            scanStatus = new ScanStatus();
            
            try
            {
                // Always generate GUID as we need guid for add-ons to retrieve the message from database
                Guid guid = Guid.Empty;
                add_guid_property(e.MailItem, ref guid);
                Trace.WriteLine("message uid: " + guid.ToString("B"), CATEGORY);

                if(!m_settings.IsCSIntitialized)
                {
                    Trace.WriteLine("error: CS not running.  Please make sure that 'LANDETRO MailEssentials Managed Attentdant Service' is running.", CATEGORY);
                    return;
                }

                if (SkipMailConnectorWhitelist(e.MailItem))
                {
                    Trace.WriteLine("Connector white listed, skipping scanning", CATEGORY);
                    return;
                }

                if (IsJournalingMessage(e.MailItem.Message))
                {
                    Trace.WriteLine("Journing message, skipping scanning", CATEGORY);
                    return;
                }

                bool bIsTNEF = (e.MailItem.Message.TnefPart != null) ? true : false;
                Trace.WriteLine(string.Format("bIsTNEF={0} MapiMessageClass={1} DisableOLMeetingDisclaimer={2}", bIsTNEF, e.MailItem.Message.MapiMessageClass, m_settings.DisableOLMeetingDisclaimer), CATEGORY);

                if (bIsTNEF)
                {
                    if (!m_settings.DisableOLMeetingDisclaimer)
                    {
                        Trace.WriteLine("TNEF, using OUTBOUNDTNF(1)", CATEGORY);
                        sourceid = 4;
                    }
                    else if( !(e.MailItem.Message.MapiMessageClass.StartsWith("IPM.Schedule.Meeting.")) && !(e.MailItem.Message.MapiMessageClass == "IPM.Appointment"))
                    {
                        Trace.WriteLine("TNEF, using OUTBOUNDTNF(2)", CATEGORY);
                        sourceid = 4;
                    }
                    else
                    {
                        Trace.WriteLine("MIME, using OUTBOUND(1)", CATEGORY);
                        sourceid = 2;
                    }
                }
                else
                {
                    Trace.WriteLine("MIME, using OUTBOUND(2)", CATEGORY);
                    sourceid = 2;
                }

                try
                {
                    if (!(IsOutboundMsg(e.MailItem)))
                    {
                        Trace.WriteLine("All recipients in local domain, skipping...", CATEGORY);
                        return;
                    }
                }
                catch(Exception ex)
                {
                    Trace.WriteLine("error: checking for local domains. Please make sure that 'LANDETRO MailEssentials Managed Attentdant Service' is running.", CATEGORY);
                    Trace.WriteLine("exception details: " + ex.ToString(), CATEGORY);
                    return;
                }

                using (System.IO.Stream mime = e.MailItem.GetMimeReadStream())
                    ArchiveMailBefore(mime, sourceid, e);
                scanStatus.ShouldScan = true;
                scanStatus.SourceId = sourceid;

                ExMessageStream ms = new ExMessageStream(e.MailItem, null);
                bool bSMTPSubmission = IsSMTPSumissionMessage(e.MailItem.Message);
                Trace.WriteLine("Message stream created.", CATEGORY);

                IPropertyBag propbag = NativeMethods.CreatePropertyHolder();
                Trace.WriteLine("Property bag created", CATEGORY);

                object o;

                //Required if Agent is the Source for the Email Item.
                o = sourceclassid;
                propbag.Write("http://schemas.landetro.com/selranix/item/sourceclassid", ref o);//sourceclassid

                //Indicates whether the email item is produced by spliting attachments
                //in single email by "new mail splitter"; =1 if it is not splitted
                uint multiparttype = 1;
                o = multiparttype;
                propbag.Write("http://schemas.landetro.com/selranix/item/multiparttype", ref o);//multiparttype
                o = sourceid;
                propbag.Write("http://schemas.landetro.com/selranix/item/sourceid", ref o);//sourceid
                o = e.MailItem.Message.MessageId;
                propbag.Write("http://schemas.landetro.com/selranix/item/messageid", ref o);
                DateTime dtLocal = e.MailItem.DateTimeReceived.ToLocalTime();
                String dtLocalToString = Convert.ToString(dtLocal, CultureInfo.InvariantCulture.DateTimeFormat);
                o = Convert.ToDateTime(dtLocalToString, CultureInfo.InvariantCulture.DateTimeFormat);

                propbag.Write("http://schemas.landetro.com/selranix/item/deliverytime", ref o);
                Trace.WriteLine("Arrival Time: " + dtLocalToString, CATEGORY);
                o = e.MailItem.FromAddress.ToString();
                propbag.Write("http://schemas.landetro.com/selranix/item/senderemailaddress", ref o);
                o = "SMTP";
                propbag.Write("http://schemas.landetro.com/selranix/item/senderaddrtype", ref o);

                o = guid.ToString("B");
                propbag.Write("http://schemas.landetro.com/mailessentials/mta/msgprops/UniqueEmailID", ref o);
    
                GetRecipients(propbag, e.MailItem);

                if (e.MailItem.Properties.ContainsKey(AuthenticatedProperty))
                {
                    o = e.MailItem.Properties[AuthenticatedProperty];
                    propbag.Write("http://schemas.landetro.com/mailessentials/item/connectionauthenticated", ref o);
                    Trace.WriteLine(string.Format("SMTP authenticated [{0}]", (bool)o), CATEGORY);
                }

                MemoryStream ms_psb = new MemoryStream();
                System.Runtime.InteropServices.ComTypes.IStream psb = new ManagedIStream(ms_psb);
                IPersistStream per = (IPersistStream)propbag;
                per.Save(psb, true);
                
                
                Trace.WriteLine("Property bag persisted to IStream", CATEGORY);

                uint iResult = 0;
                uint result;
                
                System.Diagnostics.Trace.WriteLine("calling scan engine", CATEGORY);
                try { System.Diagnostics.Trace.Flush(); } catch { }
                var swScanCall = System.Diagnostics.Stopwatch.StartNew();
                try
                {
                    if (sourceid == 2)
                        result = m_itemsourcecontext2.processItem(psb, ms, out iResult);
                    else if (sourceid == 4)
                        result = m_itemsourcecontext4.processItem(psb, ms, out iResult);
                    else
                    {
                        Trace.WriteLine("error: invalid sourceid " + sourceid, CATEGORY);
                        ms_psb.Position = 0;
                        ArchiveMailFailed(e.MailItem, e.MailItem.MimeStreamLength, ms_psb, 1, e);
                        return;
                    }
                }
                catch (COMException comex)
                {
                    Trace.WriteLine("error: scan engine COM Exception " + comex.Message, CATEGORY);
                    result = (uint)comex.ErrorCode;
                }
                System.Diagnostics.Trace.WriteLine(string.Format("scan engine call elapsed={0}ms hr=0x{1} resultRaw={2}", swScanCall.ElapsedMilliseconds, result.ToString("X8"), iResult), CATEGORY);
                try { System.Diagnostics.Trace.Flush(); } catch { }

                if (ItemSourceContext.FAILED(result))
                {
                    Trace.WriteLine("error: Failed to scan mail: " + result.ToString("X"), CATEGORY);
                    ms_psb.Position = 0;
                    ArchiveMailFailed(e.MailItem, e.MailItem.MimeStreamLength, ms_psb, sourceid, e);
                }
                else
                {
                    Trace.WriteLine("scan engine called (" + iResult + ")", CATEGORY);
                    scanStatus.ScanSucceeded = true;

                    if ((iResult & (uint)CoreFlags.ModifyContent) == (uint)CoreFlags.ModifyContent)
                    {
                        Trace.WriteLine("CF_MODIFY_CONTENT", CATEGORY);
                        ms.Commit(0);
                    }

                    if ((iResult & (uint)CoreFlags.RemoveFromQueue) == (uint)CoreFlags.RemoveFromQueue)
                    {
                        Trace.WriteLine("CF_REMOVE_FROM_QUEUE", CATEGORY);
                        source.Delete();
                        scanStatus.IsRejectedAfterScan = true;
                    }
                    else if ((iResult & (uint)CoreFlags.Quarantine) == (uint)CoreFlags.Quarantine)
                    {
                        Trace.WriteLine("CF_QUARANTINE", CATEGORY);
                        source.Delete();
                        scanStatus.IsRejectedAfterScan = true;
                    }
                }
            }
            catch (COMException comEx)
            {
                Trace.WriteLine("error: COMException: " + comEx.ToString(), CATEGORY);
                try
                {
                    ArchiveMailFailed(e.MailItem, e.MailItem.MimeStreamLength, null, sourceid, e);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("error: Failed to archive failed mail: " + ex.ToString(), CATEGORY);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("error: Exception" + ex.ToString(), CATEGORY);
                try
                {
                    ArchiveMailFailed(e.MailItem, e.MailItem.MimeStreamLength, null, sourceid, e);
                }
                catch (Exception ex_)
                {
                    Trace.WriteLine("error: Failed to archive failed mail: " + ex_.ToString(), CATEGORY);
                }
            }
        }

        /*
         * Retrieves the recipient information form mail item
         * and stores the information in the property bag.  
         */
        static void GetRecipients(IPropertyBag propbag, MailItem mailitem)
        {
            int recipCnt = 0;
            recipCnt = mailitem.Recipients.Count;
            Trace.WriteLine("recipient cnt: " + recipCnt, CATEGORY);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < recipCnt; i++)
            {
                StringBuilder sb1 = new StringBuilder();

                {
                    sb1.Append("[");
                    sb1.Append("SMTP");

                    sb1.Append(":");
                    sb1.Append(mailitem.Recipients[i].Address.ToString());
                    sb1.Append("]");
                    sb1.Append(";");
                    sb.Append(sb1.ToString());
                }
            }
            Trace.WriteLine("recipients: " + sb.ToString(), CATEGORY);
            object o = sb.ToString();
            propbag.Write("http://schemas.landetro.com/selranix/item/addrto", ref o);
        }

        void ArchiveMailFailed(MailItem mailitem, long StreamLength, Stream pPropertyBag, uint source, QueuedMessageEventArgs e)
        {
            if (!Directory.Exists(m_settings.FailedMailPath))
            {
                try
                {
                    Directory.CreateDirectory(m_settings.FailedMailPath);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("error: Exception: " + ex.Message, CATEGORY);
                }
            }

            RenameMessageIDHeader(mailitem);
            using (System.IO.Stream mime = mailitem.GetMimeReadStream())
                ArchiveMail(m_settings.FailedMailPath, mime, StreamLength, pPropertyBag, "src" + source + "_failed", e);
        }

        void ArchiveMailBefore(Stream pMailMsg, uint source, QueuedMessageEventArgs e)
        {
            if (this.SinkMailArchive())
            {
                String path = GetArchivePath(source);
                if (!Directory.Exists(path))
                {
                    try
                    {
                        Directory.CreateDirectory(path);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("error: Exception: " + ex.Message, CATEGORY);
                    }
                }
                path += "\\" + "src" + source + "_before" + Guid.NewGuid().ToString() + ".txt";
                SaveStreamToDisk(pMailMsg, 0, path, e, true);
            }
        }

        void ArchiveMailAfter(Stream pMailMsg, uint source, QueuedMessageEventArgs e)
        {
            if (this.SinkMailArchive())
            {
                String path = GetArchivePath(source);
                if (!Directory.Exists(path))
                {
                    try
                    {
                        Directory.CreateDirectory(path);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("error: Exception: " + ex.Message, CATEGORY);
                    }
                }
                path += "\\" + "src" + source + "_after" + Guid.NewGuid().ToString() + ".txt";
                SaveStreamToDisk(pMailMsg, 0, path, e, true);
            }
        }

        static void ArchiveMail(string szFolder, Stream pMailMsg, long StreamLength, Stream pPropertybag, string szPrefix, QueuedMessageEventArgs e)
        {
            try
            {
                string strPath = szFolder + "\\" + szPrefix + Guid.NewGuid().ToString();
                string strMailPath = strPath + ".txt";
                string strPropertyPath = strPath + ".PROP";

                SaveStreamToDisk(pMailMsg, StreamLength, strMailPath, e, true);
                SaveStreamToDisk(pPropertybag, 0, strPropertyPath, e,false);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("error: ArchiveMail Exception: " + ex.Message, CATEGORY);
            }
        }

        string GetArchivePath(uint source)
        {
            string root = m_settings.SourceArchivesPath;
            if (!Directory.Exists(root))
            {
                try
                {
                    Directory.CreateDirectory(root); ;
                }
                catch (UnauthorizedAccessException utEx)
                {
                    Trace.WriteLine("error: UnauthorizedAccessException: " + utEx.Message, CATEGORY);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("error: Exception: " + ex.Message, CATEGORY);
                    throw;
                }
            }

            root += "\\src_" + source;
            if (!Directory.Exists(root))
            {
                try
                {
                    Directory.CreateDirectory(root); ;
                }
                catch (UnauthorizedAccessException utEx)
                {
                    Trace.WriteLine("error: UnauthorizedAccessException: " + utEx.Message, CATEGORY);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("error: Exception: " + ex.Message, CATEGORY);
                    throw;
                }
            }
            return root;
        }

        static void SaveStreamToDisk(Stream stm, long StreamLength, string szFileName, QueuedMessageEventArgs e, bool write_xsendrec)
        {
            try
            {
                if (stm != null)
                {
                    
                    using (FileStream fsr = new FileStream(szFileName, FileMode.Create, FileAccess.Write))
                    {
                    if (write_xsendrec)
                    {
                        StreamWriter sw = new StreamWriter(fsr);
                        sw.Write("X-Sender: " + e.MailItem.FromAddress.ToString() + "\r\n");
                        sw.Flush();
                        foreach (EnvelopeRecipient rec in e.MailItem.Recipients)
                        {
                            sw.Write("X-Receiver: " + rec.Address.ToString() + "\r\n");
                            sw.Flush();
                        }
                        sw.Write("x-endofinjectedxheaders: " + StreamLength.ToString() + "\r\n");
                        sw.Flush();
                    }

                    byte[] buffer = new byte[4096];
                    int bytesRead;
                    while ((bytesRead = stm.Read(buffer, 0, 4096)) > 0)
                    {
                        fsr.Write(buffer, 0, bytesRead);
                    }
                    fsr.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("error Exception: " + ex.ToString(), CATEGORY);
            }
        }

        bool SinkMailArchive()
        {
            return m_settings.SourceArchives;
        }

        static bool IsJournalingMessage(EmailMessage message)
        {
            foreach (Header header in message.RootPart.Headers)
            {
                if (header.Name.Equals("X-MS-Exchange-Organization-Journal-Report", StringComparison.OrdinalIgnoreCase)
                    || header.Name.Equals("X-MS-Journal-Report", StringComparison.OrdinalIgnoreCase)) //Policy journal report
                {
                    bool bIsExchangeJournalReport = (header.Name.Equals("X-MS-Exchange-Organization-Journal-Report", StringComparison.OrdinalIgnoreCase)) ? true : false;
                    bool bIsPolicyJournalReport = (header.Name.Equals("X-MS-Journal-Report", StringComparison.OrdinalIgnoreCase)) ? true : false;
                    
                    Trace.WriteLine("bIsExchangeJournalReport: " + bIsExchangeJournalReport.ToString(), CATEGORY);
                    Trace.WriteLine("bIsPolicyReport: " + bIsPolicyJournalReport.ToString(), CATEGORY);
                    if( message.Attachments.Count > 0)
                        Trace.WriteLine("Attachment Content type: " + message.Attachments[0].ContentType, CATEGORY);
                    else
                        Trace.WriteLine("no attachments", CATEGORY);

                    
                    if (message.Attachments.Count == 1)
                    {
                        
                        if (bIsExchangeJournalReport)
                        {

                            if (!(message.Attachments[0].ContentType.Equals("message/rfc822", StringComparison.OrdinalIgnoreCase)))     //Exchange journal report and MSG message type is not .rfc822
                                return false;
                        }
                        else if (bIsPolicyJournalReport)
                        {
                            //if 'Un-identified' (external) user, then X-MS-Journal-Report message has an 'message/rfc822' attatchment
                            //else 'Identified' (internal) user, it has an 'application/octet-stream' attachment with filename *.MSG
                            if (!(message.Attachments[0].ContentType.Equals("message/rfc822", StringComparison.OrdinalIgnoreCase)
                                || message.Attachments[0].ContentType.Equals("application/octet-stream", StringComparison.OrdinalIgnoreCase)  ))
                                return false;
                        }

                        if (message.Attachments[0].ContentType.Equals("application/octet-stream", StringComparison.OrdinalIgnoreCase) )
                        {
                            if (message.Attachments[0].FileName != null && message.Attachments[0].FileName.EndsWith(".MSG", StringComparison.OrdinalIgnoreCase) )
                            {
                                Trace.WriteLine("MSG Journaling message", CATEGORY);
                                return true;
                            }
                            else
                            {
                                Trace.WriteLine("Attachment not .MSG", CATEGORY);
                                return false;
                            }
                        }
                        
                        Trace.WriteLine("Journaling message", CATEGORY);
                        return true;
                    }
                    else
                        return false;
                    
                }

            }

            return false;
        }

        bool SkipMailConnectorWhitelist(MailItem mailitem)
        {
            if (m_settings.ConnectorWhitelist.Count == 0)
                return false;

            if (mailitem.Properties.Keys.Contains("LANDETROLocalEndPoint"))
            {
                IPEndPoint localEndPoint = (IPEndPoint)mailitem.Properties["LANDETROLocalEndPoint"];
                foreach (Object val in m_settings.ConnectorWhitelist)
                {
                    IPEndPoint whiteEndPoint = (IPEndPoint)val;
                    if (localEndPoint.Equals(whiteEndPoint))
                    {
                        Trace.WriteLine("whitelist match: " + whiteEndPoint.ToString(), CATEGORY);
                        return true;
                    }
                    else if (whiteEndPoint.Address.Equals(IPAddress.Any) && (localEndPoint.Port == whiteEndPoint.Port))
                    {
                        Trace.WriteLine("whitelist match: " + whiteEndPoint.ToString(), CATEGORY);
                        return true;
                    }
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        /*
         * Checks whether the mail carries the SMTP submission marker header
         */
        static bool IsSMTPSumissionMessage(EmailMessage message)
        {
            foreach (Header header in message.RootPart.Headers)
            {
                if (header.Name.Equals("X-LANDETRO-SMTP-Submission", StringComparison.OrdinalIgnoreCase))
                {
                    if (header.Value == "1")
                        return true;
                    else
                        return false;
                }
            }
            return false;
        }

        void RenameMessageIDHeader(MailItem mailitem)
        {
            foreach (Header header in mailitem.Message.RootPart.Headers)
            {
                if (header.Name.Equals("Message-ID", StringComparison.OrdinalIgnoreCase))
                {
                    string oldValue = header.Value;

                    Header newHeader = Microsoft.Exchange.Data.Mime.Header.Create("X-OldMsgId");
                    newHeader.Value = oldValue;
                    mailitem.Message.RootPart.Headers.ReplaceChild(newHeader, header);
                }
            }
        }

        bool IsOutboundMsg(MailItem mailitem)
        {
            int recipCnt = 0;
            int domCnt = 0;
            bool bIsInLocalDomain = false;

            recipCnt = mailitem.Recipients.Count;
            domCnt = m_domains.Count;

            for (int i = 0; i < recipCnt; i++)
            {
                bIsInLocalDomain = false;

                for (int j = 0; j < domCnt; j++)
                {
                    if (IsInLocalDomain(mailitem.Recipients[i].Address.ToString(),
                        m_domains[j].Entry))
                    {
                        bIsInLocalDomain = true;
                        break;
                    }
                }

                if (!bIsInLocalDomain)
                {
                    return true;		//At least one recipient is not in a local domain
                }
            }

            return false;
        }

        bool IsInLocalDomain(string rec, string strLocalDomain)
        {
            Trace.WriteLine("IsInLocalDomain(" + rec + "," + strLocalDomain + ")", CATEGORY);
            Regex r = new Regex("[^@]+@" + Regex.Escape(strLocalDomain ?? string.Empty) + "$", RegexOptions.IgnoreCase);
            Match mc = r.Match(rec);
            if (mc.Success)
            {
                Trace.WriteLine("match", CATEGORY);
                return true;
            }

            Trace.WriteLine("no match", CATEGORY);
            return false;
        }

        // If message doesn't have GUID generated, generate a new GUID
        void add_guid_property(MailItem mailitem, ref Guid guid)
        {
            try
            {
                if (mailitem.Properties.Keys.Contains(GuidProperty))
                {
                    guid = (Guid)mailitem.Properties[GuidProperty];
                }
                else
                {
                    guid = System.Guid.NewGuid();
                    mailitem.Properties[GuidProperty] = guid;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("error: add_guid_property: " + ex.Message, CATEGORY);
            }
        }
        private static void ReportDkimSigned(IRemotingHelper remotingHelper, Guid messageGuid)
        {
            string guidStr = messageGuid.ToString("B");

            if (remotingHelper == null)
            {
                Trace.WriteLine("warning: IRemotingHelper not available; DKIM signed status not reported for GUID=" + guidStr, CATEGORY);
                return;
            }

            remotingHelper.MarkLogItemDkimSigned(guidStr);
            Trace.WriteLine("DKIM signed status reported for GUID=" + guidStr, CATEGORY);
        }
            
    }//ZalmeZa
}

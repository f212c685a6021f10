/*
 * Routes each message submitted to the transport queue through an external scanning engine and
 * applies the engine's verdict to the message. The handler first looks for reasons to skip a
 * message: it was junk-flagged on file delivery, the scan service is not ready, it arrived on a
 * whitelisted connector, it is a journal report, or it carries a verified skip ticket. TNEF
 * messages on a hub server pass through the mail-route engine first. Otherwise it builds a COM
 * property bag describing the message, persists it to an in-memory IStream, and passes that with a
 * live message stream to the scan engine. The returned flags drive content commit, recipient
 * removal, SCL header stamping and deletion from the queue. When archiving is enabled, copies are
 * written to disk before and after scanning, and on any failure to a separate failed-mail folder.
 */
namespace SelraNix.ExchangeAgents
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;

	using Microsoft.Exchange.Data.Transport;
	using Microsoft.Exchange.Data.Transport.Email;
	using Microsoft.Exchange.Data.Transport.Smtp;
	using Microsoft.Exchange.Data.Transport.Routing;
	using Microsoft.Exchange.Data.Mime;
	
	using GFISCANSLib;
	using MEC.ExchangeAgents.Base;
	
	using MEC.TicketManager.Base;
	

	/// <summary>
	/// LANDETRO As RT submitted messages agent
	/// </summary>
	public class FenroTia : RoutingAgent
	{
        /// <summary>
        /// Each member is a single bit, so one result from the engine can request several actions
        /// at once; for example 0x22 means ModifyContent plus Scl, and the handler tests each bit
        /// with a bitwise AND.
        /// </summary>
        [Flags]
        public enum CoreFlags : uint
        {
            RemoveFromQueue = 0x00000001, //!< Remove the message from the queue.
            ModifyContent = 0x00000002, //!< The modified content has to be committed to the message.
            RemovePart = 0x00000004,
            ScanFailed = 0x00000008,
            Quarantine = 0x00000010, //!< Quarantine the message.
            Scl = 0x00000020, //!< SCL to be stamped on the message.
            RecipientsAltered = 0x000000200, //!< The recipient list was altered; rejected recipients are removed from delivery.
        }
		
		/// <summary>
		/// Passed as the category on every trace line in this class, so the agent's output can be
		/// told apart from other trace sources.
		/// </summary>
		private const string CATEGORY = "FenroTia";
	
		// Instance of settings.
		private Settings m_settings;

		/// <summary>
		/// Scan engine entry point; its processItem takes the persisted property bag and the
		/// message stream and returns an HRESULT plus action flags.
		/// </summary>
		private ItemSourceContext m_itemsourcecontext = null;
		
		/// <summary>
		/// Entry point for the mail-route engine, used only on the TNEF hub-transport path in
		/// ProcessMailRouteMessage.
		/// </summary>
		private MailRouteItemSourceContext m_mailrouteitemsourcecontext = null;
	
        /// <summary>
        /// Keys into MailItem.Properties. The message-id key is filled by add_guid_property the
        /// first time a message is seen and reused afterwards. The other two are read only when
        /// present, and their values are cast to bool.
        /// </summary>
        const string GuidProperty = "{9B87EB21-9F4C-49cf-950E-A08E39AF3DE6}";
        const string WhitelistProperty = "{1120333B-50E1-4da2-AC41-E9A968430F54}";
        const string AuthenticatedProperty = "{F8BBCD59-0692-4311-ACDB-D7E4A14F4D41}";

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="server">Instance of the SMTP server</param>
        public FenroTia(SmtpServer server, ItemSourceContext itemsourcecontext, MailRouteItemSourceContext mailrouteitemsourcecontext, Settings settings)
        {
            // Register Handlers
            OnSubmittedMessage += new SubmittedMessageEventHandler(SubmittedMessage);
			// The handler reads all three fields on every message, so the caller must supply them
			// before any message event is raised.
			m_itemsourcecontext = itemsourcecontext;
			m_mailrouteitemsourcecontext = mailrouteitemsourcecontext;
			m_settings = settings;
        }
	
		/// <summary>
		/// Method called for verification when a mail message has been submitted to the local queue.  
		/// We are guaranteed to have at least one recipient in this message.
		/// </summary>
		/// <param name="source">Instance of the queued message event source</param>
		/// <param name="e">Instance of the queued message event arguments</param>
        private void SubmittedMessage(SubmittedMessageEventSource source, QueuedMessageEventArgs e)
        {
			// Both values go into the property bag unchanged, under the multiparttype and
			// sourceclassid keys respectively.
			uint m_PerformScan = 1;		// use synchronous scan
            uint iDataSource = 10;
	
			// Any exception thrown from here on is caught at the end of the method, and the
			// message is archived to the failed folder. The handler never calls Delete on that
			// path, so the message is left in the queue.
			try
			{
                Trace.WriteLine("Processing message: " + e.MailItem.Message.MessageId, CATEGORY);

                // if the message has been marked with SCL to end-user junk box then skip it
                if (e.MailItem.InboundDeliveryMethod == DeliveryMethod.File && CheckSCL(e) == true)
                {
                    // Reached only for file-delivered messages whose junk-move header equals "1".
                    // CheckSCL has already stamped SCL 9 on them, so they are not scanned.
                    Trace.WriteLine("skip SCL message", CATEGORY);
					return;
                }

                Trace.WriteLine("TNEF message: " + (e.MailItem.Message.TnefPart != null ? "yes" : "no"), CATEGORY);

                // If the message already carries the id property, that value is reused, so
                // repeated events for one message report the same id. If the property can't be
                // read or written, the id stays Guid.Empty.
                Guid guid = Guid.Empty;
                add_guid_property(e.MailItem, ref guid);
                Trace.WriteLine("message uid: " + guid.ToString("B"), CATEGORY);		

				// Without an initialized scan service, the message is archived once and then
				// released unscanned, with no changes made to it.
				if (!m_settings.IsCSIntitialized)
				{
					// GetMimeReadStream returns a fresh stream, positioned at the start. The using
					// block disposes it as soon as the archive copy has been written.
					using (System.IO.Stream mime = e.MailItem.GetMimeReadStream())
						ArchiveMailBefore(mime, 1, e);
					Trace.WriteLine(@"error: CS not running. Please make sure that 'LANDETRO MailEssentials Managed Attentdant Service' is running.", CATEGORY);
					return;
				}
             
                Trace.WriteLine("InboundDeliveryMethod: " + e.MailItem.InboundDeliveryMethod, CATEGORY);

                // Skip white listed connector
                if ( SkipMailConnectorWhitelist(e.MailItem) == true )
                {
                    // A whitelisted connector gets a "before" archive copy only, with no scan and
                    // no "after" copy.
                    Trace.WriteLine("Connector white listed, skipping scanning", CATEGORY);
                    using (System.IO.Stream mime = e.MailItem.GetMimeReadStream())
                        ArchiveMailBefore(mime, 1, e);
                    return;
                }
                    
                // Skip Journaling messages
                if ( IsJournalingMessage(e.MailItem.Message) == true )
                {
                    // Journal reports are archived but never scanned, so their wrapped content is
                    // not altered or deleted.
                    Trace.WriteLine("Journing message, skipping scanning", CATEGORY);
                    using (System.IO.Stream mime = e.MailItem.GetMimeReadStream())
                        ArchiveMailBefore(mime, 1, e);
                    return;
                }

                // MAILROUTE
                if (e.MailItem.Message.TnefPart != null && m_settings.IsHubTransportServer == true)
                {
                    // The mail-route step brackets its work with before and after archive copies.
                    // If it does not delete the message, control falls through to the normal scan
                    // below, which writes a second "before" copy.
                    Trace.WriteLine("Using MailRoute", CATEGORY);
                    using (System.IO.Stream mime = e.MailItem.GetMimeReadStream())
                        ArchiveMailBefore(mime, 1, e);
                    bool bDeleteFromSource;
                    ProcessMailRouteMessage(source, e, out bDeleteFromSource);
                    using (System.IO.Stream mime = e.MailItem.GetMimeReadStream())
                        ArchiveMailAfter(mime, 1, e);

                    if (bDeleteFromSource == true)
                    {
                        Trace.WriteLine("Deleting message from source ...", CATEGORY);
                        // Removes the message from this queue. Returning here skips the normal
                        // scan entirely.
                        source.Delete();
                        return;
                    }
                }

                // This copy is written even when the skip-ticket check below stops scanning.
                using (System.IO.Stream mime = e.MailItem.GetMimeReadStream())
                    ArchiveMailBefore(mime, 1, e);

                // If message has a rule action ticket of skip scanning for spam rules then skip spam scanning
                if (SkipMailSpam(e.MailItem.Message) == true)
                {
                    // SkipMailSpam throws if the ticket manager can't be reached; that exception
                    // lands in the outer catch, and the message is archived as failed.
                    Trace.WriteLine("skipping mail scanning", CATEGORY);
                    return;
                }
				
				
				// Wraps the mail item as a stream for the engine; the engine's edits reach the
				// message only when Commit is called on this object below.
				ExMessageStream m_pContent = new ExMessageStream(e.MailItem, null);
                IsSMTPSumissionMessage(e.MailItem.Message);
				Trace.WriteLine("Message stream created.", CATEGORY);

                // Every value below is boxed into the shared object o and passed by ref, because
                // the bag's Write method takes a ref object.
                IPropertyBag m_pPropertyBag = NativeMethods.CreatePropertyHolder();
				Trace.WriteLine("Property bag created", CATEGORY);
		
                object o = iDataSource;
                m_pPropertyBag.Write("http://schemas.landetro.com/selranix/item/sourceclassid", ref o);
			
				o = m_PerformScan;
				m_pPropertyBag.Write("http://schemas.landetro.com/selranix/item/multiparttype", ref o);
				
				o = 1u;		// Instance ID
				m_pPropertyBag.Write("http://schemas.landetro.com/selranix/item/sourceid", ref o);
				
                o = e.MailItem.Message.MessageId;
				m_pPropertyBag.Write("http://schemas.landetro.com/selranix/item/messageid", ref o);
							
                // Round-tripping through the invariant "G" format keeps whole seconds only; an
                // arrival at 10:15:30.750 local time is stored as 10:15:30.
                DateTime arrivalTime = e.MailItem.DateTimeReceived.ToLocalTime();
                string szDateTime = Convert.ToString(arrivalTime, CultureInfo.InvariantCulture.DateTimeFormat);
                o = Convert.ToDateTime(szDateTime, CultureInfo.InvariantCulture.DateTimeFormat);
				m_pPropertyBag.Write("http://schemas.landetro.com/selranix/item/deliverytime", ref o);
				Trace.WriteLine("Arrival Time: " + szDateTime, CATEGORY);
				
                // The ALK value is optional; the key is written only when the mail item has a
                // string property under that name.
                string strALK = GetALK(e.MailItem);
                if (strALK != null)
                {
                    o = strALK;
                    m_pPropertyBag.Write("http://schemas.landetro.com/mailessentials/mta/msgprops/alk", ref o);
                }

                o = e.MailItem.FromAddress.ToString();
				m_pPropertyBag.Write("http://schemas.landetro.com/selranix/item/senderemailaddress", ref o);
				// Only Mailbox delivery is reported as "EX"; SMTP and every other delivery method
				// are reported as "SMTP".
				switch (e.MailItem.InboundDeliveryMethod)
				{
                    case DeliveryMethod.Mailbox:
                        o = "EX";
                        break;
                    case DeliveryMethod.Smtp:
                        o = "SMTP";
                        break;
                    default:
                        o = "SMTP";
                        break;
				}
				m_pPropertyBag.Write("http://schemas.landetro.com/selranix/item/senderaddrtype", ref o);
			
				// Set recipients
				GetRecipients(m_pPropertyBag, e.MailItem);

                // Set HELO and remote IP
                string strHeloDomain = "";
                string strRemoteIP = "";

                // Both values are written only if both headers were found and are non-empty. With
                // a HELO domain but no remote IP, neither is written, and the warning appears only
                // for SMTP-delivered mail.
                GetSMTPSessionHeaders(e.MailItem.Message, ref strHeloDomain, ref strRemoteIP);
                if (strHeloDomain.Length > 0 && strRemoteIP.Length > 0)
            	{
                    o = strHeloDomain;
				    m_pPropertyBag.Write("http://schemas.landetro.com/mailessentials/mta/msgprops/helo_domain", ref o);

                    o = strRemoteIP;
				    m_pPropertyBag.Write("http://schemas.landetro.com/mailessentials/mta/msgprops/connect_srv_ip", ref o);
                }
                else if (e.MailItem.InboundDeliveryMethod == DeliveryMethod.Smtp)
                {
                    // we don't have this info
                    Trace.WriteLine("warning: helo domain or remote IP address not found", CATEGORY);
                }

                // The same brace-formatted id as in the trace above, so log lines and the engine's
                // records can be correlated.
                o = guid.ToString("B");
                m_pPropertyBag.Write("http://schemas.landetro.com/mailessentials/mta/msgprops/UniqueEmailID", ref o);

                // The trace casts the value to bool, so a non-bool value throws an
                // InvalidCastException; the outer catch then archives the message as failed.
                if (e.MailItem.Properties.ContainsKey(WhitelistProperty) == true)
                {
                    o = e.MailItem.Properties[WhitelistProperty];
                    Trace.WriteLine("whitelist flag: " + (bool)o, CATEGORY);
				    m_pPropertyBag.Write("http://schemas.landetro.com/mailessentials/ase/msgprops/whitelisted", ref o);
                }

                if (e.MailItem.Properties.ContainsKey(AuthenticatedProperty) == true)
                {
                    o = e.MailItem.Properties[AuthenticatedProperty];
                    m_pPropertyBag.Write("http://schemas.landetro.com/mailessentials/item/connectionauthenticated", ref o);
                    Trace.WriteLine(string.Format("SMTP authenticated [{0}]", (bool)o), CATEGORY);
                }

               // The bag is persisted into a memory stream wrapped as a COM IStream. Save leaves
               // the position at the end, which is why each later reload first seeks back to 0.
               System.IO.MemoryStream stm = new System.IO.MemoryStream();
			   System.Runtime.InteropServices.ComTypes.IStream pStm = new ManagedIStream(stm);

                GFISCANSLib.IPropertyBag bag = m_pPropertyBag;
				IPersistStream persistStm = (IPersistStream) bag;
				persistStm.Save(pStm, true);
				Trace.WriteLine("Property bag persisted to IStream", CATEGORY);

				// do the processing
	
				uint ProcessFlags = 0;
				Trace.WriteLine("calling scan engine", CATEGORY);
				
                uint hResult;
                try
                {
                    // A COMException is converted into its HRESULT, so a single FAILED test below
                    // covers both a returned error code and a thrown one.
                    hResult = m_itemsourcecontext.processItem(pStm, m_pContent, out ProcessFlags);
                }
                catch(COMException ex)
                {
                    Trace.WriteLine("error: scan engine COM Exception " + ex.Message, CATEGORY);
                    hResult = (uint)ex.ErrorCode;
                }
				
				// stm holds the persisted bag. It is rewound so that the failed archive writes the
				// whole bag into the .PROP file next to the message copy.
				if (ItemSourceContext.FAILED(hResult))
				{
					Trace.WriteLine("error: Failed to scan mail: " + hResult.ToString("X"), CATEGORY);
                    stm.Position = 0;
                    ArchiveMailFailed(e.MailItem, e.MailItem.MimeStreamLength, stm, 1, e);
					return;
				}

                CoreFlags flags = (CoreFlags)ProcessFlags;
				
				Trace.WriteLine("scan engine called (" + flags + ")", CATEGORY);
			
				// Apply results of processing to message
				if ((flags & CoreFlags.ModifyContent) == CoreFlags.ModifyContent )
				{
					Trace.WriteLine("CF_MODIFY_CONTENT", CATEGORY);
					// Commit writes the engine's content edits back into the mail item. It must
					// happen before the "after" archive copy so that copy shows the edits.
					m_pContent.Commit(NativeMethods.STGC.STGC_DEFAULT);
				}
				// The bag is reloaded from pStm, the same stream handed to the engine, so the
				// addrto value read here is the recipient list as the engine left it.
				if ((flags & CoreFlags.RecipientsAltered) == CoreFlags.RecipientsAltered)
				{
					Trace.WriteLine("CF_RECIPIENTS_CHANGED", CATEGORY);

					// reload property bag
					pStm.Seek(0, 0, IntPtr.Zero);
					persistStm.Load(pStm);
				
					object o_addrto;
					m_pPropertyBag.Read("http://schemas.landetro.com/selranix/item/addrto", out o_addrto, null);
					Trace.WriteLine(string.Format("New recipient list [{0}]", o_addrto), CATEGORY);

					// Parse recipient list
					RecipientList recipients = RecipientList.Parse(o_addrto.ToString());

					// For recipients which will be rejected finally, add the removal queue
					List<EnvelopeRecipient> toBeRemoved = new List<EnvelopeRecipient>();
					// Each parsed recipient's Id is the index GetRecipients gave it, which maps it
					// back to e.MailItem.Recipients. Removal waits for the second loop so these
					// indexes stay valid while lookups are still running.
					foreach (Recipient r in recipients)
					{
						EnvelopeRecipient env_rec = e.MailItem.Recipients[r.Id];
						if (r.Response == RecipientResponse.RejectsMessage)
						{
							Trace.WriteLine(string.Format("Avoiding delivery for [{0}]", env_rec.Address.ToString()), CATEGORY);
							toBeRemoved.Add(env_rec);
						}
						else
						{
							Trace.WriteLine(string.Format("Delivery to [{0}]", env_rec.Address.ToString()), CATEGORY);
						}
					}
					
					// Now remove recipients in queue
					if (toBeRemoved.Count > 0) 
					{
						Trace.WriteLine("Removing entries from mail item", CATEGORY);
						foreach (EnvelopeRecipient env_rec in toBeRemoved)
						{
							e.MailItem.Recipients.Remove(env_rec);
						}
					}
				}
				// The bag is reloaded again because the engine writes the stamped SCL into it; the
				// value must come back as a boxed int, or the cast below throws.
				if ((flags & CoreFlags.Scl) == CoreFlags.Scl)
				{
					Trace.WriteLine("CF_STAMPSCL", CATEGORY);					

					// reload property bag

                    IntPtr intPtr = IntPtr.Zero;
                    pStm.Seek(0, 0, intPtr);
					persistStm.Load(pStm);
				
					object o_scl = 0;
					m_pPropertyBag.Read("http://schemas.landetro.com/selranix/item/stampscl", out o_scl, null);
						
					int iSCL = (int)o_scl;
					Trace.WriteLine("SCL: " + iSCL, CATEGORY);
					
					// Any value other than 15 is stamped but never lowers an existing SCL; an
					// existing 5 with iSCL 7 becomes 7, while an existing 8 stays 8. A non-numeric
					// existing value makes Convert.ToInt32 throw into the outer catch.
					if (iSCL != 15)
					{
                        // stamp SCL header
                        Microsoft.Exchange.Data.Mime.Header header = e.MailItem.Message.RootPart.Headers.FindFirst("X-MS-Exchange-Organization-SCL");
                        if (header != null)
                        {
                            if (header.Value != null && header.Value.Length > 0)
                            {
                                int iOrgSCL = Convert.ToInt32(header.Value);
                                Trace.WriteLine("X-MS-Exchange-Organization-SCL value: " + iOrgSCL, CATEGORY);
                                if (iSCL > iOrgSCL)
                                {
                                    Trace.WriteLine("Replacing X-MS-Exchange-Organization-SCL", CATEGORY);
                                    Microsoft.Exchange.Data.Mime.Header newHeader = Microsoft.Exchange.Data.Mime.Header.Create("X-MS-Exchange-Organization-SCL");
                                    newHeader.Value = iSCL.ToString();
                                    e.MailItem.Message.RootPart.Headers.ReplaceChild(newHeader, header);
                                }
                            }
                            else
                            {
                                Trace.WriteLine("X-MS-Exchange-Organization-SCL value not defined", CATEGORY);
                                Microsoft.Exchange.Data.Mime.Header newHeader = Microsoft.Exchange.Data.Mime.Header.Create("X-MS-Exchange-Organization-SCL");
                                newHeader.Value = iSCL.ToString();
                                e.MailItem.Message.RootPart.Headers.ReplaceChild(newHeader, header);
                            }
                        }
                        else
                        {
                            Trace.WriteLine("adding X-MS-Exchange-Organization-SCL header", CATEGORY);
                            header = Microsoft.Exchange.Data.Mime.Header.Create("X-MS-Exchange-Organization-SCL");
                            header.Value = iSCL.ToString();
                            e.MailItem.Message.RootPart.Headers.AppendChild(header);
                        }
					}
					else
                    {
                      // With SCL 15, the header is removed instead of stamped; only the first SCL
                      // header found is removed.
                      Microsoft.Exchange.Data.Mime.Header header = e.MailItem.Message.RootPart.Headers.FindFirst("X-MS-Exchange-Organization-SCL");
                      if (header != null)
                          e.MailItem.Message.RootPart.Headers.RemoveChild(header);
                    }
				}

				// Written after content commit, recipient removal and SCL stamping, so this copy
				// shows what will actually be delivered.
				using (System.IO.Stream mime = e.MailItem.GetMimeReadStream())
					ArchiveMailAfter(mime, 1, e);

				// RemoveFromQueue is tested first, and Quarantine only when it is not set. Both
				// delete the message from this queue; with neither set, it carries on through
				// transport.
				if ((flags & CoreFlags.RemoveFromQueue) == CoreFlags.RemoveFromQueue)
				{
					Trace.WriteLine("CF_REMOVE_FROM_QUEUE", CATEGORY);
					source.Delete();
				}
				else if ((flags & CoreFlags.Quarantine) == CoreFlags.Quarantine)
				{
					Trace.WriteLine("CF_QUARANTINE", CATEGORY);
					source.Delete();
				}
			}
			catch(System.Runtime.InteropServices.COMException base_ex)
			{				
				// No property-bag stream is passed on this path, and SaveStreamToDisk does nothing
				// for a null stream, so only the .txt message copy is written.
				Trace.WriteLine("error: COMException: " + base_ex.ToString(), CATEGORY);
                try
                {
                    ArchiveMailFailed(e.MailItem, e.MailItem.MimeStreamLength, null, 1, e);
                }
                catch (Exception aex)
                {
                    Trace.WriteLine("error: Failed to archive failed mail: " + aex.ToString(), CATEGORY);
                }
			}
			catch(Exception ex)
			{
				Trace.WriteLine("error: Exception" + ex.ToString(), CATEGORY);
                try
                {
                    ArchiveMailFailed(e.MailItem, e.MailItem.MimeStreamLength, null, 1, e);
                }
                catch (Exception aex)
                {
                    Trace.WriteLine("error: Failed to archive failed mail: " + aex.ToString(), CATEGORY);
                }
			}
						
		}

        /// <summary>
        /// Every envelope recipient is sent to the mail-route engine flagged as new. After the
        /// call, the flags are read back from the same recipientList, so the result depends on
        /// processItem updating those entries.
        /// </summary>
        private void ProcessMailRouteMessage(SubmittedMessageEventSource source, QueuedMessageEventArgs e, out bool bDeleteFromSource)
        {
			Trace.WriteLine("FenroTia::ProcessMailRouteMessage()", CATEGORY);
			Trace.WriteLine("sender: " + e.MailItem.FromAddress.ToString(), CATEGORY);

            ArrayList recipientList = new ArrayList();

            foreach (EnvelopeRecipient rec in e.MailItem.Recipients)
            {
                Trace.WriteLine("recipient: " + rec.Address.ToString(), CATEGORY);

                MailRouteItemSourceContext.RECIPIENT recipient = new MailRouteItemSourceContext.RECIPIENT();
                recipient.address = rec.Address.ToString();
                recipient.flag = (uint)MailRouteItemSourceContext.RECIPIENTFLAGS.RECIPIENT_FLAG_NEW;
                recipientList.Add(recipient);
            }

            ExMessageStream m = new ExMessageStream(e.MailItem, null);
            uint processResult;
            m_mailrouteitemsourcecontext.processItem(e.MailItem.FromAddress.ToString(), recipientList, m, out processResult);
            Trace.WriteLine("flags: " + processResult, CATEGORY);
            
            // The list is rebuilt only when the engine asks for stripping without deletion.
            // Recipients without the strip bit are re-added in their original order, created
            // afresh from their address strings.
            if ((processResult & (uint)MailRouteItemSourceContext.ContextFlags.CF_STRIP_MESSAGE) == (uint)MailRouteItemSourceContext.ContextFlags.CF_STRIP_MESSAGE &&
                (processResult & (uint)MailRouteItemSourceContext.ContextFlags.CF_DELETE_MESSAGE) != (uint)MailRouteItemSourceContext.ContextFlags.CF_DELETE_MESSAGE)
            { 
                Trace.WriteLine("Modifiying recipient list ...", CATEGORY);
                e.MailItem.Recipients.Clear();

                for (int i = 0; i < recipientList.Count; i++)
                {
                    Trace.WriteLine("[" + i + "]:" + ((MailRouteItemSourceContext.RECIPIENT)recipientList[i]).flag);
                    if ((((MailRouteItemSourceContext.RECIPIENT)recipientList[i]).flag &
                        (uint)MailRouteItemSourceContext.RECIPIENTFLAGS.RECIPIENT_STRIP) != (uint)MailRouteItemSourceContext.RECIPIENTFLAGS.RECIPIENT_STRIP)
                    {
                        e.MailItem.Recipients.Add(new RoutingAddress(((MailRouteItemSourceContext.RECIPIENT)recipientList[i]).address));
                        
                    }
                }

                // If every recipient was stripped, the message is marked for deletion rather than
                // left with no recipients.
                if (e.MailItem.Recipients.Count == 0)
                {
                    Trace.WriteLine("Zero final recipients ... marking for deletion", CATEGORY);
                    processResult |= (uint)MailRouteItemSourceContext.ContextFlags.CF_DELETE_MESSAGE;
                }
            }

            // The out parameter is set on both branches; the caller deletes the message when it is
            // true.
            if ((processResult & (uint)MailRouteItemSourceContext.ContextFlags.CF_DELETE_MESSAGE) == (uint)MailRouteItemSourceContext.ContextFlags.CF_DELETE_MESSAGE )
            { 
                bDeleteFromSource = true;
                Trace.WriteLine("Message tagged for deletion ", CATEGORY);

            }
           else
            { 
                bDeleteFromSource = false;
            }
        }
		
		/// <summary>
		/// Write recipients as property to property bag provided
		/// </summary>
		/// <param name="propbag">Instance of GFISCANSLib.IPropertyBag</param>
		/// <param name="mailitem">Instance of MailItem</param>
        private void GetRecipients(GFISCANSLib.IPropertyBag propbag, MailItem mailitem)
		{
			// Each envelope recipient becomes an entry in a RecipientList whose Id is its index.
			// The serialized list is written as addrto, which RecipientList.Parse reads back after
			// the engine changes recipients.
			int numRec = mailitem.Recipients.Count;
			Trace.WriteLine("recipient cnt: " + numRec, CATEGORY);

            MEC.RemotingActivator activator = new MEC.RemotingActivator();
            SelraNix.ML.MECS.IConfiguration configuration = (SelraNix.ML.MECS.IConfiguration)activator.GetObject(typeof(SelraNix.ML.MECS.IConfiguration));

            // Used only for recipients whose outbound delivery method is neither Mailbox nor Smtp.
            System.Collections.Generic.IEnumerable<string> domains = m_settings.GetLocalDomains();
            
			RecipientList recipients = new RecipientList();
            
			for (int i = 0; i < numRec; i++)
			{
				EnvelopeRecipient rec = mailitem.Recipients[i];
                Trace.WriteLine(string.Format("[{0}] recipient: {1} [{2}]", i, rec.Address, rec.OutboundDeliveryMethod), CATEGORY);

				Recipient recipient = null;
                switch (rec.OutboundDeliveryMethod)
                {
                    case DeliveryMethod.Mailbox:
                        recipient = recipients.Add(rec.Address.ToString(), RecipientType.Exchange);
                        break;
                    case DeliveryMethod.Smtp:
                        recipient = recipients.Add(rec.Address.ToString(), RecipientType.Smtp);
                        break;
                    default:
                        // infer flags
                        bool bIsInDomain = false;
                        // The loop breaks only on a match when inbound delivery is Mailbox.
                        // Together with the test below, a recipient is typed Exchange exactly when
                        // inbound delivery is Mailbox and the address matches any local domain;
                        // every other case is typed Smtp.
                        foreach (string domain in domains)
                        {
                            bIsInDomain = IsInLocalDomain(rec.Address.ToString(), domain);
                            if (bIsInDomain && mailitem.InboundDeliveryMethod == DeliveryMethod.Mailbox)
                            {
                                break;
                            }
                        }

                        if (bIsInDomain == true && mailitem.InboundDeliveryMethod == DeliveryMethod.Mailbox)
                        {
                            recipient = recipients.Add(rec.Address.ToString(), RecipientType.Exchange);
                        }
                        else
                        {
                            recipient = recipients.Add(rec.Address.ToString(), RecipientType.Smtp);
                        }
                        break;
                }
				// The index lets the RecipientsAltered branch find this envelope recipient again
				// with Recipients[r.Id].
				recipient.Id = i;
			}
			
			// The RecipientList's string form is the wire format for addrto; the handler parses
			// the same format back after a recipient change.
			object o = recipients.ToString();
			Trace.WriteLine(string.Format("recipients: [{0}]", o), CATEGORY);
			propbag.Write("http://schemas.landetro.com/selranix/item/addrto", ref o);
			
		}
		
		/// <summary>
		/// Archive a failed message to storage
		/// </summary>
		/// <param name="mailitem">Instance of MailItem</param>
		/// <param name="StreamLength">Length of the stream</param>
		/// <param name="pPropertyBag">Stream holding the persisted property bag</param>
		private void ArchiveMailFailed(MailItem mailitem, long StreamLength, System.IO.Stream pPropertyBag, uint source, QueuedMessageEventArgs e)
		{
			// Create failed directory if it doesn't exist
			if (!Directory.Exists(m_settings.FailedMailPath))
			{
				// A failure to create the folder is only traced; the file write that follows then
				// fails inside SaveStreamToDisk and is traced there too.
				try { Directory.CreateDirectory(m_settings.FailedMailPath); }
				catch (Exception ex) { Trace.WriteLine("error: Exception: " + ex.Message, CATEGORY); }
			}
			// The Message-ID header is renamed on the live message before the copy is taken, so
			// the change stays on the message after archiving.
			RenameMessageIDHeader(mailitem);
			using (System.IO.Stream mime = mailitem.GetMimeReadStream())
				ArchiveMail(m_settings.FailedMailPath, mime, StreamLength, pPropertyBag, "src" + source + "_failed", e);
		}
		
		/// <summary>
		/// Archive a mail to file before processing by LANDETRO Anti-spam.
		/// </summary>
		/// <param name="pMailMsg">Stream of the mail message</param>
		/// <param name="source">Source number to append to filename (srcX_)</param>
		private void ArchiveMailBefore(System.IO.Stream pMailMsg, uint source, QueuedMessageEventArgs e)
		{
			// Archiving is controlled by the SourceArchives setting. A copy ends up as src1_before
			// followed by a new Guid and .txt, inside the src_1 folder under SourceArchivesPath.
			if (SinkMailArchive())
			{
				// GetArchivePath already creates this folder. It rethrows errors other than
				// UnauthorizedAccessException, and such an error propagates to the caller.
				string szFolder = GetArchivePath(source);
		
				// Make sure archive directory exists
				if (!Directory.Exists(szFolder))
				{
					try { Directory.CreateDirectory(szFolder); }
					catch (Exception ex) { Trace.WriteLine("error: Exception: " + ex.Message, CATEGORY); }
				}
		
				// The new Guid in the file name keeps copies of the same message from overwriting
				// one another.
				szFolder = szFolder + @"\" + "src" + source + "_" + "before" + System.Guid.NewGuid().ToString() + ".txt";
				SaveStreamToDisk(pMailMsg, 0, szFolder, e, true);
			}
		}
		
		/// <summary>
		/// Same layout as ArchiveMailBefore, with "after" in place of "before" in the file name.
		/// </summary>
		private void ArchiveMailAfter(System.IO.Stream pMailMsg, uint source, QueuedMessageEventArgs e)
		{
			if (SinkMailArchive())
			{
				string szFolder = GetArchivePath(source);
		
				// Make sure archive directory exists
				if (!Directory.Exists(szFolder))
				{
					try { Directory.CreateDirectory(szFolder); }
					catch (Exception ex) { Trace.WriteLine("error: Exception: " + ex.Message, CATEGORY); }
				}
		
				szFolder = szFolder + @"\" + "src" + source + "_" + "after" + System.Guid.NewGuid().ToString() + ".txt";
				SaveStreamToDisk(pMailMsg, 0, szFolder, e, true);
			}
		}

		/// <summary>
		/// Write stream and property bag to disk for debugging.
		/// </summary>
		/// <param name="szFolder">Folder to archive mail.</param>
		/// <param name="pMailMsg">Stream of the mail message.</param>
		/// <param name="StreamLength">The size of the mail message stream.</param>
		/// <param name="pPropertybag">Stream holding the persisted property bag.</param>
		/// <param name="szPrefix">Filename prefix</param>
		private static void ArchiveMail(string szFolder, System.IO.Stream pMailMsg, long StreamLength, System.IO.Stream pPropertybag, string szPrefix, QueuedMessageEventArgs e)
		{
			// One Guid is shared by the message copy and the bag copy, so each pair can be
			// matched. A prefix of src1_failed produces src1_failed<guid>.txt and
			// src1_failed<guid>.PROP.
			try
			{
				// szFilePath contains filename excluding extension
                string szFilePath = szFolder + @"\" + szPrefix + System.Guid.NewGuid().ToString();
	
				// Save to disk
				string szFilename = szFilePath + ".PROP";
						
				// StreamLength is written into the end-of-headers marker line that precedes the
				// message bytes.
				SaveStreamToDisk(pMailMsg, StreamLength, szFilePath + ".txt", e, true);
				
				// The bag copy gets no injected X- headers, and nothing is written when no bag
				// stream was given.
				SaveStreamToDisk(pPropertybag, 0, szFilename, e, false);
			}
			catch (Exception ex) {
                Trace.WriteLine("error: ArchiveMail Exception: " + ex.Message, CATEGORY);
			}
		}

		private string GetArchivePath(uint source)
		{
			// Builds SourceArchivesPath\src_<source>, creating each level as needed. Access-denied
			// errors are only traced, while any other creation error is rethrown to the caller.
			string szFolder = m_settings.SourceArchivesPath;
					
			// Make sure archive directory exists
			if (!Directory.Exists(szFolder))
			{
				try { Directory.CreateDirectory(szFolder); }
				catch (System.UnauthorizedAccessException base_ex) { Trace.WriteLine("error: UnauthorizedAccessException: " + base_ex.Message, CATEGORY); }
				catch (Exception ex) { Trace.WriteLine("error: Exception: " + ex.Message, CATEGORY); throw; }
			}
			szFolder = szFolder + @"\" + "src_" + source;
			if (!Directory.Exists(szFolder))
			{
				try { Directory.CreateDirectory(szFolder); }
				catch (System.UnauthorizedAccessException base_ex) { Trace.WriteLine("error: UnauthorizedAccessException: " + base_ex.Message, CATEGORY); }
				catch (Exception ex) { Trace.WriteLine("error: Exception: " + ex.Message, CATEGORY); throw; }
			}
			return szFolder;
		}

		/// <summary>
		/// Writes the sender, one X-Receiver line per recipient and an end marker carrying
		/// StreamLength, then copies stm from its current position in 4096-byte chunks. Each Write
		/// is flushed so the header text reaches the file before the raw bytes written directly to
		/// objDestFS.
		/// </summary>
		private static void SaveStreamToDisk(System.IO.Stream stm, long StreamLength, string szFileName, QueuedMessageEventArgs e, bool write_xsendrec)
		{
			try
			{
				// For a null stream, no file is created at all.
				if (stm != null)
				{
					using (FileStream objDestFS = new FileStream(szFileName, FileMode.Create, FileAccess.Write))
					{

                    if(write_xsendrec == true)
                    {
                        StreamWriter objDestWriter = new StreamWriter(objDestFS);
                        // The injected lines are separated by CRLF, like MIME headers.
                        objDestWriter.Write("X-Sender: " + e.MailItem.FromAddress.ToString() + "\r\n");
                        objDestWriter.Flush();
                        foreach (EnvelopeRecipient rec in e.MailItem.Recipients)
                        {
                            objDestWriter.Write("X-Receiver: " + rec.Address.ToString() + "\r\n");
                            objDestWriter.Flush();
                        }
                        objDestWriter.Write("x-endofinjectedxheaders: " + StreamLength.ToString() + "\r\n");
                        objDestWriter.Flush();
                    }

					// The source is not rewound, so callers must pass a stream positioned where
					// copying should begin.
					byte[] arrBuffer = new byte[4096];
					int read;
					while ((read = stm.Read(arrBuffer, 0, 4096)) > 0) 
					{
						objDestFS.Write(arrBuffer, 0, read);
					}
					objDestFS.Close();
					}
                   
				}
			}
			catch(Exception ex)
			{
				// Errors are only traced, so a failed archive never stops message processing.
				Trace.WriteLine("error Exception: " + ex.ToString(), CATEGORY);
			}
		}

        private bool SinkMailArchive()
        {
            return m_settings.SourceArchives;
        }

        /// <summary>
        /// Pairs every ticket-id header with every ticket-signature header and asks the ticket
        /// manager to verify each pair against a clear signature built from the current time and
        /// the subject. It returns true on the first pair that verifies. With no headers there are
        /// no pairs and the result is false, although a null ticket manager still throws first.
        /// </summary>
        private static bool SkipMailSpam(EmailMessage message)
        {
            List<string> signatures = new List<string>();
            List<string> signees = new List<string>();
            
            foreach (Microsoft.Exchange.Data.Mime.Header x in message.RootPart.Headers)
            {
                if (x.Name.Equals("X-LANDETRO-METKTSID", StringComparison.OrdinalIgnoreCase) == true)
                {
                    Trace.WriteLine("found X-LANDETRO-METKTSID: " + x.Value, CATEGORY);
                    signees.Add(x.Value);
                }
                else if (x.Name.Equals("X-LANDETRO-METKTSIG", StringComparison.OrdinalIgnoreCase) == true)
                {
                    Trace.WriteLine("found X-LANDETRO-METKTSIG: " + x.Value, CATEGORY);
                    signatures.Add(x.Value);
                }
            }
            
            Trace.WriteLine("Subject: '" + message.Subject + "'", CATEGORY);
            TMSignature clearSignature = new TMSignature(DateTime.Now, message.Subject);

            MEC.RemotingActivator activator = new MEC.RemotingActivator();
            ITicketManager ticmanager = (ITicketManager)activator.GetObject(typeof(ITicketManager));
            if (ticmanager == null)
            {
                Trace.WriteLine("error: Failed to get ITicketManager instance (null)", CATEGORY);
                throw new System.Exception("Failed to get ITicketManager instance");
            }
            
            try
            {
                // With two ids and three signatures, up to six Verify calls are made before false
                // is returned.
                foreach (string signee in signees)
                {
                    foreach (string signature in signatures)
                    {
                        TMPayload multipart = new TMPayload();
                        multipart.Signee = signee;
                        multipart.Signature = signature;
                        if (ticmanager.Verify(clearSignature, multipart) == true)
                        {
                            Trace.WriteLine("ticket found", CATEGORY);
                            return true;
                        }
                        else
                        {
                            Trace.WriteLine("ticket not found", CATEGORY);
                            continue;
                        }
                    }       
                }
            }
            catch (Exception e)
            {
                // The exception is rethrown, so the handler treats a verification error as a
                // failed message rather than as "no ticket".
                Trace.WriteLine("QSS eception: " + e.Message, CATEGORY);
                throw;
            }
            
            return false;
        }

       /// <summary>
       /// The first header naming either journal-report type decides the result, and the message
       /// must have exactly one attachment. An Exchange report needs a message/rfc822 attachment. A
       /// policy report accepts message/rfc822, or application/octet-stream whose file name ends in
       /// .MSG.
       /// </summary>
       private static bool IsJournalingMessage(EmailMessage message)
        {
            foreach (Microsoft.Exchange.Data.Mime.Header x in message.RootPart.Headers)
            {
                // Reset for each header, although the loop returns on the first journal header it
                // finds.
                bool bIsExchangeJournalReport = false;
                bool bIsPolicyReport = false;

                if (x.Name.Equals("X-MS-Exchange-Organization-Journal-Report", StringComparison.OrdinalIgnoreCase) == true )
                {
                    bIsExchangeJournalReport = true;
                }
                else if (x.Name.Equals("X-MS-Journal-Report", StringComparison.OrdinalIgnoreCase) == true )
                {
                    bIsPolicyReport = true;
                }
                else
                {
                    continue;
                }

                Trace.WriteLine("bIsExchangeJournalReport: " + bIsExchangeJournalReport, CATEGORY);
                Trace.WriteLine("bIsPolicyReport: " + bIsPolicyReport, CATEGORY);
                
                if( message.Attachments.Count > 0 )
                {
                    Trace.WriteLine("Attachment Content type: " + message.Attachments[0].ContentType, CATEGORY);
                }
                else
                {
                    Trace.WriteLine("no attachments", CATEGORY);
                }

                if( message.Attachments.Count != 1 )
                {
                    return false;
                }

                if (bIsExchangeJournalReport == true && message.Attachments[0].ContentType.Equals("message/rfc822", StringComparison.OrdinalIgnoreCase) == false )
                {
                    return false;
                }
                
                if (bIsPolicyReport == true)
                {
                    if( message.Attachments[0].ContentType.Equals("message/rfc822", StringComparison.OrdinalIgnoreCase) == false && 
                     message.Attachments[0].ContentType.Equals("application/octet-stream", StringComparison.OrdinalIgnoreCase) == false)
                     {
                        return false;
                     }
                    
                    if( message.Attachments[0].ContentType.Equals("application/octet-stream", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        if(message.Attachments[0].FileName != null && message.Attachments[0].FileName.EndsWith(".MSG", StringComparison.OrdinalIgnoreCase) == true)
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
                    
                }
                
                Trace.WriteLine("Journaling message", CATEGORY);
                return true;
            }
            
            return false;
        }
        
        /// <summary>
        /// A connector is whitelisted if the local endpoint stored on the mail item equals an entry
        /// exactly. An entry bound to IPAddress.Any matches any local address on the same port, so
        /// an entry for any address on port 25 matches mail received on port 25.
        /// </summary>
        private bool SkipMailConnectorWhitelist(MailItem mailitem)
        {
            if( m_settings.ConnectorWhitelist.Count == 0 )
            {
                return false;
            }
            
            // Without the stored local endpoint there is nothing to compare, so the message is not
            // treated as whitelisted.
            if (mailitem.Properties.Keys.Contains("LANDETROLocalEndPoint"))
            {
                System.Net.IPEndPoint localEndPoint = (System.Net.IPEndPoint)mailitem.Properties["LANDETROLocalEndPoint"];
                foreach(object entry in m_settings.ConnectorWhitelist)
                {
                    System.Net.IPEndPoint ep = (System.Net.IPEndPoint)entry;
                    if( localEndPoint.Equals(ep) == true )
                    {
                        Trace.WriteLine("whitelist match: " + ep.ToString(), CATEGORY);
                        return true;
                    }
                    else if( ep.Address.Equals(System.Net.IPAddress.Any) == true && 
                        localEndPoint.Port == ep.Port)
                    {
                        Trace.WriteLine("whitelist match: " + ep.ToString(), CATEGORY);
                        return true;
                    }
                }
                
                return false;
            }
            
            return false;
        }

        /// <summary>
        /// Returns null when the property is absent; a value that is not a string makes the cast
        /// throw.
        /// </summary>
        private static string GetALK(MailItem mailitem)
        {
            if (mailitem.Properties.Keys.Contains("LANDETRO-ALK"))
            {
                string strALK = (string)mailitem.Properties["LANDETRO-ALK"];
                Trace.WriteLine("ALK: " + strALK, CATEGORY);
                return strALK;
            }
            else
            {
                Trace.WriteLine("ALK property not found", CATEGORY);
                return null;
            }
        }
        
        /// <summary>
        /// Only the first submission header is checked, and it must equal "1" exactly; any other
        /// value gives false, without looking further.
        /// </summary>
        private static bool IsSMTPSumissionMessage(EmailMessage message)
        {
            foreach (Microsoft.Exchange.Data.Mime.Header x in message.RootPart.Headers)
            {
                if (x.Name.Equals("X-LANDETRO-SMTP-Submission", StringComparison.OrdinalIgnoreCase) == true )
                {
                    if(x.Value == "1")
                    {
                        return true;
                    }
                    
                    return false;
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// The caller's strings are left unchanged when a header is absent. When a header appears
        /// more than once, the last occurrence wins.
        /// </summary>
        private void GetSMTPSessionHeaders(EmailMessage message, ref string strHeloDomain, ref string strRemoteIP)
        {
             foreach (Microsoft.Exchange.Data.Mime.Header x in message.RootPart.Headers)
             {
                if (x.Name.Equals("X-LANDETRO-SMTP-HelloDomain", StringComparison.OrdinalIgnoreCase) == true )
                {
                    strHeloDomain = x.Value;
                }
                else if (x.Name.Equals("X-LANDETRO-SMTP-RemoteIP", StringComparison.OrdinalIgnoreCase) == true )
                {
                    strRemoteIP = x.Value;
                }
            }
        }
        
        /// <summary>
        /// Each Message-ID header is replaced by an X-OldMsgId header with the same value.
        /// </summary>
        private void RenameMessageIDHeader(MailItem mailitem)
        {
            foreach (Microsoft.Exchange.Data.Mime.Header x in mailitem.Message.RootPart.Headers)
            {
                if( x.Name.Equals("Message-ID", StringComparison.OrdinalIgnoreCase) == true )
                {
                    string oldMsgID = x.Value;
                    Microsoft.Exchange.Data.Mime.Header header = Microsoft.Exchange.Data.Mime.Header.Create("X-OldMsgId");
                    header.Value=oldMsgID;
                    mailitem.Message.RootPart.Headers.ReplaceChild(header,x);
                }
            }
        }
        
        /// <summary>
        /// Matches an address that ends in "@" plus the domain, case-insensitively, with the domain
        /// escaped. A user at example.com matches domain example.com, but a user at sub.example.com
        /// does not. A null domain becomes empty, so the pattern then needs an address that ends
        /// with "@".
        /// </summary>
        private static bool IsInLocalDomain(string rec, string strLocalDomain)
        {
            Trace.WriteLine("IsInLocalDomain(" + rec + "," + strLocalDomain + ")", CATEGORY);
            string szOriginalAddress = rec;
            Regex address = new Regex(@"[^@]+@" + Regex.Escape(strLocalDomain ?? string.Empty) + "$", RegexOptions.IgnoreCase);
            Match m = address.Match(szOriginalAddress);
            if( m.Success == true )
            {
                Trace.WriteLine("match", CATEGORY);
                return true;
            }
            
            Trace.WriteLine("no match", CATEGORY);
            return false;
        }
        
        
        /// <summary>
        /// Reads the message id from the mail item's properties, or creates one and stores it
        /// there. Any error is traced, and guid keeps whatever value the caller passed in.
        /// </summary>
        private void add_guid_property(MailItem m, ref Guid guid)
        {
            try 
            {    
                if(m.Properties.Keys.Contains(GuidProperty))
                {
                    guid = (Guid)m.Properties[GuidProperty];
                }
                else
                {
                    guid = Guid.NewGuid();
                    m.Properties[GuidProperty] = guid;
                }
            }
            catch(Exception e )
            {
                Trace.WriteLine("error: add_guid_property: " + e.Message, CATEGORY);
            }
        }

        /// <summary>
        /// Returns true, after stamping SCL 9, at the first junk-move header whose value is exactly
        /// "1". Headers with other values are traced and the search continues.
        /// </summary>
        private bool CheckSCL(QueuedMessageEventArgs e)
        {
            foreach (Microsoft.Exchange.Data.Mime.Header x in e.MailItem.Message.RootPart.Headers)
            {
                if (x.Name.Equals("X-LANDETRO-MOVETOJUNK", StringComparison.OrdinalIgnoreCase) == true )
                {
                    Trace.WriteLine(string.Format("X-LANDETRO-MOVETOJUNK: {0}", x.Value), CATEGORY);

                    if(x.Value == "1" )
                    { 
                        AddSCL(e, 9);
                        return true;
                    }
                }
            }
            
            return false;
        }

        /// <summary>
        /// Same stamping rule as the scan path: an existing higher or equal numeric SCL is kept, a
        /// lower one is replaced, an empty one is replaced, and a missing one is appended. For
        /// example, an existing 4 with iSCL 9 becomes 9.
        /// </summary>
        private void AddSCL(QueuedMessageEventArgs e, int iSCL)
        {
            Microsoft.Exchange.Data.Mime.Header header = e.MailItem.Message.RootPart.Headers.FindFirst("X-MS-Exchange-Organization-SCL");
            if (header != null)
            {
                if (header.Value != null && header.Value.Length > 0)
                {
                    int iOrgSCL = Convert.ToInt32(header.Value);
                    Trace.WriteLine("X-MS-Exchange-Organization-SCL value: " + iOrgSCL, CATEGORY);
                    if (iSCL > iOrgSCL)
                    {
                        Trace.WriteLine("Replacing X-MS-Exchange-Organization-SCL", CATEGORY);
                        Microsoft.Exchange.Data.Mime.Header newHeader = Microsoft.Exchange.Data.Mime.Header.Create("X-MS-Exchange-Organization-SCL");
                        newHeader.Value = iSCL.ToString();
                        e.MailItem.Message.RootPart.Headers.ReplaceChild(newHeader, header);
                    }
                }
                else
                {
                    Trace.WriteLine("X-MS-Exchange-Organization-SCL value not defined", CATEGORY);
                    Microsoft.Exchange.Data.Mime.Header newHeader = Microsoft.Exchange.Data.Mime.Header.Create("X-MS-Exchange-Organization-SCL");
                    newHeader.Value = iSCL.ToString();
                    e.MailItem.Message.RootPart.Headers.ReplaceChild(newHeader, header);
                }
            }
            else
            {
                Trace.WriteLine("adding X-MS-Exchange-Organization-SCL header", CATEGORY);
                header = Microsoft.Exchange.Data.Mime.Header.Create("X-MS-Exchange-Organization-SCL");
                header.Value = iSCL.ToString();
                e.MailItem.Message.RootPart.Headers.AppendChild(header);
            }
        }
	}
}

#region Using directives

using System;
using System.IO;
using System.Net;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Globalization;
using System.Diagnostics;

using Microsoft.Exchange.Data;
using Microsoft.Exchange.Data.Common;
using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Email;
using Microsoft.Exchange.Data.Transport.Routing;

using CalnoNor;

using SelraNix.ExchangeAgents;

using MEC.ExchangeAgents.Base;
using MEC.ExchangeAgents;
using MEC.ConfigurationServices;
using MEC;

#endregion

namespace MEC.ExchangeAgents
{
	/// <summary>
	/// Routing agent that passes submitted messages to the scan engine and
	/// commits, deletes or archives them according to the scan result.
	/// </summary>
	
	
	public class LandetroAvRoutingAgent : RoutingAgent
	{
		public LandetroAvRoutingAgent(SmtpServer server, ItemSourceContext itemsourcecontext151, ItemSourceContext itemsourcecontext154, Settings settings)
		{
			// Subscribe to the event(s) you are interested in

			this.OnSubmittedMessage
				+= new SubmittedMessageEventHandler(this.SubmittedMessage);

			// Initialize any variables
			m_itemsourcecontext151 = itemsourcecontext151;
			m_itemsourcecontext154 = itemsourcecontext154;
			
			m_settings = settings;
		}

		private static void GetSMTPSessionHeaders(EmailMessage message, ref string strHeloDomain, ref string strRemoteIP) 
		{
			foreach (Header message_header in message.RootPart.Headers)
			{
				if (message_header.Name.Equals("X-LANDETRO-SMTP-HelloDomain", StringComparison.OrdinalIgnoreCase))
				{
					strHeloDomain = message_header.Value;
				}
				else if (message_header.Name.Equals("X-LANDETRO-SMTP-RemoteIP", StringComparison.OrdinalIgnoreCase))
				{
					strRemoteIP = message_header.Value;
				}
			}
		}

    private void SubmittedMessage(SubmittedMessageEventSource source, QueuedMessageEventArgs e)
    {
			uint iSourceId = 151;
			uint iSourceClassId = 10;
			
			try 
			{
				Trace.WriteLine("Processing message: " + e.MailItem.Message.MessageId, CATEGORY);
				Trace.WriteLine("InboundDeliveryMethod: " + e.MailItem.InboundDeliveryMethod.ToString(), CATEGORY);
				
				// Generate a message uid and add it to message properties
				//
				Guid messageUid = Guid.Empty;
				this.add_guid_property(e.MailItem, ref messageUid);
				// log message
				Trace.WriteLine("message uid: " + messageUid.ToString("B"), CATEGORY);
					
				using (Stream mimeBefore = e.MailItem.GetMimeReadStream())
					this.ArchiveMailBefore(mimeBefore, iSourceId, e);

				ExMessageStream messageStream;
				bool bSMTPSubmission = false;
				bool bIsJournalingMessage = false;
				if (IsJournalingMessage(e.MailItem.Message) == true)
				{
					bIsJournalingMessage = true;
				}
				
				if (bIsJournalingMessage == true)
				{
					// instantiate our scanning stream for the journaled attachment
					//
					messageStream = new ExMessageStream(null, e.MailItem.Message.Attachments[0].MimePart);
					if (e.MailItem.Message.Attachments[0].EmbeddedMessage != null) 
					{
						bSMTPSubmission = IsSMTPSumissionMessage(e.MailItem.Message.Attachments[0].EmbeddedMessage);
						this.select_adapter(e.MailItem.Message.Attachments[0].EmbeddedMessage, e.MailItem, bSMTPSubmission, out iSourceId, out iSourceClassId);
					}
					else 
					{
						// it should be a MSG item so use the same as the incoming identification
						//
						Trace.WriteLine("Using MIME adapter for journaling MSG", CATEGORY);
						messageStream = new ExMessageStream(e.MailItem, null);
						iSourceId = 151;
						iSourceClassId = 10;
					}
				}
				else
				{
					// instantiate our scanning stream for mail to be scanned
					//
					messageStream = new ExMessageStream(e.MailItem, null);

					bSMTPSubmission = IsSMTPSumissionMessage(e.MailItem.Message);
					this.select_adapter(e.MailItem.Message, e.MailItem, bSMTPSubmission, out iSourceId, out iSourceClassId);
				}
				
				// Debug
				//
				Trace.WriteLine("Message stream created.", CATEGORY);

				// we are going to create a propertybag and persist it to our IStream
				// we will then pass the propertybag along with our IStream to the
				// scan engine... this engine will take the message and scan it
				// dependingon the property bag setting we pass in.
				//
				IPropertyBag propertybag;
				propertybag = NativeMethods.CreatePropertyHolder();
				
				// Debug
				//
				Trace.WriteLine("Property bag created", CATEGORY);

				// write the source type in the propertybag
				//
				object pv;
				pv = iSourceClassId;
				propertybag.Write("http://schemas.landetro.com/selranix/item/sourceclassid", ref pv);

				// write the old multiparttype to be nonMIME1Part
				//
				uint MIME_TYPE = 1;
				pv = MIME_TYPE;
				propertybag.Write("http://schemas.landetro.com/selranix/item/multiparttype", ref pv);
				
				// write the source id to our propertybag
				//
				pv = iSourceId;
				propertybag.Write("http://schemas.landetro.com/selranix/item/sourceid", ref pv);

				// schema: http://schemas.landetro.com/selranix/item/messageid
				pv = e.MailItem.Message.MessageId;
				propertybag.Write("http://schemas.landetro.com/selranix/item/messageid", ref pv);

				// schema: http://schemas.landetro.com/selranix/item/deliverytime
				System.DateTime tempTime = e.MailItem.DateTimeReceived.ToLocalTime();
				string strTempTime = System.Convert.ToString(tempTime, CultureInfo.InvariantCulture.DateTimeFormat);
				// strange DateTimeReceived is a UTC time instead of a DateTime
				// force into local time
				//
				pv = System.Convert.ToDateTime(strTempTime, CultureInfo.InvariantCulture.DateTimeFormat);
				propertybag.Write("http://schemas.landetro.com/selranix/item/deliverytime", ref pv);
				// log arrival time
				Trace.WriteLine("Arrival Time: " + strTempTime, CATEGORY);
				
				// schema: http://schemas.landetro.com/selranix/item/senderemailaddress
				pv = e.MailItem.FromAddress.ToString();
				propertybag.Write("http://schemas.landetro.com/selranix/item/senderemailaddress", ref pv);

				// schema: http://schemas.landetro.com/selranix/item/senderaddrtype
				string strSenderAddrType = ResolveSenderAddrType(e.MailItem, e.MailItem.Message, m_settings);
				Trace.WriteLine("senderaddrtype: " + strSenderAddrType, CATEGORY);
				pv = strSenderAddrType;
				propertybag.Write("http://schemas.landetro.com/selranix/item/senderaddrtype", ref pv);
					
				//schema: http://schemas.landetro.com/selranix/item/uniqueemailid
				pv = messageUid.ToString("B");
				propertybag.Write("http://schemas.landetro.com/selranix/item/uniqueemailid", ref pv);
				
				// schema: http://schemas.landetro.com/selranix/item/addrto
				//
				GetRecipients(propertybag, e.MailItem);

				// wrap a memory stream as an IStream for the property bag
				//
				MemoryStream stream;
				stream = new MemoryStream();
				IStream messageStream2;
				messageStream2 = new MEC.ExchangeAgents.Base.ManagedIStream(stream);

				// binary persist out the propertybag
				//
				IPersistStream persistpropertybag;
				persistpropertybag = (IPersistStream) propertybag;
				persistpropertybag.Save(messageStream2, true);
				
				// Debug
				//
				Trace.WriteLine("Property bag persisted to IStream", CATEGORY);

				UInt32 result_core_flags = 0;

				Trace.WriteLine("calling scan engine", CATEGORY);
				try { Trace.Flush(); } catch { }
				var swSe = Stopwatch.StartNew();
				uint result;
				try {
					if (iSourceId == 151)
						result = m_itemsourcecontext151.processItem(messageStream2, messageStream, out result_core_flags);
					else if (iSourceId == 154)
						result = m_itemsourcecontext154.processItem(messageStream2, messageStream, out result_core_flags);
					else {
						// WE SHOULD NEVER GET HERE
						//
						Trace.WriteLine("error: unexpected source id " + iSourceId, CATEGORY);
						result = m_itemsourcecontext151.processItem(messageStream2, messageStream, out result_core_flags);
					}
				} catch (System.Runtime.InteropServices.COMException comex) {
					// Scan engine threw COMException - treat as recoverable scan failure
					Trace.WriteLine("error: scan engine COM Exception " + comex.Message, CATEGORY);
					result = (uint)comex.ErrorCode;
				}
				
				// Debug
				//
				Trace.WriteLine(string.Format("scan engine call elapsed={0}ms hr=0x{1} resultRaw={2} sourceId={3}",
					swSe.ElapsedMilliseconds, result.ToString("X8"), result_core_flags, iSourceId), CATEGORY);
				try { Trace.Flush(); } catch { }
				
				// Scannerise done
				//
				if(ItemSourceContext.FAILED(result))
				{
					string szFailedMessageId = (e.MailItem != null && e.MailItem.Message != null && e.MailItem.Message.MessageId != null)
						? e.MailItem.Message.MessageId : "<unknown>";
					Trace.WriteLine("error: Failed to scan mail: " + result.ToString("X")
						+ " - failing open (delivering unscanned, recoverable copy archived to FailedMails, NOT deleting). msgid=" + szFailedMessageId, CATEGORY);
					// Capture original Message-ID BEFORE archiving (ArchiveMailFailed mutates the header to X-OldMsgId)
					string szOriginalMessageId = GetMessageIDHeaderValue(e.MailItem);
					// Archive the failed mail (renames the Message-ID header first)
					stream.Position = 0;
					ArchiveMailFailed(e.MailItem, e.MailItem.MimeStreamLength, stream, iSourceId, e);
					// Restore the original Message-ID header
					RestoreMessageIDHeader(e.MailItem, szOriginalMessageId);
				}
				else
				{
					// Debug
					Trace.WriteLine("scan engine called (" + result_core_flags + ")", CATEGORY);

					if ((result_core_flags & (uint) 2) == (uint) 2)
					{
						// Debug
						Trace.WriteLine("CF_MODIFY_CONTENT", CATEGORY);

						// call commit
						messageStream.Commit(0);
					}

					using (Stream mimeAfter = e.MailItem.GetMimeReadStream())
						this.ArchiveMailAfter(mimeAfter, iSourceId, e);

					if ((result_core_flags & (uint) 1) == (uint) 1)
					{
						// Debug
						Trace.WriteLine("CF_REMOVE_FROM_QUEUE", CATEGORY);
					
						// delete the message from the queue
						source.Delete();
					}
					else if ((result_core_flags & (uint) 16) == (uint) 16)
					{
						// Debug
						Trace.WriteLine("CF_QUARANTINE", CATEGORY);
					
						// delete the message from the queue
						source.Delete();
					}
				}
			} 
			catch(COMException comex)
			{
				Trace.WriteLine("error: COMException: " + comex.ToString(), CATEGORY);
				// Scan infrastructure error: archive the failed mail, then remove it from the queue
				try {
					ArchiveMailFailed(e.MailItem, e.MailItem.MimeStreamLength, null, iSourceId, e);
				} catch (Exception archEx) {
					Trace.WriteLine("error: Failed to archive failed mail: " + archEx.ToString(), CATEGORY);
				}
				// Delete from Exchange queue
				source.Delete();
			}
			catch(Exception ex)
			{
				Trace.WriteLine("error: Exception" + ex.ToString(), CATEGORY);
				// Archive the failed mail then delete from Exchange queue
				try {
					ArchiveMailFailed(e.MailItem, e.MailItem.MimeStreamLength, null, iSourceId, e);
				} catch (Exception archEx) {
					Trace.WriteLine("error: Failed to archive failed mail: " + archEx.ToString(), CATEGORY);
				}
				source.Delete();
			}
		}		

		private static void GetRecipients(IPropertyBag propbag, MailItem mailitem)
		{
			object pv;
			//
			int cnt = mailitem.Recipients.Count;
			StringBuilder addrto = new StringBuilder();
			
			Trace.WriteLine("recipient cnt: " + cnt, CATEGORY);
			
			for(int i=0;i<cnt;i++)
			{
				StringBuilder temp = new StringBuilder();
				temp.Append("SMTP:");
				temp.Append(mailitem.Recipients[i].Address.ToString());
				temp.Append(";");

				addrto.Append(temp.ToString());
				Trace.WriteLine("recipient .... " + temp.ToString(), CATEGORY);
			}
			Trace.WriteLine("recipients: " + addrto.ToString(), CATEGORY);
			
			pv = addrto.ToString();
			propbag.Write("http://schemas.landetro.com/selranix/item/addrto", ref pv);
		}

		private void ArchiveMailFailed(MailItem mailitem, long StreamLength, Stream pPropertyBag, uint source, QueuedMessageEventArgs e)
		{
			if(!Directory.Exists(m_settings.FailedMailPath))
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

			// Rename the Message-ID header to X-OldMsgId before archiving
			RenameMessageIDHeader(mailitem);

			using (Stream mimeFailed = mailitem.GetMimeReadStream())
				ArchiveMail(m_settings.FailedMailPath, mimeFailed, StreamLength, pPropertyBag, "src" + source + "_failed", e);
		}

		private void ArchiveMailBefore(Stream pMailMsg, uint source, QueuedMessageEventArgs e)
		{
			if (SinkMailArchive() == true)
			{
				// we are dumping the stream before we scan it so we can use the stream
				// as passed from the transport
				string strPath;
				strPath = GetArchivePath(source);

				// check for the existance of the directory
				if(!Directory.Exists(strPath))
				{
					try
					{
						Directory.CreateDirectory(strPath);
					}
					catch (Exception ex)
					{
						Trace.WriteLine("error: Exception: " + ex.Message, CATEGORY);
					}
				}

				strPath = strPath + "\\src" + source + "_before" + Guid.NewGuid().ToString() + ".txt";
				SaveStreamToDisk(pMailMsg , 0, strPath, e, true);
			}
		}

		private void ArchiveMailAfter(Stream pMailMsg, uint source, QueuedMessageEventArgs e)
		{
			if (SinkMailArchive() == true)
			{
				// we are dumping the stream after we scan it (the assumption is that
				// we have modified the stream) so this lets us check what the transport
				// will see... lettings us dump that to text file
				string strPath;
				strPath = GetArchivePath(source);

				// check for the existance of the directory
				if(!Directory.Exists(strPath))
				{
					try
					{
						Directory.CreateDirectory(strPath);
					}
					catch (Exception ex)
					{
						Trace.WriteLine("error: Exception: " + ex.Message, CATEGORY);
					}
				}

				strPath = strPath + "\\src" + source + "_after" + Guid.NewGuid().ToString() + ".txt";
				SaveStreamToDisk(pMailMsg , 0, strPath, e, true);
			}
		}		

		private static void ArchiveMail(String pszFolder,Stream pMailMsg, long StreamLength, Stream pPropertybag, String pszPrefix, QueuedMessageEventArgs e)
		{
			try
			{
				String szFile = pszFolder + "\\" + pszPrefix + Guid.NewGuid().ToString();
				String szMessagePropertyFile = szFile + ".PROP";

				SaveStreamToDisk(pMailMsg, StreamLength, szFile + ".txt", e, true);
				
				SaveStreamToDisk(pPropertybag, 0, szMessagePropertyFile, e, false);
			}
			catch(Exception ex)
			{
				Trace.WriteLine("error: ArchiveMail Exception: " + ex.Message, CATEGORY);
			}
		}

		private String GetArchivePath(uint source)
		{
			// before we do anything let's check that path exists
			//
			String szPath = m_settings.SourceArchivesPath;

			// check for the existance of the directory
			if(!Directory.Exists(szPath))
			{
				try
				{
					Directory.CreateDirectory(szPath);
				}
				catch (UnauthorizedAccessException direx)
				{
					Trace.WriteLine("error: UnauthorizedAccessException: " + direx.Message, CATEGORY);
				}
				catch(Exception ex)
				{
					Trace.WriteLine("error: Exception: " + ex.Message, CATEGORY);
					throw;
				}
			}

			// we also need to check the source location
			szPath = szPath + "\\" + "src_" + source;
			if(!Directory.Exists(szPath))
			{
				try
				{
					Directory.CreateDirectory(szPath);
				}
				catch (UnauthorizedAccessException direx)
				{
					Trace.WriteLine("error: UnauthorizedAccessException: " + direx.Message, CATEGORY);
				}
				catch(Exception ex)
				{
					Trace.WriteLine("error: Exception: " + ex.Message, CATEGORY);
					throw;
				}
			}

			return szPath;
		}

		private static void SaveStreamToDisk(Stream stm, long StreamLength, String szFileName, QueuedMessageEventArgs e, bool write_xsendrec)
		{
			try
			{
				if (stm != null)
				{
					using (FileStream ofs = new FileStream(szFileName, FileMode.Create, FileAccess.Write))
					{
		
					if (write_xsendrec == true)
					{
						// need header injection to meet our document requirements --> X-Sender:
						StreamWriter sr = new StreamWriter(ofs);
						sr.Write("X-Sender: " + e.MailItem.FromAddress.ToString() + "\r\n");
						sr.Flush();
		
						// need header injection to meet our document requirements --> X-Receiver:
						foreach(EnvelopeRecipient rcpt in e.MailItem.Recipients )
						{
							sr.Write("X-Receiver: " + rcpt.Address.ToString() + "\r\n");
							sr.Flush();
						}

						sr.Write("x-endofinjectedxheaders: " + StreamLength.ToString() + "\r\n");
						sr.Flush();
					}

					// commit the stream to file
					//
					byte[] buf = new byte[4096]; 
					int bytesRead = 0;
					while((bytesRead = stm.Read(buf,0,4096)) > 0) {
						ofs.Write(buf,0,bytesRead);
					}		
		
					ofs.Close();
					}
				}
			}
			catch(Exception ex)
			{
				Trace.WriteLine("error Exception: " + ex.ToString(), CATEGORY);
			}
		}

		private bool SinkMailArchive()
		{
			return m_settings.SourceArchives;
		}
		
		private bool IsE2k10orE2k7()
		{
			if((m_settings.ModExch == ModExchange.Exch2010) ||  (m_settings.ModExch == ModExchange.Exch2007))
			{
				return true;
			}

			return false;
		}

		private bool IsE2k13()
		{
			if(m_settings.ModExch == ModExchange.Exch2013)
			{
				return true;	
			}

			return false;
		}

		private static bool IsJournalingMessage(EmailMessage message)
		{
			foreach (Microsoft.Exchange.Data.Mime.Header i in message.RootPart.Headers)
			{
				bool bIsExchangeJournalHeader = false;
				if (i.Name.Equals("X-MS-Exchange-Organization-Journal-Report", StringComparison.OrdinalIgnoreCase) == true)
				{
					bIsExchangeJournalHeader = true;
				}

				bool bIsPolicyReport = false;
				if (i.Name.Equals("X-MS-Journal-Report", StringComparison.OrdinalIgnoreCase) == true)
				{
					bIsPolicyReport = true;
				}

				if (bIsExchangeJournalHeader == true || bIsPolicyReport == true)
				{
					Trace.WriteLine("bIsExchangeJournalReport: " + bIsExchangeJournalHeader.ToString(), CATEGORY);
					Trace.WriteLine("bIsPolicyReport: " + bIsPolicyReport.ToString(), CATEGORY);

					if (message.Attachments.Count > 0)
					{
						Trace.WriteLine("Attachment Content type: " + message.Attachments[0].ContentType, CATEGORY);
					}
					else
					{
						Trace.WriteLine("no attachments", CATEGORY);
					}

					// only 1 attachmnet expected for a journaling message
					if(message.Attachments.Count != 1)
					{
						// unknown/unexpected version of message received
						return false;
					}

					if(bIsExchangeJournalHeader == true)
					{
						if(message.Attachments[0].ContentType.Equals("message/rfc822", StringComparison.OrdinalIgnoreCase) == false)
						{
							// Exchange Journaling with unexpected type
							return false;			
						}
					}

					if(bIsPolicyReport == true)
					{
						// message/rfc822 is ok and also msg item (.msg journaling)
						if(((message.Attachments[0].ContentType.Equals("message/rfc822", StringComparison.OrdinalIgnoreCase) == false)) && ((message.Attachments[0].ContentType.Equals("application/octet-stream", StringComparison.OrdinalIgnoreCase) == false)))
						{
							// Policy Journaling with unexpected type
							return false;	
						}

						// an additional check we need to take special action on .msg file with a content type of application/octet-stream
						if(message.Attachments[0].ContentType.Equals("application/octet-stream", StringComparison.OrdinalIgnoreCase) == true)
						{
							if (message.Attachments[0].FileName != null && message.Attachments[0].FileName.EndsWith(".MSG", StringComparison.OrdinalIgnoreCase) == true)
							{
								// we need to take special action to realise that this is actually EML data within the .msg bytestream
								Trace.WriteLine("MSG Journaling message", CATEGORY);
								return true;
							}
							else
							{
								// not recognised journaling type very unusual
								Trace.WriteLine("Attachment not .MSG", CATEGORY);
								return false;
							}
						}					
					}

					// the attachment is an embedded message/rfc822 item
					//
					Trace.WriteLine("Journaling message", CATEGORY);

					return true;
				}
			}

			return false;
		}

		private static readonly object LocalHostIpsLock = new object();

		private static IPAddress[] GetLocalHostIps()
		{
			lock (LocalHostIpsLock)
			{
				if (s_localHostIps != null) return s_localHostIps;
				try
				{
					s_localHostIps = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
				}
				catch
				{
					s_localHostIps = new IPAddress[0];
				}
				return s_localHostIps;
			}
		}

		/// <summary>
		/// Returns true if the given IP literal string is loopback (IPv4 or IPv6)
		/// or one of this server's own host addresses.
		/// </summary>
		private static bool IsLoopbackOrLocalHost(string ipString)
		{
			if (string.IsNullOrEmpty(ipString)) return false;
			try
			{
				IPAddress parsed;
				if (!IPAddress.TryParse(ipString.Trim(), out parsed)) return false;
				if (IPAddress.IsLoopback(parsed)) return true;
				foreach (var addr in GetLocalHostIps())
				{
					if (parsed.Equals(addr)) return true;
				}
			}
			catch { }
			return false;
		}

		/// <summary>
		/// Returns true when the message sender's domain matches any entry in the
		/// LOCALDOMAIN list of the general rule.  Returns false when LOCALDOMAIN
		/// cannot be read or matched.
		/// </summary>
		private static bool IsSenderLocalByDomain(Microsoft.Exchange.Data.Transport.MailItem mailItem)
		{
			try
			{
				if (mailItem == null) return false;
				// Require a sender address before bothering with the DB lookup
				var fromAddress = mailItem.FromAddress;
				if (fromAddress == null) return false;
				string senderDomain = null;
				try { senderDomain = mailItem.FromAddress.DomainPart; } catch { }
				// If no sender domain, treat as local
				if (senderDomain == null) return true;

				var rad = new RemotingActivator();
				var db = (IRuleDb)rad.GetObject(typeof(IRuleDb));
				IRule rule = null;
				IRuleValueList ruleValueList = null;
				try
				{
					rule = db.Read("Rule://general/<General>");
					ruleValueList = rule.GetValueEx("LOCALDOMAIN");
					for (int i = 0; i < ruleValueList.Count; i++)
					{
						string localDomain = null;
						try { localDomain = ruleValueList.GetValue("LOCALDOMAIN", i) as string; } catch { }
						if (!string.IsNullOrEmpty(localDomain)
						    && string.Compare(senderDomain, localDomain, true) == 0)
						{
							return true;
						}
					}
				}
				finally
				{
					try { if (ruleValueList != null) ruleValueList.Close(); } catch { }
					try { if (rule != null) rule.Close(); } catch { }
				}
			}
			catch { }
			return false;
		}

		private static string ResolveSenderAddrType(MailItem mailItem, EmailMessage message, Settings settings)
		{
			if (mailItem == null) return "SMTP";

			try
			{
				// Messages submitted from a mailbox are Exchange senders
				if (mailItem.InboundDeliveryMethod == DeliveryMethod.Mailbox)
				{
					return "EX";
				}

				// Only messages delivered by file are candidates for promotion to EX;
				// all other delivery methods fall back to SMTP.
				if (mailItem.InboundDeliveryMethod == DeliveryMethod.File)
				{
					bool bDisableSmtpPromotionToEX = false;
					bool bAllowLocalDomainSmtpPromotionToEX = false;
					try
					{
						if (settings != null)
						{
							bDisableSmtpPromotionToEX = settings.DisableSmtpPromotionToEX;
							bAllowLocalDomainSmtpPromotionToEX = settings.AllowLocalDomainSmtpPromotionToEX;
						}
					}
					catch { }

					if (bDisableSmtpPromotionToEX)
					{
						return "SMTP";
					}

					// LOCALDOMAIN sender-domain promotion path (opt-in via config)
					if (bAllowLocalDomainSmtpPromotionToEX)
					{
						bool bLocalDomainSender = false;
						try
						{
							bLocalDomainSender = IsSenderLocalByDomain(mailItem);
						}
						catch { }
						if (bLocalDomainSender)
						{
							return "EX";
						}
					}

					const string strDirectorySenderDnProperty = "Microsoft.Exchange.Transport.DirectoryData.Sender.DistinguishedName";
					bool bHasDirectoryData = false;
					try
					{
						bHasDirectoryData = mailItem.Properties != null && mailItem.Properties.ContainsKey(strDirectorySenderDnProperty);
					}
					catch { bHasDirectoryData = false; }

					const string strAuthenticatedProperty = "{F8BBCD59-0692-4311-ACDB-D7E4A14F4D41}";
					bool bIsAuthenticated = false;
					try
					{
						if (mailItem.Properties != null && mailItem.Properties.ContainsKey(strAuthenticatedProperty))
						{
							bIsAuthenticated = (bool)mailItem.Properties[strAuthenticatedProperty];
						}
					}
					catch { bIsAuthenticated = false; }

					// Extract SMTP session headers
					string strSmtpHeloDomain = "";
					string strSmtpRemoteIP = "";
					try
					{
						if (message != null)
						{
							GetSMTPSessionHeaders(message, ref strSmtpHeloDomain, ref strSmtpRemoteIP);
						}
					}
					catch { }

					// Look for Exchange-internal message headers
					bool bHasAuthAsInternal = false;
					bool bIsOriginating = false;
					bool bLoopbackByOriginatingIp = false;
					try
					{
						string xOriginatingIp = "";
						if (message != null && message.RootPart != null && message.RootPart.Headers != null)
						{
							foreach (Header message_header in message.RootPart.Headers)
							{
								if (message_header == null || message_header.Name == null) continue;
								if (message_header.Name.Equals("X-MS-Exchange-Organization-AuthAs", StringComparison.OrdinalIgnoreCase))
								{
									string authAs = message_header.Value ?? "";
									if (authAs.Trim().Equals("Internal", StringComparison.OrdinalIgnoreCase))
									{
										bHasAuthAsInternal = true;
									}
								}
								else if (message_header.Name.Equals("X-MS-Exchange-Organization-MessageDirectionality", StringComparison.OrdinalIgnoreCase))
								{
									string directionality = message_header.Value ?? "";
									if (directionality.Trim().Equals("Originating", StringComparison.OrdinalIgnoreCase))
									{
										bIsOriginating = true;
									}
								}
								else if (message_header.Name.Equals("X-Originating-IP", StringComparison.OrdinalIgnoreCase))
								{
									xOriginatingIp = message_header.Value ?? "";
								}
							}
						}

						// Parse X-Originating-IP in form "[addr]" and treat loopback as a signal.
						if (!string.IsNullOrEmpty(xOriginatingIp))
						{
							string trimmed = xOriginatingIp.Trim();
							if (trimmed.StartsWith("[") && trimmed.EndsWith("]") && trimmed.Length > 2)
							{
								trimmed = trimmed.Substring(1, trimmed.Length - 2);
							}
							IPAddress parsed;
							if (IPAddress.TryParse(trimmed, out parsed))
							{
								bLoopbackByOriginatingIp = IPAddress.IsLoopback(parsed);
							}
						}
					}
					catch { }

					// Determine whether the SMTP session remote IP is loopback or local
					bool bIsLoopbackOrLocal = IsLoopbackOrLocalHost(strSmtpRemoteIP);

					// Aggregate evergreen indicators
					bool bHasAnyEvergreenHeaders = bHasAuthAsInternal || bIsOriginating || bLoopbackByOriginatingIp;
					bool bHasAnySignal = bHasAnyEvergreenHeaders || bIsLoopbackOrLocal;

					// Promotion if a signal is corroborated by directory data or authentication
					if (bHasAnySignal && bHasDirectoryData)
					{
						return "EX";
					}
					if (bHasAnySignal && bHasAnyEvergreenHeaders && bIsAuthenticated)
					{
						return "EX";
					}
				}
			}
			catch { }

			return "SMTP";
		}

		private static bool IsSMTPSumissionMessage(EmailMessage message)
		{
			// SMTP Submission Transport Agent inserts the X-LANDETRO-SMTP-Submission header if we have a submission
			//
			foreach (Microsoft.Exchange.Data.Mime.Header i in message.RootPart.Headers)
			{
				if (i.Name.Equals("X-LANDETRO-SMTP-Submission", StringComparison.OrdinalIgnoreCase) == true)
				{
					// we think this is a smtp submission event
					if(i.Value == "1")
					{
						return true;			
					}
					else
					{
						return false;
					}
				}
			}

			// no header status returned so definitely not a SMTP submission
			//
			return false;
		}

		private void select_adapter(EmailMessage message, MailItem mailitem, bool bSMTPSubmission, out uint itemsourceid, out uint itemsourceclassid) 
		{
			// if Edge we use MIME151 if !Edge we look to decide if we use MIME154
			//
			if(m_settings.IsEdgeServer)
			{
				// always use MIME for edge servers
				//
				Trace.WriteLine("Edge server, using MIME adapter", CATEGORY);
				itemsourceid = 151;
				itemsourceclassid = 10;
				return;
			}
			else if(m_settings.IsHubTransportServer)
			{
				// for transport servers we need to know if the message was tnef or MIME
				// if we still cannot identify TNEF then assume MIME
				//
				if (message.TnefPart != null)
				{
					// we have TNEF so safe to use TNEF adapter
					//
					Trace.WriteLine("HubTransportServer, using TNEF adapter", CATEGORY);
					itemsourceid = 154;
					itemsourceclassid = 20;
					return;
				}
				else
				{
					// cannot identify TNEF so assume MIME
					//
					Trace.WriteLine("HubTransportServer, using MIME adapter", CATEGORY);
					itemsourceid = 151;
					itemsourceclassid = 10;
					return;
				}
			}
			else
			{
				// Not Edge or Hub transport, best effort will assume MIME
				//
				Trace.WriteLine("error: not Edge or Transport server, using MIME adapter", CATEGORY);
				itemsourceid = 151;
				itemsourceclassid = 10;
				return;
			}
		}

		private void RenameMessageIDHeader(MailItem mailitem)
		{
			foreach (Microsoft.Exchange.Data.Mime.Header i in mailitem.Message.RootPart.Headers)
			{
				if (i.Name.Equals("Message-ID", StringComparison.OrdinalIgnoreCase) == true)
				{
					string szOrigMessageID = i.Value;
					Microsoft.Exchange.Data.Mime.Header newHeader = Microsoft.Exchange.Data.Mime.Header.Create("X-OldMsgId");
					newHeader.Value = szOrigMessageID;

					mailitem.Message.RootPart.Headers.ReplaceChild(newHeader, i);
				}
			}
		}
		
		// return the current Message-ID header value, or null if not found.
		// MUST be called BEFORE RenameMessageIDHeader mutates the header.
		private string GetMessageIDHeaderValue(MailItem mailitem)
		{
			if (mailitem == null || mailitem.Message == null || mailitem.Message.RootPart == null) return null;
			try
			{
				foreach (Microsoft.Exchange.Data.Mime.Header h in mailitem.Message.RootPart.Headers)
				{
					if (h.Name.Equals("Message-ID", StringComparison.OrdinalIgnoreCase))
					{
						return h.Value;
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("warning: GetMessageIDHeaderValue: " + ex.Message, CATEGORY);
			}
			return null;
		}

		// restore the Message-ID header from X-OldMsgId
		private void RestoreMessageIDHeader(MailItem mailitem, string messageId)
		{
			if (mailitem == null || mailitem.Message == null || mailitem.Message.RootPart == null) return;
			if (string.IsNullOrEmpty(messageId)) return;
			try
			{
				foreach (Microsoft.Exchange.Data.Mime.Header hx in mailitem.Message.RootPart.Headers)
				{
					if (hx.Name.Equals("X-OldMsgId", StringComparison.OrdinalIgnoreCase) && string.Equals(hx.Value, messageId, StringComparison.Ordinal))
					{
						Microsoft.Exchange.Data.Mime.Header msgIdHeader = Microsoft.Exchange.Data.Mime.Header.Create("Message-ID");
						msgIdHeader.Value = messageId;
						mailitem.Message.RootPart.Headers.ReplaceChild(msgIdHeader, hx);
						return;
					}
				}
				Trace.WriteLine("warning: RestoreMessageIDHeader: X-OldMsgId not found, Message-ID left unrestored", CATEGORY);
			}
			catch (Exception ex)
			{
				Trace.WriteLine("error: RestoreMessageIDHeader: " + ex.Message, CATEGORY);
			}
		}

		private void add_guid_property(MailItem m, ref Guid guid)
		{
			System.Exception err = null;

			// Get the guid if it is already in the message properties and if not generate
			// a new guid and add it to the message properties
			//
			try
			{
				if (m.Properties.Keys.Contains(LandetroAvRoutingAgent.GuidProperty) == true)
				{
					guid = (Guid)m.Properties[LandetroAvRoutingAgent.GuidProperty];
				}
				else
				{
					// generate a new guid
					guid = Guid.NewGuid();
					// add a new key property for the guid
                    m.Properties[LandetroAvRoutingAgent.GuidProperty] = guid;
				}
			}
			catch(System.Exception e)
			{
				err = e;
			}

			if (err != null) 
			{
				Trace.WriteLine("error: add_guid_property: " + err.Message, CATEGORY);
			}
		}
		
		private Settings m_settings;

		// Project Multi-Item
		//
		private ItemSourceContext m_itemsourcecontext151;
		private ItemSourceContext m_itemsourcecontext154;

		// CoreFlags
		[System.Flags]
			public enum CoreFlags
		{
			RemoveFromQueue = 1 << 0,
			ModifyContent = 1 << 1,
			RemovePart = 1 << 2,
			ScanFailed = 1 << 3,
			Quarantine = 1 << 4
		};
		
		private const string CATEGORY = "LandetroAvRoutingAgent";
		private const string GuidProperty = @"{9B87EB21-9F4C-49cf-950E-A08E39AF3DE6}";
		private const string DirectorySenderDnProperty = @"Microsoft.Exchange.Transport.DirectoryData.Sender.DistinguishedName";
		private const string AuthenticatedProperty = @"{F8BBCD59-0692-4311-ACDB-D7E4A14F4D41}";
		
		// Cached IP addresses of this server
		private static IPAddress[] s_localHostIps;
	}

	/// <summary>
	/// Native imports used by the agent.
	/// </summary>
	internal class NativeMethods
	{
		/// <summary>
		/// Creates the native property bag passed to the scan engine.
		/// </summary>
		[DllImport("propbag_x64.dll", PreserveSig = false)]
		public static extern IPropertyBag CreatePropertyHolder();

		[DllImport("kernel32.dll", CharSet=CharSet.Auto)]
		[return: MarshalAs(UnmanagedType.U4)]
		public static extern int GetTempFileName(String lpPathName
			, String lpPrefixString
			, [MarshalAs(UnmanagedType.U4)] uint uUnique
			, StringBuilder lpTempFileName);

		
		// prevent instantiation of the class, we only use this
		// for imports.
		//
		private NativeMethods() {}
	}
}

/*
 * Delivers an already formatted MIME message by copying its bytes from a stream into a
 * MessageObject, adjusting the subject, Message-ID and ALK property, and submitting it with an
 * envelope naming the sender and recipients. The single-recipient overload just wraps the address
 * in an array. Every failure is traced under the NS.MailDeliveryService category and rethrown, so
 * callers still see the exception, and the using block disposes the message object whether
 * submission succeeds or fails.
 */
#region Using directives

using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using LANDETRO.MimeCOM;
using MEC.Configuration.Base;

#endregion

namespace MEC.NotificationServices
{
    public class NotificationServicesMailDelivery : IMailDeliveryService
    {
        /// <summary>
        /// Copy buffer size: 5 KB, that is 5,120 bytes per read from the source stream.
        /// </summary>
        const int BuffLen = 5 * 1024;
        const string CATEGORY = "NS.MailDeliveryService";
        
        #region IMailDeliveryService Members

        public void Send(string sender, string recipient, Stream mimeMessageStream, string subject = null, string messageId = null, string alk = null)
        {
            Send(sender, new string[] { recipient }, mimeMessageStream, subject, messageId, alk);
        }

        public void Send(string sender, string[] recipients, Stream mimeMessageStream, string subject = null, string messageId = null, string alk = null)
        {
            try
            {
                Trace.WriteLine("Creating message object...", CATEGORY);

                // create message object
                using(MessageObject message = new MessageObject())
                {
                    Trace.WriteLine("Writing to message object...", CATEGORY);

                    // read bytes from stream and write them 
                    byte[] buff = new byte[BuffLen];
                    // Starts at 1 so the loop is entered; the real exit is the break on a
                    // zero-byte read. Reading starts at the stream's current position, which is
                    // not rewound here.
                    int readLen = 1;
                    while(readLen > 0)
                    {
                        readLen = mimeMessageStream.Read(buff, 0, BuffLen);
                        if (readLen <= 0) // if no bytes read, stop reading
                            break;

                        // A short read is copied into an exact-size array so bytes left over from
                        // an earlier full chunk are not written. For a 12,000-byte stream the
                        // reads give 5,120, 5,120 and 1,760 bytes, the last going through this
                        // branch, then 0 ends the loop.
                        if (readLen != BuffLen) // if the bytes read is less than buffer, trim array
                        {
                            byte[] buff2 = new byte[readLen];
                            Array.Copy(buff, buff2, readLen);
                            
                            // write to message object
                            message.Write(buff2);
                            continue; // keep reading until the stream reports no more bytes
                        }
                        
                        // write to message object
                        message.Write(buff);
                    }

                    // Headers and properties below are changed only after the whole body has been
                    // written and flushed.
                    message.Flush();

                    // modify properties
                    if (!string.IsNullOrEmpty(subject))
                    {
                        message["subject"] = subject;
                    }
                    if (!string.IsNullOrEmpty(messageId))
                    {
                        Trace.WriteLine("Renaming Message-ID to Old-Message-ID...", CATEGORY);
                        // The caller's Message-ID is kept under Old-Message-ID and the Message-ID
                        // header is set to an empty string.
                        message["Old-Message-ID"] = messageId;
                        message["Message-ID"] = string.Empty;
                    }
                    if (!string.IsNullOrEmpty(alk))
                    {
                        message.AddProperty("ALK", alk);
                    }

                    // create recipients
                    MessageEnvelope msgEnv = new MessageEnvelope();

                    // modify from
                    msgEnv.Sender = sender;
                    Trace.WriteLine("Delivering from: " + sender, CATEGORY);

                    // modify to
                    foreach (string recipient in recipients)
                    {
                        msgEnv.AddRecipient(recipient);
                        Trace.WriteLine("Sending to: " + recipient, CATEGORY);
                    }

                    // submit message
                    try
                    {
                        Trace.WriteLine("Submitting to notification services ...");
                        message.Submit(msgEnv);
                    }
                    catch
                    {
                        // Logged here and again by the outer handler, so a submission failure
                        // produces both traces before the rethrow.
                        Trace.WriteLine("ERROR: The mail submission for pickup service failed.", CATEGORY);
                        throw;
                    }
                }                
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ERROR: Message: " + ex.Message, CATEGORY);
                Trace.WriteLine("ERROR: Stack Trace: " + ex.StackTrace, CATEGORY);
                Trace.WriteLine("ERROR: Source: " + ex.Source, CATEGORY);
                throw;
            }
        }

        #endregion
    }
}

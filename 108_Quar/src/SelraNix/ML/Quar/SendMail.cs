/*
 * Sends mail through the notification services messaging and notification subsystems. One method
 * streams a whole stored message in, marks its subject with "[SPAM]" and submits it to an
 * envelope. The other resolves a notification template with XML and reports failure as false
 * instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Mail;
using System.Net.Mime;

using MEC.NotificationServices;

namespace SelraNix.ML.Quar
{
    class SendMail
    {
        private static string _cat = "QuarQA";

        /// <summary>
        /// Copies from the stream's current position in 5120-byte chunks; exceptions are not caught
        /// here and reach the caller.
        /// </summary>
        public static void SendWholeEMail(System.IO.Stream fs, string sender, string[] recipients)
        {
            long size = fs.Length;
            NotificationServices ns = (NotificationServices)NotificationServices.CreateInstance();
            MessagingSubsystem m = ns.GetMessaging();
            int mid = m.CreateMessage();

            byte[] b = new byte[1024 * 5];
            int nBytesRead = 1;

            while (nBytesRead > 0)
            {
                nBytesRead = fs.Read(b, 0, 1024 * 5);

                if (nBytesRead <= 0)
                    break;

                // A short read is copied into an exactly sized array so bytes left from the
                // previous chunk are not written, e.g. 12000 bytes go out as 5120, 5120 and 1760.
                if (nBytesRead != 1024 * 5)
                {
                    byte[] nb = new byte[nBytesRead];

                    Array.Copy(b, nb, nBytesRead);

                    m.Write(mid, nb);
                    continue;
                }

                m.Write(mid, b);
            }

            m.Flush(mid);
            debug("Message Written " + size);

            // The subject is read after Flush, from the written message, e.g. "Offer" becomes
            // "[SPAM] Offer".
            string sub = m.GetHeader(mid, "subject");
            m.SetHeader(mid, "subject", "[SPAM] " + sub);

            MessageEnvelope en = new MessageEnvelope();
            en.Sender = sender;

            foreach (string r in recipients)
                en.AddRecipient(r);

            m.Submit(mid, en);            
        }

        /// <summary>
        /// Any exception from creation, template resolution or submission is traced and returned as
        /// false.
        /// </summary>
        public static bool SendNotification(string url, string sender, string[] recipients, string xml)
        {
            try
            {
                NotificationServices ns = (NotificationServices)NotificationServices.CreateInstance();
                NotificationSubsystem n = ns.GetNotifications();

                int i = n.CreateNotification(url);
                n.ResolveTemplates(i, xml);

                MessageEnvelope en = new MessageEnvelope();
                en.Sender = sender;

                foreach (string r in recipients)
                    en.AddRecipient(r);

                n.Submit(i, en);

                return true;
            }
            catch (Exception e)
            {
                error(e.ToString());

                return false;
            }
        }

        private static void debug(string msg)
        {
            Trace.WriteLine(msg, _cat);            
        }

        private static void error(string msg)
        {
            Trace.WriteLine("error:" + msg, _cat);            
        }
    }
}

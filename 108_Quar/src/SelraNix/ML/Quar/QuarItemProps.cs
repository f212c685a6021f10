/*
 * Properties of one quarantined message as the store keeps and lists them.
 */
using System;

namespace SelraNix.ML.Quar
{
    [Serializable]
    public class QuarItemProps
    {
        /// <summary>Id the caller wants the item stored under (the e-mail's unique id); empty lets the store choose.</summary>
        public string itemid;

        public string ID { get; set; }
        /// <summary>The store's short number of the item.</summary>
        public long ShortID { get; set; }
        public string MsgID { get; set; }
        public string Recipients { get; set; }
        public string Sender { get; set; }
        public string Subject { get; set; }
        public string ThreatReport { get; set; }
        /// <summary>The same report; callers spell it both ways.</summary>
        public string threatreport { get { return ThreatReport; } set { ThreatReport = value; } }
        public int? Module { get; set; }
        public DateTime? Received { get; set; }
        public DateTime? Quarantined { get; set; }
        public string Server { get; set; }
        /// <summary>The users (recipients' ids) that still hold a copy.</summary>
        public string[] Users { get; set; }

        public static QuarItemProps CreateQuarItemProps(string msgid, string recipients, string sender, string subject,
                                                        string blockreport, int pid, DateTime prctime, DateTime nowtime, string server)
        {
            QuarItemProps p = new QuarItemProps();
            p.MsgID = msgid;
            p.Recipients = recipients;
            p.Sender = sender;
            p.Subject = subject;
            p.ThreatReport = blockreport;
            p.Module = pid;
            p.Received = prctime;
            p.Quarantined = nowtime;
            p.Server = server;
            return p;
        }
    }
}

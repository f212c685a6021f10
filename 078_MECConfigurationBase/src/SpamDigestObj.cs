/*
 * Holds spam digest settings as two parallel groups, one for the administrator and one for
 * recipients. Each group has an on/off flag, frequency fields and content flags. A send-to-list
 * choice and a map of recipients keyed by integer are shared. Only the recipients group has a
 * blocked-spam-list flag.
 */
namespace MEC.Configuration.Base
{
    using System;
    using System.Collections.Generic;

    [Serializable()]
    public class SpamDigestObj
    {
        public bool IsSendAdminDigest { get; set; }
        public SpamDigestFrequency FrequencyForAdmin { get; set; }
        public SpamDigestWeekFrequency WeekFrequencyForAdmin { get; set; }
        public int MonthFrequencyForAdmin { get; set; }
        public int HourFrequencyForAdmin { get; set; }
        public bool IsIncludeEmailAndSpamCountToAdmin { get; set; }
        public bool IsIncludeSpamPerFilterToAdmin { get; set; }

        public bool IsSendRecipientDigest { get; set; }
        public SpamDigestFrequency FrequencyForRecipient { get; set; }
        public SpamDigestWeekFrequency WeekFrequencyForRecipient { get; set; }
        public int MonthFrequencyForRecipient { get; set; }
        public int HourFrequencyForRecipient { get; set; }
        public bool IsIncludeEmailAndSpamCountToRecipient { get; set; }
        public bool IsIncludeSpamPerFilterToRecipient { get; set; }
        public bool IsIncludeBlockedSpamListToRecipient { get; set; }

        public SpamDigestSendToList SendToList { get; set; }
        /// <summary>
        /// Starts as an empty dictionary, so reads are non-null until the setter replaces it; the
        /// setter accepts null.
        /// </summary>
        private Dictionary<int, string> recepientList = new Dictionary<int, string>();
        public Dictionary<int, string> RecepientList { get { return recepientList; } set { recepientList = value; } }

    }
}

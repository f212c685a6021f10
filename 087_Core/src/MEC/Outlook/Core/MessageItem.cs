/*
 * Carries one mail message's store identifiers, sender details and subject, together with the
 * requested anti-spam actions, the service result and the notification text to show. It is a plain
 * property bag with no behaviour of its own.
 */
using System;
using MEC.Configuration.Base;

namespace MEC.Outlook.Core
{
    public class MessageItem
    {
        public string EntryID { 
            get; set; 
        }
        public string StoreID
        {
            get; set;
        }
        public string SenderEmailAddress { 
            get; set;
        }
        public string SenderEmailDomain
        {
            get; set;
        }
        public string SenderName { 
            get; set; 
        }
        public string Subject { 
            get; set; 
        }
        /// <summary>
        /// This is a flags value, so several AntiSpamAction bits can be requested at once.
        /// </summary>
        public AntiSpamAction Action { 
            get; set; 
        }
        public ClientAccessResult Result
        {
            get; set;
        }
        public bool UseEmailDomain
        {
            get; set;
        }
        public string Notification
        {
            get; set;
        }
        public string NotificationTitle
        {
            get; set;
        }
        public bool Sanitized
        {
            get; set;
        }

    }
}

/*
 * A mail monitoring (journaling) rule set: whose mail in which direction is copied to a user,
 * group or address, with sender/recipient rules and exceptions.
 */
using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base
{
    [Serializable]
    public class MailMonitoringObj
    {
        public MailMonitoringObj()
        {
            User = new MailMonitoringUserObj();
            Rules = new List<MailMonitoringRule>();
            SenderExceptions = new List<MailMonitoringUserObj>();
            RecipientExceptions = new List<MailMonitoringUserObj>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsEnabled { get; set; }
        public MailMonitoringDirection Direction { get; set; }
        /// <summary>Where the copies go.</summary>
        public MailMonitoringUserObj User { get; set; }
        public List<MailMonitoringRule> Rules { get; set; }
        public List<MailMonitoringUserObj> SenderExceptions { get; set; }
        public List<MailMonitoringUserObj> RecipientExceptions { get; set; }
    }

    [Serializable]
    public class MailMonitoringRule
    {
        public MailMonitoringRule()
        {
            Sender = new MailMonitoringUserObj();
            Recipient = new MailMonitoringUserObj();
        }

        public int Id { get; set; }
        public MailMonitoringUserObj Sender { get; set; }
        public MailMonitoringUserObj Recipient { get; set; }
    }

    /// <summary>A user (by directory id), group or address, with its resolved display form.</summary>
    [Serializable]
    public class MailMonitoringUserObj
    {
        public int Id { get; set; }
        public MailMonitoringObjectType ObjectType { get; set; }
        public string Object { get; set; }
        public string ResolvedObject { get; set; }
    }
}

/*
 * A message contract for one content-filtering rule. It describes where the rule applies
 * (direction, internal mail, the Users list and ExcludeUsers), which message parts to check, how
 * SearchString is matched and what to do on a match. Each new rule gets a fresh brace-wrapped GUID
 * as ID, an empty OldDisplayName and an empty Users list. KnownType entries name AFAttachment and
 * RuleUsers for a data-contract serializer.
 */
using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base.ContentFilteringRules
{
    [Serializable]
    [System.ServiceModel.MessageContract]
    [System.Runtime.Serialization.KnownType(typeof(AFAttachment))]
    [System.Runtime.Serialization.KnownType(typeof(RuleUsers))]
    public class AdvancedFiltering
    {
        public AdvancedFiltering()
        {
            // The "B" format gives 32 hex digits in groups wrapped in braces, such as
            // {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}, so every new rule starts with a distinct ID.
            ID = Guid.NewGuid().ToString("B");
            OldDisplayName = String.Empty;
            Users = new List<RuleUsers>();
        }

        [System.ServiceModel.MessageHeader]
        public virtual string ID { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual string DisplayName { get; set; }

        /// <summary>
        /// An int with no range or uniqueness check in this class; ordering among rules is left to
        /// callers.
        /// </summary>
        [System.ServiceModel.MessageHeader]
        public virtual int Priority { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual bool ExcludeUsers { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual bool Enabled { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual bool Inbound { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual bool Outbound { get; set; }

        /// <summary>
        /// Inbound, Outbound and ScanInternal are separate bools, so any combination of them can be
        /// set.
        /// </summary>
        [System.ServiceModel.MessageHeader]
        public virtual bool ScanInternal { get; set; }

        /// <summary>
        /// Each message part has its own flag, so a rule can check any mix of headers, subject,
        /// body, attachment name and attachment content.
        /// </summary>
        [System.ServiceModel.MessageHeader]
        public virtual bool CheckHeaders { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual bool CheckSubject { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual bool CheckBody { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual bool CheckAttachmentName { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual bool CheckAttachmentContent { get; set; }

        /// <summary>
        /// Five independent bools rather than one enum, and nothing here stops more than one from
        /// being true at once.
        /// </summary>
        [System.ServiceModel.MessageHeader]
        public virtual bool StartsWith { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual bool EndsWith { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual bool Contains { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual bool MatchesExactly { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual bool MatchesRegex { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual string SearchString { get; set; }

        /// <summary>
        /// An int whose meaning this class does not define, and which has no range check.
        /// </summary>
        [System.ServiceModel.MessageHeader]
        public virtual int ActionType { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual bool NotifyUser { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual bool NotifyManager { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual bool Log { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual string LogFile { get; set; }

        /// <summary>
        /// LogFile and MoveToFolder are free strings stored as given, with no path checks.
        /// </summary>
        [System.ServiceModel.MessageHeader]
        public virtual string MoveToFolder { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual bool Block { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual bool AutoSanitize { get; set; }

        /// <summary>
        /// Starts empty rather than null; no code here keeps it in step with DisplayName.
        /// </summary>
        [System.ServiceModel.MessageHeader]
        public virtual string OldDisplayName { get; set; }

        /// <summary>
        /// The constructor creates this list empty, but the setter can replace it with any list.
        /// </summary>
        [System.ServiceModel.MessageHeader]
        public virtual IList<RuleUsers> Users { get; set; }

    }
}

/*
 * Describes what to do with a message a filter acts on: an action type, then paired switches and
 * values for delivering to a mailbox subfolder, sending to an address, saving to a folder, tagging
 * with text, appending the block reason to the subject and logging to a path.
 */
using System;

namespace MEC.Configuration.Base
{
    [Serializable()]
    public class GenericActionsObj
    {
        public ActionType ActionType { get; set; }
        public bool IsDeliverEmailToMailbox { get; set; }
        public ActionDeliveryType ActionDeliveryType { get; set; }
        public string ExchangeMailboxSubfolder { get; set; }
        public bool IsSendToEmail { get; set; }
        public string SendToEmail { get; set; }
        public bool IsSaveToSpecifiedFolder { get; set; }
        public string SaveToSpecifiedFolder { get; set; }
        public bool IsTagEmailWithText { get; set; }
        public string TagEmailWithText { get; set; }
        public ActionTagType ActionTagType { get; set; }
        public bool IsAppendBlockReasonToSubject { get; set; }
        public bool IsLog { get; set; }
        public string LogPath { get; set; }
    }
}

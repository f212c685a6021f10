/*
 * Pairs a message entry ID with a reference count and its MessageItem.
 */
namespace MEC.Outlook.Core
{
    public class ProcessedMessage
    {
        public string EntryID { get; set; }
        public int RefCount { get; set; }
        public MessageItem Item { get; set; }
    }
}

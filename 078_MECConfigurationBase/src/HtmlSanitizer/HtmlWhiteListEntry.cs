/*
 * Same shape as HtmlExclusionEntry but used for sanitizer whitelist entries: a numeric ID, a
 * ParentID string and the entry text, all sent as WCF message headers.
 */
namespace MEC.Configuration.Base.HtmlSanitizer
{
    [System.Serializable]
    [System.ServiceModel.MessageContract]
    public class HtmlWhiteListEntry : IHtmlEntry
    {
        [System.ServiceModel.MessageHeader]
        public virtual int ID { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual string ParentID { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual string Entry { get; set; }
    }
}

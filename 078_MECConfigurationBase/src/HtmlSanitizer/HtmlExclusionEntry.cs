/*
 * One exclusion entry for the HTML sanitizer, sent as a WCF message contract. Its numeric ID, its
 * ParentID string and its entry text each travel as message headers.
 */
namespace MEC.Configuration.Base.HtmlSanitizer
{
    [System.Serializable]
    [System.ServiceModel.MessageContract]
    public class HtmlExclusionEntry : IHtmlEntry
    {
        [System.ServiceModel.MessageHeader]
        public virtual int ID { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual string ParentID { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual string Entry { get; set; }
    }
}

namespace SelraNix.ML.QSS {
    /**
     * The IQuarFilterDef interface.
     * 
     * <p>A filter def object encapsulated all the data that is in a filter object.
     * The main purpose of this new interface is for scalability issues. With a
     * filter def object, a filter can be created much faster, only the list of
     * snapshot for the filter has to be enumerated to create a filter after that.
     * This makes it possible to create filter faster. Filter managers should be
     * redesigned to utilize this type of objects.
     */
    public interface IQuarFilterDef {
        string FilterId { get; }

        string FilterDisplayName { get; set; }
        bool SysFilter { get; set; }

        bool AutoPurgeEnabled { get; set; }
        int AutoPurgeInterval { get; set; }

        bool RssFeedEnabled { get; set; }
        int RssFeedUpdateInterval { get; set; }
        int RssFeedMaxItems { get; set; }
        bool RssPrivacyGuidEnabled { get; set; }
        string RssPrivacyGuid { get; set; }

        string FilterDefString { get; set; }
        string SpamFilterDefString { get; set; }
    }
}

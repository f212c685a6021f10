namespace SelraNix.ML.QSS {
    /**
     * This is the base interface for quarantine filters. All supported filters
     * should derive from this one.
     */
    public interface IQuarFilterBase
        : IQuarFilterLoad, IQuarFilterSave, IQuarFilterSortProps {
        string FilterDisplayName { get; set; }

        bool AutoPurgeEnabled { get; set; }
        int AutoPurgeInterval { get; set; }

        bool RssFeedEnabled { get; set; }
        int RssFeedUpdateInterval { get; set; }
        int RssFeedMaxItems { get; set; }
    }
}

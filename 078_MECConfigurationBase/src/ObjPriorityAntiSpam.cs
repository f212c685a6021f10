/*
 * Models the ordered list of anti-spam filters. FilterPriorityObj keeps FilterObj entries, each
 * with an id, name, priority, filter level and SMTP priority, and sorts them by Priority on every
 * read. DefaultFilters builds a separate list from the current filters, gives each known filter id
 * a fixed level and starting priority, then sorts and renumbers those priorities from 1. That
 * default list is built on first read and cached, so later changes to Filters do not reach it.
 */
using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base
{
    [Serializable()]
    public class FilterPriorityObj
    {
        /// <summary>
        /// Starts empty, so a fresh instance sorts and returns an empty list.
        /// </summary>
        private List<FilterObj> filters = new List<FilterObj>();
        /// <summary>
        /// Null until DefaultFilters is first read; afterwards it holds the cached defaults.
        /// </summary>
        private List<FilterObj> defaultFilters;

        public List<FilterObj> Filters
        {
            get
            {
                // Sorts the stored list in place and returns that same instance, not a copy.
                // List.Sort is not stable, so filters with equal Priority may change their
                // relative order between reads.
                filters.Sort(CompareFiltersByPriority);
                return filters;
            }
            set { filters = value; }
        }
        public List<FilterObj> DefaultFilters
        {
            get
            {
                // Once built, the cached list is returned as is, even if Filters has been replaced
                // or edited since.
                if (defaultFilters != null)
                    return defaultFilters;

                defaultFilters = new List<FilterObj>();

                // Reading through the Filters property also sorts the live list in place as a side
                // effect.
                foreach (FilterObj f in Filters)
                {
                    // Each default is a new object that copies only Name and Id; the image strings
                    // stay empty and IsMultipleFilterLevels stays false.
                    FilterObj defaultFilterObj = new FilterObj();
                    defaultFilterObj.Name = f.Name;
                    defaultFilterObj.Id = f.Id;

                    // An id that matches no case keeps FilterLevel at the enum's zero value and
                    // Priority and SMTPPriority at 0, so it sorts ahead of every known filter.
                    switch (defaultFilterObj.Id)
                    {
                        // Only this filter gets the SMTPData level. Four filters get a nonzero
                        // SMTPPriority: email size 4, server reputation 1, attachment inspection 2
                        // and header 3; the rest keep 0.
                        case (int)FilterTypeEnum.EmailSizeFilter:
                            defaultFilterObj.FilterLevel = FilterLevelType.SMTPData;
                            defaultFilterObj.Priority = 1;
                            defaultFilterObj.SMTPPriority = 4;
                            break;
                        case (int)FilterTypeEnum.WorldwideCountryLocationFilter:
                            defaultFilterObj.FilterLevel = FilterLevelType.FullEmail;
                            defaultFilterObj.Priority = 2;
                            break;
                        case (int)FilterTypeEnum.SMTPServerReputationFilter:
                            defaultFilterObj.FilterLevel = FilterLevelType.FullEmail;
                            defaultFilterObj.Priority = 3;
                            defaultFilterObj.SMTPPriority = 1;
                            break;
                        case (int)FilterTypeEnum.NewSenderFilter:
                            defaultFilterObj.FilterLevel = FilterLevelType.FullEmail;
                            defaultFilterObj.Priority = 4;
                            break;
                        case (int)FilterTypeEnum.BannedExtensionAttachmentFilter:
                            defaultFilterObj.FilterLevel = FilterLevelType.FullEmail;
                            defaultFilterObj.Priority = 5;
                            break;
                        case (int)FilterTypeEnum.ExploitFilter:
                            defaultFilterObj.FilterLevel = FilterLevelType.FullEmail;
                            defaultFilterObj.Priority = 6;
                            break;
                        case (int)FilterTypeEnum.OutboundSpamSuspectFilter:
                            defaultFilterObj.FilterLevel = FilterLevelType.FullEmail;
                            defaultFilterObj.Priority = 7;
                            break;
                        case (int)FilterTypeEnum.AttachmentInspectionFilter:
                            defaultFilterObj.FilterLevel = FilterLevelType.FullEmail;
                            defaultFilterObj.Priority = 8;
                            defaultFilterObj.SMTPPriority = 2;
                            break;
                        case (int)FilterTypeEnum.SPFPolicyFilter:
                            defaultFilterObj.FilterLevel = FilterLevelType.FullEmail;
                            defaultFilterObj.Priority = 9;
                            break;
                        case (int)FilterTypeEnum.MultipartToTextHtmlRatioFilter:
                            defaultFilterObj.FilterLevel = FilterLevelType.FullEmail;
                            defaultFilterObj.Priority = 10;
                            break;
                        case (int)FilterTypeEnum.HijackRuleFilter:
                            defaultFilterObj.FilterLevel = FilterLevelType.FullEmail;
                            defaultFilterObj.Priority = 11;
                            break;
                        case (int)FilterTypeEnum.DenyList:
                            defaultFilterObj.FilterLevel = FilterLevelType.FullEmail;
                            defaultFilterObj.Priority = 12;
                            break;
                        case (int)FilterTypeEnum.AllowList:
                            defaultFilterObj.FilterLevel = FilterLevelType.FullEmail;
                            defaultFilterObj.Priority = 13;
                            break;
                        case (int)FilterTypeEnum.HeaderFilter:
                            defaultFilterObj.FilterLevel = FilterLevelType.FullEmail;
                            defaultFilterObj.Priority = 14;
                            defaultFilterObj.SMTPPriority = 3;
                            break;
                        case (int)FilterTypeEnum.HTMLFilter:
                            defaultFilterObj.FilterLevel = FilterLevelType.FullEmail;
                            defaultFilterObj.Priority = 15;
                            break;
                        case (int)FilterTypeEnum.KeywordsFilter:
                            defaultFilterObj.FilterLevel = FilterLevelType.FullEmail;
                            defaultFilterObj.Priority = 16;
                            break;
                        case (int)FilterTypeEnum.FuzzyFilter:
                            defaultFilterObj.FilterLevel = FilterLevelType.FullEmail;
                            defaultFilterObj.Priority = 17;
                            break;
                        case (int)FilterTypeEnum.SpamQuestionnaire:
                            defaultFilterObj.FilterLevel = FilterLevelType.FullEmail;
                            defaultFilterObj.Priority = 18;
                            break;
                        case (int)FilterTypeEnum.RBLFilter:
                            defaultFilterObj.FilterLevel = FilterLevelType.FullEmail;
                            defaultFilterObj.Priority = 19;
                            break;
                    }

                    defaultFilters.Add(defaultFilterObj);
                }

                // The starting priorities assigned above decide the order; the loop below then
                // discards their values.
                defaultFilters.Sort(CompareFiltersByPriority);

                // Renumbering makes priorities dense from 1: if only the size, reputation and RBL
                // filters exist, their 1, 3 and 19 become 1, 2 and 3.
                for (int i = 0; i < defaultFilters.Count; i++)
                {
                    defaultFilters[i].Priority = i + 1;
                }

                return defaultFilters;
            }
        }

        /// <summary>
        /// Orders by ascending Priority for List.Sort, returning 0 on a tie; explicit comparison
        /// avoids the overflow that subtracting extreme int values would cause. A null entry throws
        /// here.
        /// </summary>
        public static int CompareFiltersByPriority(FilterObj x, FilterObj y)
        {
            if (x.Priority == y.Priority)
                return 0;
            else if (x.Priority > y.Priority)
                return 1;
            else
                return -1;
        }
    }

    /// <summary>
    /// One filter's entry in the priority list. Priority sets its order in FilterPriorityObj, while
    /// SMTPPriority is a separate number that the defaults set only for some filters; UpImg and
    /// DownImg start as empty strings.
    /// </summary>
    [Serializable()]
    public class FilterObj
    {
        private string upImg = "";
        private string downImg = "";

        public string Name { get; set; }
        public int Priority { get; set; }
        public FilterLevelType FilterLevel { get; set; }
        public string UpImg { get { return upImg; } set { upImg = value; } }
        public string DownImg { get { return downImg; } set { downImg = value; } }
        public int Id { get; set; }
        public bool IsMultipleFilterLevels { get; set; }
        public int SMTPPriority { get; set; }
    }
}

/*
 * Bundles the inputs for one report run (requesting user, From value, filters, date range, sort
 * order and extension) into a mutable object filled by a single constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MEC.Reporting.Base;

namespace MEC.Reporting.ReportHelper
{
   public class ReportGenSettings
    {
       public string RequestedUser { get; set; }
       public string From { get; set; }
       /// <summary>
       /// Holds the caller's list itself rather than a copy, so later changes to that list show up
       /// here.
       /// </summary>
       public List<UserCommunicationReportFilter> Filters { get; set; }
       public DateTime StartDate { get; set; }
       public DateTime EndDate { get; set; }
       public SearchSorting SortBy { get; set; }
       public string Extension { get; set; }

       /// <summary>
       /// Assigns each argument straight to its property without checks, so nulls or a StartDate
       /// after EndDate are kept as given.
       /// </summary>
       public ReportGenSettings(string requestedUser, string from, List<UserCommunicationReportFilter> filters,
                                   DateTime startDate, DateTime endDate, SearchSorting sortBy, string extension)
       {
           RequestedUser = requestedUser;
           From = from;
           Filters = filters;
           StartDate = startDate;
           EndDate = endDate;
           SortBy = sortBy;
           Extension = extension;
      }

    }
}

/*
 * Models for the dashboard. EventLogs wraps a list of EventLogConfig entries and reports whether
 * any error or warning was logged in the past hour. DashboardCentralizationObj carries the role,
 * host and reachability of the configuration server and of the quarantine-and-reporting server.
 * The hour checks keep no cached result and are worked out again on each read.
 */
using MEC.Configuration.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Telerik.Web.UI;
using MailEssentials.StringsProvider;
using SelraNix.Configuration;


namespace SelraNix.Configuration
{
    public class EventLogs
    {
        /// <summary>
        /// True when at least one entry is an Error dated no earlier than one hour before the local
        /// time of the read. An entry exactly one hour old still counts because the test is &gt;=.
        /// An entry drops out once it ages past the hour.
        /// </summary>
        public bool HasErrorInLastHour
        {
            get
            {
                //err has value with errors in the last 1 hour
                IEnumerable<EventLogConfig> err = eventLogConfigs.Where(
                   delegate (EventLogConfig eventLogConfig)
                   {
                       return eventLogConfig.EntryType == EventLogEntryType.Error && eventLogConfig.Date >= DateTime.Now.AddHours(-1); ;
                   });


                return err.Count() > 0;

            }
        }

        /// <summary>
        /// Uses the same test as HasErrorInLastHour, but only Warning entries can make it true.
        /// </summary>
        public bool HasWarningInLastHour
        {
            get
            {
                //war has value with warnings in the last 1 hour
                IEnumerable<EventLogConfig> war = eventLogConfigs.Where(
                   delegate (EventLogConfig eventLogConfig)
                   {
                       return eventLogConfig.EntryType == EventLogEntryType.Warning && eventLogConfig.Date >= DateTime.Now.AddHours(-1);
                   });


                return war.Count() > 0;

            }
        }

        public List<EventLogConfig> EventLogConfigs
        {
            get
            {
                return eventLogConfigs;
            }
            set
            {
                eventLogConfigs = value;
            }

        }

        /// <summary>
        /// Starts as an empty list, so both checks return false until entries are added or the list
        /// is replaced.
        /// </summary>
        private List<EventLogConfig> eventLogConfigs = new List<EventLogConfig>();
    }

    public class DashboardCentralizationObj
    {
        public string ConfigurationRole { get; set; }
        public string ConfigurationHost { get; set; }
        public bool IsConfigurationAccessible { get; set; }
        public string QuarAndReportRole { get; set; }
        public string QuarAndReportHost { get; set; }
        public bool IsQuarAndReportAccessible { get; set; }

    }
}

/*
 * Result of scanning one item: its id, whether malware was found, which follow-up actions apply,
 * and the threat report text. The report's attachment name is always SecurityReport.html, whatever
 * the report holds.
 */
using System;
using MEC.ExInfoStore;

namespace MEC.ExInfoStore
{
    internal class ScanStatus
    {
        internal ScanStatus(String id, Boolean isMalware)
        {
            this.ID = id;
            this.IsMalware = isMalware;
        }

        internal String ID { get; set; }
        internal Boolean IsMalware { get; set; }
        internal Boolean AddSecurityNotice { get; set; }
        internal Boolean DeleteAttachment { get; set; }
        internal Boolean DeleteParentItem { get; set; }
        internal String ThreatReport { get; set; }

        internal String ThreatReportName
        {
            get
            {
                return "SecurityReport.html";
            }
        }
    }
}

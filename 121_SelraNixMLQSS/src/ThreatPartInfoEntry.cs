/*
 * Holds three values (a plug-in id, a priority and a detail string), set once in the constructor
 * and exposed only through read-only getters, so an entry cannot change after creation.
 */
using System;
using System.Security.Principal;

using SelraNix.ML.QSS;

namespace SelraNix.ML.QSS
{
   public class ThreatPartInfoEntry
    {
        private Int32 m_nScanPlugInId;
        private Int32 m_nScanPlugInThreatPriority;
        private String m_sThreatDetail;

        /// <summary>
        /// Arguments are stored as passed with no checks, so any Int32 priority is kept and a null
        /// detail stays null.
        /// </summary>
        public ThreatPartInfoEntry(Int32 ScanPlugInId, Int32 ScanPlugInThreatPriority, String ThreatDetail)
        {
            this.m_nScanPlugInId = ScanPlugInId;
            this.m_nScanPlugInThreatPriority = ScanPlugInThreatPriority;
            this.m_sThreatDetail = ThreatDetail;
        }

        public Int32 ScanPlugInId
        {
            get
            {
                return m_nScanPlugInId;
            }
        }

        public Int32 ScanPlugInThreatPriority
        {
            get
            {
                return m_nScanPlugInThreatPriority;
            }
        }

        public String ThreatDetail
        {
            get
            {
                return m_sThreatDetail;
            }
        }
    }
}

/*
 * Holds IP DNS blocklist settings: an enabled flag, a list of IPDNS entries and an actions object,
 * with the list and the actions object created empty along with the instance.
 */
using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base
{
    [Serializable]
    public class IPDNSBlocklistObj
    {
        private List<IPDNS> ipDnss = new List<IPDNS>();
        private GenericActionsObj actions = new GenericActionsObj();

        public bool IsEnabled { get; set; }

        public List<IPDNS> IPDNSs
        {
            get { return ipDnss; }
            set { ipDnss = value; }
        }

        public GenericActionsObj Actions
        {
            get { return actions; }
            set { actions = value; }
        }
    }
}

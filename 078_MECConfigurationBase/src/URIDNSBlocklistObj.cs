/*
 * Holds one URI DNS blocklist setting: an on/off switch, a list of URIDNS entries and a
 * GenericActionsObj. Both members are built with the object, so a new instance returns an empty
 * list and actions, not null.
 */
using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base
{
    [System.SerializableAttribute()]
    public class URIDNSBlocklistObj
    {
        public bool IsEnabled { get; set; }

        public List<URIDNS> URIDNSs
        {
            get { return this.uriDnss; }
            set { this.uriDnss = value; }
        }

        private List<URIDNS> uriDnss = new List<URIDNS>();

        public GenericActionsObj Actions
        {
            get { return this.actions; }
            set { this.actions = value; }
        }
        private GenericActionsObj actions = new GenericActionsObj();
        
    }
}

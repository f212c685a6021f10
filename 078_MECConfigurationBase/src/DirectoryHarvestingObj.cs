/*
 * Holds directory harvesting settings: a lookup connection (Server, Port, the IsSLL flag, Version,
 * BaseDN, a bind flag and user credentials), BlockNonExistentNumber, and the actions to apply. The
 * constructor seeds the selectable versions with 2 and 3, and Actions starts as a new object, so
 * it is not null unless a caller sets it to null.
 */
using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base
{
    [Serializable()]
    public class DirectoryHarvestingObj
    {
        private GenericActionsObj actions = new GenericActionsObj();

        public DirectoryHarvestingObj()
        {
            AvailableVersion = new List<int>();
            AvailableVersion.Add(2);
            AvailableVersion.Add(3);
        }

        public bool IsEnabled { get; set; }
        public DirectoryHarvestingLookupType DirectoryHarvestingLookupType { get; set; }
        public string Server { get; set; }
        public int Port { get; set; }
        public bool IsSLL { get; set; }
        public int Version { get; set; }
        public string BaseDN { get; set; }
        public bool IsAnonymouseBind { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public int BlockNonExistentNumber { get; set; }
        public GenericActionsObj Actions { get { return actions; } set { actions = value; } }
        public List<int> AvailableVersion { get; set; }
    }
}

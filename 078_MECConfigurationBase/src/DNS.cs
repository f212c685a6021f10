/*
 * One DNS blocklist server entry (base of IPDNS and URIDNS): its name, place in the list, whether
 * it is used, and whether it is ticked in the list page.
 */
using System;

namespace MEC.Configuration.Base
{
    [Serializable]
    public class DNS
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Priority { get; set; }
        public Status Status { get; set; }
        public bool IsSelected { get; set; }
    }
}

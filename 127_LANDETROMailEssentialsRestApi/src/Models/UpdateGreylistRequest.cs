// Body of POST api/appmanager/greylist/update: each value that is set replaces the current one.
using System.Collections.Generic;
using MEC.Configuration.Base;

namespace LANDETRO.MailEssentials.RestApi.Models.Requests
{
    public class UpdateGreylistRequest
    {
        public bool? IsEnabled { get; set; }
        public int? BlockPeriod { get; set; }
        public int? PassPeriod { get; set; }
        public int? AuthMaintPeriod { get; set; }
        public int? TempMaintInterval { get; set; }
        public int? AuthMaintInterval { get; set; }
        public bool? UseIpWhitelist { get; set; }
        public bool? UseEmailWhitelist { get; set; }
        public List<GreyListExclusion> IpExclusions { get; set; }
        public List<GreyListExclusion> EmailExclusions { get; set; }
        public List<GreyListExclusion> DomainExclusions { get; set; }
    }
}

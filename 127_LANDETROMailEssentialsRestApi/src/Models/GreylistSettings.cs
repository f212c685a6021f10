// The greylist settings kept in the greylisting table of config.mdb, as AntispamConfigDbHelper reads and writes them.
using System;

namespace LANDETRO.MailEssentials.RestApi.Models
{
    public class GreylistSettings
    {
        public DateTime? LastTempMaintenance { get; set; }
        public DateTime? LastAuthMaintenance { get; set; }
        public bool UseIpWhitelist { get; set; }
        public bool UseEmailWhitelist { get; set; }
        public string GreylistDatabasePath { get; set; }
    }
}

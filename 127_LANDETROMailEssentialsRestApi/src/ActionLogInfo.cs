/*
 * Plain settable record describing one log: name, path, size, last change time and enabled flag.
 */
using System;

namespace LANDETRO.MailEssentials.RestApi
{
    public class ActionLogInfo
    {
        public string Name { get; set; }
        public string LogPath { get; set; }
        public long Size { get; set; }
        public DateTime LastModified { get; set; }
        public bool IsEnabled { get; set; }
    }
}

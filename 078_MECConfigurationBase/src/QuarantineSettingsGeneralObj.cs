/*
 * Holds general quarantine settings: the store folder, the store size as text, the free disk space
 * and the email retention.
 */
using System;

namespace MEC.Configuration.Base
{
    [Serializable]
    public class QuarantineSettingsGeneralObj
    {
        public string SpamQuarantineStoreFolder { get; set; }
        public string QuarntineStoreSize { get; set; }
        public decimal FreeDiskSpace { get; set; }
        public int EmailRetention { get; set; }
    }
}

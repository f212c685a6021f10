/*
 * A serializable set of antivirus scanning switches plus a Library string. It has no logic, so
 * callers decide what each flag sets off.
 */
using System;

namespace MEC.Configuration.Base
{
    [System.SerializableAttribute()]
    public class VSAPIObj
    {
        public bool IsEnabled { get; set; }

        public bool IsBackgroundScanningEnabled { get; set; }

        public bool IsProactiveScanningEnabled { get; set; }

        public bool IsReloadNow { get; set; }

        public string Library { get; set; }
    }
}

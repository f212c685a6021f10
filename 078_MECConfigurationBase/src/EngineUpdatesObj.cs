/*
 * Carries one engine's update row: the engine with its display text and logo, the last update as a
 * nullable time plus a preformatted string, status with its text, licensing, and an enabled flag.
 */
using System;

namespace MEC.Configuration.Base
{
    [Serializable()]
    public class EngineUpdatesObj
    {
        public string Logo { get; set; }
        public EngineEnum Engine { get; set; }
        public string EngineText { get; set; }
        public DateTime? LastUpdate { get; set; }
        public string LastUpdateString { get; set; }
        public UpdateStatusMessage Status { get; set; }
        public string StatusText { get; set; }
        public LicensingStatus License { get; set; }
        public bool IsEnabled { get; set; }
    }
}

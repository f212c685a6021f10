/*
 * Groups general and per-user quarantine settings. The constructor creates both parts, so neither
 * is null on a new instance unless it is later reassigned.
 */
using System;

namespace MEC.Configuration.Base
{
    [Serializable]
    public class QuarantineSettingsObj
    {
        public QuarantineSettingsObj()
        {
            this.GeneralSettings = new QuarantineSettingsGeneralObj();
            this.UserSettingsObj = new QuarantineSettingsUserSettingsObj();
        }
        public QuarantineSettingsGeneralObj GeneralSettings { get; set; }
        public QuarantineSettingsUserSettingsObj UserSettingsObj { get; set; }
    }
}

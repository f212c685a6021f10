/*
 * A message contract for general settings: the administrator e-mail and a serial string. These are
 * sent under the fixed ID "<General>", which the constructor assigns.
 */
using System;

namespace MEC.Configuration.Base.GeneralSettings
{
    [Serializable]
    [System.ServiceModel.MessageContract]
    public class GeneralSettingsSync
    {
        #region rule name

        private const string GeneralRuleId = "<General>";

        #endregion

        #region constructor

        public GeneralSettingsSync()
        {
            ID = GeneralRuleId;
            // Both strings start empty rather than null, so readers of a new instance get an empty
            // string.
            AdministratorEmail = String.Empty;
            Serial = String.Empty;
        }

        #endregion

        #region header Properties

        [System.ServiceModel.MessageHeader]
        public virtual string ID { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual string AdministratorEmail { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual string Serial { get; set; }

        #endregion
    }
}

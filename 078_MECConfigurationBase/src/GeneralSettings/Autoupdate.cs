/*
 * A message contract for update connection settings, chiefly the proxy: server, port, user name,
 * password and two switches held as ints. Every new instance is tagged with the fixed ID
 * "<Global>" through its constructor. The properties themselves have no logic.
 */
using System;

namespace MEC.Configuration.Base.GeneralSettings
{
    [Serializable]
    [System.ServiceModel.MessageContract]
    public class Autoupdate
    {
        #region rule name

        private const string GlobalRuleId = "<Global>";

        #endregion

        #region constructor

        public Autoupdate()
        {
            ID = GlobalRuleId;
        }

        #endregion


        #region header Properties

        [System.ServiceModel.MessageHeader]
        public virtual string ID { get; set; }

        /// <summary>
        /// Both proxy switches are ints, not bools; this class gives no meaning to particular
        /// values and stores whatever it receives.
        /// </summary>
        [System.ServiceModel.MessageHeader]
        public virtual int IsProxyEnabled { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual int IsProxyAuthenticationEnabled { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual string ProxyServer { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual string ProxyUsername { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual string ProxyPassword { get; set; }

        /// <summary>
        /// Stored as given, with no range check in this class.
        /// </summary>
        [System.ServiceModel.MessageHeader]
        public virtual int ProxyPort { get; set; }

        #endregion
    }
}

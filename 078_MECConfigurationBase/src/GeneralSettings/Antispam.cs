/*
 * A message contract for the antispam switch. Every instance is created with the fixed ID "1", set
 * from a private constant.
 */
using System;

namespace MEC.Configuration.Base.GeneralSettings
{
    [Serializable]
    [System.ServiceModel.MessageContract]
    public class Antispam
    {
        #region rule name

        private const string AntispamRuleId = "1";

        #endregion


        #region constructor

        public Antispam()
        {
            ID = AntispamRuleId;
        }

        #endregion

        #region header Properties

        [System.ServiceModel.MessageHeader]
        public virtual string ID { get; set; }

        /// <summary>
        /// An int rather than a bool, so any value travels; this class does not restrict it to
        /// particular numbers.
        /// </summary>
        [System.ServiceModel.MessageHeader]
        public virtual int IsEnabled { get; set; }
        #endregion
    }
}

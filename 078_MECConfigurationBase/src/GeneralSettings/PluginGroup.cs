/*
 * Lists the plugin kinds as distinct powers of two, and defines a message contract that pairs a
 * string ID with an int enable value.
 */
using System;

namespace MEC.Configuration.Base.GeneralSettings
{
    /// <summary>
    /// Each value has its own bit, so several can be combined into one int: DomainBL | AntiSpam
    /// gives 1 + 16 = 17.
    /// </summary>
    public enum PluginTypes
    {
        DomainBL = 1,
        DomainWL = 2,
        URIDNRBL = 4,
        IPBlocklisting = 8,
        AntiSpam = 16,
        HTMLSanitizer = 32,
        ContentFiltering = 64
    }


    [Serializable]
    [System.ServiceModel.MessageContract]
    public class PluginGroup
    {
        #region constructor

        /// <summary>
        /// Unlike the other settings contracts, this constructor assigns no ID, so ID stays null
        /// until a caller sets it.
        /// </summary>
        public PluginGroup()
        {
        }

        #endregion


        #region header Properties

        [System.ServiceModel.MessageHeader]
        public virtual string ID { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual int IsEnabled { get; set; }

        #endregion

    }
}

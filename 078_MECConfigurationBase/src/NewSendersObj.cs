using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base
{
    /// <summary>
    /// New Senders object
    /// </summary>
    [Serializable]
    public class NewSendersObj
    {
        private List<NewSenderException> newSenderExceptionList = new List<NewSenderException>();
        private GenericActionsObj actions = new GenericActionsObj();

        /// <summary>
        /// Enable New Senders, true if enabled, false otherwise
        /// </summary>
        public bool isEnabled { get; set; }

        /// <summary>
        /// Determine if the new senders feature can be enabled
        /// </summary>
        public bool CanBeEnabled { get; set; }

        /// <summary>
        /// Enable New Senders Exception List, true if enabled, false otherwise
        /// </summary>
        public bool isNewSendersExceptionListEnabled { get; set; }

        /// <summary>
        /// Exception List which contains the NewSenderException entities
        /// </summary>
        public List<NewSenderException> NewSenderExceptionList
        {
            get { return newSenderExceptionList; }
            set { newSenderExceptionList = value; }
        }

        /// <summary>
        /// The GenericActionsObj instance which contains the actions settings.
        /// </summary>
        public GenericActionsObj Actions
        {
            get { return actions; }
            set { actions = value; }
        }

    }
}

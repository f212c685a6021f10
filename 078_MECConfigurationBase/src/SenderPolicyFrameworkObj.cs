using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base
{
    [Serializable]
    public class SenderPolicyFrameworkObj
    {
        private GenericActionsObj actions = new GenericActionsObj();
        private List<SenderPolicyExceptionObj> ipExceptions = new List<SenderPolicyExceptionObj>();
        private List<SenderPolicyExceptionObj> emailExceptions = new List<SenderPolicyExceptionObj>();
        public SenderPolicyBlockLevel SenderPolicyBlockLevel { get; set; }
        /// <summary>
        /// Object of type GenericActionsObj which contains information about the Actions page
        /// </summary>
        public GenericActionsObj Actions
        {
            get { return actions; }
            set { actions = value; }
        }

        /// <summary>
        /// True if the IP Exception list is active
        /// </summary>
        public bool IsIPExceptionListActive { get; set; }

        /// <summary>
        /// List of exception IP's
        /// </summary>
        public List<SenderPolicyExceptionObj> IPExceptions
        {
            get { return ipExceptions; }
            set { ipExceptions = value; }
        }

        /// <summary>
        /// True if the Internet domain exception list is active
        /// </summary>
        public bool IsEmailExceptionList { get; set; }

        /// <summary>
        /// List of exception email's
        /// </summary>
        public List<SenderPolicyExceptionObj> EmailExceptions
        {
            get { return emailExceptions; }
            set { emailExceptions = value; }
        }

    }
}

/*
 * Gathers grey list settings: an enabled flag, separate email and IP exclusion lists each with its
 * own flag, and an actions object.
 */
using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base
{
    [Serializable]
    public class GreylistObj
    {
        /// <summary>
        /// The lists and the actions object start as empty instances, so a new object can be filled
        /// without null checks, though the setters accept any replacement, including null.
        /// </summary>
        private List<GreyListExclusion> emailExclusions = new List<GreyListExclusion>();
        private List<GreyListExclusion> ipExclusions = new List<GreyListExclusion>();
        private GenericActionsObj actions = new GenericActionsObj();
        public bool IsEnabled { get; set; }

        public bool IsEmailExlude { get; set; }

        public List<GreyListExclusion> EmailExclusions
        {
            get { return emailExclusions; }
            set { emailExclusions = value; }
        }

        public bool IsIPExlude { get; set; }

        public List<GreyListExclusion> IpExclusions
        {
            get { return ipExclusions; }
            set { ipExclusions = value; }
        }

        public GenericActionsObj Actions
        {
            get { return actions; }
            set { actions = value; }
        }
    }
}

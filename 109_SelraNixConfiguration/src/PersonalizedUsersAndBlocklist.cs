/*
 * Serializable holder pairing a display name and SID with a list of blocklisted emails; the
 * parameterless constructor keeps an empty list, the other stores whatever list it is given.
 */
using System;
using System.Collections.Generic;

namespace SelraNix.Configuration
{
    [Serializable]
    public class PersonalizedUsersAndBlocklist
    {
        public PersonalizedUsersAndBlocklist()
        {

        }

        public PersonalizedUsersAndBlocklist(string displayName, string SID, List<string> blocklistedEmails)
        {
            DisplayName = displayName;
            this.SID = SID;
            BlocklistedEmails = blocklistedEmails;
        }

        public String DisplayName
        {
            get; set;
        }

        public String SID
        {
            get; set;
        }

        /// <summary>
        /// Starts empty so a default-constructed instance has a list until the setter replaces it.
        /// </summary>
        private List<string> blocklistedEmails = new List<string>();

        public List<string> BlocklistedEmails
        {
            get
            {
                return blocklistedEmails;
            }
            set
            {
                blocklistedEmails = value;
            }
        }
    }
}

/*
 * Ties one whitelisted address to a single user, who is named both as a directory user and by SID,
 * for the personalized whitelist. IsSelected is carried along with each entry.
 */
using System;

namespace MEC.Configuration.Base
{
    [System.SerializableAttribute()]
    public class WhitelistPersonalObj
    {
        private bool isSelected;

        public bool IsSelected
        {
            get { return this.isSelected; }
            set { this.isSelected = value; } 
        }

        /// <summary>
        /// AD user
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// SID information
        /// </summary>
        public string SID { get; set; }

        /// <summary>
        /// The email to whitelist
        /// </summary>
        public string WhitelistedEmail { get; set; }
    }
}

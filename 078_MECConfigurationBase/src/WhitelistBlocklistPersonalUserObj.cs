/*
 * Holds one user's data for the personal allow and block list code: the owning user name, a SID
 * and that user's email addresses. Addresses can come in as a list through Emails or as one
 * semicolon-delimited string through the write-only AliasesString. Both paths end up in the same
 * private list.
 */
using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base
{
    /// <summary>
    /// Class representing a User in the database used by the WhitelistBlocklist classes
    /// </summary>
    [Serializable]
    public class WhitelistBlocklistPersonalUserObj
    {
        /// <summary>
        /// Name of the user that owns the Addresslist.
        /// </summary>
        /// <value>
        /// The user.
        /// </value>
        public string User { get; set; }
        /// <summary>
        /// Gets or sets Aliases in String format.
        /// Semicolon delimited Emails.
        /// </summary>
        /// <value>
        /// The aliases string.
        /// </value>
        public string AliasesString
        {
            set
            {
                // Null or empty input is ignored. Otherwise each non-empty piece is appended to
                // the current list without clearing it, so "a@x;;b@x" adds two entries, and
                // setting the string twice adds both sets.
                if (!string.IsNullOrEmpty(value))
                {
                    string[] split = value.Split(';');
                    foreach (string s in split)
                    {
                        if(!string.IsNullOrEmpty(s))
                            emails.Add(s);
                    }
                }
            }
        }
        /// <summary>
        /// String list representing the aliases in a list format
        /// </summary>
        /// <value>
        /// The list of aliases/email addresses.
        /// </value>
        public List<string>Emails
        {
            get
            {
                return emails;
            }
            set
            {
                emails = value;
            }
        }
        /// <summary>
        /// String Identifing the User
        /// </summary>
        /// <value>
        /// The SID of the user..
        /// </value>
        public string SID { get; set; }

        /// <summary>
        /// Starts as an empty list so AliasesString can append before Emails is ever assigned.
        /// Assigning Emails swaps in the caller's list, and later AliasesString calls append to
        /// that list.
        /// </summary>
        private List<string> emails = new List<string>();
    }
}

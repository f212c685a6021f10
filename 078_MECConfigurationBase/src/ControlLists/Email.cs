/*
 * Pairs an integer EmailID with an address that is truncated to 200 characters whenever it is set.
 */
using System;
using System.Linq;

namespace MEC.Configuration.Base.ControlLists
{
    public class Email
    {
        private string _emailAddress;

        /// <summary>
        /// the unique integer identifier
        /// </summary>
        public virtual int EmailID { get; set; }

        /// <summary>
        /// The email address
        /// </summary>
        public virtual string EmailAddress
        {
            get
            {
                return _emailAddress;
            }
            set
            {
                // Math.Min keeps Substring in range: a 150-character value is kept whole, while a
                // 250-character one keeps its first 200.
                _emailAddress = value.Substring(0, Math.Min(200, value.Length));
            }
        }


    }
}

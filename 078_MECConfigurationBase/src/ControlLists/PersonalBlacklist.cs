/*
 * Defines the personal block and allow list entries, which are sent as WCF message contracts and
 * described as NH mapping targets. Each entry is keyed by a composite of an email and a user.
 * PersonalBlacklistId gives that key value equality through its Email and User parts, and a hash
 * built from the address text and the SID that falls back to the numeric ids. The entry
 * constructors either build fresh Email and User objects from strings or copy ids from existing
 * objects. User here is the ControlLists type with a database id and SID, not the role-holding
 * User of MEC.Configuration.Base.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace MEC.Configuration.Base.ControlLists
{
    /// <summary>
    /// Default implementation of the PersonalBlacklistId
    /// </summary>
    [Serializable]
    [MessageContract]
    public class PersonalBlacklistId : IEquatable<PersonalBlacklistId>
    {
        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>
        /// The email.
        /// </value>
        [MessageHeader]
        public virtual Email EmailId { get; set; }

        /// <summary>
        /// Gets or sets the user.
        /// </summary>
        /// <value>
        /// The user.
        /// </value>
        [MessageHeader]
        public virtual User UserId { get; set; }

        /// <summary>
        /// Equalses the specified other.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        public bool Equals(PersonalBlacklistId other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Two null parts count as equal and a null on only one side does not. Non-null parts
            // are compared by their id and their address or SID text.
            return SameEmail(EmailId, other.EmailId)
                   && SameUser(UserId, other.UserId);
        }

        internal static bool SameEmail(Email a, Email b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            return a.EmailID == b.EmailID && string.Equals(a.EmailAddress, b.EmailAddress);
        }

        internal static bool SameUser(User a, User b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            return a.UserId == b.UserId && string.Equals(a.Sid, b.Sid);
        }

        /// <summary>
        /// Equalses the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // http://intellitect.com/how-to-correctly-implement-the-iequatable-interface-and-equals-and-gethashcode/
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact same runtime type, so an instance of a derived type never equals
            // a plain PersonalBlacklistId, even with equal parts.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((PersonalBlacklistId)obj);
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            int returnvalue = 0;
            // A null EmailId or UserId adds nothing. The address hash is taken, then XORed with
            // the SID hash, each only when that string has non-whitespace text.
            if (EmailId != null && !string.IsNullOrEmpty(EmailId.EmailAddress) && !string.IsNullOrWhiteSpace(EmailId.EmailAddress))
            {
                returnvalue = EmailId.EmailAddress.GetHashCode();
            }
            if (UserId != null && !string.IsNullOrEmpty(UserId.Sid) && !string.IsNullOrWhiteSpace(UserId.Sid))
            {
                returnvalue = returnvalue ^ UserId.Sid.GetHashCode();
            }
            // Zero means neither string contributed, or their hashes cancelled out. The numeric
            // ids then decide: for example, EmailID 5 and UserId 3 give 5 ^ 3 = 6.
            if (returnvalue != 0)
                return returnvalue;

            return (EmailId == null ? 0 : EmailId.EmailID) ^ (UserId == null ? 0 : UserId.UserId);
        }
    }

    /// <summary>
    /// Default implementation of the PersonalBlacklist
    /// </summary>
    [Serializable]
    [MessageContract]
    public class PersonalBlacklist
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        [MessageHeader]
        public virtual PersonalBlacklistId Id { get; set; }

        /// <summary>
        /// Constructor for use with the CommunicationObj.
        /// </summary>
        public PersonalBlacklist()
        { }

        /// <summary>
        /// Constructor for use with Tungsten-Guard DB class.
        /// </summary>
        /// <param name="email">strung email.</param>
        /// <param name="user">string user.</param>
        public PersonalBlacklist(string email, string user)
        {
            // Only the address and the SID are filled in. The new User's numeric UserId stays 0
            // and its UserEmails list starts empty.
            Id = new PersonalBlacklistId { EmailId = new Email { EmailAddress = email }, UserId = new User { Sid = user } };
        }
    }

    /// <summary>
    /// Default implementation of the PersonalWhitelist
    /// </summary>
    [Serializable]
    [MessageContract]
    public class PersonalWhitelist
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        [MessageHeader]
        public virtual PersonalWhitelistId Id { get; set; }

        public PersonalWhitelist()
        { }

        public PersonalWhitelist(Email email, User user)
        {
            Id = new PersonalWhitelistId();
            // Copies only the id and address from email, and the id and SID from user, into new
            // objects. The whitelist therefore does not share the caller's instances, and the
            // copied User starts with an empty UserEmails list.
            Id.EmailId = new Email { EmailID = email.EmailID, EmailAddress = email.EmailAddress };
            Id.UserId = new User { UserId = user.UserId, Sid = user.Sid };
        }

        public PersonalWhitelist(string email, string user)
        {
            // Sets only the address and the SID, leaving the new User's numeric UserId at 0.
            Id = new PersonalWhitelistId { EmailId = new Email { EmailAddress = email }, UserId = new User { Sid = user } };
        }
    }

    /// <summary>
    /// This class is used by NH Mapping
    /// logic behind the word user is i made this be a mapping for a table User and the role 
    /// the user is mapped to in the DB. It there so fluent NH could build its query.
    /// It deal with a user can have member of the group Sid, but we never want to have the Group Sid in this table so thats why its call user.
    /// The datastoreRole table has a row of UserName not RoleName because of this.
    /// </summary>
    public class User
    {
        /// <summary>
        /// This is the Auto Incrumented ID row in the DB.
        /// </summary>
        public virtual int UserId { get; set; }

        /// <summary>
        /// This is the Security identifier of the user. The NH mapping has it this to a unique row in the db.
        /// </summary>
        public virtual string Sid { get; set; }

        /// <summary>
        /// Use to get all emails associated with the Sid.
        /// </summary>
        public virtual IList<string> UserEmails { get; set; }

        /// <summary>
        /// Constructer for NH
        /// </summary>

        public User()
        {
            // Starts UserEmails as an empty list so callers can add addresses without a null
            // check. The public setter can still replace it with another list.
            UserEmails = new List<string>();
        }
    }
}

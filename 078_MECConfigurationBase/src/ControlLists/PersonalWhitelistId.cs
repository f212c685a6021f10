/*
 * A composite key for a personal whitelist row, built from an Email and a User, with value
 * equality over both parts. Equals compares EmailId and UserId by their ids and texts.
 * GetHashCode mixes the address text with the user's Sid and falls back to the numeric ids when
 * both strings are blank.
 */
using System;

namespace MEC.Configuration.Base.ControlLists
{
    [Serializable]
    [System.ServiceModel.MessageContract]
    public class PersonalWhitelistId : IEquatable<PersonalWhitelistId>
    {

        [System.ServiceModel.MessageHeader]
        public virtual Email EmailId { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual User UserId { get; set; }

        public bool Equals(PersonalWhitelistId other)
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
            return PersonalBlacklistId.SameEmail(EmailId, other.EmailId) && PersonalBlacklistId.SameUser(UserId, other.UserId);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires an exact type match, so an instance of a derived type never equals a base
            // instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((PersonalWhitelistId)obj);
        }

        public override int GetHashCode()
        {
            var result = 0;

            // The hash is the address hash XOR the Sid hash, and either is skipped when its string
            // is blank.
            if (EmailId != null && !string.IsNullOrEmpty(EmailId.EmailAddress) && !string.IsNullOrWhiteSpace(EmailId.EmailAddress))
            {
                result = EmailId.EmailAddress.GetHashCode();
            }

            if (UserId != null && !string.IsNullOrEmpty(UserId.Sid) && !string.IsNullOrWhiteSpace(UserId.Sid))
            {
                result = result ^ UserId.Sid.GetHashCode();
            }

            // Only when both strings are blank, or their hashes cancel to 0, does the method fall
            // through. For example, EmailID 5 and UserId 3 then give 5 ^ 3 = 6.
            if (result != 0) return result;

            return (EmailId == null ? 0 : EmailId.EmailID) ^ (UserId == null ? 0 : UserId.UserId);
        }
    }
}

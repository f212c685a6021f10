/*
 * Pairs a recipient's user id with one email address; ADUsersLookup collects these into per-digest
 * lists.
 */
namespace MEC.QuarantineDigest
{
    internal class UserIdEmail
    {
        // Fields
        public string Email;
        public string UserId;

        // Methods
        public UserIdEmail(string sUserId, string sEmail)
        {
            this.UserId = sUserId;
            this.Email = sEmail;
        }
    }
}

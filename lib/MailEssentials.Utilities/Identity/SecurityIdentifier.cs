using System;
using System.Text;

namespace MailEssentials.Utilities.Identity
{
    /// <summary>
    /// A Windows security identifier read from its binary form (an AD objectSid); ToString gives the S-1-... form.
    /// </summary>
    public class SecurityIdentifier
    {
        private readonly string value;

        private SecurityIdentifier(string value)
        {
            this.value = value;
        }

        /// <summary>Revision (1 byte), sub-authority count (1), identifier authority (6, big-endian), sub-authorities (4 each, little-endian).</summary>
        public static SecurityIdentifier CreateFromSid(byte[] sid)
        {
            if (sid == null || sid.Length < 8 || sid.Length < 8 + 4 * sid[1])
                throw new ArgumentException("Not a binary security identifier", "sid");
            long authority = 0;
            for (int i = 2; i < 8; i++)
                authority = (authority << 8) | sid[i];
            StringBuilder text = new StringBuilder("S-" + sid[0] + "-" + authority);
            for (int i = 0; i < sid[1]; i++)
                text.Append("-").Append(BitConverter.ToUInt32(sid, 8 + 4 * i));
            return new SecurityIdentifier(text.ToString());
        }

        /// <summary>Splits "DOMAIN\user" or "user@domain"; both stay null for a name of neither form.</summary>
        public static void ParseDomainAndUsername(string account, ref string domain, ref string username)
        {
            if (string.IsNullOrEmpty(account))
                return;
            int i = account.IndexOf('\\');
            if (i > 0)
            {
                domain = account.Substring(0, i);
                username = account.Substring(i + 1);
                return;
            }
            i = account.LastIndexOf('@');
            if (i > 0)
            {
                username = account.Substring(0, i);
                domain = account.Substring(i + 1);
            }
        }

        /// <summary>The SID of the domain the machine is joined to (throws when it is in none).</summary>
        public static SecurityIdentifier GetDomainSid()
        {
            using (var domain = System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain())
            using (var entry = domain.GetDirectoryEntry())
                return CreateFromSid((byte[])entry.Properties["objectSid"].Value);
        }

        /// <summary>A well-known SID of the domain (e.g. its Administrator account).</summary>
        public static SecurityIdentifier CreateWellKnownSid(System.Security.Principal.WellKnownSidType type, SecurityIdentifier domainSid)
        {
            var sid = new System.Security.Principal.SecurityIdentifier(type, new System.Security.Principal.SecurityIdentifier(domainSid.value));
            return new SecurityIdentifier(sid.Value);
        }

        /// <summary>The account name of the SID, without its domain.</summary>
        public string Name
        {
            get
            {
                string account = new System.Security.Principal.SecurityIdentifier(value).Translate(typeof(System.Security.Principal.NTAccount)).Value;
                int i = account.IndexOf('\\');
                return i < 0 ? account : account.Substring(i + 1);
            }
        }

        public override string ToString()
        {
            return value;
        }
    }
}

/*
 * Resolves Windows security identifiers through P/Invoke into advapi32 and Netapi32. Each result
 * is wrapped in a SecurityIdentifier that holds the raw bytes, the string form, the account name,
 * the account type and the domain. Each SID lookup makes two calls: the first passes empty buffers
 * to learn the sizes needed, and the second allocates and asks again. The domain-aware methods
 * first query the machine's join state. When the machine is joined to a domain, they resolve the
 * domain name to its SID and build the requested well-known SID relative to it. Most failures
 * throw an exception that carries the Win32 error code; IsJoinedToDomain returns false instead.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LANDETRO.Installer.Actions
{
    /// <summary>
    /// Stateless static helpers: nothing is cached, so each call queries the system again.
    /// </summary>
    public class Userlookup
    {
        #region Constants
        private const int NO_ERROR = 0;
        /// <summary>
        /// The sizing calls return this code when the buffer is too small. The required size has
        /// then been written back through the ref count.
        /// </summary>
        private const int ERROR_INSUFFICIENT_BUFFER = 122;
        /// <summary>
        /// Handled like ERROR_INSUFFICIENT_BUFFER: the sizing calls accept either code as the
        /// signal to allocate and retry.
        /// </summary>
        private const int ERROR_INVALID_FLAGS = 1004;
        #endregion

        #region External Functions

        /// <summary>
        /// Function reference for win32 CreateWellKnownSid
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int CreateWellKnownSid(WellKnownSidType wellKnownSidType,
            byte[] pDomainSid, IntPtr pSid, ref uint cbSid);

        /// <summary>
        /// Function reference for win32 CreateWellKnownSid
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int CreateWellKnownSid(WellKnownSidType wellKnownSidType,
            IntPtr pDomainSid, IntPtr pSid, ref uint cbSid);

        /// <summary>
        /// Function reference for win32 CreateWellKnownSid
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int CreateWellKnownSid(
            WellKnownSidType wellKnownSidType,
            byte[] pDomainSid, byte[] pSid, ref uint cbSid);

        /// <summary>
        /// Fills in the account name and domain for a SID. cchName and cchReferencedDomainName go
        /// in as buffer capacities in characters.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        extern static bool LookupAccountSid(
            string lpSystemName,
            [MarshalAs(UnmanagedType.LPArray)] byte[] Sid,
            StringBuilder lpName,
            ref uint cchName,
            StringBuilder ReferencedDomainName,
            ref uint cchReferencedDomainName,
            out SID_NAME_USE peUse);

        /// <summary>
        /// Buffer-taking form, used for the second call once the sizes are known.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        extern static bool LookupAccountName(
            string lpSystemName,
            string lpAccountName,
            [MarshalAs(UnmanagedType.LPArray)] byte[] Sid,
            ref uint cbSid,
            StringBuilder ReferencedDomainName,
            ref uint cchReferencedDomainName,
            out SID_NAME_USE peUse);

        /// <summary>
        /// Null-pointer form, used for the first call so that the API only reports the SID and
        /// domain-name sizes it needs.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        extern static bool LookupAccountName(
            string lpSystemName,
            string lpAccountName,
            IntPtr Sid,
            ref uint cbSid,
            IntPtr ReferencedDomainName,
            ref uint cchReferencedDomainName,
            out SID_NAME_USE peUse);

        /// <summary>
        /// Writes a pointer to a system-allocated string in the S-1-... text form, which the caller
        /// must release with LocalFree.
        /// </summary>
        [DllImport("advapi32", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool ConvertSidToStringSid(
            [MarshalAs(UnmanagedType.LPArray)] byte[] pSID,
            out IntPtr ptrSid);
        
        [DllImport("kernel32.dll")]
        private static extern IntPtr LocalFree(IntPtr hMem);

        /// <summary>
        /// Returns a join status and a name buffer owned by Netapi32, which must be released with
        /// NetApiBufferFree.
        /// </summary>
        [DllImport("Netapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int NetGetJoinInformation(string server, out IntPtr domain, out NetJoinStatus status);

        [DllImport("Netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr Buffer);

        /// <summary>
        /// The order matches the Win32 NETSETUP_JOIN_STATUS values 0 to 3, which the join checks
        /// below branch on.
        /// </summary>
        private enum NetJoinStatus
        {
            NetSetupUnknownStatus = 0,
            NetSetupUnjoined,
            NetSetupWorkgroupName,
            NetSetupDomainName
        }

        /// <summary>
        /// Values 1 to 9 line up one for one with SecurityIdentifierType, so a returned use can be
        /// cast straight to it.
        /// </summary>
        private enum SID_NAME_USE
        {
            SidTypeUser = 1,
            SidTypeGroup,
            SidTypeDomain,
            SidTypeAlias,
            SidTypeWellKnownGroup,
            SidTypeDeletedAccount,
            SidTypeInvalid,
            SidTypeUnknown,
            SidTypeComputer
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Resolves an account or domain name on the local system to its SID. The first call passes
        /// null buffers so that cbSid and cchReferencedDomainName receive the required sizes. For
        /// example, if it reports cbSid = 24, a 24-byte array is allocated and the call is repeated
        /// with that count. Throws with the Win32 code when either call fails or when the string
        /// conversion fails.
        /// </summary>
        public static SecurityIdentifier LookupAccountSidByName(string accountName)
        {
            byte[] sid = null;
            uint cbSid = 0;
            var referencedDomainName = new StringBuilder();
            uint cchReferencedDomainName = 0;
            int err = 0;

            SID_NAME_USE sidUse;

            if (!LookupAccountName(null, accountName, IntPtr.Zero, ref cbSid, IntPtr.Zero, ref cchReferencedDomainName, out sidUse))
            {
                err = Marshal.GetLastWin32Error();
                if (err == ERROR_INSUFFICIENT_BUFFER || err == ERROR_INVALID_FLAGS)
                {
                    sid = new byte[cbSid];
                    // The capacity is in characters, matching the count the API returned.
                    referencedDomainName.EnsureCapacity((int)cchReferencedDomainName);
                    // Reset so that only a failure of the second call leaves err non-zero.
                    err = 0;
                    if (!LookupAccountName(null, accountName, sid, ref cbSid, referencedDomainName, ref cchReferencedDomainName, out sidUse))
                        err = Marshal.GetLastWin32Error();
                }
            }

            if (err == 0)
            {
                IntPtr stringSid;
                if (!ConvertSidToStringSid(sid, out stringSid))
                {
                    err = Marshal.GetLastWin32Error();
                    throw new Exception(string.Format("Could not convert sid to string. Error [#{0}]", err));
                }

                var sidString = Marshal.PtrToStringAuto(stringSid);
                // The string came from the system allocator, so it is freed once it has been
                // copied into a managed string.
                LocalFree(stringSid);

                // The stored name is the one passed in, not a name read back from the system.
                return new SecurityIdentifier(sid,sidString, 
                    accountName, (SecurityIdentifierType)sidUse, referencedDomainName.ToString());
            }
            else
                throw new Exception(string.Format("Failed to lookup account name [#{0}]", err));
        }

        /// <summary>
        /// Reports the machine's domain or workgroup name and which of the two it is. Returns true
        /// in both joined cases. It throws when the API call fails or the status is unknown or
        /// unjoined, so it never returns false.
        /// </summary>
        public static bool GetLocalDomainOrWorkgroup(out bool isDomain, out string domainOrWorkgroup)
       {
            IntPtr joinNameBuffer = IntPtr.Zero;
            try
            {
                NetJoinStatus status;
                var res = NetGetJoinInformation(null, out joinNameBuffer, out status);
                if (res == NO_ERROR)
                {
                    // The name is copied out before the finally block frees the Netapi32 buffer.
                    domainOrWorkgroup = Marshal.PtrToStringAuto(joinNameBuffer);
                    switch (status)
                    {
                        case NetJoinStatus.NetSetupDomainName:
                            isDomain = true;
                            return true;
                        case NetJoinStatus.NetSetupWorkgroupName:
                            isDomain = false;
                            return true;
                        default:
                            throw new System.Exception("Unknown join status or not joined at all");
                    }
                }
            }
            finally
            {
                // Runs on every exit path, including the throws, so the buffer is released exactly
                // once.
                if (joinNameBuffer != IntPtr.Zero)
                    NetApiBufferFree(joinNameBuffer);
            }
            throw new System.Exception("Unknown join status or not joined at all");
        }

        /// <summary>
        /// Returns true only for a domain join. Any API failure or other status gives false,
        /// without throwing.
        /// </summary>
        public static bool IsJoinedToDomain()
        {
            IntPtr joinNameBuffer = IntPtr.Zero;
            try
            {
                NetJoinStatus status;
                var res = NetGetJoinInformation(null, out joinNameBuffer, out status);
                if (res == NO_ERROR)
                    switch (status)
                    {
                        case NetJoinStatus.NetSetupDomainName:
                            return true;
                        case NetJoinStatus.NetSetupUnknownStatus:
                        case NetJoinStatus.NetSetupUnjoined:
                        case NetJoinStatus.NetSetupWorkgroupName:
                            return false;

                    }
            }
            finally
            {
                if (joinNameBuffer != IntPtr.Zero)
                    NetApiBufferFree(joinNameBuffer);
            }
            return false;
        }

        /// <summary>
        /// Builds the administrator account SID. On a domain-joined machine, the domain's own SID,
        /// found by looking up the domain name, is passed as the base; otherwise no domain SID is
        /// passed. The result is named through CreateSecurityIdentifierFromSid.
        /// </summary>
        public static SecurityIdentifier GetAdministratorUser()
        {
            var wellKnownSidType = WellKnownSidType.WinAccountAdministratorSid;

            string domainOrWorkgroup;
            bool isDomain;
            SecurityIdentifier domainAccountSid = null;

            if (GetLocalDomainOrWorkgroup(out isDomain, out domainOrWorkgroup))
            {
                if (isDomain)
                {
                    domainAccountSid = LookupAccountSidByName(domainOrWorkgroup);
                }
            }

            uint cbSid = 0;
            int err = 0;
            
            int result;
            // Both branches only ask for the required size in cbSid; no SID is written yet.
            if (domainAccountSid != null)
                result = CreateWellKnownSid(wellKnownSidType, domainAccountSid.Raw, IntPtr.Zero, ref cbSid);
            else
                result = CreateWellKnownSid(wellKnownSidType, IntPtr.Zero, IntPtr.Zero, ref cbSid);

            if (result == 0)
            {
                err = Marshal.GetLastWin32Error();
                if (err == ERROR_INSUFFICIENT_BUFFER || err == ERROR_INVALID_FLAGS)
                {
                    var sidBuffer = new byte[cbSid];
                    // Passing null as the byte array selects the overload whose pSid is a byte
                    // buffer, and null marshals as a null domain SID.
                    result = CreateWellKnownSid(wellKnownSidType, domainAccountSid != null ? domainAccountSid.Raw : null, sidBuffer, ref cbSid);
                    if (result > 0)
                    {
                        return CreateSecurityIdentifierFromSid(sidBuffer);
                    }
                    else
                    {
                        err = Marshal.GetLastWin32Error();
                    }
                }
                else
                {
                    // Any other error code stops here, with a different message from the final
                    // throw.
                    throw new System.Exception("CreateWellKnownSid returned an unhandled error " + err);
                }
            }
            // Reached when the fill call fails. Also reached, with err 0, if the sizing call
            // itself reports success.
            throw new Exception(string.Format("Could not get admin user [{0}][err: {1}]", result, err));
        }

        /// <summary>
        /// Returns the built-in Administrators group SID on a workgroup machine. When the machine
        /// is joined to a domain, it returns the Domain Admins SID relative to the domain's SID.
        /// </summary>
        public static SecurityIdentifier GetAdministratorsGroup()
        {
            var wellKnownSidType = WellKnownSidType.WinBuiltinAdministratorsSid;
            string domainOrWorkgroup = null;
            bool isDomain = false;
            SecurityIdentifier domainAccountSid = null;

            if (GetLocalDomainOrWorkgroup(out isDomain, out domainOrWorkgroup))
            {
                if (isDomain)
                {
                    // Domain Admins is a domain-relative SID, so it needs the domain SID looked up
                    // on the next line.
                    wellKnownSidType = WellKnownSidType.WinAccountDomainAdminsSid;
                    domainAccountSid = LookupAccountSidByName(domainOrWorkgroup);
                }
            }

            uint cbSid = 0;
            int result = CreateWellKnownSid(wellKnownSidType, domainAccountSid != null ? domainAccountSid.Raw : null, IntPtr.Zero, ref cbSid);
            int err = 0;

            if (result == 0)
            {
                err = Marshal.GetLastWin32Error();
                // Unlike GetAdministratorUser, an unexpected error code falls through to the final
                // throw rather than throwing on its own.
                if (err == ERROR_INSUFFICIENT_BUFFER || err == ERROR_INVALID_FLAGS)
                {
                    var sidBuffer = new byte[cbSid];
                    result = CreateWellKnownSid(wellKnownSidType, domainAccountSid != null ? domainAccountSid.Raw : null, sidBuffer, ref cbSid);

                    if (result > 0)
                    {
                        return CreateSecurityIdentifierFromSid(sidBuffer);
                    }
                    else
                        err = Marshal.GetLastWin32Error();
                }
            }

            throw new Exception(string.Format("Could not get admin group [{0}][err: {1}]", result, err));
        }

        /// <summary>
        /// Names a SID that has already been built: looks up its account name, domain and type,
        /// then converts it to string form. The name and domain buffers hold 255 characters each.
        /// </summary>
        private static SecurityIdentifier CreateSecurityIdentifierFromSid(byte[] sidBuffer)
        {
            uint nameSize = 255;
            uint refDomainNameSize = 255;
            var sbName = new StringBuilder((int)nameSize);
            var sbRefDomainName = new StringBuilder((int)refDomainNameSize);
            SID_NAME_USE snu;
            LookupAccountSid(null, sidBuffer, sbName, ref nameSize, sbRefDomainName,
                             ref refDomainNameSize, out snu);

            IntPtr stringSid;
            if (!ConvertSidToStringSid(sidBuffer, out stringSid))
            {
                throw new Exception(string.Format("Could not convert sid to string. Error [#{0}]", Marshal.GetLastWin32Error()));
            }
            var sidString = Marshal.PtrToStringAuto(stringSid);
            LocalFree(stringSid);

            return new SecurityIdentifier(sidBuffer, sidString, sbName.ToString(), (SecurityIdentifierType) snu, sbRefDomainName.ToString());
        }

        /// <summary>
        /// Works for any well-known type. The domain SID is supplied whenever the machine is
        /// domain-joined, whatever type is asked for. The exception names the requested type.
        /// </summary>
        public static SecurityIdentifier GetSecurityIdentifier(WellKnownSidType wellKnownSidType)
        {
            var wellKnownType = wellKnownSidType;

            string domainOrWorkgroup;
            bool isDomain;
            SecurityIdentifier domainAccountSid = null;

            if (GetLocalDomainOrWorkgroup(out isDomain, out domainOrWorkgroup))
            {
                if (isDomain)
                {
                    domainAccountSid = LookupAccountSidByName(domainOrWorkgroup);
                }
            }

            uint cbSid = 0;
            int result = CreateWellKnownSid(wellKnownType, domainAccountSid != null ? domainAccountSid.Raw : null, IntPtr.Zero, ref cbSid);
            int err = 0;

            if (result == 0)
            {
                err = Marshal.GetLastWin32Error();
                if (err == ERROR_INSUFFICIENT_BUFFER || err == ERROR_INVALID_FLAGS)
                {
                    var sidBuffer = new byte[cbSid];
                    result = CreateWellKnownSid(wellKnownType, domainAccountSid != null ? domainAccountSid.Raw : null, sidBuffer, ref cbSid);

                    if (result > 0)
                    {
                        return CreateSecurityIdentifierFromSid(sidBuffer);
                    }
                    else
                        err = Marshal.GetLastWin32Error();
                }
            }

            throw new Exception(string.Format("Could not get security identifier for well-known type [{0}][err: {1}]", wellKnownSidType, err));
        }
        #endregion
    }

    /// <summary>
    /// Mirrors SID_NAME_USE so that native results can be cast to it. Keep the two in the same
    /// order, with User at 1.
    /// </summary>
    public enum SecurityIdentifierType
    {
        User = 1,
        Group,
        Domain,
        Alias,
        WellKnownGroup,
        DeletedAccount,
        Invalid,
        Unknown,
        Computer
    }
}

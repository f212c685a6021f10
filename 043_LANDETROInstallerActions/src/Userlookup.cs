/*
 * Asks Netapi32 whether the local computer is joined to a domain. NetGetJoinInformation, called
 * with a null server, queries this machine and allocates a name buffer. The finally block frees
 * that buffer whenever its pointer is non-zero.
 */
using System;
using System.Runtime.InteropServices;


namespace LANDETRO.Installer.Actions
{
    public class Userlookup
    {
        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int NetGetJoinInformation(
            string server,
            out IntPtr domain,
            out NetJoinStatus status);

        [DllImport("Netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr Buffer);

        private const int NoError = 0;

        /// <summary>
        /// The members follow the NETSETUP_JOIN_STATUS order, so implicit numbering gives 0 to 3.
        /// </summary>
        private enum NetJoinStatus
        {
            NetSetupUnknownStatus = 0,
            NetSetupUnjoined,
            NetSetupWorkgroupName,
            NetSetupDomainName
        }

        public static bool IsJoinedToDomain()
        {
            IntPtr domain = IntPtr.Zero;
            NetJoinStatus status;

            try
            {
                int res = NetGetJoinInformation(null, out domain, out status);
                // Any nonzero result code is treated as not joined rather than raised as an error.
                if (res == NoError)
                {
                    switch (status)
                    {
                        // Only a domain join returns true; workgroup or unknown status returns
                        // false.
                        case NetJoinStatus.NetSetupDomainName:
                            return true;

                        case NetJoinStatus.NetSetupUnknownStatus:
                        case NetJoinStatus.NetSetupUnjoined:
                        case NetJoinStatus.NetSetupWorkgroupName:
                        default:
                            return false;
                    }
                }
                else
                    return false;

            }
            finally
            {
                if (domain != IntPtr.Zero)
                {
                    NetApiBufferFree(domain);
                }
            }
        }
    }
}

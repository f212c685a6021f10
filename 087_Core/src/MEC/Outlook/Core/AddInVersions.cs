/*
 * Service version that VersionCheck compares against the server-reported version.
 */
namespace MEC.Outlook.Core
{
    public class AddInVersions
    {
        public const double SERVICE_VERSION = 1.2;
    }
}

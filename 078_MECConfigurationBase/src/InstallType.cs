/*
 * Two install modes, SMTP 0 and AD 1; the other three names are aliases.
 */
namespace MEC.Configuration.Base
{
    public enum InstallType
    {
        SMTP,
        AD,
        Sme = SMTP,
        NonDomain = SMTP,
        BDSoft16InstallType = AD
    }
}

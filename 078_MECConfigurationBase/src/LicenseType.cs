namespace MEC.Configuration.Base
{
    public enum LicenseType
    {
        Any = 0,
        AntiSpam,
        EmailSecurity,
        FullEmailSecurity
    }
}

namespace MEC.Configuration.Base
{
    public enum InstallType
    {
        SMTP,
        AD
    }
}

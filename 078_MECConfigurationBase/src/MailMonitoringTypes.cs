/*
 * Both enums use None = -1, so their default 0 is Inbound or User, not None.
 */
namespace MEC.Configuration.Base
{
    public enum MailMonitoringDirection
    {
        None = -1,
        Inbound,
        Outbound
    }
    public enum MailMonitoringObjectType
    {
        None = -1,
        User,
        EmailAddress,
        Group = 2
    }
}

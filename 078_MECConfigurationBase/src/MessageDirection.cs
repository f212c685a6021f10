/*
 * Six directions, 0 to 5; None aliases Unknown (5), not the default 0, which is Inbound.
 */
namespace MEC.Configuration.Base
{
    public enum MessageDirection
    {
        Inbound,
        Outbound,
        Internal,
        Downloaded,
        Mixed,
        Unknown,
        None = Unknown
    }
}

/*
 * Message direction; Unknown makes the scan endpoint reply with bad request.
 */
namespace smtpWebHookApi.Enums
{
    public enum EmailDirection
    {
        Unknown,
        Incoming,
        Outgoing
    }
}

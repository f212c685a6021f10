/*
 * Two item kinds, Spam 0 and Malware 1; New, RECEIVED and Host are aliases.
 */
namespace MEC.Configuration.Base
{
    public enum ItemType
    {
        Spam,
        Malware,
        New = Spam,
        RECEIVED = Spam,
        Host = Malware
    }
}

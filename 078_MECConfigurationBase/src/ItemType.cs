namespace MEC.Configuration.Base
{
    public enum ItemType
    {
        Spam,
        Malware
    }
}

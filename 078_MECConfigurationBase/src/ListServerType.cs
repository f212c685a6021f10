/*
 * Declared out of numeric order: None is -1, Discussion is 0 and so the default, and Newsletter is
 * 1.
 */
namespace MEC.Configuration.Base
{
    public enum ListServerType
    {
        None = -1,
        Newsletter = 1,
        Discussion = 0,
        ListServerMemberAndSubscriber = Discussion
    }
}

/*
 * Null (0) is the default; OnlyRecieve is 1 and RecieveAndForward 2.
 */
namespace MEC.Configuration.Base
{
    public enum PerimeterSMTPRecieveType
    {
        Null,
        OnlyRecieve,
        RecieveAndForward
    }
}

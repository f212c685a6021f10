/*
 * Declares three read-write properties an implementer must provide: reason, flag, plugin id.
 */
namespace MEC.Configuration.Base
{
    public interface IThreatInfo
    {
        string BlockReason { get; set; }
        bool IsTopThreat { get; set; }
        int NativePluginId { get; set; }
    }
}

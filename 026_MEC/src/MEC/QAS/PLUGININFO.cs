
/*
 * Pairs a plugin's name with its integer threat priority.
 */
namespace MEC.QAS
{   
    struct PLUGININFO
    {
        internal string sPluginName;
        internal int iPluginThreatPriority;
    }
}

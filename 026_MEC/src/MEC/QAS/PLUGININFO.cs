using UserLookupsLib;
using MEC.ActionServices;

namespace MEC.QAS
{   
    struct PLUGININFO
    {
        internal string sPluginName;
        internal int iPluginThreatPriority;
    }
}

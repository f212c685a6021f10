/*
 * Declares the helpers NAPlugin and Notifier use: property XML, remoting access, action and date
 * fields, local-domain checks and thread culture.
 */
using System.Collections;

namespace MEC.QAS
{
    internal interface INAPluginManager
    {
        string ConvertPropsToXML(IDictionary collection);
        Configuration.Base.IRemotingHelper GetRemotingHelperInstance();
        string GetCustomProps(Item item);
        bool IsLocal(IDictionary hashLocalDomains, string user);
        void SetThreadCulture();
    }
}

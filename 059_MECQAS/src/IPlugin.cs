/*
 * Plug-in contract that takes the host, then items with their infringed rules; flags pass by ref,
 * so a plug-in can set them.
 */
namespace MEC.QAS
{
    using MEC;
    using System.Collections;

    public interface IPlugin
    {
        // Methods
        bool Init(IHost Host);
        bool ProcessItem(Item item, Hashtable infringedRules, ref PluginFlags flags);
        bool Uninit();
    }
}

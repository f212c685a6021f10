/*
 * Which disclaimer sets apply: policy or global alone, or both in either order.
 */
namespace Ninja.Plugins.Disclaimers
{
    public enum ProcessingOrder
    {
        PolicyOnly,
        GlobalOnly,
        PolicyThenGlobal,
        GlobalThenPolicy
    }
}

/*
 * Whether global or policy attachment rules are evaluated first.
 */
namespace Ninja.Plugins.AttachmentFilteringPlugin
{
    public enum ProcessingOrder
    {
        GlobalRulesFirst,
        PolicyRulesFirst
    }
}

/*
 * Places a disclaimer template at the top or the bottom.
 */
namespace Ninja.Plugins.Disclaimers
{
    public enum TemplatePosition
    {
        Top,
        Bottom
    }
}

/*
 * Trusted host forms: single, range or subnet, with default values 0 to 2.
 */
namespace Ninja.Plugins.AntiSpamPlugin
{
    public enum TrustedHostType
    {
        Single,
        Range,
        Subnet
    }
}

/*
 * How a rule matches; for From rules, Contains becomes *term* and RegularExpression is skipped.
 */
using System.ComponentModel;

namespace Ninja.Plugins.AntiSpamPlugin
{
    public enum CustomRuleSearchTypes
    {
        [Description("Contains")]
        Contains,
        [Description("Equals")]
        Equals,
        [Description("Regular Expression")]
        RegularExpression
    }
}

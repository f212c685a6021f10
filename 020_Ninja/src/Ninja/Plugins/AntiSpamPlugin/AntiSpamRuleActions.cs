/*
 * Anti-spam rule outcomes; ModifyPoints carries the Description text "Modify Points".
 */
using System.ComponentModel;

namespace Ninja.Plugins.AntiSpamPlugin
{
    public enum AntiSpamRuleActions
    {
        Allow,
        Quarantine,
        Delete,
        [Description("Modify Points")]
        ModifyPoints
    }
}

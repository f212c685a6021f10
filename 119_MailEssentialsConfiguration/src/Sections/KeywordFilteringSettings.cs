/*
 * Creates keyword filtering rules in the tb_contcheck table. Each new rule gets a priority one
 * above the current maximum, and a fixed set of defaults is then written to it column by column.
 */
using System;

namespace MailEssentials.Configuration.Sections
{
    public class KeywordFilteringSettings : ContentFilteringSettingsBase<KeywordFilteringRule>
    {
        public KeywordFilteringSettings(IConfiguration configuration) : base("tb_contcheck", configuration)
        {
        }

        public override KeywordFilteringRule AddRule(string displayName)
        {
            Guid id = CreateRuleEntry(displayName);
            var rule = new KeywordFilteringRule(Configuration, id);

            // Places the new rule last. A highest priority of 4 gives the new rule priority 5.
            int priority = GetMaximumPriority();
            rule.Priority = priority + 1;

            // These are the default values in 70x DB.
            rule.CheckBodyConditionsInAttachment = true;
            rule.ActionType = Model.MalwareAction.Quarantine;
            // Each of these assignments is a separate UPDATE on the rule's row. Any of them throws
            // if the row cannot be found.
            rule.LogToFile.Enabled = false;
            rule.LogToFile.Path = string.Empty;
			rule.MoveToFolder = string.Empty;
            return rule;
        }
    }
}

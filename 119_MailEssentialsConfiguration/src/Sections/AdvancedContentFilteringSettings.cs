/*
 * Creates advanced content filtering rules. The base class first inserts a row with a new id into
 * tb_advancedfiltering, and that id is then wrapped in a rule object whose properties are set to
 * defaults one at a time. Each new rule is ranked after every rule already stored.
 */
using System;

namespace MailEssentials.Configuration.Sections
{
    public class AdvancedContentFilteringSettings : ContentFilteringSettingsBase<AdvancedContentFilteringRule>
    {
        public AdvancedContentFilteringSettings(IConfiguration configuration)
            : base("tb_advancedfiltering", configuration)
        {

        }

        public override AdvancedContentFilteringRule AddRule(string displayName)
        {
            Guid ruleId = this.CreateRuleEntry(displayName);

            var rule = new AdvancedContentFilteringRule(Configuration, ruleId);

            var currentPriority = GetMaximumPriority();

            Log.Info("Setting advanced content filtering rule defaults ...");

            // Example: if the highest stored priority is 4, the new rule gets 5. An empty table
            // reports 0, so the first rule gets 1.
            rule.Priority = currentPriority + 1;

            rule.ActionType = Model.MalwareAction.Quarantine;

            rule.LogToFile.Enabled = false;
            rule.LogToFile.Path = string.Empty;

            rule.MoveToFolder = string.Empty;
            
            // All three scan directions start on, while attachment content checking and the three
            // match-position flags start off.
            rule.ScanInbound = rule.ScanOutbound = rule.ScanInternal = true;
            rule.CheckAttachmentContent = false;

            rule.StartsWith = false;
            rule.EndsWith = false;
            rule.Contains = false;

            rule.NotifyAdministrator = rule.NotifyUser = true;

            rule.UserList.IsExceptionList = true;

            Log.Info("Setting advanced content filtering rule defaults ... done");

            return rule;
        }
    }
}

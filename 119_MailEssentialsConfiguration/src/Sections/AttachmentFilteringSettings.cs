/*
 * Defines the attachment filtering rule and the settings section that creates it. The rule's extra
 * settings are read and written by field name through the base rule class against tb_attachauth.
 * AddRule inserts a row with a fresh id and then sets the priority, a quarantine action, disabled
 * file logging and an empty move folder. Unlike the advanced rule, it sets no scan-direction or
 * notification defaults.
 */
using System;

namespace MailEssentials.Configuration.Sections
{
    public class AttachmentFilteringRule : ContentFilteringRuleBase
    {
        public AttachmentFilteringRule(Guid id, IConfiguration configuration)
            : base(id, "tb_attachauth", "attachauth", configuration)
        {
        }

        public bool CheckAttachmentSize
        {
            get { return GetValue<bool>("checksize"); }
            set { SetValue("checksize", value); }
        }

        public long MaxAttachmentSize
        {
            get { return GetValue<long>("maxattachsize"); }
            set { SetValue("maxattachsize", value); }
        }

        public AttachmentCheckingMode Mode
        {
            // The mode is stored as an int and cast in both directions. A stored number with no
            // matching enum member therefore comes back as that raw value without any error.
            get { return (AttachmentCheckingMode) this.GetValue<int>("attcheckmode"); }
            set { this.SetValue("attcheckmode", (int) value); }
        }

        public bool CheckFileTypeSize
        {
            get { return GetValue<bool>("checkfiletypesize"); }
            set { SetValue("checkfiletypesize", value); }
        }

        public int MaxFileTypeSize
        {
            get { return GetValue<int>("maxfiletypesize"); }
            set { SetValue("maxfiletypesize", value); }
        }
    }

    public class AttachmentFilteringSettings : ContentFilteringSettingsBase<AttachmentFilteringRule>
    {
        public AttachmentFilteringSettings(IConfiguration configuration)
            : base("tb_attachauth", configuration)
        {
        }

        public override AttachmentFilteringRule AddRule(string displayName)
        {
            Guid ruleId = this.CreateRuleEntry(displayName);

            var rule = new AttachmentFilteringRule(ruleId, Configuration);

            var currentPriority = GetMaximumPriority();
            // The priority is one above the current maximum. Example: with stored priorities 1 and
            // 3 the new rule gets 4, and an empty table gives 1.
            rule.Priority = currentPriority + 1;
            rule.ActionType = Model.MalwareAction.Quarantine;

            rule.LogToFile.Enabled = false;
            rule.LogToFile.Path = string.Empty;
            rule.MoveToFolder = string.Empty;
            return rule;
        }
    }
}

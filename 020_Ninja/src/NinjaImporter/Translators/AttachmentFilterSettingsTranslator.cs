/*
 * Converts attachment-filtering plugin settings into the target mail configuration. The global
 * archive limits become updates to two rows of the tb_deq table, and each blocking rule becomes
 * either an attachment-list rule or a regular-expression content rule. Translate runs the global
 * part and the policy part in the order set by the source's ProcessingOrder, so target rules are
 * created in that order. Both parts skip NoAction and Allow rules and pass the rest to
 * AttachmentFilteringRule or AdvancedContentFilteringRule, which set action, sanitizing, scan
 * direction and user scope the same way. Policy rules are scoped to the policy's users, while
 * global rules use an exception list and the global enable flag.
 */
using MailEssentials.Configuration.Model;
using MailEssentials.Configuration.Sections;
using MailEssentials.Logger;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using Ninja.Plugins.AttachmentFilteringPlugin;
using NinjaImporter.NinjaSettings;
using Action = Ninja.Plugins.AttachmentFilteringPlugin.Action;
using AttachmentFilteringRule = Ninja.Plugins.AttachmentFilteringPlugin.AttachmentFilteringRule;

namespace NinjaImporter.Translators
{
    /// <summary>
    /// The attribute names AttachmentFilteringPluginSettings as the settings type this translator
    /// reads, which is the same type as the base class's generic argument.
    /// </summary>
    [SourceNinjaSettingClass(typeof(AttachmentFilteringPluginSettings))]
    public class AttachmentFilterSettingsTranslator : NinjaToLandetroSettingsTranslator<AttachmentFilteringPluginSettings>
    {
        /// <summary>
        /// Shared logger used by every method below for progress lines and for failures that are
        /// logged instead of stopping the translation.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetLogger("AttachmentFiltering");

        /// <summary>
        /// ProcessingOrder only decides which half runs first. Both halves always run and add rules
        /// to the same target configuration, so swapping the calls changes only the creation order
        /// of the rules.
        /// </summary>
        public override void Translate(AttachmentFilteringPluginSettings settings, MailEssentials.Configuration.IConfiguration targetConfiguration)
        {
            Log.Info(">> Translating attachment filtering settings");

            // Check processing order
            if (settings.GlobalSettings.ProcessingOrder == ProcessingOrder.GlobalRulesFirst)
            {
                // Process Global Rules & Settings First
                TranslateGlobalSettings(settings, targetConfiguration);
                // Process Policies Next
                TranslatePolicySettings(settings, targetConfiguration);
            }
            else
            {
                // Process Policies First
                TranslatePolicySettings(settings, targetConfiguration);
                // Process Global Rules & Settings Next
                TranslateGlobalSettings(settings, targetConfiguration);
            }

            Log.Info("<< Translating attachment filtering settings");
        }

        /// <summary>
        /// Writes the two archive limits straight into the malware configuration database, then
        /// translates each global rule. One connection serves both updates, and each update gets
        /// its own command that is disposed after use.
        /// </summary>
        private void TranslateGlobalSettings(AttachmentFilteringPluginSettings settings, MailEssentials.Configuration.IConfiguration targetConfiguration)
        {
            var connection = targetConfiguration.GetMalwareConfDb();

            Log.Info("Translating MaxUncompressedSize setting [{0}][{1}]", settings.GlobalSettings.MaxUncompressedSize, settings.GlobalSettings.MaxUncompressedSizeAction);

            using (var cmd = connection.CreateCommand())
            {
                // The value is scaled by 1024 and truncated to int, e.g. a size of 5 stores 5120
                // and 2.5 stores 2560.
                var maxarchivesize = (int)(settings.GlobalSettings.MaxUncompressedSize * 1024);
                var action = false;
                var actiontype = MalwareAction.Quarantine;
                // The source action is split into two columns: this switch picks Delete or
                // Quarantine, and the next one picks autosanitize. A value outside the four cases
                // keeps Quarantine and false.
                switch (settings.GlobalSettings.MaxUncompressedSizeAction)
                {
                    case MaxUncompressedSizeOrNestedFilesReachedAction.Delete:
                    case MaxUncompressedSizeOrNestedFilesReachedAction.DeleteEmail:
                        actiontype = MalwareAction.Delete;
                        break;
                    case MaxUncompressedSizeOrNestedFilesReachedAction.Quarantine:
                    case MaxUncompressedSizeOrNestedFilesReachedAction.QuarantineEmail:
                        actiontype = MalwareAction.Quarantine;
                        break;
                }
                // Plain Delete and Quarantine set autosanitize true, matching how
                // AttachmentFilteringRule sets DeliverSanitized for them. The Email variants leave
                // it false.
                switch (settings.GlobalSettings.MaxUncompressedSizeAction)
                {
                    case MaxUncompressedSizeOrNestedFilesReachedAction.QuarantineEmail:
                    case MaxUncompressedSizeOrNestedFilesReachedAction.DeleteEmail:
                        action = false;
                        break;
                    case MaxUncompressedSizeOrNestedFilesReachedAction.Delete:
                    case MaxUncompressedSizeOrNestedFilesReachedAction.Quarantine:
                        action = true;
                        break;
                }
                // OleDb matches ? markers by position, so the three parameters must be added in
                // column order; the "?" names passed to AddWithValue play no part. The row is
                // picked by a fixed id literal, and the nested-files limit below updates a
                // different row.
                cmd.CommandText = "update [tb_deq] set [maxarchivesize]=?,[actiontype]=?,[autosanitize]=? where [id]='<4>'";
                cmd.Parameters.AddWithValue("?", maxarchivesize);
                cmd.Parameters.AddWithValue("?", (int)actiontype);
                cmd.Parameters.AddWithValue("?", action);
                // Zero affected rows means no row had that id. This is only logged, and
                // translation carries on.
                if (cmd.ExecuteNonQuery() == 0)
                    Log.Error("Failed to update TB_DEQ with updated values for MaxUncompressedSize setting");
            }

            Log.Info("Translating MaxNestedFiles setting [{0}][{1}]", settings.GlobalSettings.MaxNestedFiles, settings.GlobalSettings.MaxNestedFilesAction);

            using (var cmd = connection.CreateCommand())
            {
                // Copied as is, with no scaling, unlike the size limit above.
                var maxcomprfiles = settings.GlobalSettings.MaxNestedFiles;
                var action = false;
                var actiontype = MalwareAction.Quarantine;
                // Same two-step mapping as for the size limit, read from MaxNestedFilesAction
                // instead.
                switch (settings.GlobalSettings.MaxNestedFilesAction)
                {
                    case MaxUncompressedSizeOrNestedFilesReachedAction.Delete:
                    case MaxUncompressedSizeOrNestedFilesReachedAction.DeleteEmail:
                        actiontype = MalwareAction.Delete;
                        break;
                    case MaxUncompressedSizeOrNestedFilesReachedAction.Quarantine:
                    case MaxUncompressedSizeOrNestedFilesReachedAction.QuarantineEmail:
                        actiontype = MalwareAction.Quarantine;
                        break;
                }
                switch (settings.GlobalSettings.MaxNestedFilesAction)
                {
                    case MaxUncompressedSizeOrNestedFilesReachedAction.QuarantineEmail:
                    case MaxUncompressedSizeOrNestedFilesReachedAction.DeleteEmail:
                        action = false;
                        break;
                    case MaxUncompressedSizeOrNestedFilesReachedAction.Delete:
                    case MaxUncompressedSizeOrNestedFilesReachedAction.Quarantine:
                        action = true;
                        break;
                }
                // Same positional order as the size update, but this writes maxcomprfiles into the
                // other fixed-id row. Each row receives its own actiontype and autosanitize.
                cmd.CommandText = "update [tb_deq] set [maxcomprfiles]=?,[actiontype]=?,[autosanitize]=? where [id]='<5>'";
                cmd.Parameters.AddWithValue("?", maxcomprfiles);
                cmd.Parameters.AddWithValue("?", (int)actiontype);
                cmd.Parameters.AddWithValue("?", action);
                if (cmd.ExecuteNonQuery() == 0)
                    Log.Error("Failed to update TB_DEQ with updated values for MaxUncompressedSize setting");
            }

            Log.Info("Translating global rules ...");
            // OfType drops entries of any other type, so only AttachmentFilteringRule items are
            // translated.
            var rules = settings.GlobalSettings.Rules.OfType<AttachmentFilteringRule>();
            foreach (var rule in rules)
            {
                // NoAction and Allow rules produce nothing in the target; only blocking actions
                // are carried over.
                if (rule.Action == Action.NoAction || rule.Action == Action.Allow)
                {
                    /* IGNORE NO ACTION AND ALLOW RULES */
                }
                else if (rule.IsSmart)
                {
                    // Smart rules always take the attachment-list path, even with
                    // UseRegularExpressions set, because their file types are IDs that
                    // AttachmentFilteringRule expands into extension patterns.
                    AttachmentFilteringRule(settings, targetConfiguration, rule);
                }
                else
                {
                    // Regex rules become content rules matched against attachment names. The empty
                    // fileType and ruleName make the call use the rule's first file type and its
                    // display name.
                    if (rule.UseRegularExpressions)
                        AdvancedContentFilteringRule(settings, targetConfiguration, rule, string.Empty, string.Empty);
                    else
                        AttachmentFilteringRule(settings, targetConfiguration, rule);
                }
            }
        }

        /// <summary>
        /// Rules are translated policy by policy, and each call passes the policy so the rule is
        /// scoped to its users and follows its Enabled flag. There is no separate smart-rule branch
        /// here, but a non-regex smart rule still reaches AttachmentFilteringRule, which expands
        /// its IDs.
        /// </summary>
        private void TranslatePolicySettings(AttachmentFilteringPluginSettings settings, MailEssentials.Configuration.IConfiguration targetConfiguration)
        {
            Log.Info("Translating Policy Settings");

            var policies = settings.Policies.OfType<AttachmentFilteringPolicy>();
            foreach (var policy in policies)
            {
                foreach (var rule in policy.Rules)
                {
                    if (rule.Action == Action.NoAction || rule.Action == Action.Allow)
                    {
                        /* IGNORE NO ACTION AND ALLOW RULES */
                    }
                    else
                    {
                        if (rule.UseRegularExpressions)
                            AdvancedContentFilteringRule(settings, targetConfiguration, rule, string.Empty, string.Empty, policy);
                        else
                            AttachmentFilteringRule(settings, targetConfiguration, rule, policy);
                    }
                }
            }
        }

        private void AttachmentFilteringRule(AttachmentFilteringPluginSettings settings, MailEssentials.Configuration.IConfiguration targetConfiguration, AttachmentFilteringRule rule, AttachmentFilteringPolicy policy = null)
        {
            // Repeats the callers' filter, so a direct call with NoAction or Allow adds nothing
            // either.
            if (rule.Action == Action.NoAction || rule.Action == Action.Allow)
            {
                /* IGNORE NO ACTION AND ALLOW RULES */
            }
            else
            {
                Log.Info("Adding Attachment Filtering Rule: [{0}]", rule.DisplayName);

                // Every rule gets the fixed prefix before its display name. AddRule returns the
                // new rule, which the following lines fill in.
                var tbattachmentrule = targetConfiguration.AttachmentFiltering.AddRule("[ZENVIVIO] - " + rule.DisplayName);
                tbattachmentrule.Block = true;
                tbattachmentrule.NotifyAdministrator = true;
                tbattachmentrule.Mode = AttachmentCheckingMode.AttachmentList;
                // These defaults are set before the action switch: block, notify the
                // administrator, check against the attachment list, and no per-type size limit.
                tbattachmentrule.MaxFileTypeSize = 0;

                // Delete and Quarantine also set DeliverSanitized, while the Email variants only
                // set ActionType.
                switch (rule.Action)
                {
                    case Action.Delete:
                        tbattachmentrule.ActionType = MalwareAction.Delete;
                        tbattachmentrule.DeliverSanitized = true;
                        break;
                    case Action.DeleteEmail:
                        tbattachmentrule.ActionType = MalwareAction.Delete;
                        break;
                    case Action.Quarantine:
                        tbattachmentrule.ActionType = MalwareAction.Quarantine;
                        tbattachmentrule.DeliverSanitized = true;
                        break;
                    case Action.QuarantineEmail:
                        tbattachmentrule.ActionType = MalwareAction.Quarantine;
                        break;
                    case Action.NoAction:
                        tbattachmentrule.Block = false;
                        tbattachmentrule.Mode = AttachmentCheckingMode.AllAttachments;
                        break;
                    case Action.Allow:
                        tbattachmentrule.Block = false;
                        tbattachmentrule.Mode = AttachmentCheckingMode.AllAttachments;
                        break;
                }

                // All three scan flags are cleared, then set from the Direction flags. For
                // example, InboundExternal | OutboundInternal turns on ScanInbound and
                // ScanInternal while ScanOutbound stays false; both internal directions share
                // ScanInternal.
                tbattachmentrule.ScanInbound = false;
                tbattachmentrule.ScanInternal = false;
                tbattachmentrule.ScanOutbound = false;
                if (rule.Direction.HasFlag(Direction.InboundExternal)) { tbattachmentrule.ScanInbound = true; }
                if (rule.Direction.HasFlag(Direction.InboundInternal) || rule.Direction.HasFlag(Direction.OutboundInternal)) { tbattachmentrule.ScanInternal = true; }
                if (rule.Direction.HasFlag(Direction.OutboundExternal)) { tbattachmentrule.ScanOutbound = true; }


                // Each file type becomes one or more rows in the attachment list, keyed by the new
                // rule's Id formatted with "B".
                foreach (var filetype in rule.FileTypes)
                {
                    // A fresh command on the malware configuration database is created and
                    // disposed for each file type.
                    using (var cmd = targetConfiguration.GetMalwareConfDb().CreateCommand())
                    {
                    cmd.CommandText = "INSERT INTO [tb_attachauth_attachlist] ([parent_id], [item]) VALUES (?, ?)";
                    cmd.Parameters.Clear();
                    // parent_id must be added before item to match the positional ? order in the
                    // INSERT.
                    cmd.Parameters.Add(new OleDbParameter("parent_id", tbattachmentrule.Id.ToString("B")));
                    Log.Info("File Type [{0}]", filetype.ToString());
                    // For smart rules the file type holds a numeric ID. Convert.ToInt32 turns it
                    // into a case label, and each case adds the extension patterns that ID maps
                    // to.
                    if (rule.IsSmart)
                    {
                        int ruleId = Convert.ToInt32(filetype);
                        Log.Info("Smart Rule ID: [{0}]", ruleId);
                        switch (ruleId)
                        {
                            // Multi-pattern IDs run the insert for every pattern except the last.
                            // After each one, item is removed so the next pattern takes the same
                            // second position, and the last pattern is inserted by the shared
                            // ExecuteNonQuery below. ID 1 therefore yields three rows: *.doc,
                            // *.xls and *.ppt.
                            case 1:
                                cmd.Parameters.Add(new OleDbParameter("item", "*.doc"));
                                cmd.ExecuteNonQuery(); cmd.Parameters.RemoveAt("item");
                                cmd.Parameters.Add(new OleDbParameter("item", "*.xls"));
                                cmd.ExecuteNonQuery(); cmd.Parameters.RemoveAt("item");
                                cmd.Parameters.Add(new OleDbParameter("item", "*.ppt"));
                                break;
                            case 2:
                                cmd.Parameters.Add(new OleDbParameter("item", "*.wmf"));
                                break;
                            case 4:
                                cmd.Parameters.Add(new OleDbParameter("item", "*.png"));
                                break;
                            case 8:
                                cmd.Parameters.Add(new OleDbParameter("item", "*.jpg"));
                                cmd.ExecuteNonQuery(); cmd.Parameters.RemoveAt("item");
                                cmd.Parameters.Add(new OleDbParameter("item", "*.jpeg"));
                                break;
                            case 11:
                                cmd.Parameters.Add(new OleDbParameter("item", "*.gif"));
                                break;
                            case 19:
                                cmd.Parameters.Add(new OleDbParameter("item", "*.ppt"));
                                break;
                            case 24:
                                cmd.Parameters.Add(new OleDbParameter("item", "*.bmp"));
                                break;
                            case 36:
                                cmd.Parameters.Add(new OleDbParameter("item", "*.exe"));
                                cmd.ExecuteNonQuery(); cmd.Parameters.RemoveAt("item");
                                cmd.Parameters.Add(new OleDbParameter("item", "*.com"));
                                cmd.ExecuteNonQuery(); cmd.Parameters.RemoveAt("item");
                                cmd.Parameters.Add(new OleDbParameter("item", "*.scr"));
                                break;
                            case 37:
                                cmd.Parameters.Add(new OleDbParameter("item", "*.dll"));
                                break;
                            case 38:
                                cmd.Parameters.Add(new OleDbParameter("item", "*.vxd"));
                                break;
                            case 39:
                                cmd.Parameters.Add(new OleDbParameter("item", "*.docm"));
                                cmd.ExecuteNonQuery(); cmd.Parameters.RemoveAt("item");
                                cmd.Parameters.Add(new OleDbParameter("item", "*.xlsm"));
                                cmd.ExecuteNonQuery(); cmd.Parameters.RemoveAt("item");
                                cmd.Parameters.Add(new OleDbParameter("item", "*.pptm"));
                                break;
                            case 42:
                                cmd.Parameters.Add(new OleDbParameter("item", "*.ogg"));
                                break;
                            case 43:
                                cmd.Parameters.Add(new OleDbParameter("item", "*.pdf"));
                                break;
                            case 44:
                                cmd.Parameters.Add(new OleDbParameter("item", "*.zip"));
                                break;
                            case 45:
                                cmd.Parameters.Add(new OleDbParameter("item", "*.ani"));
                                break;
                            case 119:
                                cmd.Parameters.Add(new OleDbParameter("item", "*.xls"));
                                break;
                            case 219:
                                cmd.Parameters.Add(new OleDbParameter("item", "*.doc"));
                                break;
                            default:
                                Log.Warn("Unhandled Rule ID: [{0}]", ruleId);
                                break;
                        }
                    }
                    else
                        cmd.Parameters.Add(new OleDbParameter("item", filetype.ToString()));
                    // An error from this final insert is logged with its message and stack trace,
                    // and the loop moves to the next file type, so one failed row does not stop
                    // the rule.
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Error Occured. Error Message: [{0}]", ex.Message);
                        Log.Error("Error Occured. Stack Trace: [{0}]", ex.StackTrace);
                    }
                    }
                }

                // Attachment size checking is turned off for every translated rule.
                tbattachmentrule.MaxAttachmentSize = 0;
                tbattachmentrule.CheckAttachmentSize = false;

                // With a policy, the user list is an inclusion list (IsExceptionList false) filled
                // with each assigned user's id in octet-string form. The rule notifies the user
                // and follows the policy's Enabled flag.
                if (policy != null)
                {
                    tbattachmentrule.Enabled = policy.Enabled;
                    tbattachmentrule.NotifyUser = true;
                    tbattachmentrule.UserList.IsExceptionList = false;
                    var users = SourceConfiguration.GetUsersAssignedToPolicy(policy);
                    foreach (var user in users)
                        tbattachmentrule.UserList.AddRaw(user.Id.AsOctetString());
                }
                else
                {
                    // Global rules mark the user list as an exception list with no users added
                    // here. They do not notify the user and are enabled only when
                    // EnableExtensionFiltering is set.
                    tbattachmentrule.UserList.IsExceptionList = true;
                    tbattachmentrule.Enabled = settings.GlobalSettings.EnableExtensionFiltering;
                    tbattachmentrule.NotifyUser = false;
                }
            }
        }

        /// <summary>
        /// Builds one regular-expression content rule per file type of the source rule, matched
        /// against attachment names. The top-level call passes empty fileType and ruleName, handles
        /// the first file type, then calls itself for each further type with that pattern and a
        /// numbered name. Patterns A, B and C on rule X therefore yield rules named X, X #2 and X
        /// #3. Those inner calls pass a non-empty fileType, so recursion stops after one level.
        /// </summary>
        private void AdvancedContentFilteringRule(AttachmentFilteringPluginSettings settings, MailEssentials.Configuration.IConfiguration targetConfiguration, AttachmentFilteringRule rule, string fileType, string ruleName, AttachmentFilteringPolicy policy = null)
        {
            var ruleDisplayName = rule.DisplayName;
            // An empty ruleName keeps the source display name; the recursive calls pass "Name #n"
            // here.
            if (ruleName != string.Empty)
                ruleDisplayName = ruleName;
            Log.Info("Adding Attachment Filtering Rule: [{0}]", ruleDisplayName);

            var tbadvancedrule = targetConfiguration.AdvancedContentFiltering.AddRule("[ZENVIVIO] - " + ruleDisplayName);
            tbadvancedrule.Block = true;
            tbadvancedrule.MatchesRegex = true;
            tbadvancedrule.CheckAttachmentName = true;
            tbadvancedrule.NotifyAdministrator = true;
            // This NotifyUser value is overwritten by the policy or global branch below.
            tbadvancedrule.NotifyUser = true;

            // Same action mapping as for attachment-list rules, except NoAction and Allow fall
            // back to TagAndDeliver with blocking off. Both callers filter those two out before
            // calling.
            switch (rule.Action)
            {
                case Action.Delete:
                    tbadvancedrule.ActionType = MalwareAction.Delete;
                    tbadvancedrule.DeliverSanitized = true;
                    break;
                case Action.DeleteEmail:
                    tbadvancedrule.ActionType = MalwareAction.Delete;
                    break;
                case Action.Quarantine:
                    tbadvancedrule.ActionType = MalwareAction.Quarantine;
                    tbadvancedrule.DeliverSanitized = true;
                    break;
                case Action.QuarantineEmail:
                    tbadvancedrule.ActionType = MalwareAction.Quarantine;
                    break;
                case Action.NoAction:
                    tbadvancedrule.Block = false;
                    tbadvancedrule.ActionType = MalwareAction.TagAndDeliver;
                    break;
                case Action.Allow:
                    tbadvancedrule.Block = false;
                    tbadvancedrule.ActionType = MalwareAction.TagAndDeliver;
                    break;
            }

            // Direction handling matches the attachment-list rule: clear all three flags, then set
            // them from Direction.
            tbadvancedrule.ScanInbound = false;
            tbadvancedrule.ScanInternal = false;
            tbadvancedrule.ScanOutbound = false;
            if (rule.Direction.HasFlag(Direction.InboundExternal))
                tbadvancedrule.ScanInbound = true;
            if (rule.Direction.HasFlag(Direction.InboundInternal) || rule.Direction.HasFlag(Direction.OutboundInternal))
                tbadvancedrule.ScanInternal = true;
            if (rule.Direction.HasFlag(Direction.OutboundExternal))
                tbadvancedrule.ScanOutbound = true;

            // The user set is enumerated once for the logged count and again to add each id to the
            // inclusion list.
            if (policy != null)
            {
                Log.Info("Policy != null ... getting users");
                tbadvancedrule.UserList.IsExceptionList = false;
                var users = SourceConfiguration.GetUsersAssignedToPolicy(policy);
                Log.Info("Number of users [{0}]", users.Count());
                foreach (var user in users)
                    tbadvancedrule.UserList.AddRaw(user.Id.AsOctetString());
                tbadvancedrule.Enabled = policy.Enabled;
                tbadvancedrule.NotifyUser = true;
            }
            else
            {
                // Global regex rules use an exception list, skip user notification and are enabled
                // by EnableExtensionFiltering.
                Log.Info("Policy == null");
                tbadvancedrule.Enabled = settings.GlobalSettings.EnableExtensionFiltering;
                tbadvancedrule.NotifyUser = false;
                tbadvancedrule.UserList.IsExceptionList = true;
            }

            // An explicit fileType wins; otherwise the first entry of FileTypes is used, so the
            // top-level call expects the rule to have at least one file type.
            tbadvancedrule.SearchString = fileType != string.Empty ? fileType : rule.FileTypes[0];
            // Only the top-level call, with an empty fileType, fans out. The index starts at 1
            // because index 0 went into this rule, and the suffix is i + 1, so the second pattern
            // gets "#2". Every copy receives the same policy and so the same user scope.
            if (fileType == string.Empty && rule.FileTypes.Count > 1)
                for (int i = 1; i < rule.FileTypes.Count; i++)
                    AdvancedContentFilteringRule(settings, targetConfiguration, rule, rule.FileTypes[i], rule.DisplayName + " #" + (i + 1), policy);
        }
    }
}

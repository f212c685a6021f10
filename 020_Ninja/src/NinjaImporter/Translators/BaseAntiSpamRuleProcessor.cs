/*
 * Routes each imported anti-spam rule to a handler chosen by a subclass. Three delegate properties
 * handle allowed-sender, blocked-sender and blocked-charset rules. Custom rules are handled
 * through a map from field type to handler, which RegisterAction fills. ProcessRule first drops
 * ModifyPoints rules, then dispatches on the rule's runtime type. CreateAdvancedFilteringRule is a
 * helper that handlers can call to turn a custom rule into an advanced content filtering rule in
 * the target configuration. Handlers must be assigned or registered before ProcessRule runs;
 * otherwise the matching rules pass through with no effect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ninja.Plugins.AntiSpamPlugin;
using MailEssentials.Configuration;
using MailEssentials.Configuration.Sections;
using MailEssentials.Logger;
using NinjaImporter.NinjaSettings;

namespace NinjaImporter.Translators
{
    public abstract class BaseAntiSpamRuleProcessor
    {
        /// <summary>
        /// Left null, rules of this type are ignored, because ProcessRule invokes it with ?.Invoke.
        /// </summary>
        protected Action<IConfiguration, AllowedSenderRule> OnAllowedSenderRule { get; set; }

        protected Action<IConfiguration, BlockedSenderRule> OnBlockedSenderRule { get; set; }

        protected Action<IConfiguration, BlockedCharacterSetsRule> OnBlockedCharsetRule { get; set; }

        public NinjaConfiguration ZenvivioConfiguration { get; set; }

        /// <summary>
        /// Binds one handler to one or more field types. For example, RegisterAction(h, Headers,
        /// HeaderReplyTo) maps both keys to h. A later registration for the same key replaces the
        /// earlier one and logs a warning.
        /// </summary>
        protected void RegisterAction(Action<IConfiguration, CustomRule> onCustomRuleAction,
            CustomRuleFieldTypes fieldType, params CustomRuleFieldTypes[] otherFieldTypes)
        {
            if (CustomRuleMap.ContainsKey(fieldType))
            {
                Log.Warn("An action for fieldtype [{0}] is overwriting an already set action", fieldType);
            }

            // The indexer is used instead of Add, so a duplicate key overwrites the old entry
            // rather than throwing.
            CustomRuleMap[fieldType] = onCustomRuleAction;

            foreach (var ct in otherFieldTypes)
            {
                if (CustomRuleMap.ContainsKey(ct))
                {
                    Log.Warn("An action for fieldtype [{0}] is overwriting an already set action", ct);
                }

                CustomRuleMap[ct] = onCustomRuleAction;
            }
        }

        /// <summary>
        /// Being keyed by field type, this map holds at most one handler per field.
        /// </summary>
        protected readonly
            Dictionary<CustomRuleFieldTypes, Action<IConfiguration, CustomRule>> CustomRuleMap =
                new Dictionary<CustomRuleFieldTypes, Action<IConfiguration, CustomRule>>();

        /// <summary>
        /// Static, so one logger is shared by every processor instance.
        /// </summary>
        protected static ILogger Log = LogManager.GetLogger("AntispamRuleProcessor");

        public virtual void ProcessRule(IConfiguration configuration, AntiSpamRuleBase item)
        {
            Log.Info("Processing [{0}][{1}]", item.Name, item.GetType().Name);

            // This check runs before type dispatch, so no handler ever receives a ModifyPoints
            // rule.
            if (item.Action == AntiSpamRuleActions.ModifyPoints)
            {
                Log.Info("Skipping because rule uses an unsupported action", item.Name);
                return;
            }

            // A rule whose type matches none of these branches is logged above but otherwise left
            // untouched.
            if (item is AllowedSenderRule)
            {
                OnAllowedSenderRule?.Invoke(configuration, (AllowedSenderRule) item);
            }
            else if (item is BlockedSenderRule)
            {
                OnBlockedSenderRule?.Invoke(configuration, (BlockedSenderRule) item);
            }
            else if (item is BlockedCharacterSetsRule)
            {
                OnBlockedCharsetRule?.Invoke(configuration, (BlockedCharacterSetsRule) item);
            }
            else if (item is CustomRule)
            {
                var customRule = (CustomRule) item;
                // Keys are unique, so this scan yields either zero handlers or exactly one.
                var supportedActions = CustomRuleMap.Where(x => x.Key == customRule.CustomRuleField)
                .Select(x => x.Value).ToList();

                // The list is empty when no handler was registered for the rule's field.
                if (!supportedActions.Any())
                {
                    Log.Info("No actions available for this rule targetting [{0}] field",
                        customRule.CustomRuleField);
                    return;
                }

                supportedActions.ForEach(action => action.Invoke(configuration, customRule));
            }
        }

        /// <summary>
        /// Returns null for Allow and ModifyPoints rules, so callers must check the result.
        /// Otherwise it adds a rule named after rule.Name to the target configuration and fills in
        /// its match and action settings.
        /// </summary>
        protected virtual AdvancedContentFilteringRule CreateAdvancedFilteringRule(IConfiguration configuration,
            CustomRule rule)
        {
            if (rule.Action == AntiSpamRuleActions.Allow)
            {
                Log.Warn("Allow Actions cannot be migrated [{0}][{1}][{2}]", rule.CustomRuleField,
                    rule.SearchString, rule.Id);
                return null;
            }

            if (rule.Action == AntiSpamRuleActions.ModifyPoints)
            {
                Log.Warn("Unsupported rule action: ModifyPoints [{0}][{1}][{2}]", rule.CustomRuleField,
                    rule.SearchString, rule.Id);
                return null;
            }

            Log.Info("Adding Advanced Content Filtering rule [{0}][{1}][{2}]", rule.CustomRuleField,
                rule.SearchString, rule.Id);

            // The rule is registered first, and the returned settings object is then filled in
            // place.
            var settings = configuration.AdvancedContentFiltering.AddRule(rule.Name);

            // A field type not listed here sets no Check flag and leaves SearchString as AddRule
            // created it.
            switch (rule.CustomRuleField)
            {
                case CustomRuleFieldTypes.AttachmentName:
                    settings.CheckAttachmentName = true;
                    settings.SearchString = rule.SearchString;
                    break;
                case CustomRuleFieldTypes.Subject:
                    settings.CheckSubject = true;
                    settings.SearchString = rule.SearchString;
                    break;
                case CustomRuleFieldTypes.Body:
                    settings.CheckBody = true;
                    settings.SearchString = rule.SearchString;
                    break;
                // The specific header types search the header text with the header name as a
                // prefix. For example, HeaderReplyTo with "abc" becomes "Reply-To: abc". The
                // generic Headers type keeps the search string unchanged.
                case CustomRuleFieldTypes.Headers:
                case CustomRuleFieldTypes.HeaderReplyTo:
                case CustomRuleFieldTypes.HeaderReturnPath:
                case CustomRuleFieldTypes.HeaderContentType:
                case CustomRuleFieldTypes.HeaderReceived:
                    settings.CheckHeaders = true;
                    switch (rule.CustomRuleField)
                    {
                        case CustomRuleFieldTypes.HeaderContentType:
                            settings.SearchString = "Content-Type: " + rule.SearchString;
                            break;
                        case CustomRuleFieldTypes.HeaderReturnPath:
                            settings.SearchString = "Return-Path: " + rule.SearchString;
                            break;
                        case CustomRuleFieldTypes.HeaderReplyTo:
                            settings.SearchString = "Reply-To: " + rule.SearchString;
                            break;
                        case CustomRuleFieldTypes.HeaderReceived:
                            settings.SearchString = "Received: " + rule.SearchString;
                            break;
                        default:
                            settings.SearchString = rule.SearchString;
                            break;
                    }

                    break;
                // BodyText uses the same body check as Body.
                case CustomRuleFieldTypes.BodyText:
                    settings.CheckBody = true;
                    settings.SearchString = rule.SearchString;
                    break;
            }

            // A search type not listed here sets no match mode.
            switch (rule.SearchType)
            {
                case CustomRuleSearchTypes.Contains:
                    settings.Contains = true;
                    break;
                case CustomRuleSearchTypes.Equals:
                    settings.MatchesExactly = true;
                    break;
                case CustomRuleSearchTypes.RegularExpression:
                    settings.MatchesRegex = true;
                    break;
            }

            // Blocking is the default. The action switch then picks quarantine or delete, and any
            // other action leaves ActionType as AddRule created it.
            settings.Block = true;

            switch (rule.Action)
            {
                case AntiSpamRuleActions.Quarantine:
                    settings.ActionType = MailEssentials.Configuration.Model.MalwareAction.MoveToQuarantine;
                    break;
                case AntiSpamRuleActions.Delete:
                    settings.ActionType = MailEssentials.Configuration.Model.MalwareAction.Delete;
                    break;
                case AntiSpamRuleActions.Allow:
                    settings.Block = false;
                    break;
            }

            return settings;
        }
    }
}

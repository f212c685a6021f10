/*
 * Builds the handlers that turn imported anti-spam custom rules into global configuration entries.
 * The constructor first maps the ANSI code pages of the installed system language groups to their
 * groups. It then assigns delegates for allowed-sender, blocked-sender and blocked-charset rules,
 * and registers one action per group of rule field types with the base class. Body and subject
 * rules become keyword conditions, address fields become whitelist or blocklist entries, and
 * header fields and regex body or subject rules go to CreateAdvancedFilteringRule. The Enable
 * flags are set by the handlers as they run and are never cleared here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ninja.Core;
using Ninja.Plugins.AntiSpamPlugin;
using MailEssentials.Configuration;
using MailEssentials.Configuration.Sections;
using MailEssentials.Logger;
using MailEssentials.Utilities.Globalization;

namespace NinjaImporter.Translators
{
	internal class GlobalAntiSpamRuleProcessor : BaseAntiSpamRuleProcessor
	{
		/// <summary>
		/// Filled once in Setup and read by the blocked-charset handler to find the language group
		/// for a Windows code page.
		/// </summary>
		private readonly Dictionary<int, LanguageGroup> _codePageLanguageGroupMap = new Dictionary<int, LanguageGroup>();
		public bool EnableEmailWhitelist { get; set; }
		public bool EnableEmailBlocklist { get; set; }
		public bool EnableCharsetFiltering { get; set; }

		public GlobalAntiSpamRuleProcessor()
		{
			Setup();
		}

		private void Setup()
		{
			Log.Info("Building codepage map ...");

			IEnumerable<LanguageGroup> systemLanguageGroups = SystemLanguageGroups.GetInstalledSystemLanguageGroups();
			foreach (LanguageGroup group in systemLanguageGroups)
			{
				// A zero code page is dropped, so cultures reporting no ANSI code page add
				// nothing.
				IEnumerable<int> ansiCodePages = group.AssociatedCultures.Select(culture => culture.TextInfo.ANSICodePage).Where(codepage => codepage != 0);
				foreach (int ansiCodePage in ansiCodePages)
				{
					// The first group seen for a code page wins, and later groups sharing that
					// code page are not recorded.
					if (_codePageLanguageGroupMap.ContainsKey(ansiCodePage))
						continue;
					Log.Info("Assigning codepage [{0}] -> [{1}]", ansiCodePage, group.Name);
					_codePageLanguageGroupMap[ansiCodePage] = group;
				}
			}

			Log.Info("Setting up per rule actions");
			OnAllowedSenderRule = (configuration, rule) =>
			{
				foreach (object sender in rule.AllowedSendersList)
				{
					configuration.EmailAddressWhitelist.Add(sender.ToString(), EmailAddressFilterLevel.AllInclusive, "Imported from ZENVIVIO");
				}
				// Assigned after the loop, so the flag is set even when the rule's sender list is
				// empty.
				EnableEmailWhitelist = true;
			};
			OnBlockedSenderRule = (configuration, rule) =>
			{
				foreach (object sender in rule.BlockedSendersList)
				{
					configuration.EmailAddressBlocklist.Add(sender.ToString(), EmailAddressFilterLevel.AllInclusive, "Imported from ZENVIVIO");
				}
				EnableEmailBlocklist = true;
			};
			OnBlockedCharsetRule = (configuration, rule) =>
			{
				foreach (string name in rule.BlockedCharactersList)
				{
					// One charset name can resolve to several encodings, and each nonzero Windows
					// code page is looked up separately.
					IEnumerable<int> codePages = ZenvivioConfiguration.CharsetManager.GetEncodings(name).Select(encoding => encoding.WindowsCodePage).Where(codepage => codepage != 0);
					foreach (int codePage in codePages)
					{
						// Code pages without a mapped language group are only logged, so that part
						// of the charset is not blocked.
						if (_codePageLanguageGroupMap.ContainsKey(codePage))
						{
							LanguageGroup group = _codePageLanguageGroupMap[codePage];
							// Several charsets can map to one group, and this check keeps its id
							// from being added twice.
							if (!configuration.CharsetFiltering.Contains(group.Id))
							{
								Log.Info("Enabling block on language group [{0} (cp:{1})]", group.Id, codePage);
								configuration.CharsetFiltering.Add(group.Id);
							}
							// Set whenever a mapped group is found, even if its id was already
							// present.
							EnableCharsetFiltering = true;
						}
						else
						{
							Log.Info("Codepage not found in cache [{0}]", codePage);
						}
					}
				}
			};
			
			// Body and BodyText rules. For non-regex searches only the search string is kept, so
			// equals and contains searches produce the same keyword condition.
			RegisterAction(new Action<IConfiguration, CustomRule>((configuration, rule) =>
			{
				if (rule.SearchType != CustomRuleSearchTypes.RegularExpression)
				{
					KeyCheckCondition condition = new KeyCheckCondition();
					condition.AddKeyword(rule.SearchString);
					// Every action other than Allow goes to spam keyword checking.
					if (rule.Action == AntiSpamRuleActions.Allow)
					{
						Log.Info("Adding condition to global keyword whitelist (body)");
						// The collection taken from the property is disposed right after the
						// single condition is added.
						using (ConditionsCollectionBase conditions = configuration.GlobalKeywordWhitelist.BodyConditions)
						{
							conditions.AddCondition(condition);
						}
					}
					else
					{
						Log.Info("Adding condition to global spam keyword check (body)");
						using (ConditionsCollectionBase conditions = configuration.SpamKeywordChecking.BodyConditions)
						{
							conditions.AddCondition(condition);
						}
					}

				}
				else
				{
					CreateAdvancedFilteringRule(configuration, rule);
				}
			}), CustomRuleFieldTypes.Body, CustomRuleFieldTypes.BodyText);

			// Subject rules take the same path as body rules but target the subject condition
			// lists.
			RegisterAction(new Action<IConfiguration, CustomRule>((configuration, rule) =>
			{
				if (rule.SearchType != CustomRuleSearchTypes.RegularExpression)
				{
					KeyCheckCondition condition = new KeyCheckCondition();
					condition.AddKeyword(rule.SearchString);
					if (rule.Action == AntiSpamRuleActions.Allow)
					{
						Log.Info("Adding condition to global keyword whitelist (subject)");
						using (ConditionsCollectionBase conditions = configuration.GlobalKeywordWhitelist.SubjectConditions)
						{
							conditions.AddCondition(condition);
						}
					}
					else
					{
						Log.Info("Adding condition to global spam keyword check (subject)");
						using (ConditionsCollectionBase conditions = configuration.SpamKeywordChecking.SubjectConditions)
						{
							conditions.AddCondition(condition);
						}
					}

				}
				else
				{
					CreateAdvancedFilteringRule(configuration, rule);
				}
			}), CustomRuleFieldTypes.Subject);

			RegisterAction(new Action<IConfiguration, CustomRule>((configuration, rule) =>
			{
				// From entries use AllInclusive, while To, Cc and Bcc use the Recipient level.
				EmailAddressFilterLevel level = rule.CustomRuleField == CustomRuleFieldTypes.From ? EmailAddressFilterLevel.AllInclusive : EmailAddressFilterLevel.Recipient;
				string searchEntry = rule.SearchString;
				// Any search type other than Equals is wrapped in wildcards, e.g. "spam.com"
				// becomes "*spam.com*". Regex searches are wrapped too but are rejected below.
				if (rule.SearchType == CustomRuleSearchTypes.Equals)
				{
					// Nothing to do
				}
				else
				{
					searchEntry = "*" + searchEntry + "*";
				}
				// Regex rules on address fields are only logged and add no entry.
				if (rule.SearchType != CustomRuleSearchTypes.RegularExpression)
				{
					switch (rule.Action)
					{
						case AntiSpamRuleActions.Allow:
						{
							Log.Info("Importing email address whitelist rule [address: {1}, level: {0}]", level, searchEntry);
							configuration.EmailAddressWhitelist.Add(searchEntry, level, "Imported from ZENVIVIO");
						}
						break;
						// Every action other than Allow is imported into the blocklist.
						default:
						{
							Log.Info("Importing email address blocklist rule [address: {1}, level: {0}]", level, searchEntry);
							configuration.EmailAddressBlocklist.Add(searchEntry, level, "Imported from ZENVIVIO");
						}
						break;
					}
				}
				else
				{
					Log.Info("Regular expression search in {0} is not supported", rule.CustomRuleField);
				}
			}), CustomRuleFieldTypes.From, CustomRuleFieldTypes.To, CustomRuleFieldTypes.Cc, CustomRuleFieldTypes.Bcc);

			// Header fields always go to advanced filtering, whatever the search type or action.
			RegisterAction(new Action<IConfiguration, CustomRule>((config, rule) => CreateAdvancedFilteringRule(config, rule)), CustomRuleFieldTypes.HeaderReceived, CustomRuleFieldTypes.HeaderContentType, CustomRuleFieldTypes.HeaderReplyTo, CustomRuleFieldTypes.HeaderReturnPath, CustomRuleFieldTypes.Headers);
			// SenderIp rules are registered so they are handled, but they only log and change no
			// configuration.
			RegisterAction(new Action<IConfiguration, CustomRule>((x, y) => Log.Info("{0} is not supported yet", y.CustomRuleField)), CustomRuleFieldTypes.SenderIp);
		}
	}
}

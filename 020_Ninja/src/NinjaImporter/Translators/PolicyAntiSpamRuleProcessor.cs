/*
 * Turns the anti-spam rules of one policy into per-user settings. Allowed and blocked sender
 * lists, and custom rules on the From field, become entries in each policy member's personal
 * whitelist or blocklist, written by SID through a database handler. Content and header custom
 * rules become advanced content filtering rules, narrowed to the policy's members unless the
 * policy covers all users. Policy must be set before any rule is processed, because each callback
 * looks up the users only when it runs.
 */
using System;
using System.Linq;
using MailEssentials.Configuration.Sections;
using Ninja.Plugins.AntiSpamPlugin;
using NinjaImporter.NinjaSettings;

namespace NinjaImporter.Translators
{
    public class PolicyAntiSpamRuleProcessor : BaseAntiSpamRuleProcessor
    {
        /// <summary>
        /// Created and initialised once in the constructor and shared by every list-writing
        /// callback; Handler returns this same instance.
        /// </summary>
        private readonly NPWLBL_DBHandler.CPWLBL_DBHandler _handler;
        /// <summary>
        /// Null until assigned; every callback and the override below read it at call time to find
        /// the policy's users.
        /// </summary>
        public AntiSpamPolicy Policy { get; set; }

        public NPWLBL_DBHandler.CPWLBL_DBHandler Handler
        {
            get { return _handler; }
        }

        /// <summary>
        /// Init runs before any callback is registered, so the handler is ready before any rule can
        /// write through it.
        /// </summary>
        public PolicyAntiSpamRuleProcessor()
        {
            _handler = new NPWLBL_DBHandler.CPWLBL_DBHandler(); 
            Log.Info("Initializing DB handler");
            _handler.Init();

            OnAllowedSenderRule = (configuration, rule) =>
            {
                Log.Info("Processing allowed users on policy rule [{0}]", rule.Name);
                // Users are fetched once per rule and held in a list, so every sender is added for
                // the same set of users; 3 senders and 2 users make 6 AddToWhitelist calls, and an
                // empty policy makes none.
                var usersWhoArePartOfPolicy = ZenvivioConfiguration.GetUsersAssignedToPolicy(Policy).ToList();

                foreach (var sender in rule.AllowedSendersList)
                {
                    usersWhoArePartOfPolicy.ForEach(userinfo =>
                                                        {
                                                            Log.Info("Adding [{0}] to [{1} / {2}] personal whitelist",
                                                                    sender, userinfo.Name, userinfo.Sid);
                                                            
                                                            // Entries are keyed by the user's SID in string
                                                            // form, and the sender is passed in its string form
                                                            // too.
                                                            _handler.AddToWhitelist(userinfo.Sid.ToString(), sender.ToString());
                                                        });
                }
            };

            // Mirrors the allowed-sender callback, but reads BlockedSendersList and writes to each
            // member's personal blocklist.
            OnBlockedSenderRule = (configuration, rule) =>
                                      {
                                          Log.Info("Processing blocked users on policy rule [{0}]", rule.Name);
                                          var usersWhoArePartOfPolicy = ZenvivioConfiguration.GetUsersAssignedToPolicy(Policy).ToList();

                                          foreach (var sender in rule.BlockedSendersList)
                                          {
                                              usersWhoArePartOfPolicy.ForEach(userinfo =>
                                              {
                                                  Log.Info("Adding [{0}] to [{1} / {2}] personal blocklist",
                                           sender, userinfo.Name, userinfo.Sid);

                                                  _handler.AddToBlacklist(userinfo.Sid.ToString(), sender.ToString());
                                              });
                                          }
                                      };

            // Registered below only for From custom rules, so SearchString goes into the lists as
            // a sender pattern.
            Action<MailEssentials.Configuration.IConfiguration, CustomRule> customRuleAction = (configuration, rule) =>
                               {
                                   // We dont really support regular expressions just yet ...
                                   if (rule.SearchType == CustomRuleSearchTypes.RegularExpression)
                                   {
                                       Log.Info("Regular expression search in {0} is not supported",
                                                rule.CustomRuleField);
                                       // Returning here skips the rule entirely, so no user gets a
                                       // list entry for it.
                                       return;
                                   }

                                   var address = rule.SearchString;
                                   // RegularExpression has already returned, so only Contains is
                                   // wrapped: a Contains search for spam becomes *spam*, while
                                   // Equals keeps the string unchanged.
                                   if (rule.SearchType != CustomRuleSearchTypes.Equals)
                                   {
                                       address = "*" + address + "*";
                                   }

                                   var usersWhoArePartOfPolicy = ZenvivioConfiguration.GetUsersAssignedToPolicy(Policy).ToList();

                                   // Quarantine and Delete both become blocklist entries and Allow
                                   // becomes a whitelist entry; ModifyPoints and any other action
                                   // write nothing.
                                   switch (rule.Action)
                                   {
                                       case AntiSpamRuleActions.Quarantine:
                                       case AntiSpamRuleActions.Delete:
                                           usersWhoArePartOfPolicy.ForEach(
                                               userinfo =>
                                                   {
                                                       Log.Info("Adding [{0}] to [{1} / {2}] personal blocklist",
                                                          address, userinfo.Name, userinfo.Sid);
                                                       _handler.AddToBlacklist(userinfo.Sid.ToString(), address);
                                                   });
                                           break;
                                       case AntiSpamRuleActions.Allow:
                                           usersWhoArePartOfPolicy.ForEach(
                                               userinfo =>
                                               {
                                                   Log.Info("Adding [{0}] to [{1} / {2}] personal whitelist",
                                                      address, userinfo.Name, userinfo.Sid);
                                                   _handler.AddToWhitelist(userinfo.Sid.ToString(), address);
                                               });
                                           break;
                                        // nothing to do for modify points
                                   }
                               };

            // From rules go to the personal-list callback above; the eight fields below go through
            // this class's override, so they get policy user scoping.
            RegisterAction(customRuleAction, CustomRuleFieldTypes.From);
            RegisterAction((configuration, rule) => CreateAdvancedFilteringRule(configuration, rule),
                           CustomRuleFieldTypes.AttachmentName,
                           CustomRuleFieldTypes.HeaderContentType,
                           CustomRuleFieldTypes.HeaderReplyTo,
                           CustomRuleFieldTypes.HeaderReturnPath,
                           CustomRuleFieldTypes.Headers,
                           CustomRuleFieldTypes.Body,
                           CustomRuleFieldTypes.BodyText,
                           CustomRuleFieldTypes.Subject);
        }

        /// <summary>
        /// Builds the rule through the base class, then narrows it to the policy's members. A null
        /// from the base means there is no rule, and it is returned as is. A policy that covers all
        /// users keeps the rule exactly as the base built it.
        /// </summary>
        protected override AdvancedContentFilteringRule CreateAdvancedFilteringRule(MailEssentials.Configuration.IConfiguration configuration,
                                                                                    CustomRule rule)
        {
            var filteringRule = base.CreateAdvancedFilteringRule(configuration, rule);

            if (filteringRule == null)
                return null;

            if (ZenvivioConfiguration.PolicyAppliesToAllUsers(Policy))
            {
                Log.Info("Policy applies to all users, leaving default user list for rule");
                return filteringRule;
            }
            Log.Info("Policy applies to a subset of users");

            // The exception flag is turned off so that the users added below form the list the
            // rule covers.
            filteringRule.UserList.IsExceptionList = false;

            Log.Info("Assigning users to rule ...");
            // Each member is added once; a policy with no members leaves the list empty with the
            // flag still off.
            var usersWhoArePartOfPolicy = ZenvivioConfiguration.GetUsersAssignedToPolicy(Policy);
            foreach (var userinfo in usersWhoArePartOfPolicy)
            {
                // We cannot use our normal SID formatter, as the UserList.Add call does not allow us to be specific about the
                // building block we are using. So we have to give it the octet string ourselves, for it to assume to default
                // building block is to be used.
                filteringRule.UserList.AddRaw(userinfo.Id.AsOctetString());
            }

            return filteringRule;
        }
    }
}

/*
 * Holds plain data-transfer shapes used by the API for filtering rules, users and roles, blocklist
 * settings and blocklist entries. The four rule models each repeat the same Id, DisplayName,
 * IsEnabled and Priority fields instead of sharing a base type. Attachment rules add file types
 * and a size limit, and advanced rules add a condition and a pattern. None of the types has a
 * constructor, so every list or nested object stays null until it is assigned.
 */
using System;
using System.Collections.Generic;

namespace LANDETRO.MailEssentials.RestApi
{
    /// <summary>
    /// Rule identifiers are strings here, while the blocklist item models below use int
    /// identifiers.
    /// </summary>
    public class ContentFilteringRuleModel
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public bool IsEnabled { get; set; }
        public int Priority { get; set; }
    }

    public class KeywordFilteringRuleModel
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public bool IsEnabled { get; set; }
        public int Priority { get; set; }
    }

    public class AttachmentFilteringRuleModel
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public bool IsEnabled { get; set; }
        public int Priority { get; set; }
        /// <summary>
        /// Kept as a single string rather than a list; this type does not split or check it.
        /// </summary>
        public string FileTypes { get; set; }
        public long SizeLimit { get; set; }
    }

    public class AdvancedFilteringRuleModel
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public bool IsEnabled { get; set; }
        public int Priority { get; set; }
        public string Condition { get; set; }
        public string Pattern { get; set; }
    }

    public class UserRolesModel
    {
        public string Sid { get; set; }
        public string RoleName { get; set; }
    }

    /// <summary>
    /// Roles is not initialized, so a UserModel built without it has a null list rather than an
    /// empty one.
    /// </summary>
    public class UserModel
    {
        public string Sid { get; set; }
        public string Username { get; set; }
        public List<string> Roles { get; set; }
        public bool Locked { get; set; }
    }

    public class BlocklistModel
    {
        public bool IsEnabled { get; set; }
        public bool IsPersonalizedBlocklistEnabled { get; set; }
        /// <summary>
        /// Null until assigned, unlike the sections of ActionsConfigurationModel, which its
        /// constructor fills.
        /// </summary>
        public GenericActionsModel Actions { get; set; }
    }

    public class GenericActionsModel
    {
        /// <summary>
        /// A raw integer; nothing in this type maps it to named actions.
        /// </summary>
        public int Action { get; set; }
        public bool DeleteMessage { get; set; }
        public bool Quarantine { get; set; }
        public string MoveToFolder { get; set; }
        public string CustomAction { get; set; }
        public string CustomActionParams { get; set; }
    }

    public class EmailBlocklistItemModel
    {
        public int Id { get; set; }
        public string Entry { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
    }

    public class IPBlocklistItemModel
    {
        public int Id { get; set; }
        public string Address { get; set; }
        public string Mask { get; set; }
        public string Description { get; set; }
    }

    public class DNSBlocklistItemModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Priority { get; set; }
        public string Status { get; set; }
    }
}

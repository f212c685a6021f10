/*
 * Parts of content-filtering rules passed between the configuration UI and the multi-node sync:
 * a user a rule applies to (or is excluded for), an attachment extension, a subject or body
 * keyword condition and a decompression-engine exclusion. Each carries the display name of its
 * rule.
 */
using System;

namespace MEC.Configuration.Base.ContentFilteringRules
{
    [Serializable]
    public class RuleUsers
    {
        public string RuleID { get; set; }
        public string RuleDisplayName { get; set; }
        /// <summary>Rule table the user belongs to, e.g. "contentchecking" or "attachauth".</summary>
        public string RuleType { get; set; }
        public string UserID { get; set; }
    }

    /// <summary>An attachment name/extension of an attachment-filtering rule.</summary>
    [Serializable]
    public class AFAttachment
    {
        public string Item { get; set; }
        public string RuleDisplayName { get; set; }
    }

    /// <summary>An attachment extension of a keyword-filtering rule.</summary>
    [Serializable]
    public class CCAttachment
    {
        public string Extension { get; set; }
        public string RuleDisplayName { get; set; }
    }

    /// <summary>A subject keyword condition of a keyword-filtering rule.</summary>
    [Serializable]
    public class CCSubject
    {
        public string ParentID { get; set; }
        public int Index { get; set; }
        public string Words { get; set; }
        public int Operand { get; set; }
        public string RuleDisplayName { get; set; }
    }

    /// <summary>A body keyword condition of a keyword-filtering rule.</summary>
    [Serializable]
    public class CCBody
    {
        public string ParentID { get; set; }
        public int Index { get; set; }
        public string Words { get; set; }
        public int Operand { get; set; }
        public string RuleDisplayName { get; set; }
    }

    /// <summary>A file the decompression engine does not check.</summary>
    [Serializable]
    public class DEExclusion
    {
        public string Entry { get; set; }
        public string RuleDisplayName { get; set; }
    }
}

/*
 * Message parts a custom anti-spam rule can search, with Description text on each member except
 * Body and Headers. The PolicyAntiSpamRuleProcessor constructor sends From into personal allow and
 * block lists and eight content and header fields into advanced filtering. That constructor
 * registers no handler for the other fields.
 */
using System.ComponentModel;

namespace Ninja.Plugins.AntiSpamPlugin
{
    public enum CustomRuleFieldTypes
    {
        Body,
        [Description("Body (HTML ignored)")]
        BodyText,
        [Description("Subject")]
        Subject,
        Headers,
        [Description("To (email address)")]
        To,
        [Description("CC (email address)")]
        Cc,
        [Description("BCC (email address)")]
        Bcc,
        [Description("From (email address)")]
        From,
        [Description("From (display name)")]
        FromName,
        [Description("Sender IP Address")]
        SenderIp,
        [Description("Character Set")]
        CharacterSet,
        [Description("Attachment Name")]
        AttachmentName,
        [Description("Header: Reply-To")]
        HeaderReplyTo,
        [Description("Header: Return-Path")]
        HeaderReturnPath,
        [Description("Header: Content-Type")]
        HeaderContentType,
        [Description("Header: Received")]
        HeaderReceived
    }
}

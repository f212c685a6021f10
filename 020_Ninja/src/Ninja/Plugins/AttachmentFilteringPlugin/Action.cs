/*
 * Attachment filtering actions with Description labels; the first four concern the attachment and
 * the last two the whole email.
 */
using System.ComponentModel;

namespace Ninja.Plugins.AttachmentFilteringPlugin
{
    public enum Action
    {
        [Description( "Allow Attachment" )]
        Allow,
        [Description("Quarantine Attachment")]
        Quarantine,
        [Description("Delete Attachment")]
        Delete,
        [Description("No Action")]
        NoAction,
		[Description("Quarantine Email")]
		QuarantineEmail,
		[Description("Delete Email")]
		DeleteEmail
    }
}

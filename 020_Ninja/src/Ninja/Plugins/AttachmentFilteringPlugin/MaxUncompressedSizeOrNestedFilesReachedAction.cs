/*
 * Actions taken when uncompressed size or nested-file limits are reached; DeliverAndNotify's label
 * reads only "Deliver Attachment", and the last two act on the whole email.
 */
using System.ComponentModel;

namespace Ninja.Plugins.AttachmentFilteringPlugin
{
    public enum MaxUncompressedSizeOrNestedFilesReachedAction
    {
        [Description("Deliver Attachment")]
        DeliverAndNotify,
        [Description( "Delete Attachment" )]
        Delete,
        [Description("Quarantine Attachment")]
        Quarantine,
        [Description("Quarantine Email")]
        QuarantineEmail,
        [Description("Delete Email")]
        DeleteEmail
    }
}

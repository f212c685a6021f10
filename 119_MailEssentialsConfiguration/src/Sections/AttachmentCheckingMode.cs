namespace MailEssentials.Configuration.Sections
{
    /// <summary>
    /// Represents how the attachment checking module should work.
    /// </summary>
    public enum AttachmentCheckingMode
    {
        BlockAll = 0,
        BlockList = 1,
        BlockAllExceptList = 2,
        AttachmentList = BlockList,
        AllAttachments = BlockAll
    }
}

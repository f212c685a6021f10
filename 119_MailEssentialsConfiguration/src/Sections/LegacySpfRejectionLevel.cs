namespace MailEssentials.Configuration.Sections
{
    public enum LegacySpfRejectionLevel
    {
        Disabled,
        BlockFail,
        BlockSoftFail,
        BlockAll,    // if it's not pass, we should reject it
        SoftFail = BlockSoftFail
    }
}

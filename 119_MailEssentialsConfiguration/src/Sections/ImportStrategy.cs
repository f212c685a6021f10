/*
 * Four import strategies numbered 0 to 3, with ReplaceAll as 0.
 */
namespace MailEssentials.Configuration.Sections
{
    public enum ImportStrategy
    {
        ReplaceAll = 0,
        MergeIniPriority,
        MergeDatabasePriority,
        ImportMissingOnly
    }
}

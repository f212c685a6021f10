namespace MailEssentials.Utilities.Globalization
{
    /// <summary>
    /// A Windows language group id (LGRPID), as stored in the charset filter list (antispam2_charsets.grpid).
    /// </summary>
    public enum LanguageGroupId
    {
    }
}

/*
 * Antivirus exception actions: Quarantine, Deliver and Delete, with no Clean option.
 */
namespace Ninja.Plugins.AVPlugin
{
    public enum AntiVirusExceptionActions
    {
        Quarantine,
        Deliver,
        Delete
    }
}

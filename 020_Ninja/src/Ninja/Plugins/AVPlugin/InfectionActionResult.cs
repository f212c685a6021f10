/*
 * Outcome codes: success, no action, or an error or exception during quarantine or delete.
 */
namespace Ninja.Plugins.AVPlugin
{
    public enum InfectionActionResult
    {
        SUCCESS,
        ERROR_QUARANTINE,
        EXCEPTION_QUARANTINE,
        ERROR_DELETE,
        EXCEPTION_DELETE,
        NO_ACTION
    }
}

/*
 * Numbered by order, so Critical is 0 and the default, and Low is 3.
 */
namespace MEC.Configuration.Base
{
    public enum PatchSeverity
    {
        Critical,
        Important,
        Moderate,
        Low
    }
}

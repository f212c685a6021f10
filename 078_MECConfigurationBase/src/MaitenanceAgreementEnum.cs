/*
 * Four agreement states numbered 0 to 3; the default is NotAvailable.
 */
namespace MEC.Configuration.Base
{
    public enum MaitenanceAgreementEnum
    {
        NotAvailable,
        Enabled,
        EnabledExpired,
        Disabled
    }
}

/*
 * Declares the quarantine store entry point, which hands out separate interfaces for input, item
 * management, maintenance, filters, tickets and audit, and exposes a parameterless event.
 */
namespace SelraNix.ML.QSS {
    public delegate void QssEventDeltaHandler();

    /// <summary>
    /// The flags combine bitwise, so DEFAULTFILTERS | RSSENABLED gives 0xA; the ulong base type
    /// matches the filter manager's mask parameters.
    /// </summary>
    [System.Flags]
    public enum FILTERLISTMASKFLAGS : ulong //!< These flags are masks for the filters
    {
        Clear = 0x0000000000000000,
        ALL = 0x0000000000000001, //!< Filters will be returned for all the filters
        DEFAULTFILTERS = 0x0000000000000002,
        AUTPRGENABLED = 0x0000000000000004,
        RSSENABLED = 0x0000000000000008
    };

    public interface IQuarantineStore {
        event QssEventDeltaHandler QssEventDelta;

        IQuarInput getQuarInput();

        IQuarManageItem getQuarManageItem();

        IQuarMaintenance getQuarMaintenance();

        IQuarFilterManager getQuarFilterManager();

        MEC.TicketManager.Base.ITicketManager getQuarTicketManager();
        IQuarAudit getQuarAudit();

    }
}

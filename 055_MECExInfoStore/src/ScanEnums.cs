// The scan's own enums, and the namespaces that its using directives name.
namespace MEC.ExInfoStore
{
    internal enum SCAN_LOCATION { None, Mailbox, PublicFolder }

    internal enum SCAN_STATUS { Idle, Scanning, Scanned, Failed }

    /// <summary>How items are scanned: the attachments of each item, quarantined directly by the engine,
    /// or the whole item's MIME content. Settings name the first AttachmentsOnly, the sync Direct_Quarantine.</summary>
    internal enum SCAN_MODE { None, AttachmentsOnly, ItemContent, Direct_Quarantine = AttachmentsOnly }
}

namespace ML.Svc.Base { }
namespace ML.Svc.Base.CS { }
namespace SelraNix.ML.Base { }
namespace SelraNix.RemotingActivator { }
namespace MEC.Utilities { }

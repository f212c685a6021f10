using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace calsania {

    /// <summary>
    /// The COM interface native callers use to browse a mailbox over EWS: EWSHelper implements it
    /// (its class interface is None). Every method returns an HRESULT, 0 on success.
    /// </summary>
    [ComVisible(true)]
    public interface IEWSHelper {
        uint init(string url, string mailbox, string username, string password, string domain);
        uint uninit();
        uint getFolders(string parentFolderId, out string[] folders, out int[] numitems, out bool[] hassubs, out string[] ids);
        uint getFolderContents(string folderId, out string[] ids, out string[] subjects);
        uint getEmailStream(string itemid, out IStream strm);
        uint closeEmailStream(IStream stream);
    }
}

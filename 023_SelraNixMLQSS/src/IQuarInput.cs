using System.Collections.Generic; /// List<string>
using System.Collections;/// Hashtable
using System.IO;/// Stream

namespace SelraNix.ML.QSS {
    //! Quarantine input interface is used to insert data into the gateway's
    //! quarantine store.
    public interface IQuarInput {
        //! Open a data stream to add items into the quarantine. Streaming is better
        //! when adding items than IQuarInput.addQuarItem() because data can be
        //! sent as it comes without having to buffer it into a memory block. A
        //! C-style fwrite like API is implemented for a familiar feel. It is up to
        //! the implementation to decide if it is worth while to buffer up what is
        //! written to the stream by for efficiency purposes.
        QSSRESULT openQuarStream(Hashtable itemProps, out Stream quarStream);

        //! Place the MIME data to be quarantined into the quarantine store.
        QSSRESULT addQuarItem(Hashtable itemProps, string itemRawData, out string strItemId);

        //! Add the item whose MIME data was written to a stream of openQuarStream(); the caller closes the stream.
        QSSRESULT addQuarItem(Hashtable itemProps, Stream quarStream, out string strItemId);

        //! Close a data Stream.
        QSSRESULT closeQuarStream(Hashtable itemProps, Stream quarStream, STMCLOSEOPT closeOption);

        List<string> loadServernames();
    }

    public enum STMCLOSEOPT {
        OPT_COMMIT = 0,
        OPT_DISCARD = 1,
        NORMAL = OPT_COMMIT, ABORT = OPT_DISCARD, // the names the store server (121) uses
        QSS_STMCLOSE_COMITT = OPT_COMMIT, QSS_STMCLOSE_ABORT = OPT_DISCARD, // the names the older quarantine action (094) uses
    }
}

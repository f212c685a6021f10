using System.Collections;/// Hashtable
using System.IO;/// Stream

namespace SelraNix.ML.QSS {
    public interface IQuarManageItem : IQuarManageItemBase {

        //! Release an item from the quarantine and send it to the internal SMTP
        //! mailer.
        QSSRESULT approveItem(string itemId);

        //! Release an item from the quarantine and send it to the internal SMTP
        //! mailer. Additional parameters allowed.
        QSSRESULT approveItem(string itemId, Hashtable addparams);

        //! Release an item from the quarantine and put it back in mail queue but
        //! earlier position.
        QSSRESULT resubmitItem(string itemId);
        
        //! Release an item from the quarantine and put it back in mail queue but
        //! earlier position. Additional parameters allowed.
        QSSRESULT resubmitItem(string itemId, Hashtable addparams);

        //! Obtain access to an item's original text.
        QSSRESULT getItemData(string itemId, out Stream itemData);

        //! Obtain access to an item's MIME part text.
        QSSRESULT getItemPartData(string itemId, int partIndex, out Stream partData);

        //! Discard a MIME part
        QSSRESULT discardItemPart(string itemId, int partIndex);
        
        //! MEC also need this.
        string getFullFilename(string itemid);

        //! Added in MER for MEC
        QSSRESULT getMsecItemData(string itemId, out Hashtable itemProps);
    }
}

using System.Collections; /// Hashtable,ArrayList

namespace SelraNix.ML.QSS {
    //! This base interface is used to access individual items values
    public interface IQuarManageItemBase {

        //! Load all of the properties given an item id.
        QSSRESULT getItemProps(string itemId, out Hashtable itemProps);

        //! Load root threat list associated with an item.
        QSSRESULT getItemRootThreatList(string itemId, out ArrayList itemThreats);

        //! Load full threat list associated with an item.
        QSSRESULT getItemFullThreatList(string itemId, out ArrayList itemThreats);

        //! Load a specified MIME part's properties.
        QSSRESULT getItemPartProps(string itemId, int partIndex, out Hashtable partProps);

        //! Load a specified MIME part's threat list.
        QSSRESULT getItemPartThreatList(string itemId, int partIndex, out ArrayList itemThreats);

        //! Discard an item from the quarantine, removing it as well.
        QSSRESULT discardItem(string itemId);
    }
}

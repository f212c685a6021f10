using System; /// IDisposable
using System.Collections; /// ArrayList

namespace SelraNix.ML.QSS {
    //! This is an extension to the IQuarSnapShot interface. It is implemented to
    //! give filtered access to the quarantine items. All the operations are the
    //! same as IQuarSnapShot it uses the list of snapshot obtained from
    //! IQuarInput as its list of items where it then filters out the items using
    //! the filter given ONLY. All the filtering operations described in
    //! IQuarSnapShot operates correctly on this object as well. Using this
    //! interface will be faster then using IQuarSnapShot because a subset of the
    //! list of items that the IQuarSnapShot interface uses for searching will be
    //! part of the IQuarSnapShotFromFilter interface.
    public interface IQuarSnapShotFromFilter : IDisposable {
        //!
        /**! \fn refreshSnapShot(IQuarFilterDef quarFilterDef, QuarSortPropsCollection sortPropsOverride, int itemsPerPage)
        **************************************************************************
      * Refresh the snapshot to view items matching the criteria given with the
      * supplied maximum number of entries to be returned.
      *
      * Return QSS_OK if the operation is performed successfully otherwise return
      * QSS_FAIL
      ************************************************************************** */
        //!
        QSSRESULT refreshSnapShot(IQuarFilterDef quarFilterDef, QuarSortPropsCollection sortPropsOverride, int itemsPerPage);

        //!
        /**! \fn getNumPages(int numPages)
        **************************************************************************
      * Return the total number of pages available
      *
      * Return QSS_OK if the operation is performed successfully otherwise return
      * QSS_FAIL
      ************************************************************************** */
        //!
        QSSRESULT getNumPages(out int numPages);

        //!
        /**! \fn getNumOfItems(int numOfItems)
        **************************************************************************
      * Return the total number of items available in the snapshot
      *
      * Return QSS_OK if the operation is performed successfully otherwise return
      * QSS_FAIL
      ************************************************************************** */
        //!
        QSSRESULT getNumOfItems(out int numOfItems);

        //!
        /**! \fn getPage(int pageNumber, ArrayList pageItems)
        **************************************************************************
      * Return a list of items in the selected page based on the number of items
      * to view per page supplied when the snapshot has been refreshed.
      *
      * Return QSS_OK if the operation is performed successfully otherwise return
      * QSS_FAIL
      ************************************************************************** */
        //!
        QSSRESULT getPage(int pageNumber, out ArrayList pageItems);
    }
}

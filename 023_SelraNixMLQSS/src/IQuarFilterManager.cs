using System.Collections; /// ArrayList, Hashtable

namespace SelraNix.ML.QSS {
    //! This is an interface for quarantine filter management. An implementation of
    //! this interface should be served as a filter manager.
    public interface IQuarFilterManager {
        //!
        /**! \fn getFilterIdList(ArrayList filterIdList)
        **************************************************************************
      * Obtain all the filter Ids available on the current filesystem store
      *
      * Return QSS_OK if the operation is performed successfully otherwise return
      * QSS_FAIL
      ************************************************************************** */
        //!
        QSSRESULT getFilterIdList(out ArrayList filterIdList);

        //!
        /**! \fn getFilterIdListByMask(ulong mask, ArrayList filterIdList)
        **************************************************************************
          * Obtain all the filter Ids with the specified mask available on the current
          * filesystem store
          *
          * Return QSS_OK if the operation is performed successfully otherwise return
          * QSS_FAIL
          ************************************************************************** */
        //!
        QSSRESULT getFilterIdListByMask(ulong mask, out ArrayList filterIdList);

        //!
        /**! \fn createFilterDef(IQuarFilterDef filterDef)
        **************************************************************************
      * Return an instance of a filter def object.
      *
      * Return QSS_OK if the operation is performed successfully otherwise return
      * QSS_FAIL
      ************************************************************************** */
        //!
        QSSRESULT createFilterDef(out IQuarFilterDef filterDef);
        //!
        /**! \fn createFilterDef(IQuarFilterDef filterDef)
        **************************************************************************
      * Return an instance of a filter def object.
      *
      * <p>Differs from the other version of this method in that you can specify an
      * id instead of generating a random one. This may be comfusing to use, can be
      * used to create an exact replica of a particular filter if it was deleted
      * and needed to be recreated exactly as it was.
      *
      * Return QSS_OK if the operation is performed successfully otherwise return
      * QSS_FAIL
      ************************************************************************** */
        //!
        QSSRESULT createFilterDef(out IQuarFilterDef filterDef, string filterId);
        //!
        /**! \fn createFilterDefForMEC(IQuarFilterDef filterDef, string filterID)
        **************************************************************************
        * Return an instance of a filter def object.
        *
        * Return QSS_OK if the operation is performed successfully otherwise return
        * QSS_FAIL
        ************************************************************************** */
        //!
        QSSRESULT createFilterDefForMEC(out IQuarFilterDef filterDef, string filterID);

        //!
        /**! \fn purgeFilterDef(IQuarFilterDef filterDef)
        **************************************************************************
      * Remove the existing filter def from the gateway
      *
      * Return QSS_OK if the operation is performed successfully otherwise return
      * QSS_FAIL
      ************************************************************************** */
        //!
        QSSRESULT purgeFilterDef(string filterId);

        //!
        /**! \fn loadFilterDef(String filterId, IQuarFilterDef filterDef)
        **************************************************************************
      * Load a previously saved filter definition
      *
      * Return QSS_OK if the operation is performed successfully otherwise return
      * QSS_FAIL
      ************************************************************************** */
        //!
        QSSRESULT loadFilterDef(string filterId, out IQuarFilterDef filterDef);

        //!
        /**! \fn saveFilterDef(IQuarFilterDef filterDef)
        **************************************************************************
      * Save a filter definition
      *
      * Return QSS_OK if the operation is performed successfully otherwise return
      * QSS_FAIL
      ************************************************************************** */
        //!
        QSSRESULT saveFilterDef(IQuarFilterDef filterDef);

        //!
        /**! \fn getFilterDefList(Hashtable filterDefList)
        **************************************************************************
      * Load definitions of the filters available on the the current filesystem
      * store. It is faster than calling getFilterIdList
      *
      * Return QSS_OK if the operation is performed successfully otherwise return
      * QSS_FAIL
      ************************************************************************** */
        //!
        QSSRESULT getFilterDefList(out Hashtable filterDefList);

        //!
        /**! \fn getFilterDefListByMask(ulong mask, Hashtable filterDefList)
        **************************************************************************
          * Load definitions of the filters with the specified mask available on the the current filesystem
          * store. It is faster than calling getFilterIdList
          *
          * Return QSS_OK if the operation is performed successfully otherwise return
          * QSS_FAIL
          ************************************************************************** */
        //!
        QSSRESULT getFilterDefListByMask(ulong mask, out Hashtable filterDefList);

        //!
        /**! \fn GetQuarSnapShotFromFilter(string filterId)...
        **************************************************************************
      * Return a IQuarSnapShotFromFilter object to the caller. The user does not
      * have to call IQuarSnapShot.refreshSnapShot etc on the returned object
      * because this method calls these methods. Your going to be accessing the
      * IQuarSnapShotFromFilter object like you would any other
      * IQuarSnapShot-o-matic.<p>
      *
      * This method is more efficient than using GetQuarSnapShot from the
      * IQuarantineStore object because the IQuarSnapShotFromFilter object uses the
      * list of snapshot in the quarantine which is also obtained via the
      * IQuarInput object (GetQuarSnapShot(null) is called to create the snapshot
      * list then IQuarSnapShot.refreshSnapShotTicket is called to free the
      * resources used to obtain the snapshot list, only the list of snapshot that
      * matches the filter criteria are retained in memory.
      ************************************************************************** */
        //!
        IQuarSnapShotFromFilter getQuarSnapShotFromFilter(string filterId, QuarSortPropsCollection sortPropsOverride, int itemsPerPage);


        //!
        /**! \fn GetQuarSnapShotFromFilter(IQuarFilterDef filterDef)
       **************************************************************************
     * Return a IQuarSnapShotFromFilter object to the caller.
     * non filter ID version, unable to save this filter.
     *
     * This method is more efficient than using GetQuarSnapShot because
     * the IQuarSnapShotFromFilter is created off the file system's file name
     * only (or informix's data cached), very fast...
     ************************************************************************** */
        //!
        IQuarSnapShotFromFilter getQuarSnapShotFromFilter(IQuarFilterDef filterDef, QuarSortPropsCollection sortPropsOverride, int itemsPerPage);

        // The filters defined for one context (the RSS page asks for "RSS"), by filter id.
        System.Collections.Generic.IDictionary<string, Hashtable> getListDefinedFilterByContext(string context);
    }
}

namespace SelraNix.ML.QSS {
    //! Result used for quarantine store API calls
    public enum QSSRESULT {
        QSS_NOTIMPL = 0, //! This call is not yet implemented
        QSS_TRUE = 1, //! Update is needed
        QSS_FALSE = 2, //! No update needed
        QSS_OK = 3, //! OK 
        QSS_FAIL = 4, //! error
        QSS_RESYNCH = 5, //! need to resynch, for service to provide snapshot info
        QSS_MAINTENANCE = 6, //! need to maintenance, for service to provide snapshot info
        QSS_ITEM_LOCKED = 7, //! item is in use, retry the operation
        ERR_PERMISSIONDENIED = 8, ERR_DELETEEDBYANOTHERADMIN = 9, NOTIFY_ACTIONUNDONE = 10, //! user may not act on the item; item already deleted by another admin; e-mail link action not done (callers: quarantine pages 011)
        // The names the store server (121) uses, aliases of the same values
        QSS_SUCCESS = QSS_OK, SUCCESS = QSS_OK, QSSRESULT_OK = QSS_OK, QSS_NOT_IMPLEMENTED = QSS_NOTIMPL,
        QSS_EFAIL = QSS_FAIL, QSSERR = QSS_FAIL, FAILURE = QSS_FAIL, QSSRESULT_FAILED = QSS_FAIL,
        QSSRESULT_TRUE = QSS_TRUE, ITEM_IN_STORE = QSS_TRUE, FILTER_ITEM = QSS_FALSE,
        QSSRESULT_RESYNCH = QSS_RESYNCH, QSSRESULT_WARNING = QSS_RESYNCH, QSSRESULT_MAINTENANCE = QSS_MAINTENANCE,
        // The names the OleDb data-access layer (008) uses: success as above, and its own two errors
        QRESULT_S_OK = QSS_OK, QRESULT_E_INVALIDARG = 11, QRESULT_E_TIMEOUT = 12,
        QSS_S_OK = QSS_OK, // the name the older quarantine action (094) uses
    }
}

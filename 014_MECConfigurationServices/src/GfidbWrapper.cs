/*
 * Exposes a GFIMDBLib database object through an interface, with each method passing its arguments
 * straight to the matching call on one held instance and returning its result unchanged.
 */
using GFIMDBLib;

namespace MEC.ConfigurationServices
{
    internal class GfidbWrapper : IGfidbWrapper
    {
        /// <summary>
        /// Each wrapper creates its own instance at construction, so separate wrappers never share
        /// it.
        /// </summary>
        private readonly GMDBClass _gfidb = new GMDBClass();

        #region IGfidbWrapper Members

        public object GetDbValue(int iValueId)
        {
            return _gfidb.GetDBValue(iValueId);
        }

        public void Open(int lAccess, string bstrParams)
        {
            _gfidb.Open(lAccess, bstrParams);
        }

        public void TriggerUsnUpdate()
        {
            _gfidb.TriggerUSNUpdate();
        }

        #endregion
    }

    /// <summary>
    /// Callers typed against this interface can receive any implementation, not just the one above.
    /// </summary>
    public interface IGfidbWrapper
    {
        void Open(int lAccess, string bstrParams);

        void TriggerUsnUpdate();

        object GetDbValue(int iValueId);
    }
}

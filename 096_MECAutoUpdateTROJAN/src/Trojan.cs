/*
 * Derives from MarshalByRefObject, so calls from another application domain reach this instance
 * through a proxy; all three hooks hold no state.
 */
using System;
using LANDETRO.Common.AutoUpdate;

namespace MEC.AutoUpdate.TROJAN
{
    public class Trojan : MarshalByRefObject
    {
        /// <summary>
        /// Never reads or assigns ctx, so the caller's context comes back unchanged.
        /// </summary>
        public void DoWork(ref CONTEXT ctx)
        {
        }
        public bool Init()
        {
            return true;
        }
        public void Uninit()
        {
        }
    }
}

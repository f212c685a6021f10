/*
 * Callers in another AppDomain reach this instance through a proxy rather than a copy.
 */
using System;

namespace MEC.AutoUpdate.EED
{
    public class Eed : MarshalByRefObject
    {
        public Eed()
        {
        }

        /// <summary>
        /// Since ctx is passed by ref, assigning it here would change the caller's variable.
        /// </summary>
        public void DoWork(ref LANDETRO.Common.AutoUpdate.CONTEXT ctx)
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

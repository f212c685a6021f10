/*
 * Wraps the domain list read from the settings so it can be stored as a settings section and
 * enumerated. The user-to-policy mapping searches each of these domains; the list is enumerated as
 * given.
 */
using System.Collections;
using System.Collections.Generic;
using Ninja.Core;

namespace NinjaImporter.NinjaSettings
{
    public class NinjaLocalDomains : INinjaSettings, IEnumerable<Domain>
    {
        private readonly IEnumerable<Domain> _list;

        public NinjaLocalDomains( IEnumerable<Domain> list ) {
            _list = list;
        }

        public IEnumerator<Domain> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

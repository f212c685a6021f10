/*
 * Bundles four values given to the constructor into public fields: a list of property names, a
 * display label, a namespace and a query string. The list reference is stored, not copied, so
 * later changes to that list show through this object.
 */
using System;
using System.Collections.Generic;

namespace Gatherer.Types
{
    public class WindowsSystemQuery
    {
        public List<string> properties;
        public String displayLabel;
        public String queryNamespace;
        public String query;

        public WindowsSystemQuery(List<string> Properties, string DisplayLabel, string QueryNameSpace, string Query)
        {
            this.properties = Properties;
            this.displayLabel = DisplayLabel;
            this.queryNamespace = QueryNameSpace;
            this.query = Query;
        }
    }
}

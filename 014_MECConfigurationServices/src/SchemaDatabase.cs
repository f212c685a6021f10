/*
 * Holds the schema's tables. FindTableFromAlias returns the first table whose alias matches
 * ignoring case, by lowering both sides, or null if none matches.
 */
using System;
using System.Collections.Generic;

namespace MEC.ConfigurationServices
{
    [Serializable]
    public class SchemaDatabase
    {
        private List<SchemaTable> tables = new List<SchemaTable>();

        public List<SchemaTable> Tables
        {
            get { return tables; }
            set { tables = value; }
        }

        public SchemaTable FindTableFromAlias(string alias)
        {
            foreach (SchemaTable st in tables)
            {
                if (st.Alias.ToLower() == alias.ToLower())
                    return st;
            }
            return null;
        }
    }
}

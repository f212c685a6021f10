/*
 * Describes one table: its alias, name, fields and linked tables. Linked tables are SchemaTable
 * instances themselves, so they can nest. Both finders scan their list in order and return the
 * first entry whose alias matches ignoring case, by lowering both sides, or null if none matches.
 */
using System;
using System.Collections.Generic;

namespace MEC.ConfigurationServices
{
    [Serializable]
    public class SchemaTable
    {
        public string Alias { get; set; }
        public string Name { get; set; }

        private List<SchemaField> fields = new List<SchemaField>();

        public List<SchemaField> Fields
        {
            get { return fields; }
            set { fields = value; }
        }

        /// <summary>
        /// FindLinkedTableFromAlias searches only this direct list, not the linked tables' own
        /// links.
        /// </summary>
        private List<SchemaTable> linkedTables = new List<SchemaTable>();

        public List<SchemaTable> LinkedTables
        {
            get { return linkedTables; }
            set { linkedTables = value; }
        }

        public SchemaField FindFieldFromAlias(string alias)
        {
            foreach (SchemaField sf in fields)
            {
                if (sf.Alias.ToLower() == alias.ToLower())
                    return sf;
            }
            return null;
        }

        public SchemaTable FindLinkedTableFromAlias(string alias)
        {
            foreach (SchemaTable sf in linkedTables)
            {
                if (sf.Alias.ToLower() == alias.ToLower())
                    return sf;
            }
            return null;
        }

    }
}

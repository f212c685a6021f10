/*
 * Extension that wraps a rules DataTable and a column schema in a validated row editor.
 */
using System.Data;

namespace SelraNix.Configuration.Utilities
{
    internal static class RulesTableExtensions
    {
        public static RulesTableUtilities WithSchema(this DataTable dataTable, RulesTableSchema schema)
        {
            return new RulesTableUtilities(dataTable, schema);
        }
    }
}

/*
 * Edits the rows of a rules DataTable by swapping a row for a changed copy. The constructor
 * rejects a null table or schema and any table missing one of the six schema columns, so later
 * methods can index those columns freely. ReplaceRow clones the row at an index with a new status
 * or priority, removes the original, inserts the copy at the same or a new index and returns it.
 */
using System;
using System.Data;
using System.Linq;

namespace SelraNix.Configuration.Utilities
{
    internal class RulesTableUtilities
    {
        public DataTable Table { get; private set; }
        public RulesTableSchema Schema { get; private set; }


        public RulesTableUtilities(DataTable dataTable, RulesTableSchema schema)
        {
            if (dataTable == null)
                throw new ArgumentNullException("dataTable");

            if (schema == null)
                throw new ArgumentNullException("schema");

            if (!dataTable.Columns.Contains(schema.ColumnIsEnabled) ||
                !dataTable.Columns.Contains(schema.ColumnRule) ||
                !dataTable.Columns.Contains(schema.ColumnStatus) ||
                !dataTable.Columns.Contains(schema.ColumnPriority) ||
                !dataTable.Columns.Contains(schema.ColumnUpImage) ||
                !dataTable.Columns.Contains(schema.ColumnDownImage))
            {
                throw new ArgumentException("DataTable is not compliant with given schema", "schema");
            }

            Table = dataTable;
            Schema = schema;
        }

        #region ReplaceRow

        public DataRow ReplaceRow(int index, int newPriority)
        {
            return ReplaceRow(index, index, newPriority);
        }

        public DataRow ReplaceRow(int index, int newIndex, int newPriority)
        {
            // The copy is made before removal, because CloneRow reads the source row at index.
            DataRow newRow = CloneRow(index, newPriority);
            Table.Rows.RemoveAt(index);
            // newIndex counts positions after the removal: with rows A, B, C, ReplaceRow(0, 1, s)
            // gives B, A', C.
            Table.Rows.InsertAt(newRow, newIndex);
            return newRow;
        }

        public DataRow ReplaceRow(int index, String newStatus)
        {
            return ReplaceRow(index, index, newStatus);
        }

        public DataRow ReplaceRow(int index, int newIndex, String newStatus)
        {
            DataRow newRow = CloneRow(index, newStatus);
            Table.Rows.RemoveAt(index);
            Table.Rows.InsertAt(newRow, newIndex);
            return newRow;
        }

        #endregion ReplaceRow

        #region CloneRow

        public DataRow CloneRow(int index, String newStatus)
        {
            DataRow newRow = CloneRow(index);
            newRow[Schema.ColumnStatus] = newStatus;
            return newRow;
        }

        public DataRow CloneRow(int index, int newPriority)
        {
            DataRow newRow = CloneRow(index);
            newRow[Schema.ColumnPriority] = newPriority;
            return newRow;
        }

        /// <summary>
        /// An index at or beyond Count raises InvalidOperationException. NewRow gives a detached
        /// row with the table's columns, and only the six schema columns are copied, so any other
        /// columns keep their defaults.
        /// </summary>
        public DataRow CloneRow(int index)
        {
            if (Table.Rows.Count <= index)
                throw new InvalidOperationException("Data table does not have the row with the given index");

            DataRow srcRow = Table.Rows[index];
            DataRow newRow = Table.NewRow();
            newRow[Schema.ColumnIsEnabled] = srcRow[Schema.ColumnIsEnabled];
            newRow[Schema.ColumnRule] = srcRow[Schema.ColumnRule];
            newRow[Schema.ColumnStatus] = srcRow[Schema.ColumnStatus];
            newRow[Schema.ColumnPriority] = srcRow[Schema.ColumnPriority];
            newRow[Schema.ColumnUpImage] = srcRow[Schema.ColumnUpImage];
            newRow[Schema.ColumnDownImage] = srcRow[Schema.ColumnDownImage];
            return newRow;
        }

        #endregion CloneRow

    }
}

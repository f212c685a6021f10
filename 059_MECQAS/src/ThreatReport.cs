/*
 * The threat report of a scanned item: one "threat" row per plug-in finding (plug-in id, infringed
 * rule, detail, error, MIME part id, whether it concerns the whole item). Written as the typed data
 * set the QAS plug-ins use; only the members callers use.
 */
namespace MEC.QAS
{
    using System;
    using System.Data;

    [Serializable]
    public class ThreatReport : DataSet
    {
        private threatDataTable tablethreat;

        public ThreatReport()
        {
            DataSetName = "ThreatReport";
            tablethreat = new threatDataTable();
            Tables.Add(tablethreat);
        }

        public threatDataTable threat
        {
            get { return tablethreat; }
        }

        public class threatDataTable : DataTable, System.Collections.Generic.IEnumerable<threatRow>
        {
            public threatDataTable()
            {
                TableName = "threat";
                Columns.Add("threatpluginid", typeof(int));
                Columns.Add("threatinfringedruleid", typeof(string));
                Columns.Add("threatdetail", typeof(string));
                Columns.Add("threaterror", typeof(string));
                Columns.Add("partid", typeof(string));
                Columns.Add("isitemlevel", typeof(bool));
            }

            public int Count
            {
                get { return Rows.Count; }
            }

            public threatRow this[int index]
            {
                get { return (threatRow)Rows[index]; }
            }

            public System.Collections.Generic.IEnumerator<threatRow> GetEnumerator()
            {
                foreach (threatRow row in Rows)
                    yield return row;
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public threatRow AddthreatRow(int threatpluginid, string threatinfringedruleid, string threatdetail, string threaterror, string partid, bool isitemlevel)
            {
                threatRow row = (threatRow)NewRow();
                row.ItemArray = new object[] { threatpluginid, threatinfringedruleid, threatdetail, threaterror, partid, isitemlevel };
                Rows.Add(row);
                return row;
            }

            protected override Type GetRowType()
            {
                return typeof(threatRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new threatRow(builder);
            }
        }

        public class threatRow : DataRow
        {
            internal threatRow(DataRowBuilder rb) : base(rb)
            {
            }

            public int threatpluginid
            {
                get { return (int)Value("threatpluginid"); }
                set { this["threatpluginid"] = value; }
            }

            public string threatinfringedruleid
            {
                get { return (string)Value("threatinfringedruleid"); }
                set { this["threatinfringedruleid"] = value; }
            }

            public string threatdetail
            {
                get { return (string)Value("threatdetail"); }
                set { this["threatdetail"] = value; }
            }

            public string threaterror
            {
                get { return (string)Value("threaterror"); }
                set { this["threaterror"] = value; }
            }

            public string partid
            {
                get { return (string)Value("partid"); }
                set { this["partid"] = value; }
            }

            public bool isitemlevel
            {
                get { return (bool)Value("isitemlevel"); }
                set { this["isitemlevel"] = value; }
            }

            // as a typed data set does: a column without a value cannot be read as its type
            object Value(string column)
            {
                object v = this[column];
                if (v == DBNull.Value)
                    throw new StrongTypingException("The value for column '" + column + "' in table 'threat' is DBNull.", null);
                return v;
            }
        }
    }
}

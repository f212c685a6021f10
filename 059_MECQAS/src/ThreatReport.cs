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

        public class threatDataTable : DataTable
        {
            public threatDataTable() : base("threat")
            {
                Columns.Add("threatpluginid", typeof(int));
                Columns.Add("threatinfringedruleid", typeof(string));
                Columns.Add("threatdetail", typeof(string));
                Columns.Add("threaterror", typeof(string));
                Columns.Add("partid", typeof(string));
                Columns.Add("isitemlevel", typeof(bool));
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
        }
    }
}

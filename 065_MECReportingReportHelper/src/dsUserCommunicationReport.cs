using System;
using System.Data;
using System.Runtime.Serialization;

namespace MEC.Reporting.ReportHelper
{
    /// <summary>
    /// Typed DataSet of the user communication report (its .xsd is not in the tree): one MECES_Processed row per
    /// e-mail of the user, sortable and filterable, which the report layout exports.
    /// </summary>
    [Serializable]
    public class dsUserCommunicationReport : DataSet
    {
        public dsUserCommunicationReport()
        {
            DataSetName = "dsUserCommunicationReport";
            Tables.Add(new MECES_ProcessedDataTable());
            Tables.Add(new UserDataTable());
        }

        protected dsUserCommunicationReport(SerializationInfo info, StreamingContext context)
            : base(info, context, false)
        {
            Tables.Add(new MECES_ProcessedDataTable());
            Tables.Add(new UserDataTable());
            GetSerializationData(info, context);
        }

        public MECES_ProcessedDataTable MECES_Processed
        {
            get { return (MECES_ProcessedDataTable)Tables["MECES_Processed"]; }
        }

        /// <summary>The filter description of the report: user, address, direction, subject and dates.</summary>
        public UserDataTable User
        {
            get { return (UserDataTable)Tables["User"]; }
        }

        [Serializable]
        public class UserDataTable : DataTable
        {
            public UserDataTable()
            {
                TableName = "User";
                foreach (string name in new[] { "User", "Email", "CleanEmail", "Direction", "Subject", "StartDate", "EndDate" })
                    Columns.Add(name, typeof(string));
            }

            protected UserDataTable(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }

            public void AddUserRow(string user, string email, string cleanEmail, string direction, string subject, string startDate, string endDate)
            {
                Rows.Add(user, email, cleanEmail, direction, subject, startDate, endDate);
            }

            protected override DataTable CreateInstance() { return new UserDataTable(); }
        }

        [Serializable]
        public class MECES_ProcessedDataTable : TypedTableBase<MECES_ProcessedRow>
        {
            public MECES_ProcessedDataTable()
            {
                TableName = "MECES_Processed";
                Columns.Add("uniqueguid", typeof(Guid));
                Columns.Add("dateTime", typeof(DateTime));
                Columns.Add("subject", typeof(string));
                Columns.Add("subjectShort", typeof(string));
                Columns.Add("direction", typeof(string));
                Columns.Add("size", typeof(decimal));
                Columns.Add("SenderEmail", typeof(string));
                Columns.Add("ReceiverEmail", typeof(string));
                Columns.Add("ReceiverEmailShort", typeof(string));
            }

            protected MECES_ProcessedDataTable(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }

            public int Count { get { return Rows.Count; } }
            public MECES_ProcessedRow this[int index] { get { return (MECES_ProcessedRow)Rows[index]; } }
            public MECES_ProcessedRow NewMECES_ProcessedRow() { return (MECES_ProcessedRow)NewRow(); }
            public void AddMECES_ProcessedRow(MECES_ProcessedRow row) { Rows.Add(row); }
            protected override DataTable CreateInstance() { return new MECES_ProcessedDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new MECES_ProcessedRow(builder); }
            protected override Type GetRowType() { return typeof(MECES_ProcessedRow); }
        }

        public class MECES_ProcessedRow : DataRow
        {
            internal MECES_ProcessedRow(DataRowBuilder builder) : base(builder) { }

            public Guid uniqueguid { get { return (Guid)this["uniqueguid"]; } set { this["uniqueguid"] = value; } }
            public DateTime dateTime { get { return (DateTime)this["dateTime"]; } set { this["dateTime"] = value; } }
            public string subject { get { return (string)this["subject"]; } set { this["subject"] = value; } }
            public string subjectShort { get { return (string)this["subjectShort"]; } set { this["subjectShort"] = value; } }
            public string direction { get { return (string)this["direction"]; } set { this["direction"] = value; } }
            public decimal size { get { return (decimal)this["size"]; } set { this["size"] = value; } }
            public string SenderEmail { get { return (string)this["SenderEmail"]; } set { this["SenderEmail"] = value; } }
            public string ReceiverEmail { get { return (string)this["ReceiverEmail"]; } set { this["ReceiverEmail"] = value; } }
            public string ReceiverEmailShort { get { return (string)this["ReceiverEmailShort"]; } set { this["ReceiverEmailShort"] = value; } }
        }
    }
}

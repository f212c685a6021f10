using System;
using System.Collections;
using System.Data;
using System.Runtime.Serialization;

namespace MEC.Reporting.Base
{
    /// <summary>
    /// Typed DataSet of the user communication search: one MECES_Processed row per e-mail and the User table
    /// with the filter description of an export.
    /// </summary>
    [Serializable]
    public class dsDefault : DataSet
    {
        private MECES_ProcessedDataTable tableMECES_Processed;
        private UserDataTable tableUser;

        public dsDefault()
        {
            InitClass();
        }

        protected dsDefault(SerializationInfo info, StreamingContext context)
            : base(info, context, false)
        {
            InitClass();
            GetSerializationData(info, context);
        }

        public MECES_ProcessedDataTable MECES_Processed
        {
            get { return tableMECES_Processed; }
        }

        public UserDataTable User
        {
            get { return tableUser; }
        }

        private void InitClass()
        {
            DataSetName = "dsDefault";
            tableMECES_Processed = new MECES_ProcessedDataTable();
            Tables.Add(tableMECES_Processed);
            tableUser = new UserDataTable();
            Tables.Add(tableUser);
        }

        [Serializable]
        public class MECES_ProcessedDataTable : DataTable, IEnumerable
        {
            public int Count
            {
                get { return Rows.Count; }
            }

            public IEnumerator GetEnumerator()
            {
                return Rows.GetEnumerator();
            }

            public MECES_ProcessedDataTable()
            {
                TableName = "MECES_Processed";
                Columns.Add("uniqueguid", typeof(string));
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

            public MECES_ProcessedRow this[int index]
            {
                get { return (MECES_ProcessedRow)Rows[index]; }
            }

            public MECES_ProcessedRow NewMECES_ProcessedRow()
            {
                return (MECES_ProcessedRow)NewRow();
            }

            public void AddMECES_ProcessedRow(MECES_ProcessedRow row)
            {
                Rows.Add(row);
            }

            protected override DataTable CreateInstance()
            {
                return new MECES_ProcessedDataTable();
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new MECES_ProcessedRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(MECES_ProcessedRow);
            }
        }

        public class MECES_ProcessedRow : DataRow
        {
            internal MECES_ProcessedRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public string uniqueguid { get { return (string)this["uniqueguid"]; } set { this["uniqueguid"] = value; } }
            public DateTime dateTime { get { return (DateTime)this["dateTime"]; } set { this["dateTime"] = value; } }
            public string subject { get { return (string)this["subject"]; } set { this["subject"] = value; } }
            public string subjectShort { get { return (string)this["subjectShort"]; } set { this["subjectShort"] = value; } }
            public string direction { get { return (string)this["direction"]; } set { this["direction"] = value; } }
            public decimal size { get { return (decimal)this["size"]; } set { this["size"] = value; } }
            public string SenderEmail { get { return (string)this["SenderEmail"]; } set { this["SenderEmail"] = value; } }
            public string ReceiverEmail { get { return (string)this["ReceiverEmail"]; } set { this["ReceiverEmail"] = value; } }
            public string ReceiverEmailShort { get { return (string)this["ReceiverEmailShort"]; } set { this["ReceiverEmailShort"] = value; } }
        }

        [Serializable]
        public class UserDataTable : DataTable, IEnumerable
        {
            public int Count
            {
                get { return Rows.Count; }
            }

            public IEnumerator GetEnumerator()
            {
                return Rows.GetEnumerator();
            }

            private static readonly string[] columnNames = { "User", "Sender", "Recipient", "Direction", "Subject", "StartDate", "EndDate", "Server" };

            public UserDataTable()
            {
                TableName = "User";
                foreach (string name in columnNames)
                {
                    Columns.Add(name, typeof(string));
                }
            }

            protected UserDataTable(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }

            public UserRow AddUserRow(string user, string sender, string recipient, string direction, string subject, string startDate, string endDate, string server)
            {
                UserRow row = (UserRow)NewRow();
                row.ItemArray = new object[] { user, sender, recipient, direction, subject, startDate, endDate, server };
                Rows.Add(row);
                return row;
            }

            protected override DataTable CreateInstance()
            {
                return new UserDataTable();
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new UserRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(UserRow);
            }
        }

        public class UserRow : DataRow
        {
            internal UserRow(DataRowBuilder builder)
                : base(builder)
            {
            }
        }
    }

    /// <summary>
    /// Typed DataSet of the raw rows of the e-mail search query (one row per e-mail and address).
    /// </summary>
    [Serializable]
    public class dsReportingWebSearch : DataSet
    {
        private SqlDataDataTable tableSqlData;

        public dsReportingWebSearch()
        {
            DataSetName = "dsReportingWebSearch";
            tableSqlData = new SqlDataDataTable();
            Tables.Add(tableSqlData);
        }

        public SqlDataDataTable SqlData
        {
            get { return tableSqlData; }
        }

        [Serializable]
        public class SqlDataDataTable : DataTable, IEnumerable
        {
            public int Count
            {
                get { return Rows.Count; }
            }

            public IEnumerator GetEnumerator()
            {
                return Rows.GetEnumerator();
            }

            public SqlDataDataTable()
            {
                TableName = "SqlData";
                Columns.Add("UniqueId", typeof(string));
                Columns.Add("ProcDateTime", typeof(DateTime));
                Columns.Add("Subject", typeof(string));
                Columns.Add("Direction", typeof(int));
                Columns.Add("Size", typeof(decimal));
                Columns.Add("EmailAddress", typeof(string));
                Columns.Add("EmailType", typeof(int));
            }

            protected SqlDataDataTable(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }

            public SqlDataRow this[int index]
            {
                get { return (SqlDataRow)Rows[index]; }
            }

            protected override DataTable CreateInstance()
            {
                return new SqlDataDataTable();
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new SqlDataRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(SqlDataRow);
            }
        }

        public class SqlDataRow : DataRow
        {
            internal SqlDataRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public string UniqueId { get { return (string)this["UniqueId"]; } set { this["UniqueId"] = value; } }
            public DateTime ProcDateTime { get { return (DateTime)this["ProcDateTime"]; } set { this["ProcDateTime"] = value; } }
            public string Subject { get { return (string)this["Subject"]; } set { this["Subject"] = value; } }
            public int Direction { get { return (int)this["Direction"]; } set { this["Direction"] = value; } }
            public decimal Size { get { return (decimal)this["Size"]; } set { this["Size"] = value; } }
            public string EmailAddress { get { return (string)this["EmailAddress"]; } set { this["EmailAddress"] = value; } }
            public int EmailType { get { return (int)this["EmailType"]; } set { this["EmailType"] = value; } }
        }
    }
}

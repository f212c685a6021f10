/*
 * The typed data sets of the reports (their .xsd files are not in the tree): one table of figures per
 * report and its filter description, with the columns the generator fills. They travel to the report
 * manager through IReporting.UpdateStatus and are what a report's layout and its export show.
 */
using System;
using System.Collections;
using System.Data;
using System.Runtime.Serialization;

namespace MEC.Reporting.Generator
{
    /// <summary>A typed table: rows of TRow, counted and enumerated.</summary>
    [Serializable]
    public abstract class ReportTable<TRow> : DataTable, IEnumerable where TRow : DataRow
    {
        protected ReportTable(string name, params object[] columns)
        {
            TableName = name;
            for (int i = 0; i < columns.Length; i += 2)
                Columns.Add((string)columns[i], (Type)columns[i + 1]);
        }

        protected ReportTable(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public int Count { get { return Rows.Count; } }
        public TRow this[int index] { get { return (TRow)Rows[index]; } }
        public IEnumerator GetEnumerator() { return Rows.GetEnumerator(); }
        protected override Type GetRowType() { return typeof(TRow); }
    }

    /// <summary>A typed data set: its tables made by InitTables, also when it is read back from a stream.</summary>
    [Serializable]
    public abstract class ReportDataSet : DataSet
    {
        protected ReportDataSet(string name)
        {
            DataSetName = name;
            InitTables();
        }

        protected ReportDataSet(SerializationInfo info, StreamingContext context)
            : base(info, context, false)
        {
            InitTables();
            GetSerializationData(info, context);
        }

        protected abstract void InitTables();
    }

    /// <summary>Emails blocked per period (graphical and tabular).</summary>
    [Serializable]
    public class dsEmailBlocked : ReportDataSet
    {
        public dsEmailBlocked() : base("dsEmailBlocked") { }
        protected dsEmailBlocked(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public ViewEmailsBlockedDataTable ViewEmailsBlocked { get { return (ViewEmailsBlockedDataTable)Tables["ViewEmailsBlocked"]; } }
        public FilterSettingsDataTable FilterSettings { get { return (FilterSettingsDataTable)Tables["FilterSettings"]; } }

        protected override void InitTables()
        {
            if (Tables["ViewEmailsBlocked"] == null) Tables.Add(new ViewEmailsBlockedDataTable());
            if (Tables["FilterSettings"] == null) Tables.Add(new FilterSettingsDataTable());
        }

        [Serializable]
        public class ViewEmailsBlockedDataTable : ReportTable<ViewEmailsBlockedRow>
        {
            public ViewEmailsBlockedDataTable() : base("ViewEmailsBlocked", "DatePeriod", typeof(string), "Direction", typeof(string), "PluginName", typeof(string), "InboundPerc", typeof(string), "InternalPerc", typeof(string), "OutbundPerc", typeof(string), "AntiPhishing", typeof(int), "AntiSpoofing", typeof(int), "Bayesian", typeof(int), "Blacklist", typeof(int), "Blocked", typeof(int), "DirectoryHarvesting", typeof(int), "EmailsReceived", typeof(int), "Greylist", typeof(int), "HeaderChecking", typeof(int), "IPBlocklist", typeof(int), "Inbound", typeof(int), "Internal", typeof(int), "IpDnsBlockList", typeof(int), "KeywordChecking", typeof(int), "LanguageAnalyzer", typeof(int), "NewSenders", typeof(int), "Outbound", typeof(int), "SPF", typeof(int), "SpamRazer", typeof(int), "Total", typeof(int), "TotalMalware", typeof(int), "TotalProcessed", typeof(int), "TotalSpam", typeof(int), "UriDnsBlockList", typeof(int), "pluginId", typeof(int), "GrpBy", typeof(string), "Sort", typeof(int)) { }
            protected ViewEmailsBlockedDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }
            public ViewEmailsBlockedRow NewViewEmailsBlockedRow() { return (ViewEmailsBlockedRow)NewRow(); }
            public void AddViewEmailsBlockedRow(ViewEmailsBlockedRow row) { Rows.Add(row); }
            protected override DataTable CreateInstance() { return new ViewEmailsBlockedDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ViewEmailsBlockedRow(builder); }
        }

        public class ViewEmailsBlockedRow : DataRow
        {
            internal ViewEmailsBlockedRow(DataRowBuilder builder) : base(builder) { }
            public string DatePeriod { get { return (string)this["DatePeriod"]; } set { this["DatePeriod"] = value; } }
            public string Direction { get { return (string)this["Direction"]; } set { this["Direction"] = value; } }
            public string PluginName { get { return (string)this["PluginName"]; } set { this["PluginName"] = value; } }
            public string InboundPerc { get { return (string)this["InboundPerc"]; } set { this["InboundPerc"] = value; } }
            public string InternalPerc { get { return (string)this["InternalPerc"]; } set { this["InternalPerc"] = value; } }
            public string OutbundPerc { get { return (string)this["OutbundPerc"]; } set { this["OutbundPerc"] = value; } }
            public int AntiPhishing { get { return (int)this["AntiPhishing"]; } set { this["AntiPhishing"] = value; } }
            public int AntiSpoofing { get { return (int)this["AntiSpoofing"]; } set { this["AntiSpoofing"] = value; } }
            public int Bayesian { get { return (int)this["Bayesian"]; } set { this["Bayesian"] = value; } }
            public int Blacklist { get { return (int)this["Blacklist"]; } set { this["Blacklist"] = value; } }
            public int Blocked { get { return (int)this["Blocked"]; } set { this["Blocked"] = value; } }
            public int DirectoryHarvesting { get { return (int)this["DirectoryHarvesting"]; } set { this["DirectoryHarvesting"] = value; } }
            public int EmailsReceived { get { return (int)this["EmailsReceived"]; } set { this["EmailsReceived"] = value; } }
            public int Greylist { get { return (int)this["Greylist"]; } set { this["Greylist"] = value; } }
            public int HeaderChecking { get { return (int)this["HeaderChecking"]; } set { this["HeaderChecking"] = value; } }
            public int IPBlocklist { get { return (int)this["IPBlocklist"]; } set { this["IPBlocklist"] = value; } }
            public int Inbound { get { return (int)this["Inbound"]; } set { this["Inbound"] = value; } }
            public int Internal { get { return (int)this["Internal"]; } set { this["Internal"] = value; } }
            public int IpDnsBlockList { get { return (int)this["IpDnsBlockList"]; } set { this["IpDnsBlockList"] = value; } }
            public int KeywordChecking { get { return (int)this["KeywordChecking"]; } set { this["KeywordChecking"] = value; } }
            public int LanguageAnalyzer { get { return (int)this["LanguageAnalyzer"]; } set { this["LanguageAnalyzer"] = value; } }
            public int NewSenders { get { return (int)this["NewSenders"]; } set { this["NewSenders"] = value; } }
            public int Outbound { get { return (int)this["Outbound"]; } set { this["Outbound"] = value; } }
            public int SPF { get { return (int)this["SPF"]; } set { this["SPF"] = value; } }
            public int SpamRazer { get { return (int)this["SpamRazer"]; } set { this["SpamRazer"] = value; } }
            public int Total { get { return (int)this["Total"]; } set { this["Total"] = value; } }
            public int TotalMalware { get { return (int)this["TotalMalware"]; } set { this["TotalMalware"] = value; } }
            public int TotalProcessed { get { return (int)this["TotalProcessed"]; } set { this["TotalProcessed"] = value; } }
            public int TotalSpam { get { return (int)this["TotalSpam"]; } set { this["TotalSpam"] = value; } }
            public int UriDnsBlockList { get { return (int)this["UriDnsBlockList"]; } set { this["UriDnsBlockList"] = value; } }
            public int pluginId { get { return (int)this["pluginId"]; } set { this["pluginId"] = value; } }
            public string GrpBy { get { return (string)this["GrpBy"]; } set { this["GrpBy"] = value; } }
            public int Sort { get { return (int)this["Sort"]; } set { this["Sort"] = value; } }
        }

        [Serializable]
        public class FilterSettingsDataTable : ReportTable<FilterSettingsRow>
        {
            public FilterSettingsDataTable() : base("FilterSettings", "StartDate", typeof(string), "EndDate", typeof(string), "ShortStartDate", typeof(string), "ShortEndDate", typeof(string), "Direction", typeof(string), "User", typeof(string), "Server", typeof(string)) { }
            protected FilterSettingsDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }
            public FilterSettingsRow NewFilterSettingsRow() { return (FilterSettingsRow)NewRow(); }
            public void AddFilterSettingsRow(FilterSettingsRow row) { Rows.Add(row); }
            public FilterSettingsRow AddFilterSettingsRow(string startDate, string endDate, string shortStartDate, string shortEndDate, string direction, string user, string server)
            {
                FilterSettingsRow row = NewFilterSettingsRow();
                row.ItemArray = new object[] { startDate, endDate, shortStartDate, shortEndDate, direction, user, server };
                Rows.Add(row);
                return row;
            }
            protected override DataTable CreateInstance() { return new FilterSettingsDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new FilterSettingsRow(builder); }
        }

        public class FilterSettingsRow : DataRow
        {
            internal FilterSettingsRow(DataRowBuilder builder) : base(builder) { }
            public string StartDate { get { return (string)this["StartDate"]; } set { this["StartDate"] = value; } }
            public string EndDate { get { return (string)this["EndDate"]; } set { this["EndDate"] = value; } }
            public string ShortStartDate { get { return (string)this["ShortStartDate"]; } set { this["ShortStartDate"] = value; } }
            public string ShortEndDate { get { return (string)this["ShortEndDate"]; } set { this["ShortEndDate"] = value; } }
            public string Direction { get { return (string)this["Direction"]; } set { this["Direction"] = value; } }
            public string User { get { return (string)this["User"]; } set { this["User"] = value; } }
            public string Server { get { return (string)this["Server"]; } set { this["Server"] = value; } }
        }
    }

    /// <summary>E-mails per direction (graphical).</summary>
    [Serializable]
    public class dsEmailDirectionGraph : ReportDataSet
    {
        public dsEmailDirectionGraph() : base("dsEmailDirectionGraph") { }
        protected dsEmailDirectionGraph(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public DirectionGraphDataTable DirectionGraph { get { return (DirectionGraphDataTable)Tables["DirectionGraph"]; } }
        public SummaryDataTable Summary { get { return (SummaryDataTable)Tables["Summary"]; } }

        protected override void InitTables()
        {
            if (Tables["DirectionGraph"] == null) Tables.Add(new DirectionGraphDataTable());
            if (Tables["Summary"] == null) Tables.Add(new SummaryDataTable());
        }

        [Serializable]
        public class DirectionGraphDataTable : ReportTable<DirectionGraphRow>
        {
            public DirectionGraphDataTable() : base("DirectionGraph", "Direction", typeof(string), "Total", typeof(int)) { }
            protected DirectionGraphDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }
            public DirectionGraphRow NewDirectionGraphRow() { return (DirectionGraphRow)NewRow(); }
            public void AddDirectionGraphRow(DirectionGraphRow row) { Rows.Add(row); }
            protected override DataTable CreateInstance() { return new DirectionGraphDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new DirectionGraphRow(builder); }
        }

        public class DirectionGraphRow : DataRow
        {
            internal DirectionGraphRow(DataRowBuilder builder) : base(builder) { }
            public string Direction { get { return (string)this["Direction"]; } set { this["Direction"] = value; } }
            public int Total { get { return (int)this["Total"]; } set { this["Total"] = value; } }
        }

        [Serializable]
        public class SummaryDataTable : ReportTable<SummaryRow>
        {
            public SummaryDataTable() : base("Summary", "StartDate", typeof(string), "EndDate", typeof(string), "ShortStartDate", typeof(string), "ShortEndDate", typeof(string), "Server", typeof(string), "FilterUser", typeof(string), "Inbound", typeof(string), "Outbound", typeof(string), "Internal", typeof(string), "Total", typeof(int)) { }
            protected SummaryDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }
            public SummaryRow NewSummaryRow() { return (SummaryRow)NewRow(); }
            public void AddSummaryRow(SummaryRow row) { Rows.Add(row); }
            protected override DataTable CreateInstance() { return new SummaryDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new SummaryRow(builder); }
        }

        public class SummaryRow : DataRow
        {
            internal SummaryRow(DataRowBuilder builder) : base(builder) { }
            public string StartDate { get { return (string)this["StartDate"]; } set { this["StartDate"] = value; } }
            public string EndDate { get { return (string)this["EndDate"]; } set { this["EndDate"] = value; } }
            public string ShortStartDate { get { return (string)this["ShortStartDate"]; } set { this["ShortStartDate"] = value; } }
            public string ShortEndDate { get { return (string)this["ShortEndDate"]; } set { this["ShortEndDate"] = value; } }
            public string Server { get { return (string)this["Server"]; } set { this["Server"] = value; } }
            public string FilterUser { get { return (string)this["FilterUser"]; } set { this["FilterUser"] = value; } }
            public string Inbound { get { return (string)this["Inbound"]; } set { this["Inbound"] = value; } }
            public string Outbound { get { return (string)this["Outbound"]; } set { this["Outbound"] = value; } }
            public string Internal { get { return (string)this["Internal"]; } set { this["Internal"] = value; } }
            public int Total { get { return (int)this["Total"]; } set { this["Total"] = value; } }
        }
    }

    /// <summary>E-mails per direction and period (tabular).</summary>
    [Serializable]
    public class dsEmailDirectionTabular : ReportDataSet
    {
        public dsEmailDirectionTabular() : base("dsEmailDirectionTabular") { }
        protected dsEmailDirectionTabular(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public ProcessedDataDataTable ProcessedData { get { return (ProcessedDataDataTable)Tables["ProcessedData"]; } }
        public FilterDataTable Filter { get { return (FilterDataTable)Tables["Filter"]; } }

        protected override void InitTables()
        {
            if (Tables["ProcessedData"] == null) Tables.Add(new ProcessedDataDataTable());
            if (Tables["Filter"] == null) Tables.Add(new FilterDataTable());
        }

        [Serializable]
        public class ProcessedDataDataTable : ReportTable<ProcessedDataRow>
        {
            public ProcessedDataDataTable() : base("ProcessedData", "DatePeriod", typeof(string), "Direction", typeof(string), "PluginName", typeof(string), "InboundPerc", typeof(string), "InternalPerc", typeof(string), "OutbundPerc", typeof(string), "AntiPhishing", typeof(int), "AntiSpoofing", typeof(int), "Bayesian", typeof(int), "Blacklist", typeof(int), "Blocked", typeof(int), "DirectoryHarvesting", typeof(int), "EmailsReceived", typeof(int), "Greylist", typeof(int), "HeaderChecking", typeof(int), "IPBlocklist", typeof(int), "Inbound", typeof(int), "Internal", typeof(int), "IpDnsBlockList", typeof(int), "KeywordChecking", typeof(int), "LanguageAnalyzer", typeof(int), "NewSenders", typeof(int), "Outbound", typeof(int), "SPF", typeof(int), "SpamRazer", typeof(int), "Total", typeof(int), "TotalMalware", typeof(int), "TotalProcessed", typeof(int), "TotalSpam", typeof(int), "UriDnsBlockList", typeof(int), "pluginId", typeof(int)) { }
            protected ProcessedDataDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }
            public ProcessedDataRow NewProcessedDataRow() { return (ProcessedDataRow)NewRow(); }
            public void AddProcessedDataRow(ProcessedDataRow row) { Rows.Add(row); }
            protected override DataTable CreateInstance() { return new ProcessedDataDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ProcessedDataRow(builder); }
        }

        public class ProcessedDataRow : DataRow
        {
            internal ProcessedDataRow(DataRowBuilder builder) : base(builder) { }
            public string DatePeriod { get { return (string)this["DatePeriod"]; } set { this["DatePeriod"] = value; } }
            public string Direction { get { return (string)this["Direction"]; } set { this["Direction"] = value; } }
            public string PluginName { get { return (string)this["PluginName"]; } set { this["PluginName"] = value; } }
            public string InboundPerc { get { return (string)this["InboundPerc"]; } set { this["InboundPerc"] = value; } }
            public string InternalPerc { get { return (string)this["InternalPerc"]; } set { this["InternalPerc"] = value; } }
            public string OutbundPerc { get { return (string)this["OutbundPerc"]; } set { this["OutbundPerc"] = value; } }
            public int AntiPhishing { get { return (int)this["AntiPhishing"]; } set { this["AntiPhishing"] = value; } }
            public int AntiSpoofing { get { return (int)this["AntiSpoofing"]; } set { this["AntiSpoofing"] = value; } }
            public int Bayesian { get { return (int)this["Bayesian"]; } set { this["Bayesian"] = value; } }
            public int Blacklist { get { return (int)this["Blacklist"]; } set { this["Blacklist"] = value; } }
            public int Blocked { get { return (int)this["Blocked"]; } set { this["Blocked"] = value; } }
            public int DirectoryHarvesting { get { return (int)this["DirectoryHarvesting"]; } set { this["DirectoryHarvesting"] = value; } }
            public int EmailsReceived { get { return (int)this["EmailsReceived"]; } set { this["EmailsReceived"] = value; } }
            public int Greylist { get { return (int)this["Greylist"]; } set { this["Greylist"] = value; } }
            public int HeaderChecking { get { return (int)this["HeaderChecking"]; } set { this["HeaderChecking"] = value; } }
            public int IPBlocklist { get { return (int)this["IPBlocklist"]; } set { this["IPBlocklist"] = value; } }
            public int Inbound { get { return (int)this["Inbound"]; } set { this["Inbound"] = value; } }
            public int Internal { get { return (int)this["Internal"]; } set { this["Internal"] = value; } }
            public int IpDnsBlockList { get { return (int)this["IpDnsBlockList"]; } set { this["IpDnsBlockList"] = value; } }
            public int KeywordChecking { get { return (int)this["KeywordChecking"]; } set { this["KeywordChecking"] = value; } }
            public int LanguageAnalyzer { get { return (int)this["LanguageAnalyzer"]; } set { this["LanguageAnalyzer"] = value; } }
            public int NewSenders { get { return (int)this["NewSenders"]; } set { this["NewSenders"] = value; } }
            public int Outbound { get { return (int)this["Outbound"]; } set { this["Outbound"] = value; } }
            public int SPF { get { return (int)this["SPF"]; } set { this["SPF"] = value; } }
            public int SpamRazer { get { return (int)this["SpamRazer"]; } set { this["SpamRazer"] = value; } }
            public int Total { get { return (int)this["Total"]; } set { this["Total"] = value; } }
            public int TotalMalware { get { return (int)this["TotalMalware"]; } set { this["TotalMalware"] = value; } }
            public int TotalProcessed { get { return (int)this["TotalProcessed"]; } set { this["TotalProcessed"] = value; } }
            public int TotalSpam { get { return (int)this["TotalSpam"]; } set { this["TotalSpam"] = value; } }
            public int UriDnsBlockList { get { return (int)this["UriDnsBlockList"]; } set { this["UriDnsBlockList"] = value; } }
            public int pluginId { get { return (int)this["pluginId"]; } set { this["pluginId"] = value; } }
        }

        [Serializable]
        public class FilterDataTable : ReportTable<FilterRow>
        {
            public FilterDataTable() : base("Filter", "StartDate", typeof(string), "EndDate", typeof(string), "FromDate", typeof(string), "Email", typeof(string), "User", typeof(string), "FilterUser", typeof(string), "Server", typeof(string)) { }
            protected FilterDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }
            public FilterRow NewFilterRow() { return (FilterRow)NewRow(); }
            public void AddFilterRow(FilterRow row) { Rows.Add(row); }
            protected override DataTable CreateInstance() { return new FilterDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new FilterRow(builder); }
        }

        public class FilterRow : DataRow
        {
            internal FilterRow(DataRowBuilder builder) : base(builder) { }
            public string StartDate { get { return (string)this["StartDate"]; } set { this["StartDate"] = value; } }
            public string EndDate { get { return (string)this["EndDate"]; } set { this["EndDate"] = value; } }
            public string FromDate { get { return (string)this["FromDate"]; } set { this["FromDate"] = value; } }
            public string Email { get { return (string)this["Email"]; } set { this["Email"] = value; } }
            public string User { get { return (string)this["User"]; } set { this["User"] = value; } }
            public string FilterUser { get { return (string)this["FilterUser"]; } set { this["FilterUser"] = value; } }
            public string Server { get { return (string)this["Server"]; } set { this["Server"] = value; } }
        }
    }

    /// <summary>Spam blocked per anti-spam filter (tabular).</summary>
    [Serializable]
    public class dsSpamFilterReport : ReportDataSet
    {
        public dsSpamFilterReport() : base("dsSpamFilterReport") { }
        protected dsSpamFilterReport(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public ProcessedDataDataTable ProcessedData { get { return (ProcessedDataDataTable)Tables["ProcessedData"]; } }
        public FilterSettingsDataTable FilterSettings { get { return (FilterSettingsDataTable)Tables["FilterSettings"]; } }

        protected override void InitTables()
        {
            if (Tables["ProcessedData"] == null) Tables.Add(new ProcessedDataDataTable());
            if (Tables["FilterSettings"] == null) Tables.Add(new FilterSettingsDataTable());
        }

        [Serializable]
        public class ProcessedDataDataTable : ReportTable<ProcessedDataRow>
        {
            public ProcessedDataDataTable() : base("ProcessedData", "DatePeriod", typeof(string), "Direction", typeof(string), "PluginName", typeof(string), "InboundPerc", typeof(string), "InternalPerc", typeof(string), "OutbundPerc", typeof(string), "AntiPhishing", typeof(int), "AntiSpoofing", typeof(int), "Bayesian", typeof(int), "Blacklist", typeof(int), "Blocked", typeof(int), "DirectoryHarvesting", typeof(int), "EmailsReceived", typeof(int), "Greylist", typeof(int), "HeaderChecking", typeof(int), "IPBlocklist", typeof(int), "Inbound", typeof(int), "Internal", typeof(int), "IpDnsBlockList", typeof(int), "KeywordChecking", typeof(int), "LanguageAnalyzer", typeof(int), "NewSenders", typeof(int), "Outbound", typeof(int), "SPF", typeof(int), "SpamRazer", typeof(int), "Total", typeof(int), "TotalMalware", typeof(int), "TotalProcessed", typeof(int), "TotalSpam", typeof(int), "UriDnsBlockList", typeof(int), "pluginId", typeof(int)) { }
            protected ProcessedDataDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }
            public ProcessedDataRow NewProcessedDataRow() { return (ProcessedDataRow)NewRow(); }
            public void AddProcessedDataRow(ProcessedDataRow row) { Rows.Add(row); }
            protected override DataTable CreateInstance() { return new ProcessedDataDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ProcessedDataRow(builder); }
        }

        public class ProcessedDataRow : DataRow
        {
            internal ProcessedDataRow(DataRowBuilder builder) : base(builder) { }
            public string DatePeriod { get { return (string)this["DatePeriod"]; } set { this["DatePeriod"] = value; } }
            public string Direction { get { return (string)this["Direction"]; } set { this["Direction"] = value; } }
            public string PluginName { get { return (string)this["PluginName"]; } set { this["PluginName"] = value; } }
            public string InboundPerc { get { return (string)this["InboundPerc"]; } set { this["InboundPerc"] = value; } }
            public string InternalPerc { get { return (string)this["InternalPerc"]; } set { this["InternalPerc"] = value; } }
            public string OutbundPerc { get { return (string)this["OutbundPerc"]; } set { this["OutbundPerc"] = value; } }
            public int AntiPhishing { get { return (int)this["AntiPhishing"]; } set { this["AntiPhishing"] = value; } }
            public int AntiSpoofing { get { return (int)this["AntiSpoofing"]; } set { this["AntiSpoofing"] = value; } }
            public int Bayesian { get { return (int)this["Bayesian"]; } set { this["Bayesian"] = value; } }
            public int Blacklist { get { return (int)this["Blacklist"]; } set { this["Blacklist"] = value; } }
            public int Blocked { get { return (int)this["Blocked"]; } set { this["Blocked"] = value; } }
            public int DirectoryHarvesting { get { return (int)this["DirectoryHarvesting"]; } set { this["DirectoryHarvesting"] = value; } }
            public int EmailsReceived { get { return (int)this["EmailsReceived"]; } set { this["EmailsReceived"] = value; } }
            public int Greylist { get { return (int)this["Greylist"]; } set { this["Greylist"] = value; } }
            public int HeaderChecking { get { return (int)this["HeaderChecking"]; } set { this["HeaderChecking"] = value; } }
            public int IPBlocklist { get { return (int)this["IPBlocklist"]; } set { this["IPBlocklist"] = value; } }
            public int Inbound { get { return (int)this["Inbound"]; } set { this["Inbound"] = value; } }
            public int Internal { get { return (int)this["Internal"]; } set { this["Internal"] = value; } }
            public int IpDnsBlockList { get { return (int)this["IpDnsBlockList"]; } set { this["IpDnsBlockList"] = value; } }
            public int KeywordChecking { get { return (int)this["KeywordChecking"]; } set { this["KeywordChecking"] = value; } }
            public int LanguageAnalyzer { get { return (int)this["LanguageAnalyzer"]; } set { this["LanguageAnalyzer"] = value; } }
            public int NewSenders { get { return (int)this["NewSenders"]; } set { this["NewSenders"] = value; } }
            public int Outbound { get { return (int)this["Outbound"]; } set { this["Outbound"] = value; } }
            public int SPF { get { return (int)this["SPF"]; } set { this["SPF"] = value; } }
            public int SpamRazer { get { return (int)this["SpamRazer"]; } set { this["SpamRazer"] = value; } }
            public int Total { get { return (int)this["Total"]; } set { this["Total"] = value; } }
            public int TotalMalware { get { return (int)this["TotalMalware"]; } set { this["TotalMalware"] = value; } }
            public int TotalProcessed { get { return (int)this["TotalProcessed"]; } set { this["TotalProcessed"] = value; } }
            public int TotalSpam { get { return (int)this["TotalSpam"]; } set { this["TotalSpam"] = value; } }
            public int UriDnsBlockList { get { return (int)this["UriDnsBlockList"]; } set { this["UriDnsBlockList"] = value; } }
            public int pluginId { get { return (int)this["pluginId"]; } set { this["pluginId"] = value; } }
        }

        [Serializable]
        public class FilterSettingsDataTable : ReportTable<FilterSettingsRow>
        {
            public FilterSettingsDataTable() : base("FilterSettings", "StartDate", typeof(string), "EndDate", typeof(string), "FromDate", typeof(string), "Email", typeof(string), "User", typeof(string), "FilterUser", typeof(string), "Server", typeof(string)) { }
            protected FilterSettingsDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }
            public FilterSettingsRow NewFilterSettingsRow() { return (FilterSettingsRow)NewRow(); }
            public void AddFilterSettingsRow(FilterSettingsRow row) { Rows.Add(row); }
            protected override DataTable CreateInstance() { return new FilterSettingsDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new FilterSettingsRow(builder); }
        }

        public class FilterSettingsRow : DataRow
        {
            internal FilterSettingsRow(DataRowBuilder builder) : base(builder) { }
            public string StartDate { get { return (string)this["StartDate"]; } set { this["StartDate"] = value; } }
            public string EndDate { get { return (string)this["EndDate"]; } set { this["EndDate"] = value; } }
            public string FromDate { get { return (string)this["FromDate"]; } set { this["FromDate"] = value; } }
            public string Email { get { return (string)this["Email"]; } set { this["Email"] = value; } }
            public string User { get { return (string)this["User"]; } set { this["User"] = value; } }
            public string FilterUser { get { return (string)this["FilterUser"]; } set { this["FilterUser"] = value; } }
            public string Server { get { return (string)this["Server"]; } set { this["Server"] = value; } }
        }
    }

    /// <summary>Spam blocked per anti-spam filter (graphical).</summary>
    [Serializable]
    public class dsSpamFilterGraph : ReportDataSet
    {
        public dsSpamFilterGraph() : base("dsSpamFilterGraph") { }
        protected dsSpamFilterGraph(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public ProcessedDataDataTable ProcessedData { get { return (ProcessedDataDataTable)Tables["ProcessedData"]; } }
        public RawDataDataTable RawData { get { return (RawDataDataTable)Tables["RawData"]; } }
        public FilterSettingsDataTable FilterSettings { get { return (FilterSettingsDataTable)Tables["FilterSettings"]; } }

        protected override void InitTables()
        {
            if (Tables["ProcessedData"] == null) Tables.Add(new ProcessedDataDataTable());
            if (Tables["RawData"] == null) Tables.Add(new RawDataDataTable());
            if (Tables["FilterSettings"] == null) Tables.Add(new FilterSettingsDataTable());
        }

        [Serializable]
        public class ProcessedDataDataTable : ReportTable<ProcessedDataRow>
        {
            public ProcessedDataDataTable() : base("ProcessedData", "DatePeriod", typeof(string), "Direction", typeof(string), "PluginName", typeof(string), "InboundPerc", typeof(string), "InternalPerc", typeof(string), "OutbundPerc", typeof(string), "AntiPhishing", typeof(int), "AntiSpoofing", typeof(int), "Bayesian", typeof(int), "Blacklist", typeof(int), "Blocked", typeof(int), "DirectoryHarvesting", typeof(int), "EmailsReceived", typeof(int), "Greylist", typeof(int), "HeaderChecking", typeof(int), "IPBlocklist", typeof(int), "Inbound", typeof(int), "Internal", typeof(int), "IpDnsBlockList", typeof(int), "KeywordChecking", typeof(int), "LanguageAnalyzer", typeof(int), "NewSenders", typeof(int), "Outbound", typeof(int), "SPF", typeof(int), "SpamRazer", typeof(int), "Total", typeof(int), "TotalMalware", typeof(int), "TotalProcessed", typeof(int), "TotalSpam", typeof(int), "UriDnsBlockList", typeof(int), "pluginId", typeof(int)) { }
            protected ProcessedDataDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }
            public ProcessedDataRow NewProcessedDataRow() { return (ProcessedDataRow)NewRow(); }
            public void AddProcessedDataRow(ProcessedDataRow row) { Rows.Add(row); }
            protected override DataTable CreateInstance() { return new ProcessedDataDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ProcessedDataRow(builder); }
        }

        public class ProcessedDataRow : DataRow
        {
            internal ProcessedDataRow(DataRowBuilder builder) : base(builder) { }
            public string DatePeriod { get { return (string)this["DatePeriod"]; } set { this["DatePeriod"] = value; } }
            public string Direction { get { return (string)this["Direction"]; } set { this["Direction"] = value; } }
            public string PluginName { get { return (string)this["PluginName"]; } set { this["PluginName"] = value; } }
            public string InboundPerc { get { return (string)this["InboundPerc"]; } set { this["InboundPerc"] = value; } }
            public string InternalPerc { get { return (string)this["InternalPerc"]; } set { this["InternalPerc"] = value; } }
            public string OutbundPerc { get { return (string)this["OutbundPerc"]; } set { this["OutbundPerc"] = value; } }
            public int AntiPhishing { get { return (int)this["AntiPhishing"]; } set { this["AntiPhishing"] = value; } }
            public int AntiSpoofing { get { return (int)this["AntiSpoofing"]; } set { this["AntiSpoofing"] = value; } }
            public int Bayesian { get { return (int)this["Bayesian"]; } set { this["Bayesian"] = value; } }
            public int Blacklist { get { return (int)this["Blacklist"]; } set { this["Blacklist"] = value; } }
            public int Blocked { get { return (int)this["Blocked"]; } set { this["Blocked"] = value; } }
            public int DirectoryHarvesting { get { return (int)this["DirectoryHarvesting"]; } set { this["DirectoryHarvesting"] = value; } }
            public int EmailsReceived { get { return (int)this["EmailsReceived"]; } set { this["EmailsReceived"] = value; } }
            public int Greylist { get { return (int)this["Greylist"]; } set { this["Greylist"] = value; } }
            public int HeaderChecking { get { return (int)this["HeaderChecking"]; } set { this["HeaderChecking"] = value; } }
            public int IPBlocklist { get { return (int)this["IPBlocklist"]; } set { this["IPBlocklist"] = value; } }
            public int Inbound { get { return (int)this["Inbound"]; } set { this["Inbound"] = value; } }
            public int Internal { get { return (int)this["Internal"]; } set { this["Internal"] = value; } }
            public int IpDnsBlockList { get { return (int)this["IpDnsBlockList"]; } set { this["IpDnsBlockList"] = value; } }
            public int KeywordChecking { get { return (int)this["KeywordChecking"]; } set { this["KeywordChecking"] = value; } }
            public int LanguageAnalyzer { get { return (int)this["LanguageAnalyzer"]; } set { this["LanguageAnalyzer"] = value; } }
            public int NewSenders { get { return (int)this["NewSenders"]; } set { this["NewSenders"] = value; } }
            public int Outbound { get { return (int)this["Outbound"]; } set { this["Outbound"] = value; } }
            public int SPF { get { return (int)this["SPF"]; } set { this["SPF"] = value; } }
            public int SpamRazer { get { return (int)this["SpamRazer"]; } set { this["SpamRazer"] = value; } }
            public int Total { get { return (int)this["Total"]; } set { this["Total"] = value; } }
            public int TotalMalware { get { return (int)this["TotalMalware"]; } set { this["TotalMalware"] = value; } }
            public int TotalProcessed { get { return (int)this["TotalProcessed"]; } set { this["TotalProcessed"] = value; } }
            public int TotalSpam { get { return (int)this["TotalSpam"]; } set { this["TotalSpam"] = value; } }
            public int UriDnsBlockList { get { return (int)this["UriDnsBlockList"]; } set { this["UriDnsBlockList"] = value; } }
            public int pluginId { get { return (int)this["pluginId"]; } set { this["pluginId"] = value; } }
        }

        [Serializable]
        public class RawDataDataTable : ReportTable<RawDataRow>
        {
            public RawDataDataTable() : base("RawData", "DatePeriod", typeof(string), "Direction", typeof(string), "PluginName", typeof(string), "InboundPerc", typeof(string), "InternalPerc", typeof(string), "OutbundPerc", typeof(string), "AntiPhishing", typeof(int), "AntiSpoofing", typeof(int), "Bayesian", typeof(int), "Blacklist", typeof(int), "Blocked", typeof(int), "DirectoryHarvesting", typeof(int), "EmailsReceived", typeof(int), "Greylist", typeof(int), "HeaderChecking", typeof(int), "IPBlocklist", typeof(int), "Inbound", typeof(int), "Internal", typeof(int), "IpDnsBlockList", typeof(int), "KeywordChecking", typeof(int), "LanguageAnalyzer", typeof(int), "NewSenders", typeof(int), "Outbound", typeof(int), "SPF", typeof(int), "SpamRazer", typeof(int), "Total", typeof(int), "TotalMalware", typeof(int), "TotalProcessed", typeof(int), "TotalSpam", typeof(int), "UriDnsBlockList", typeof(int), "pluginId", typeof(int)) { }
            protected RawDataDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }
            public RawDataRow NewRawDataRow() { return (RawDataRow)NewRow(); }
            public void AddRawDataRow(RawDataRow row) { Rows.Add(row); }
            protected override DataTable CreateInstance() { return new RawDataDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new RawDataRow(builder); }
        }

        public class RawDataRow : DataRow
        {
            internal RawDataRow(DataRowBuilder builder) : base(builder) { }
            public string DatePeriod { get { return (string)this["DatePeriod"]; } set { this["DatePeriod"] = value; } }
            public string Direction { get { return (string)this["Direction"]; } set { this["Direction"] = value; } }
            public string PluginName { get { return (string)this["PluginName"]; } set { this["PluginName"] = value; } }
            public string InboundPerc { get { return (string)this["InboundPerc"]; } set { this["InboundPerc"] = value; } }
            public string InternalPerc { get { return (string)this["InternalPerc"]; } set { this["InternalPerc"] = value; } }
            public string OutbundPerc { get { return (string)this["OutbundPerc"]; } set { this["OutbundPerc"] = value; } }
            public int AntiPhishing { get { return (int)this["AntiPhishing"]; } set { this["AntiPhishing"] = value; } }
            public int AntiSpoofing { get { return (int)this["AntiSpoofing"]; } set { this["AntiSpoofing"] = value; } }
            public int Bayesian { get { return (int)this["Bayesian"]; } set { this["Bayesian"] = value; } }
            public int Blacklist { get { return (int)this["Blacklist"]; } set { this["Blacklist"] = value; } }
            public int Blocked { get { return (int)this["Blocked"]; } set { this["Blocked"] = value; } }
            public int DirectoryHarvesting { get { return (int)this["DirectoryHarvesting"]; } set { this["DirectoryHarvesting"] = value; } }
            public int EmailsReceived { get { return (int)this["EmailsReceived"]; } set { this["EmailsReceived"] = value; } }
            public int Greylist { get { return (int)this["Greylist"]; } set { this["Greylist"] = value; } }
            public int HeaderChecking { get { return (int)this["HeaderChecking"]; } set { this["HeaderChecking"] = value; } }
            public int IPBlocklist { get { return (int)this["IPBlocklist"]; } set { this["IPBlocklist"] = value; } }
            public int Inbound { get { return (int)this["Inbound"]; } set { this["Inbound"] = value; } }
            public int Internal { get { return (int)this["Internal"]; } set { this["Internal"] = value; } }
            public int IpDnsBlockList { get { return (int)this["IpDnsBlockList"]; } set { this["IpDnsBlockList"] = value; } }
            public int KeywordChecking { get { return (int)this["KeywordChecking"]; } set { this["KeywordChecking"] = value; } }
            public int LanguageAnalyzer { get { return (int)this["LanguageAnalyzer"]; } set { this["LanguageAnalyzer"] = value; } }
            public int NewSenders { get { return (int)this["NewSenders"]; } set { this["NewSenders"] = value; } }
            public int Outbound { get { return (int)this["Outbound"]; } set { this["Outbound"] = value; } }
            public int SPF { get { return (int)this["SPF"]; } set { this["SPF"] = value; } }
            public int SpamRazer { get { return (int)this["SpamRazer"]; } set { this["SpamRazer"] = value; } }
            public int Total { get { return (int)this["Total"]; } set { this["Total"] = value; } }
            public int TotalMalware { get { return (int)this["TotalMalware"]; } set { this["TotalMalware"] = value; } }
            public int TotalProcessed { get { return (int)this["TotalProcessed"]; } set { this["TotalProcessed"] = value; } }
            public int TotalSpam { get { return (int)this["TotalSpam"]; } set { this["TotalSpam"] = value; } }
            public int UriDnsBlockList { get { return (int)this["UriDnsBlockList"]; } set { this["UriDnsBlockList"] = value; } }
            public int pluginId { get { return (int)this["pluginId"]; } set { this["pluginId"] = value; } }
        }

        [Serializable]
        public class FilterSettingsDataTable : ReportTable<FilterSettingsRow>
        {
            public FilterSettingsDataTable() : base("FilterSettings", "StartDate", typeof(string), "EndDate", typeof(string), "FromDate", typeof(string), "Email", typeof(string), "User", typeof(string), "FilterUser", typeof(string), "Server", typeof(string)) { }
            protected FilterSettingsDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }
            public FilterSettingsRow NewFilterSettingsRow() { return (FilterSettingsRow)NewRow(); }
            public void AddFilterSettingsRow(FilterSettingsRow row) { Rows.Add(row); }
            protected override DataTable CreateInstance() { return new FilterSettingsDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new FilterSettingsRow(builder); }
        }

        public class FilterSettingsRow : DataRow
        {
            internal FilterSettingsRow(DataRowBuilder builder) : base(builder) { }
            public string StartDate { get { return (string)this["StartDate"]; } set { this["StartDate"] = value; } }
            public string EndDate { get { return (string)this["EndDate"]; } set { this["EndDate"] = value; } }
            public string FromDate { get { return (string)this["FromDate"]; } set { this["FromDate"] = value; } }
            public string Email { get { return (string)this["Email"]; } set { this["Email"] = value; } }
            public string User { get { return (string)this["User"]; } set { this["User"] = value; } }
            public string FilterUser { get { return (string)this["FilterUser"]; } set { this["FilterUser"] = value; } }
            public string Server { get { return (string)this["Server"]; } set { this["Server"] = value; } }
        }
    }

    /// <summary>E-mails per user.</summary>
    [Serializable]
    public class dsUserReport : ReportDataSet
    {
        public dsUserReport() : base("dsUserReport") { }
        protected dsUserReport(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public tblUserReportDataTable tblUserReport { get { return (tblUserReportDataTable)Tables["tblUserReport"]; } }
        public FilterSettingsDataTable FilterSettings { get { return (FilterSettingsDataTable)Tables["FilterSettings"]; } }

        protected override void InitTables()
        {
            if (Tables["tblUserReport"] == null) Tables.Add(new tblUserReportDataTable());
            if (Tables["FilterSettings"] == null) Tables.Add(new FilterSettingsDataTable());
        }

        [Serializable]
        public class tblUserReportDataTable : ReportTable<tblUserReportRow>
        {
            public tblUserReportDataTable() : base("tblUserReport", "emailaddress", typeof(string), "InboudCount", typeof(int), "InboudBlockedCount", typeof(int), "OutboundCount", typeof(int), "OutboundBlockedCount", typeof(int), "InternalCount", typeof(int), "InternalBlockedCount", typeof(int)) { }
            protected tblUserReportDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }
            public tblUserReportRow NewtblUserReportRow() { return (tblUserReportRow)NewRow(); }
            public void AddtblUserReportRow(tblUserReportRow row) { Rows.Add(row); }
            protected override DataTable CreateInstance() { return new tblUserReportDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new tblUserReportRow(builder); }
        }

        public class tblUserReportRow : DataRow
        {
            internal tblUserReportRow(DataRowBuilder builder) : base(builder) { }
            public string emailaddress { get { return (string)this["emailaddress"]; } set { this["emailaddress"] = value; } }
            public int InboudCount { get { return (int)this["InboudCount"]; } set { this["InboudCount"] = value; } }
            public int InboudBlockedCount { get { return (int)this["InboudBlockedCount"]; } set { this["InboudBlockedCount"] = value; } }
            public int OutboundCount { get { return (int)this["OutboundCount"]; } set { this["OutboundCount"] = value; } }
            public int OutboundBlockedCount { get { return (int)this["OutboundBlockedCount"]; } set { this["OutboundBlockedCount"] = value; } }
            public int InternalCount { get { return (int)this["InternalCount"]; } set { this["InternalCount"] = value; } }
            public int InternalBlockedCount { get { return (int)this["InternalBlockedCount"]; } set { this["InternalBlockedCount"] = value; } }
        }

        [Serializable]
        public class FilterSettingsDataTable : ReportTable<FilterSettingsRow>
        {
            public FilterSettingsDataTable() : base("FilterSettings", "StartDate", typeof(string), "EndDate", typeof(string), "FromDate", typeof(string), "Email", typeof(string), "User", typeof(string), "FilterUser", typeof(string), "Server", typeof(string)) { }
            protected FilterSettingsDataTable(SerializationInfo info, StreamingContext context) : base(info, context) { }
            public FilterSettingsRow NewFilterSettingsRow() { return (FilterSettingsRow)NewRow(); }
            public void AddFilterSettingsRow(FilterSettingsRow row) { Rows.Add(row); }
            protected override DataTable CreateInstance() { return new FilterSettingsDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new FilterSettingsRow(builder); }
        }

        public class FilterSettingsRow : DataRow
        {
            internal FilterSettingsRow(DataRowBuilder builder) : base(builder) { }
            public string StartDate { get { return (string)this["StartDate"]; } set { this["StartDate"] = value; } }
            public string EndDate { get { return (string)this["EndDate"]; } set { this["EndDate"] = value; } }
            public string FromDate { get { return (string)this["FromDate"]; } set { this["FromDate"] = value; } }
            public string Email { get { return (string)this["Email"]; } set { this["Email"] = value; } }
            public string User { get { return (string)this["User"]; } set { this["User"] = value; } }
            public string FilterUser { get { return (string)this["FilterUser"]; } set { this["FilterUser"] = value; } }
            public string Server { get { return (string)this["Server"]; } set { this["Server"] = value; } }
        }
    }
}

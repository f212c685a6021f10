using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Security;
using System.Net;
using System.Web;
using DevExpress.XtraReports.UI;

namespace MEC.Reporting.Base
{
    [Serializable]
    public class FullReporting
    {
        private List<CustomReport> customReports = new List<CustomReport>();
        /// <summary>
        /// This property contains the list of scheduled reports
        /// </summary>
        public List<CustomReport> CustomReports
        {
            get { return customReports; }
            set { customReports = value; }
        }

        private List<Report> reports = new List<Report>();
        /// <summary>
        /// This property contains the list of reports that can be viewed
        /// </summary>
        public List<Report> Reports
        {
            get { return reports; }
            set { reports = value; }
        }

        private int version = -1;
        /// <summary>
        /// This property contains the version of the reporting file
        /// </summary>
        public int Version
        {
            get { return version; }
            set { version = value; }
        }
    }

    [Serializable]
    public class CustomReport
    {
        private string reportId = string.Empty;
        /// <summary>
        /// This property contains the id of the report
        /// </summary>
        public string ReportId
        {
            get { return reportId; }
            set { reportId = value; }
        }

        private Guid id = Guid.NewGuid();
        /// <summary>
        /// This property contains the unique id of the report
        /// </summary>
        public Guid Id
        {
            get { return id; }
            set { id = value; }
        }

        private string name = string.Empty;
        /// <summary>
        /// This property contains the name of the report
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string recipient = string.Empty;
        /// <summary>
        /// This property contains the email address of the report recipient
        /// </summary>
        public string Recipient
        {
            get { return recipient; }
            set { recipient = value; }
        }

        private bool sendReport = true;
        /// <summary>
        /// This property contains the value of whether the report will be sent or not
        /// Custom report specific
        /// </summary>
        public bool SendReport
        {
            get { return sendReport; }
            set { sendReport = value; }
        }

        private string filePath = string.Empty;
        /// <summary>
        /// This property contains the path to save the report file
        /// Custom report specific
        /// </summary>
        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        private FILETYPE fileType = FILETYPE.None;
        /// <summary>
        /// This property contains the type of file (pdf, xls, csv, etc...) the report will be saved on
        /// Custom report specific
        /// </summary>
        public FILETYPE FileType
        {
            get { return fileType; }
            set { fileType = value; }
        }

        private bool scheduled = false;
        /// <summary>
        /// This property contains the value of whether the report is scheduled or not
        /// </summary>
        public bool Scheduled
        {
            get { return scheduled; }
            set { scheduled = value; }
        }

        private Schedule schedule = new Schedule();
        /// <summary>
        /// This property contains the scheduling properties of the report
        /// </summary>
        public Schedule Schedule
        {
            get { return schedule; }
            set { schedule = value; }
        }
        
        private FilterValues filterValues = new FilterValues();
        /// <summary>
        /// This property contains filtering parameters of the report
        /// </summary>
        public FilterValues FilterValues
        {
            get { return filterValues; }
            set { filterValues = value; }
        }
    }
    
    [Serializable]
    public class Report
    {
        private string id = string.Empty;
        /// <summary>
        /// This property contains the id of the report
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        private string name = string.Empty;
        /// <summary>
        /// This property contains the name of the report
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string description = string.Empty;
        /// <summary>
        /// This property contains the description of the report
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        private REPORTTYPE reportType = REPORTTYPE.None;
        /// <summary>
        /// This property contains the report type of the report
        /// </summary>
        public REPORTTYPE ReportType
        {
            get { return reportType; }
            set { reportType = value; }
        }
        
        private Filter filter = new Filter();
        /// <summary>
        /// This property contains the filter properties of the report (i.e. whether contains date filter or server filter, etc..)
        /// </summary>
        public Filter Filter
        {
            get { return filter; }
            set { filter = value; }
        }

        private FilterValues filterDefaults = new FilterValues();
        /// <summary>
        /// This property contains the default filter values of the report
        /// </summary>
        public FilterValues FilterDefaults
        {
            get { return filterDefaults; }
            set { filterDefaults = value; }
        }
        
        private Query query = new Query();
        /// <summary>
        /// This property contains the Structured Query Language to retrieve the corresponding data of the report
        /// </summary>
        public Query Query
        {
            get { return query; }
            set
            {
                query = value;
            }
        }

        private Query supportQuery = new Query();
        /// <summary>
        /// This property contains the Structured Query Language to retrieve the corresponding data of the report in order to determine if a user exists
        /// </summary>
        public Query SupportQuery
        {
            get { return supportQuery; }
            set { supportQuery = value; }
        }

        private FirebirdDB firebirdDB = new FirebirdDB();
        /// <summary>
        /// This property contains the Structured Query Language to retrieve the corresponding data of the report from the MEC AntiSpam Firebird DB
        /// </summary>
        public FirebirdDB FirebirdDB
        {
            get { return firebirdDB; }
            set { firebirdDB = value; }
        }

        private bool usingFirebirdDB = false;
        /// <summary>
        /// This property contains the value of whether the report uses the Firebird Query or not
        /// </summary>
        public bool UsingFirebirdDB
        {
            get { return usingFirebirdDB; }
            set { usingFirebirdDB = value; }
        }

        public Type GetReportType(REPORTTYPE reportType)
        {
            switch (reportType)
            {
                case REPORTTYPE.EmailsBlocked:
                    return typeof(EmailBlocked);
                case REPORTTYPE.EmailDirection:
                    return typeof(EmailDirection);
                case REPORTTYPE.EmailDirectionGraph:
                    return typeof(EmailDirectionGraph);
                case REPORTTYPE.EmailsBlockedGraph:
                    return typeof(EmailsBlockedGraph);
                case REPORTTYPE.SpamFilterGraph:
                    return typeof(SpamFilterGraph);
                case REPORTTYPE.SpamFilterReport:
                    return typeof(SpamFilterReport);
                case REPORTTYPE.UserReport:
                    return typeof(UserReport);
                default:
                    return typeof(object);
            }
        }
    }
    
    [Serializable]
    public class Filter
    {
        private bool date = false;
        /// <summary>
        /// This property contains the value of whether the report contains date filter
        /// </summary>
        public bool Date
        {
            get { return date; }
            set { date = value; }
        }

        private bool server = false;
        /// <summary>
        /// This property contains the value of whether the report contains server filter
        /// </summary>
        public bool Server
        {
            get { return server; }
            set { server = value; }
        }

        private bool userExists = false;
        /// <summary>
        /// This property contains the value of whether the report contains user existence filter
        /// </summary>
        public bool UserExists
        {
            get { return userExists; }
            set { userExists = value; }
        }

        private bool direction = false;
        /// <summary>
        /// This property contains the value of whether the report contains direction filter
        /// </summary>
        public bool Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        private bool email = false;
        /// <summary>
        /// This property contains the value of whether the report contains email filter
        /// </summary>
        public bool Email
        {
            get { return email; }
            set { email = value; }
        }

        private bool groupBy = false;
        /// <summary>
        /// This property contains the value of whether the report contains group by filter
        /// </summary>
        public bool GroupBy
        {
            get { return groupBy; }
            set { groupBy = value; }
        }
    }

    [Serializable]
    public class FilterValues
    {
        private FilterDate date = new FilterDate();
        /// <summary>
        /// This property contains the define filter date
        /// </summary>
        public FilterDate Date
        {
            get { return date; }
            set { date = value; }
        }

        private FilterReportingServer server = new FilterReportingServer();
        /// <summary>
        /// This property contains the defined reporting server to generate the report
        /// </summary>
        public FilterReportingServer Server
        {
            get { return server; }
            set { server = value; }
        }

        private bool userExists = false;
        /// <summary>
        /// This property contains the value of whether the report contains defined user existence
        /// </summary>
        public bool UserExists
        {
            get { return userExists; }
            set { userExists = value; }
        }

        private FILTER_DIRECTION direction = FILTER_DIRECTION.None;
        /// <summary>
        /// This property contains the defined direction filter
        /// </summary>
        public FILTER_DIRECTION Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        private string email = string.Empty;
        /// <summary>
        /// This property contains the defined email filter
        /// </summary>
        public string Email
        {
            get { return email; }
            set { email = value; }
        }

        private FILTER_GROUP groupBy = FILTER_GROUP.None;
        /// <summary>
        /// This property contains the defined group by filter
        /// </summary>
        public FILTER_GROUP GroupBy
        {
            get { return groupBy; }
            set { groupBy = value; }
        }

        /// <summary>
        /// This function returns the corresponding group by filter based on the reporting DB
        /// </summary>
        /// <param name="groubBy">The Group By filter</param>
        /// <param name="reportDB">The reporting DB</param>
        /// <returns></returns>
        public string GetSqlPeriod(FILTER_GROUP groubBy, REPORTDB reportDB)
        {
            if (reportDB == REPORTDB.MSSQL)
            {
                switch (groubBy)
                {
                    case FILTER_GROUP.Day:
                        return "\"d\"";
                    case FILTER_GROUP.Month:
                        return "\"m\"";
                    case FILTER_GROUP.Week:
                        return "\"ww\"";
                    case FILTER_GROUP.Year:
                        return "\"yyyy\"";
                    default:
                        return "\"m\"";
                }
            }
            else
            {
                switch (groubBy)
                {
                    case FILTER_GROUP.Day:
                        return string.Empty;
                    case FILTER_GROUP.Month:
                        return "+ 1 - extract(DAY from cast(\"meces_processed\".\"datetime\" AS DATE))";
                    case FILTER_GROUP.Week:
                        return "+ 1 - extract(WEEKDAY FROM CAST(\"meces_processed\".\"datetime\" AS DATE))";
                    case FILTER_GROUP.Year:
                        return "- extract(YEARDAY FROM CAST(\"meces_processed\".\"datetime\" AS DATE))";
                    default:
                        return string.Empty;
                }
            }
        }
    }

    [Serializable]
    public class FirebirdDB
    {
        /// <summary>
        /// This property contains the MEC AntiSpam Firebird Database query statement for retrieve data
        /// </summary>
        private Query query = new Query();
        
        public Query Query
        {
            get { return query; }
            set { query = value; }
        }

        /// <summary>
        /// This property contains the MEC AntiSpam Firebird Database query statement for checking if user exists
        /// </summary>
        private Query supportQuery = new Query();
        
        public Query SupportQuery
        {
            get { return supportQuery; }
            set { supportQuery = value; }
        }
    }

    // The SQL parts are kept HTML-encoded through WebUtility: Mono's HttpUtility puts the web configuration system in
    // place of the domain's own, so a back-end domain that loaded report definitions read its app settings blank.
    [Serializable]
    public class Query
    {
        private string select = string.Empty;
        /// <summary>
        /// This property contains the select SQL statement
        /// </summary>
        public string Select
        {
            get { return WebUtility.HtmlDecode(select); }
            set { select = WebUtility.HtmlEncode(value); }
        }
        
        private Where where = null;
        /// <summary>
        /// This property contains the group where statement (direction, email, date, serverid)
        /// </summary>
        public Where Where
        {
            get { return where; }
            set { where = value; }
        }
        
        private string groupBy = string.Empty;
        /// <summary>
        /// This property contains the group by SQL statement
        /// </summary>
        public string GroupBy
        {
            get { return WebUtility.HtmlDecode(groupBy); }
            set { groupBy = WebUtility.HtmlEncode(value); }
        }

        private string orderBy = string.Empty;
        /// <summary>
        /// This property contains the order by SQL statement
        /// </summary>
        public string OrderBy
        {
            get { return WebUtility.HtmlDecode(orderBy); }
            set { orderBy = WebUtility.HtmlEncode(value); }
        }

        private string selectGroupBy = string.Empty;
        /// <summary>
        /// This property contains the select group by (day, month, week, year) SQL statement
        /// </summary>
        public string SelectGroupBy
        {
            get { return WebUtility.HtmlDecode(selectGroupBy); }
            set { selectGroupBy = WebUtility.HtmlEncode(value); }
        }
    }

    [Serializable]
    public class Where
    {
        private string direction = string.Empty;
        /// <summary>
        /// This property contains the direction property of the report
        /// </summary>
        public string Direction
        {
            get { return WebUtility.HtmlDecode(direction); }
            set { direction = WebUtility.HtmlEncode(value); }
        }

        private string email = string.Empty;
        /// <summary>
        /// This property contains the email property of the report
        /// </summary>
        public string Email
        {
            get { return WebUtility.HtmlDecode(email); }
            set { email = WebUtility.HtmlEncode(value); }
        }

        private string date = string.Empty;
        /// <summary>
        /// This property contains the date property of the report
        /// </summary>
        public string Date
        {
            get { return WebUtility.HtmlDecode(date); }
            set { date = WebUtility.HtmlEncode(value); }
        }
        
        private string serverId = string.Empty;
        /// <summary>
        /// This property contains the reporting server id property of the report
        /// </summary>
        public string ServerId
        {
            get { return WebUtility.HtmlDecode(serverId); }
            set { serverId = WebUtility.HtmlEncode(value); }
        }
    }
    
    /// <summary>
    /// This class contains the query values after the use of the fill expression wizard
    /// such as direction, period, etc...
    /// </summary>
    public class QueryValues
    {
        private DateTime periodStart = DateTime.Now;
        /// <summary>
        /// This property contains the defined period start date
        /// </summary>
        public DateTime PeriodStart
        {
            get { return periodStart; }
            set { periodStart = value; }
        }

        private int total = 0;
        /// <summary>
        /// This property contains the defined total of records
        /// </summary>
        public int Total
        {
            get { return total; }
            set { total = value; }
        }

        private FILTER_DIRECTION direction = FILTER_DIRECTION.None;
        /// <summary>
        /// This property contains the defined email direction
        /// </summary>
        public FILTER_DIRECTION Direction
        {
            get { return direction; }
            set { direction = value; }
        }
    }

    public class AntiSpamValues
    {
        private int blacklist = 0;
        /// <summary>
        /// This property contains the number of emails trapped by blacklist filter
        /// </summary>
        public int Blacklist
        {
            get { return blacklist; }
            set { blacklist = value; }
        }

        private int headerChecking = 0;
        /// <summary>
        /// This property contains the number of emails trapped by header checking filter
        /// </summary>
        public int HeaderChecking
        {
            get { return headerChecking; }
            set { headerChecking = value; }
        }

        private int keywordChecking = 0;
        /// <summary>
        /// This property contains the number of emails trapped by keyword checking filter
        /// </summary>
        public int KeywordChecking
        {
            get { return keywordChecking; }
            set { keywordChecking = value; }
        }

        private int bayesian = 0;
        /// <summary>
        /// This property contains the number of emails trapped by bayesian filter
        /// </summary>
        public int Bayesian
        {
            get { return bayesian; }
            set { bayesian = value; }
        }

        private int ipDnsBlockList = 0;
        /// <summary>
        /// This property contains the number of emails trapped by ip dns blocklist
        /// </summary>
        public int IPDnsBlockList
        {
            get { return ipDnsBlockList; }
            set { ipDnsBlockList = value; }
        }

        private int spf = 0;
        /// <summary>
        /// This property contains the number of emails trapped by spf check
        /// </summary>
        public int SPF
        {
            get { return spf; }
            set { spf = value; }
        }

        private int directoryHarvesting = 0;
        /// <summary>
        /// This property contains the number of emails trapped by Directory Harvesting
        /// </summary>
        public int DirectoryHarvesting
        {
            get { return directoryHarvesting; }
            set { directoryHarvesting = value; }
        }

        private int uriDnsBlockList = 0;
        /// <summary>
        /// This property contains the number of emails trapped by Uri Dns Blocklist
        /// </summary>
        public int URIDnsBlockList
        {
            get { return uriDnsBlockList; }
            set { uriDnsBlockList = value; }
        }

        private int newSenders = 0;
        /// <summary>
        /// This property contains the number of emails trapped by new senders filter
        /// </summary>
        public int NewSenders
        {
            get { return newSenders; }
            set { newSenders = value; }
        }

        private int antiPhishing = 0;
        /// <summary>
        /// This property contains the number of emails trapped by anti - phishing checker filter
        /// </summary>
        public int AntiPhishing
        {
            get { return antiPhishing; }
            set { antiPhishing = value; }
        }

        private int spamRazer = 0;
        /// <summary>
        /// This property contains the number of emails trapped by Spam Razer Filter
        /// </summary>
        public int SpamRazer
        {
            get { return spamRazer; }
            set { spamRazer = value; }
        }

        private int greylist = 0;
        /// <summary>
        /// This property contains the number of emails trapped by Greylist Filter
        /// </summary>
        public int Greylist
        {
            get { return greylist; }
            set { greylist = value; }
        }

        private int antiSpoofing = 0;
        /// <summary>
        /// This property contains the number of emails trapped by Anti - Spoofing filter
        /// </summary>
        public int AntiSpoofing
        {
            get { return antiSpoofing; }
            set { antiSpoofing = value; }
        }
    }

    [Serializable]
    public class ReportStatus
    {
        private Guid id = new Guid();
        /// <summary>
        /// This property contains the unique id of the report status
        /// </summary>
        public Guid Id
        {
            get { return id; }
            set { id = value; }
        }

        private DateTime submitTime = DateTime.UtcNow;
        /// <summary>
        /// This property contains the submit time of the report
        /// </summary>
        public DateTime SubmitTime
        {
            get { return submitTime; }
        }

        private object report = null;
        /// <summary>
        /// This property contains the report object
        /// </summary>
        public object Report
        {
            get { return report; }
            set { report = value; }
        }

        private PROGRESS progress = PROGRESS.InProgress;
        /// <summary>
        /// This property contains the report progress status
        /// </summary>
        public PROGRESS Progress
        {
            get { return progress; }
            set { progress = value; }
        }

        private int reportId = -1;
        /// <summary>
        /// This property contains the - id of the corresponding report
        /// </summary>
        public int ReportId
        {
            get { return reportId; }
            set { reportId = value; }
        }

        private bool scheduledReport = false;
        /// <summary>
        /// This property contains the is the report a scheduled report?
        /// The default is false since out of the box reports do have End User Sort/Filter options.
        /// </summary>
        public bool ScheduledReport
        {
            get { return scheduledReport; }
            set { scheduledReport = value; }
        }

        public ReportStatus(Guid id, PROGRESS result, object report)
        {
            this.Id = id;
            this.Progress = result;
            this.Report = report;
        }

        public ReportStatus(Guid id, int reportId)
        {
            this.Id = id;
            this.Progress = PROGRESS.InProgress;
            this.ReportId = reportId;
        }
    }

    public class RunScheduledReport
    {
        private Guid id = new Guid();
        /// <summary>
        /// This property contains the unique id of the report
        /// </summary>
        public Guid Id
        {
            get { return id; }
            set { id = value; }
        }

        private Guid reportId = new Guid();
        /// <summary>
        /// This property contains the id of the scheduled report to Run
        /// </summary>
        public Guid ReportId
        {
            get { return reportId; }
            set { reportId = value; }
        }

        public RunScheduledReport(Guid id, Guid reportId)
        {
            this.Id = id;
            this.ReportId = reportId;
        }
    }

    [Serializable]
    public class ReportGeneratorParams
    {
        private string reportId;
        public string ReportId
        {
            get { return reportId; }
            set { reportId = value; }
        }
        private bool customReport;
        public bool CustomReport
        {
            get { return customReport; }
            set { customReport = value; }
        }
        private Guid reportGuid;
        public Guid ReportGuid
        {
            get { return reportGuid; }
            set { reportGuid = value; }
        }
    }

    [Serializable]
    public class SearchProperties
    {
        private SearchStatus searchStatus;

        public SearchStatus SearchStatus
        {
            get { return searchStatus; }
            set { searchStatus = value; }
        }
        private SearchParams searchParams;

        public SearchParams SearchParams
        {
            get { return searchParams; }
            set { searchParams = value; }
        }
    }

    [Serializable]
    public class SearchStatus
    {
        private Guid id = new Guid();
        /// <summary>
        /// This property contains the unique id of the report status
        /// </summary>
        public Guid Id
        {
            get { return id; }
            set { id = value; }
        }

        private DateTime submitTime = DateTime.UtcNow;
        /// <summary>
        /// This property contains the submit time of the report
        /// </summary>
        public DateTime SubmitTime
        {
            get { return submitTime; }
        }

        private dsDefault report = null;
        /// <summary>
        /// This property contains the report object
        /// </summary>
        public dsDefault Report
        {
            get { return report; }
            set { report = value; }
        }

        private PROGRESS progress = PROGRESS.InProgress;
        /// <summary>
        /// This property contains the report progress status
        /// </summary>
        public PROGRESS Progress
        {
            get { return progress; }
            set { progress = value; }
        }

        public SearchStatus(Guid id, PROGRESS result, dsDefault report)
        {
            this.Id = id;
            this.Progress = result;
            this.Report = report;
        }

        public SearchStatus(Guid id)
        {
            this.Id = id;
            this.Progress = PROGRESS.InProgress;
        }
    }

    [Serializable]
    public class SearchParams
    {
        private string fromEmail;
        public string FromEmail
        {
            get { return fromEmail; }
            set { fromEmail = value; }
        }

        private DateTime startDate;
        public DateTime StartDate
        {
            get { return startDate; }
            set { startDate = value; }
        }

        private DateTime endDate;
        public DateTime EndDate
        {
            get { return endDate; }
            set { endDate = value; }
        }

        private UserCommunicationReportFilter filter;
        public UserCommunicationReportFilter Filter
        {
            get { return filter; }
            set { filter = value; }
        }
    }

    [Serializable]
    public class UsersProperties {
        private UsersStatus usersStatus;

        public UsersStatus UsersStatus {
            get { return usersStatus; }
            set { usersStatus = value; }
        }
        private UsersParams usersParams;

        public UsersParams UsersParams {
            get { return usersParams; }
            set { usersParams = value; }
        }
    }

    [Serializable]
    public class UsersStatus {
        private Guid id = new Guid();
        /// <summary>
        /// This property contains the unique id of the report status
        /// </summary>
        public Guid Id {
            get { return id; }
            set { id = value; }
        }

        private DateTime submitTime = DateTime.UtcNow;
        /// <summary>
        /// This property contains the submit time of the report
        /// </summary>
        public DateTime SubmitTime {
            get { return submitTime; }
        }

        private DataSet users = null;
        /// <summary>
        /// This property contains the retrieved users dataset
        /// </summary>
        public DataSet Users {
            get { return users; }
            set { users = value; }
        }

        private PROGRESS progress = PROGRESS.InProgress;
        /// <summary>
        /// This property contains the report progress status
        /// </summary>
        public PROGRESS Progress {
            get { return progress; }
            set { progress = value; }
        }

        public UsersStatus(Guid id, PROGRESS result, DataSet users) {
            this.Id = id;
            this.Progress = result;
            this.Users = users;
        }

        public UsersStatus(Guid id) {
            this.Id = id;
            this.Progress = PROGRESS.InProgress;
        }
    }

    [Serializable]
    public class UsersParams {

        private DateTime startDate;
        public DateTime StartDate {
            get { return startDate; }
            set { startDate = value; }
        }

        private DateTime endDate;
        public DateTime EndDate {
            get { return endDate; }
            set { endDate = value; }
        }
    }

    [Serializable]
    public class ExportProperties
    {
        private dsDefault report;

        public dsDefault Report
        {
            get { return report; }
            set { report = value; }
        }

        private string filePath;

        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        private string fileExtension;

        public string FileExtension
        {
            get { return fileExtension; }
            set { fileExtension = value; }
        }
    }
    
    public class MailInsightsParams
    {
        private Guid reportGuid;
        public Guid ReportGuid
        {
            get { return reportGuid; }
            set { reportGuid = value; }
        }
        private List<string> emails = new List<string>();
        public List<string> Emails
        {
            get { return emails; }
            set { emails = value; }
        }
    }

    [Serializable]
    public class MailInsightReport
    {
        private int internalCount;
        public int InternalCount
        {
            get { return internalCount; }
            set { internalCount = value; }
        }
        public int ContactsCount
        {
            get { return InternalCount + ExternalCount; }
        }
        public int ContactsCountPercentage
        {
            get { return 100; }
        }
        public int InternalCountPercentage
        {
            get
            {
                if (ContactsCount == 0)
                    return 100;

                return (int)(((double)InternalCount / (double)ContactsCount) * 100);
            }
        }
        private string topInternalContact;
        public string TopInternalContact
        {
            get { return topInternalContact; }
            set { topInternalContact = value; }
        }
        private int topInternalCount;
        public int TopInternalCount
        {
            get { return topInternalCount; }
            set { topInternalCount = value; }
        }
        private int externalCount;
        public int ExternalCount
        {
            get { return externalCount; }
            set { externalCount = value; }
        }
        public int ExternalCountPercentage {
            get {
                if (ContactsCount == 0)
                    return 100;

                return (int)(((double)ExternalCount / (double)ContactsCount) * 100);
            }
        }
        private string topExternalContact;
        public string TopExternalContact
        {
            get { return topExternalContact; }
            set { topExternalContact = value; }
        }
        private int topExternalCount;
        public int TopExternalCount
        {
            get { return topExternalCount; }
            set { topExternalCount = value; }
        }
        private List<MailInsightReportContact> contacts = new List<MailInsightReportContact>();
        public List<MailInsightReportContact> Contacts
        {
            get { return contacts; }
            set { contacts = value; }
        }
    }

    [Serializable]
    public class MailInsightReportContact
    {
        private string email;
        public string Email
        {
            get { return email; }
            set { email = value; }
        }
        public string Username
        {
            get
            {
                if (Email != null)
                {
                    int index = Email.IndexOf('@');
                    if (index == -1)
                        return Email;
                    return Email.Substring(0, index);
                }
                return string.Empty;
            }
        }
        private int sentEmailsCount;
        public int SentEmailsCount
        {
            get { return sentEmailsCount; }
            set { sentEmailsCount = value; }
        }
        private int receivedEmailsCount;
        public int ReceivedEmailsCount
        {
            get { return receivedEmailsCount; }
            set { receivedEmailsCount = value; }
        }
        public int TotalEmailsCount {
            get { return SentEmailsCount + ReceivedEmailsCount; }
        }
        private DateTime lastCommunicated;
        public DateTime LastCommunicated
        {
            get { return lastCommunicated; }
            set { lastCommunicated = value; }
        }
        private int contactID;
        public int ContactID
        {
            get { return contactID; }
            set { contactID = value; }
        }
        private int isLocal;
        public int IsLocal {
            get { return isLocal; }
            set { isLocal = value; }
        }
    }

    [Serializable]
    public class SearchSorting
    {
        private string columnName;
        public string ColumnName
        {
            get { return columnName; }
            set { columnName = "[" + value + "]"; }
        }
        private string direction;
        public string Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        public string GetExpression
        {
            get
            {
                if (string.IsNullOrEmpty(Direction))
                    return string.Empty;

                return columnName + " " + Direction;
            }
        }
    }
}

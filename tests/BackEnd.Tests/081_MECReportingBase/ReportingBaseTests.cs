using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using MEC.Reporting.Base;
using Xunit;

namespace BackEnd.Tests.MECReportingBase
{
    public class ReportingBaseTests
    {
        [Fact]
        public void FullReportingRoundTripsThroughTheXmlStore()
        {
            // The reporting store (MECES_Reporting.xml) is written and read with XmlSerializer(typeof(FullReporting)).
            FullReporting reporting = new FullReporting();
            Report report = new Report();
            report.Id = "1";
            report.ReportType = REPORTTYPE.SPAMFILTER_GRAPHICAL;
            report.FilterDefaults.Date.DateRange = FILTER_RANGE.LASTSEVENDAYS;
            report.Query.Select = "SELECT a FROM b WHERE x < 1";
            reporting.Reports.Add(report);
            CustomReport custom = new CustomReport();
            custom.FileType = FILETYPE.XLSX;
            custom.FilterValues.Direction = FILTER_DIRECTION.OUTOBOUND;
            custom.FilterValues.GroupBy = FILTER_GROUP.BY_WEEK;
            custom.FilterValues.Server.ServerId = 4;
            custom.Schedule.Tuesday = "000000001000000000000000";
            reporting.CustomReports.Add(custom);

            XmlSerializer serializer = new XmlSerializer(typeof(FullReporting));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, reporting);
            FullReporting back = (FullReporting)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal(REPORTTYPE.SpamFilterGraph, back.Reports[0].ReportType);
            Assert.Equal(FILTER_RANGE.Last_7_days, back.Reports[0].FilterDefaults.Date.DateRange);
            Assert.Equal("SELECT a FROM b WHERE x < 1", back.Reports[0].Query.Select);
            Assert.Equal(FILETYPE.EXCEL, back.CustomReports[0].FileType);
            Assert.Equal(FILTER_DIRECTION.ANY_OUTBOUND, back.CustomReports[0].FilterValues.Direction);
            Assert.Equal(4, back.CustomReports[0].FilterValues.Server.ServerId);
            Assert.Equal('1', back.CustomReports[0].Schedule.GetSchedule(DayOfWeek.Tuesday)[8]);
            Assert.Equal('0', back.CustomReports[0].Schedule.GetSchedule(DayOfWeek.Monday)[8]);
        }

        [Fact]
        public void CustomReportSavePathKeepsAnAmpersandThroughTheXmlStore()
        {
            FullReporting reporting = new FullReporting();
            CustomReport custom = new CustomReport();
            custom.FilePath = "/srv/R&D reports";
            reporting.CustomReports.Add(custom);

            XmlSerializer serializer = new XmlSerializer(typeof(FullReporting));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, reporting);
            FullReporting back = (FullReporting)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Equal("/srv/R&D reports", back.CustomReports[0].FilePath);
        }

        [Fact]
        public void SearchResultCrossesRemotingAsTypedDataSet()
        {
            // SearchStatus.Report (dsDefault) travels from the report manager to the web pages by remoting.
            dsDefault ds = new dsDefault();
            dsDefault.MECES_ProcessedRow row = ds.MECES_Processed.NewMECES_ProcessedRow();
            row.uniqueguid = "g1";
            row.dateTime = new DateTime(2020, 1, 2);
            row.subject = "hello";
            row.subjectShort = "hello";
            row.direction = "Sent";
            row.size = 12;
            row.SenderEmail = "a@b.c";
            row.ReceiverEmail = "d@e.f";
            row.ReceiverEmailShort = "d@e.f";
            ds.MECES_Processed.AddMECES_ProcessedRow(row);
            ds.User.AddUserRow("a@b.c", "", "", "All", "", "x", "y", "");
            SearchStatus status = new SearchStatus(Guid.NewGuid(), PROGRESS.COMPLETE, ds);

            MemoryStream stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, status);
            stream.Position = 0;
            SearchStatus back = (SearchStatus)new BinaryFormatter().Deserialize(stream);

            Assert.Equal(PROGRESS.Done, back.Progress);
            Assert.Equal(1, back.Report.MECES_Processed.Count);
            Assert.Equal("hello", back.Report.MECES_Processed[0].subject);
            Assert.Equal(12m, back.Report.MECES_Processed[0].size);
            Assert.Equal(1, back.Report.User.Count);
        }

        [Fact]
        public void ReportTypeGivesTheReportLayout()
        {
            Report report = new Report();
            Assert.Equal(typeof(EmailBlocked), report.GetReportType(REPORTTYPE.EMAILSBLOCKED_TABULAR));
            Assert.Equal(typeof(SpamFilterGraph), report.GetReportType(REPORTTYPE.SPAMFILTER_GRAPHICAL));
            Assert.True(Activator.CreateInstance(report.GetReportType(REPORTTYPE.USERREPORT_EXISTING)) is DevExpress.XtraReports.UI.XtraReport);
            Assert.Equal(typeof(object), report.GetReportType(REPORTTYPE.USERREPORT_ALL));
        }

        [Fact]
        public void SqlPeriodFollowsTheReportingDatabase()
        {
            FilterValues values = new FilterValues();
            Assert.Equal("\"ww\"", values.GetSqlPeriod(FILTER_GROUP.BY_WEEK, REPORTDB.SQLSERVER));
            Assert.Contains("WEEKDAY", values.GetSqlPeriod(FILTER_GROUP.BY_WEEK, REPORTDB.Firebird));
            Assert.Equal(string.Empty, values.GetSqlPeriod(FILTER_GROUP.BY_DAY, REPORTDB.FIREBIRD));
        }

        [Fact]
        public void UcrFilterBuildsParameterizedPredicate()
        {
            UserCommunicationReportFilter filter = new UserCommunicationReportFilter("subject", "Contains", "o'k");
            Assert.Equal(" LIKE @subject", filter.GetExpression());
            Assert.Equal("%o'k%", filter.FilterValue);

            UserCommunicationReportFilter equal = new UserCommunicationReportFilter("subject", "EqualTo", "o'k");
            Assert.Equal("subject = 'o''k'", equal.FullFilterExpression);
        }

        [Fact]
        public void NewUcrIsScheduledUntilGenerated()
        {
            Assert.Equal(UcrResult.UCR_IN_PROGRESS, new Ucr(true).ReturnCode);
            Assert.NotEqual(UcrResult.UCR_IN_PROGRESS, new Ucr(false).ReturnCode);
        }
    }
}

/*
 * Keeps the reporting definitions, standard and custom reports, in memory as a FullReporting
 * deserialized from an XML file, and writes every change back to that file. Construction resolves
 * the file paths one directory above the assembly. It then compares the main file's version with
 * an upgrade file, merges the upgrade into the main file when they differ, and finally loads the
 * main file. Each load refreshes the date filters of reports that use relative ranges such as
 * today or yesterday. Every mutating method saves or edits the file and then reloads it, so the
 * in-memory copy is rebuilt from disk after each change.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;
using System.Globalization;

using MEC.Reporting.Base;

namespace MEC.Reporting.Utilities
{
    public class ReportUtils
    {
        /// <summary>
        /// Static, so every instance shares these paths; the constructor makes them absolute.
        /// </summary>
        private static string xmlLocationPath = Path.Combine(@"Data", @"MECES_Reporting.xml");
        private static string xmlLocationUpgPath = Path.Combine(@"Data", @"MECES_Reporting_Upg.xml");
        private FullReporting reporting = null;
        private FullReporting upgradeReporting = null;
        private string reportToFind = string.Empty;
        private string customReportToFind = string.Empty;

        public ReportUtils()
        {
            // Path moved up one directory
            string currentDirectory = Path.GetDirectoryName(Assembly.GetAssembly(typeof(ReportUtils)).Location);
            
            // After the first construction the path is rooted, and Path.Combine returns a rooted
            // second argument unchanged, so later instances keep the same absolute path.
            xmlLocationPath = Path.Combine(Directory.GetParent(currentDirectory).ToString(), xmlLocationPath);
            xmlLocationUpgPath = Path.Combine(Directory.GetParent(currentDirectory).ToString(), xmlLocationUpgPath);

            Log.SaveToLog("Reporting xml file located at: " + xmlLocationPath);
            Log.SaveToLog("Upgrade Reporting xml file located at: " + xmlLocationUpgPath);

            // VersionCheck has no catch, so a missing or unreadable XML file throws out of the
            // constructor. It must run before Load, because an upgrade saves the merged file that
            // Load then reads.
            VersionCheck();
            Load();
        }
        
        public FullReporting GetFullReporting()
        {
            return reporting;
        }
        
        /// <summary>
        /// These getters hand out the live lists; if Load failed right after an upgrade, reporting
        /// is null and they throw NullReferenceException.
        /// </summary>
        public List<Report> GetReports()
        {
            return reporting.Reports;
        }
        
        public List<CustomReport> GetCustomReports()
        {
            return reporting.CustomReports;
        }
        
        public List<CustomReport> GetScheduledReports()
        {
            return reporting.CustomReports.FindAll(FindAllScheduled);
        }
        
        /// <summary>
        /// The FindReport predicate reads reportToFind, so the field is set before the search;
        /// matching here is case-sensitive, unlike GetReportIndex.
        /// </summary>
        public Report GetReport(string find)
        {
            reportToFind = find;
            return reporting.Reports.Find(FindReport);
        }
        
        public int GetReportIndex(string find)
        {
            return reporting.Reports.FindIndex(x => x.Id.Equals(find, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Usable only during an upgrade: VersionCheck and UpgradeReports set upgradeReporting back
        /// to null afterwards.
        /// </summary>
        public int GetUpgradeReportIndex(string find)
        {
            return upgradeReporting.Reports.FindIndex(x => x.Id.Equals(find, StringComparison.InvariantCultureIgnoreCase));
        }
        
        /// <summary>
        /// Compares the string form of each custom report's Id with find.
        /// </summary>
        public CustomReport GetCustomReport(string find)
        {
            customReportToFind = find;
            return reporting.CustomReports.Find(FindCustomReport);
        }
        
        private bool FindAllScheduled(CustomReport cr)
        {
            if (cr.Scheduled)
            {
                return true;
            }
            return false;
        }
        
        private bool FindReport(Report r)
        {
            if (string.Equals(r.Id, reportToFind, StringComparison.InvariantCulture))
            {
                return true;
            }
            return false;
        }
        
        private bool FindCustomReport(CustomReport cr)
        {
            if (string.Equals(cr.Id.ToString(), customReportToFind, StringComparison.InvariantCulture))
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Replaces reporting with the file's contents and recomputes relative date filters. Errors
        /// are logged with the message only and not rethrown, so reporting keeps its previous value
        /// if the file cannot be read.
        /// </summary>
        private void Load()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(FullReporting));
                using (FileStream fileReader = new FileStream(xmlLocationPath, FileMode.Open, FileAccess.Read))
                {
                    reporting = (FullReporting)serializer.Deserialize(fileReader);
                }

                for (int n = 0; n < reporting.Reports.Count; n++)
                {
                    ProcessDates(reporting.Reports[n]);
                }
                
                for (int n = 0; n < reporting.CustomReports.Count; n++)
                {
                    ProcessDates(reporting.CustomReports[n]);
                }
            }
            catch (Exception exp)
            {
                Log.SaveToLog(string.Format("Error: Failure when loading MECES_Reporting.xml at Load(): {0}", exp.Message));
            }
        }

        /// <summary>
        /// Leaves reporting loaded from the main file; when the versions match, the upgrade copy is
        /// dropped at once.
        /// </summary>
        private void VersionCheck()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(FullReporting));
            using (FileStream fileReader = new FileStream(xmlLocationPath, FileMode.Open, FileAccess.Read))
            {
                reporting = (FullReporting)serializer.Deserialize(fileReader);
            }

            serializer = new XmlSerializer(typeof(FullReporting));
            using (FileStream fileReader = new FileStream(xmlLocationUpgPath, FileMode.Open, FileAccess.Read))
            {
                upgradeReporting = (FullReporting)serializer.Deserialize(fileReader);
            }

            if (reporting.Version == upgradeReporting.Version)
            {
                upgradeReporting = null;
            }
            else
            {
                Log.SaveToLog("MECES_Reporting.xml requires upgrade");
                UpgradeReports();
            }
        }

        /// <summary>
        /// Merges the upgrade file into the main one. Reports in both files take the upgrade's
        /// definition fields but keep their own Id and FilterDefaults. Reports only in the main
        /// file are removed, and reports only in the upgrade file are copied in whole. Custom
        /// reports are left as they are. Errors are logged and swallowed, so the file can stay at
        /// the old version.
        /// </summary>
        private void UpgradeReports()
        {
            Log.SaveToLog("Entering MECES_Reporting.xml upgrade >>>");
            try
            {
                List<string> deleteList = new List<string>();
                //save existings reports

                for (int n = 0; n < reporting.Reports.Count; n++)
                {
                    int reportIndex = -1;
                    // Matching ignores case, so Ids that differ only in case count as the same
                    // report.
                    reportIndex = GetUpgradeReportIndex(reporting.Reports[n].Id);
                    
                    if (reportIndex == -1)
                    {
                        // Ids are collected and removed after the loop, because removing inside it
                        // would shift the indexes that n walks over.
                        deleteList.Add(reporting.Reports[n].Id);
                    }
                    else
                    {
                        reporting.Reports[n].Description = upgradeReporting.Reports[reportIndex].Description;
                        reporting.Reports[n].Filter = upgradeReporting.Reports[reportIndex].Filter;
                        reporting.Reports[n].FirebirdDB = upgradeReporting.Reports[reportIndex].FirebirdDB;
                        reporting.Reports[n].Name = upgradeReporting.Reports[reportIndex].Name;
                        reporting.Reports[n].Query = upgradeReporting.Reports[reportIndex].Query;
                        reporting.Reports[n].ReportType = upgradeReporting.Reports[reportIndex].ReportType;
                        reporting.Reports[n].SupportQuery = upgradeReporting.Reports[reportIndex].SupportQuery;
                        reporting.Reports[n].UsingFirebirdDB = upgradeReporting.Reports[reportIndex].UsingFirebirdDB;
                    }
                }
                
                //delete unrequired reports 
                for (int n = 0; n < deleteList.Count; n++)
                {
                    reporting.Reports.RemoveAll(r => string.Equals(r.Id, deleteList[n], StringComparison.Ordinal));
                }
               
                //add new reports
                for (int n = 0; n < upgradeReporting.Reports.Count; n++)
                {
                    int reportIndex = -1;
                    // Runs after deletion against the merged list, so reports updated above are
                    // found and not added twice.
                    reportIndex = GetReportIndex(upgradeReporting.Reports[n].Id);
                    if (reportIndex == -1)
                    {
                        var report = new Report();
                        report.Description = upgradeReporting.Reports[n].Description;
                        report.Filter = upgradeReporting.Reports[n].Filter;
                        report.FilterDefaults = upgradeReporting.Reports[n].FilterDefaults;
                        report.FirebirdDB = upgradeReporting.Reports[n].FirebirdDB;
                        report.Id = upgradeReporting.Reports[n].Id;
                        report.Name = upgradeReporting.Reports[n].Name;
                        report.Query = upgradeReporting.Reports[n].Query;
                        report.ReportType = upgradeReporting.Reports[n].ReportType;
                        report.SupportQuery = upgradeReporting.Reports[n].SupportQuery;
                        report.UsingFirebirdDB = upgradeReporting.Reports[n].UsingFirebirdDB;
                        reporting.Reports.Add(report);
                    }
                }

                // Stamping the upgrade's version before saving makes the next VersionCheck see
                // equal versions and skip the merge.
                reporting.Version = upgradeReporting.Version;
                Save();
                // Both copies are cleared; the constructor's Load then rebuilds reporting from the
                // saved file.
                reporting = null;
                upgradeReporting = null;

                Log.SaveToLog("Finished MECES_Reporting.xml upgrade <<<");
	        }
	        catch (System.Exception ex)
	        {
		         Log.SaveToLog(string.Format("Error: Failure when Upgrading Reports at UpgradeReports(): {0}", ex.Message));
	        }
        }

        /// <summary>
        /// Sorts the dates for Reports.
        /// </summary>
        /// <param name="report">Report.</param>
        private void ProcessDates(Report report)
        {
            // Midnight today. The strings use the invariant universal sortable pattern, yyyy-MM-dd
            // HH:mm:ss followed by a literal Z, though the values are local time.
            DateTime currentDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            // Ranges not listed keep the From and To values read from the file.
            switch (report.FilterDefaults.Date.DateRange)
            {
                case FILTER_RANGE.TODAY:
                    report.FilterDefaults.Date.FromDate = currentDate.ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern);
                    report.FilterDefaults.Date.ToDate = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, 23, 59, 59).ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern);
                    break;
                case FILTER_RANGE.YESTERDAY:
                    currentDate = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, 0, 0, 0).AddDays(-1);
                    report.FilterDefaults.Date.FromDate = currentDate.ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern);
                    report.FilterDefaults.Date.ToDate = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, 23, 59, 59).ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern);
                    break;
                // Seven days counting today: if today is the 10th, the range is the 4th at
                // 00:00:00 to the 10th at 23:59:59.
                case FILTER_RANGE.LASTSEVENDAYS:
                    report.FilterDefaults.Date.FromDate = currentDate.AddDays(-6).ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern);
                    report.FilterDefaults.Date.ToDate = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, 23, 59, 59).ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern);
                    break;
                // Starts 29 days before today, so thirty calendar days including today.
                case FILTER_RANGE.LASTTHREEDAYS:
                    report.FilterDefaults.Date.FromDate = currentDate.AddDays(-29).ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern);
                    report.FilterDefaults.Date.ToDate = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, 23, 59, 59).ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern);
                    break;
            }
        }

        /// <summary>
        /// Sorts the dates for Custom Reports.
        /// </summary>
        /// <param name="report">Custom Report.</param>
        private void ProcessDates(CustomReport report)
        {
            // Same rules as the Report overload, applied to FilterValues instead of
            // FilterDefaults.
            DateTime currentDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            switch (report.FilterValues.Date.DateRange)
            {
                case FILTER_RANGE.TODAY:
                    report.FilterValues.Date.FromDate = currentDate.ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern);
                    report.FilterValues.Date.ToDate = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, 23, 59, 59).ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern);
                    break;
                case FILTER_RANGE.YESTERDAY:
                    currentDate = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, 0, 0, 0).AddDays(-1);
                    report.FilterValues.Date.FromDate = currentDate.ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern);
                    report.FilterValues.Date.ToDate = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, 23, 59, 59).ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern);
                    break;
                case FILTER_RANGE.LASTSEVENDAYS:
                    report.FilterValues.Date.FromDate = currentDate.AddDays(-6).ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern);
                    report.FilterValues.Date.ToDate = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, 23, 59, 59).ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern);
                    break;
                case FILTER_RANGE.LASTTHREEDAYS:
                    report.FilterValues.Date.FromDate = currentDate.AddDays(-29).ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern);
                    report.FilterValues.Date.ToDate = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, 23, 59, 59).ToString(CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern);
                    break;
            }
        }

        /// <summary>
        /// Overwrites the main file with the whole in-memory object; unlike Load, failures are
        /// rethrown after logging, so callers see them.
        /// </summary>
        private void Save()
        {
            try
            {
                StreamWriter writer = null;
                XmlSerializer serializer = new XmlSerializer(typeof(FullReporting));
                using (writer = new StreamWriter(xmlLocationPath))
                {
                    serializer.Serialize(writer, reporting);
                }
            }
            catch (Exception exp)
            {
                Log.SaveToLog(string.Format("Error: Failure when saving MECES_Reporting.xml at Save(): {0}", exp.Message));
                throw;
            }
        }
        
        /// <summary>
        /// The delete edits the file and reloads, dropping the old entry with this Id. The new one
        /// is then added and saved, so the report keeps a single entry but moves to the end of the
        /// list.
        /// </summary>
        public void UpdateCustomReport(CustomReport customReport)
        {
            //write new report XML writer
            DeleteCustomReport(customReport.Id.ToString());
            reporting.CustomReports.Add(customReport);
            Save();
            Load();
        }
        
        /// <summary>
        /// There is no check for an existing Id, so adding an Id already present leaves both
        /// entries in the file.
        /// </summary>
        public void AddCustomReport(CustomReport customReport)
        {
            //write new report XML writer
            reporting.CustomReports.Add(customReport);
            Save();
            Load();
        }
        
        /// <summary>
        /// Edits the file directly rather than the in-memory list, then reloads, so any unsaved
        /// in-memory changes are replaced. The file is saved even when no node matched.
        /// </summary>
        public void DeleteReport(string reportId)
        {
            XmlDocument doc = new XmlDocument();
            // A null resolver stops the document from fetching external resources, such as DTDs,
            // while loading.
            doc.XmlResolver = null;
            doc.Load(xmlLocationPath);
            XmlNode node = FindNodeById(doc, "/FullReporting/Reports/Report", reportId);
            if (node != null)
                node.ParentNode.RemoveChild(node);
            doc.Save(xmlLocationPath);
            Load();
        }
        
        public void DeleteCustomReport(string customReportId)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(xmlLocationPath);
            XmlNode node = FindNodeById(doc, "/FullReporting/CustomReports/CustomReport", customReportId);
            if (node != null)
                node.ParentNode.RemoveChild(node);
            doc.Save(xmlLocationPath);
            Load();
        }

        /// <summary>
        /// Returns the first node under path whose child Id element's text equals id exactly
        /// (ordinal); a null id matches an empty Id. Later duplicates are left in place.
        /// </summary>
        private static XmlNode FindNodeById(XmlDocument doc, string path, string id)
        {
            foreach (XmlNode candidate in doc.SelectNodes(path))
            {
                foreach (XmlNode idNode in candidate.SelectNodes("Id"))
                {
                    if (string.Equals(idNode.InnerText, id ?? string.Empty, StringComparison.Ordinal))
                        return candidate;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Same delete, add, save and reload order as UpdateCustomReport, applied to the standard
        /// report list.
        /// </summary>
        public void UpdateReport(Report report)
        {
            //write new report XML writer
            DeleteReport(report.Id);
            reporting.Reports.Add(report);
            Save();
            Load();
        }
        
        /// <summary>
        /// The passed object is saved as given, then reporting is replaced by a fresh copy read
        /// back from the file, so later changes to fullReporting are not reflected.
        /// </summary>
        public void UpdateReporting(FullReporting fullReporting)
        {
            reporting = fullReporting;
            Save();
            Load();
        }
    }

}

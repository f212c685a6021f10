using System;
using System.Collections.Generic;
using FirebirdSql.Data.FirebirdClient;
using MEC.Configuration.Base;

namespace MEC.Configuration
{
	/// <summary>
	/// Dashboard counts (HOUR_COUNT and DAY_COUNT of the logs database, made from LOGS by
	/// GenerateCountCaches), one logged e-mail, and the pruning of the oldest log entries.
	/// </summary>
	public partial class RemotingHelper
	{
		/// <summary>Start of the period a refresh rate shows, counted back from endTime (whole hours, whole days for a week or a month).</summary>
		public void GetDashboardEmailStatsCachedTimes(out DateTime startTime, out DateTime endTime, REFRESH refreshRate)
		{
			endTime = DateTime.Now;
			DateTime hour = new DateTime(endTime.Year, endTime.Month, endTime.Day, endTime.Hour, 0, 0);
			switch (refreshRate)
			{
				case REFRESH.HOURS6: startTime = hour.AddHours(-5); break;
				case REFRESH.HOURS24: startTime = hour.AddHours(-23); break;
				case REFRESH.HOURS48: startTime = hour.AddHours(-47); break;
				case REFRESH.DAYS7: startTime = endTime.Date.AddDays(-6); break;
				case REFRESH.MONTHLY: startTime = endTime.Date.AddMonths(-1).AddDays(1); break;
				default: throw new ArgumentOutOfRangeException("refreshRate");
			}
		}

		/// <summary>
		/// Counts per hour (6, 24, 48 hours) or per day (week, month) from minimumDate on; with
		/// isGetCached false the counts are first made again from the log.
		/// </summary>
		public DashboardEmailStatsObj GetDashboardEmailStats(DateTime minimumDate, REFRESH refreshRate, bool isGetCached)
		{
			if (!isGetCached)
				GenerateCountCaches();
			bool daily = refreshRate == REFRESH.DAYS7 || refreshRate == REFRESH.MONTHLY;
			string sql = daily
				? "SELECT \"Day\", \"Legitimate_Count\", \"Malware_Count\", \"Content_Count\", \"Spam_Count\", \"Failed_Count\" FROM \"DAY_COUNT\" WHERE \"Day\" >= @from ORDER BY 1"
				: "SELECT \"Hour\", \"Legitimate_Count\", \"Malware_Count\", \"Content_Count\", \"Spam_Count\", \"Failed_Count\" FROM \"HOUR_COUNT\" WHERE \"Hour\" >= @from ORDER BY 1";
			return ReadStats(sql, minimumDate);
		}

		/// <summary>The counts of everything logged, as one point per category.</summary>
		public DashboardEmailStatsObj GetAllDashboardEmailStats()
		{
			GenerateCountCaches();
			DashboardEmailStatsObj perDay = ReadStats(
				"SELECT \"Day\", \"Legitimate_Count\", \"Malware_Count\", \"Content_Count\", \"Spam_Count\", \"Failed_Count\" FROM \"DAY_COUNT\" WHERE \"Day\" >= @from ORDER BY 1",
				DateTime.MinValue.AddYears(1900));
			DashboardEmailStatsObj all = new DashboardEmailStatsObj { FailedCount = perDay.FailedCount };
			DateTime now = DateTime.Now;
			all.ProcessedPoints.Add(new DashboardEmailCategoryStatsObj(now, Sum(perDay.ProcessedPoints)));
			all.LegitimatePoints.Add(new DashboardEmailCategoryStatsObj(now, Sum(perDay.LegitimatePoints)));
			all.MalwarePoints.Add(new DashboardEmailCategoryStatsObj(now, Sum(perDay.MalwarePoints)));
			all.ContentFilteringPoints.Add(new DashboardEmailCategoryStatsObj(now, Sum(perDay.ContentFilteringPoints)));
			all.SpamPoints.Add(new DashboardEmailCategoryStatsObj(now, Sum(perDay.SpamPoints)));
			return all;
		}

		private static int Sum(List<DashboardEmailCategoryStatsObj> points)
		{
			int sum = 0;
			foreach (DashboardEmailCategoryStatsObj point in points)
				sum += point.Count;
			return sum;
		}

		private static DashboardEmailStatsObj ReadStats(string sql, DateTime from)
		{
			DashboardEmailStatsObj stats = new DashboardEmailStatsObj();
			using (FbConnection connection = OpenLogsDb())
			using (FbCommand command = new FbCommand(sql, connection))
			{
				command.Parameters.AddWithValue("@from", from);
				using (FbDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						DateTime when = reader.GetDateTime(0);
						int legitimate = ReadInt(reader, 1), malware = ReadInt(reader, 2), content = ReadInt(reader, 3), spam = ReadInt(reader, 4), failed = ReadInt(reader, 5);
						stats.LegitimatePoints.Add(new DashboardEmailCategoryStatsObj(when, legitimate));
						stats.MalwarePoints.Add(new DashboardEmailCategoryStatsObj(when, malware));
						stats.ContentFilteringPoints.Add(new DashboardEmailCategoryStatsObj(when, content));
						stats.SpamPoints.Add(new DashboardEmailCategoryStatsObj(when, spam));
						stats.ProcessedPoints.Add(new DashboardEmailCategoryStatsObj(when, legitimate + malware + content + spam + failed));
						stats.FailedCount += failed;
					}
				}
			}
			return stats;
		}

		private static int ReadInt(FbDataReader reader, int i)
		{
			return reader.IsDBNull(i) ? 0 : Convert.ToInt32(reader.GetValue(i));
		}

		/// <summary>One logged e-mail; null when there is none with the id.</summary>
		public EmailLog GetEmailLog(int id)
		{
			using (FbConnection connection = OpenLogsDb())
			using (FbCommand command = connection.CreateCommand())
			{
				command.CommandText = "SELECT ID, MESSAGEID, SCANDATETIME, RECEIVEDDATETIME, SENDER, RECIPIENT, SUBJECT, SCANRESULT, SCANDIRECTION, SCANACTION, SCANACTIONCAT, SCANMODULE, GUID, DKIMSIGNED FROM LOGS WHERE ID = @id";
				command.Parameters.AddWithValue("@id", id);
				using (FbDataReader reader = command.ExecuteReader())
					return reader.Read() ? ReadLog(reader) : null;
			}
		}

		/// <summary>Deletes the oldest entries of the log, as many as asked.</summary>
		public void DeleteOldLogs(int recordsToDelete)
		{
			if (recordsToDelete <= 0)
				return;
			using (FbConnection connection = OpenLogsDb())
			using (FbCommand command = connection.CreateCommand())
			{
				command.CommandText = "DELETE FROM LOGS ORDER BY ID ROWS @count";
				command.Parameters.AddWithValue("@count", recordsToDelete);
				int deleted = command.ExecuteNonQuery();
				Log.Info("DeleteOldLogs: {0} entries deleted", deleted);
			}
		}
	}
}

using System;
using System.IO;
using System.Reflection;
using MEC.Reporting.Base;
using Xunit;

namespace BackEnd.Tests.ReportManager
{
	/// <summary>The scheduled report's store (ReportSchedulingHelper.StoreReport, run when a scheduled report is done).</summary>
	public class ReportSchedulingHelperTests
	{
		[Fact]
		public void AScheduledReportWithoutAFilePathIsStoredInTheConfigurationFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "rsh" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				Type helper = Assembly.LoadFrom(Path.Combine(AttendantService.AttendantServiceTests.Root, "bin", "MEC.Reporting.ReportHelper.dll")).GetType("MEC.Reporting.ReportHelper.ReportSchedulingHelper", true);
				MethodInfo store = helper.GetMethod("StoreReport", BindingFlags.Instance | BindingFlags.NonPublic);
				object instance = Activator.CreateInstance(helper, null, "en", dir);
				string path = (string)store.Invoke(instance, new[] { new CustomReport { Name = "Weekly", FileType = FILETYPE.CSV }, Activator.CreateInstance(store.GetParameters()[1].ParameterType) });
				Assert.Equal(dir, Path.GetDirectoryName(path));
				Assert.True(File.Exists(path));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}

using System;
using System.IO;
using NPWLBL_DBHandler;
using Xunit;

namespace BackEnd.Tests.Pwlbl
{
	/// <summary>The handler in-process over a database file of its own (CustomInit, as in-process callers use it).</summary>
	public class PwlblStoreTests
	{
		[Fact]
		public void ReopeningAnExistingDatabaseKeepsItsEntries()
		{
			string dir = Path.Combine(Path.GetTempPath(), "pwlbl" + Guid.NewGuid().ToString("N")) + "/";
			Directory.CreateDirectory(dir);
			try
			{
				CPWLBL_DBHandler first = new CPWLBL_DBHandler();
				Assert.True(first.CustomInit(dir, dir + "PWLBL.sdf"));
				Assert.True(first.AddToBlacklist("S-1-5-21-9-9-9-500", "spammer@bulk.example"));
				first.UnInit();

				// the file exists now: its tables are checked, not created again
				CPWLBL_DBHandler second = new CPWLBL_DBHandler();
				Assert.True(second.CustomInit(dir, dir + "PWLBL.sdf"));
				Assert.True(second.IsEmailBlacklisted("S-1-5-21-9-9-9-500", "spammer@bulk.example"));
				Assert.Equal(new[] { "S-1-5-21-9-9-9-500" }, second.GetBlacklistSIDs());
				second.UnInit();
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}

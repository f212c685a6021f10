using BackEnd.Tests.AttendantService;
using Xunit;

namespace BackEnd.Tests.DiskSpaceNotify
{
	/// <summary>
	/// The disk-space notifier as the README starts the program (the host config runs its first check at start): it reads
	/// the administrator's address from the rules database and the quarantine folders from the back end, then checks
	/// the free space only for the engines the licence covers; the licence stand-in refuses, so no engine is checked.
	/// </summary>
	[Collection("Program start")]
	public class DiskSpaceNotifierTests
	{
		[Fact]
		public void FirstCheckReadsItsSettings_AndStopsBehindTheLicence()
		{
			string output = AttendantServiceTests.RunHost(AttendantServiceTests.Root, "DiskSpaceNotifier: <<<<<<< CheckForNotifications");

			Assert.Contains("DiskSpaceNotifier: GetConfigService: Administrator email address: [administrator@contoso.example]", output);
			Assert.Contains("DiskSpaceNotifier: spamQuarPath - ./QuarStoreFB", output);
			Assert.Contains("DiskSpaceNotifier: Check for ME - False", output);
			Assert.Contains("DiskSpaceNotifier: Check for MSEC - False", output);
			Assert.DoesNotContain("DiskSpaceNotifier: Checking Disk space of:", output);
		}
	}
}

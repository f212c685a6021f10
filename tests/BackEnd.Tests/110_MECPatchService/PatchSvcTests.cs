using System;
using System.Collections.Generic;
using System.IO;
using BackEnd.Tests.AttendantService;
using BackEnd.Tests.InstallerActions;
using MEC.Configuration.Base;
using Xunit;

namespace BackEnd.Tests.PatchService
{
	/// <summary>
	/// The patch service as the README starts the program: it reads the product's key, rules and build from the
	/// registry, then the administrator, the patch check rule and the update proxy from the rules database. Setup lays the patch
	/// check off (as a fresh install), so no check runs: the patch check library is not asked.
	/// </summary>
	[Collection("Program start")]
	public class PatchSvcTests
	{
		[Fact]
		public void ReadsThePatchCheckRule_AndWithItOffChecksNothing()
		{
			string output = AttendantServiceTests.RunHost(AttendantServiceTests.Root, "PatchSvc: Proxy is not enabled");

			Assert.Contains("Message id:1006 : Plugin MEC.PatchService.PatchSvcPlg started.", output);
			Assert.Contains("PatchSvc: build number: 20250101", output);
			Assert.DoesNotContain("AutoPatchCheck::Init()", output);
			Assert.DoesNotContain("Plugin patchsvc reported an error", output);
		}

		[Fact]
		public void WithTheRuleOnTheServiceChecksThePatchListAndTheDashboardsPatchCheckerListsThePatchPending()
		{
			string root = AttendantServiceTests.Root, db = Path.Combine(root, "EmailSecurity", "Data", "avapicfg.mdb");
			string list = Path.Combine(Path.GetTempPath(), "patches" + Guid.NewGuid().ToString("N") + ".txt");
			File.WriteAllText(list, "mailguard|1|99999999|MG-P7|2026-01-02|link|kb|file:///nowhere/MG-P7.exe|notes\n");
			CustomActionTests.Sqlite(db, "UPDATE tb_patchcheck SET ENABLERULE = 1");
			Environment.SetEnvironmentVariable("AUTOPATCHCHK_LIST", list);
			try
			{
				List<PatchRelease> patches = null;
				string output = AttendantServiceTests.RunHost(root, "m_ctx.BuildNumber", () =>
					patches = ((IPatchChecker)Activator.GetObject(typeof(IPatchChecker), "tcp://127.0.0.1:8013/PatchChecker")).GetPatches());

				Assert.Contains("PatchSvc: m_ctx.ProductID: mailguard", output);
				Assert.Contains("PatchSvc: Number of patches: 1", output);
				Assert.Equal("MG-P7", Assert.Single(patches).PatchId);
				Assert.Equal(PatchStatus.Pending, patches[0].PatchStatus);
			}
			finally
			{
				Environment.SetEnvironmentVariable("AUTOPATCHCHK_LIST", null);
				CustomActionTests.Sqlite(db, "UPDATE tb_patchcheck SET ENABLERULE = 0");
				File.Delete(list);
			}
		}
	}
}

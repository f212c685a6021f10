using BackEnd.Tests.AttendantService;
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
	}
}

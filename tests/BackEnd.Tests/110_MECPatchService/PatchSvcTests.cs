using BackEnd.Tests.AttendantService;
using Xunit;

namespace BackEnd.Tests.PatchService
{
	/// <summary>
	/// The patch service as the README starts the program: it reads the product's key, rules and build from the
	/// registry, then whether the patch check is on from the rules database (Jet: the rule reads empty here), so the
	/// check ends before the patch list is asked for, with the error the host logs.
	/// </summary>
	[Collection("Program start")]
	public class PatchSvcTests
	{
		[Fact]
		public void ReadsItsSettingsAtStart_AndStopsAtThePatchCheckRule()
		{
			string output = AttendantServiceTests.RunHost(AttendantServiceTests.Root, "Plugin patchsvc reported an error");

			Assert.Contains("Message id:1006 : Plugin MEC.PatchService.PatchSvcPlg started.", output);
			Assert.Contains("PatchSvc: Sales Email: sales@contoso.example", output);
			Assert.Contains("PatchSvc: build number: 20250101", output);
			Assert.Contains("Warning message id:4000 : Plugin patchsvc reported an error: Object reference not set", output);
			Assert.DoesNotContain("AutoPatchCheck::Init()", output);
			Assert.Contains("PatchSvc: Stop requested", output);
		}
	}
}

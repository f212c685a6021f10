using System;
using MEC.Configuration.Base;
using SelraNix.Quarantine;
using Xunit;

namespace BackEnd.Tests.Quarantine011
{
	/// <summary>
	/// The licence questions of the quarantine pages (folder list, item page, folder tree) asked of the
	/// configuration back end, whose licence component here always refuses.
	/// </summary>
	[Collection("RemotingHelper")]
	public class LicenceCheckTests : BackEnd.Tests.RemotingHelper.HelperOnOwnFolder
	{
		MEC.Configuration.RemotingHelper Helper { get { return (MEC.Configuration.RemotingHelper)_helper; } }

		[Fact]
		public void RefusedLicenceMarksTheProductExpiredWithAMessage()
		{
			int messageCode = -1;
			bool expired = false;

			Helper.checkProductExpiry(ref messageCode, ref expired);

			Assert.True(expired);
			LicensingPageObj info = Helper.GetLicensePageInfo();
			Assert.Equal(EngineLicenseStatus.ErrLic, info.EmailSecurityStatus);   // the licence component refuses
			Assert.Equal(1, messageCode);
		}
	}
}

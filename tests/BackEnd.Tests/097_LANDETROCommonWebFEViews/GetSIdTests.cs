using System;
using System.Linq;
using MEC.Sid;
using Xunit;

namespace BackEnd.Tests.FEViews
{
	/// <summary>MEC.Sid on a machine without a domain: the local accounts (here the Unix ones of /etc/passwd and /etc/group).</summary>
	public class GetSIdTests
	{
		[Fact]
		public void LocalAccountHasItsSidAndSamNameInEveryNameForm()
		{
			Assert.Equal(Environment.MachineName, GetSId.GetLocalDomain());

			string sam;
			Assert.Equal("S-1-22-1-0", GetSId.GetSID(Environment.MachineName + @"\root", out sam));
			Assert.Equal("root", sam);
			Assert.Equal("S-1-22-1-0", GetSId.GetSID("root@" + GetSId.GetLocalDomain()));
			Assert.Equal("S-1-22-1-0", GetSId.GetSID("root"));
			Assert.Equal(Environment.MachineName + @"\root", GetSId.GetDomainAndUserNameFromSid("S-1-22-1-0"));
		}

		[Fact]
		public void UnknownOrDomainAccountHasNoSidWithoutADomain()
		{
			string sam;
			Assert.Null(GetSId.GetSID("no-such-user-" + Guid.NewGuid().ToString("N").Substring(0, 8), out sam));
			Assert.Equal("", sam);
			Assert.Null(GetSId.GetSID(@"OTHERDOMAIN\root"));
			Assert.Empty(GetSId.GetUserEmails("root"));
			Assert.Null(GetSId.GetSIDFromEmail("root@example.com"));
			Assert.Null(GetSId.GetDomainAndUserNameFromSid("S-1-5-21-1-2-3-1000"));
		}

		[Fact]
		public void GroupSidsWithoutActiveDirectoryAreTheUserAndItsLocalGroups()
		{
			string[] sids = GetSId.GetGroupSidWithoutActiveDirectory(Environment.MachineName + @"\root");

			Assert.Equal("S-1-22-1-0", sids[0]);
			Assert.Contains("S-1-22-2-0", sids);   // primary group root
			Assert.Equal(new[] { "S-1-22-2-0" }, GetSId.GetListOfMembersInGroups(new[] { "S-1-22-2-0", "S-1-22-2-65534" }.ToList(), "root"));
			Assert.Null(GetSId.GetGroupSid("root", new[] { "S-1-22-2-0" }.ToList())); // no domain to ask
		}
	}
}

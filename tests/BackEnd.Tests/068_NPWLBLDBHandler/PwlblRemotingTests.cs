using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using BackEnd.Tests.RemotingHost;
using NPWLBL_DBHandler;
using Xunit;

namespace BackEnd.Tests.Pwlbl
{
	/// <summary>The PWLBL handler as the remoting host publishes it, called through a tcp proxy.</summary>
	[Collection("Remoting host")]
	public class PwlblRemotingTests
	{
		readonly CPWLBL_DBHandler handler;
		readonly RemotingHostFixture fx;

		public PwlblRemotingTests(RemotingHostFixture fx)
		{
			this.fx = fx;
			handler = fx.Get<CPWLBL_DBHandler>("PWLBL_DBHandler");
		}

		static List<string> Column0(DataTable table)
		{
			return table.Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
		}

		[Fact]
		public void PersonalWhitelistEntryIsFoundAndExported()
		{
			const string sid = "S-1-5-21-1004336348-1177238915-682003330-1001";
			Assert.True(handler.AddToWhitelist(sid, "friend@partner.example"));

			Assert.Equal(new[] { "friend@partner.example" }, Column0(handler.GetWhitelistedEmails(sid)));
			Assert.True(handler.IsEmailWhitelisted(sid, "friend@partner.example"));

			Assert.True(handler.ExportPWLBL());
			string export = Directory.GetFiles(fx.Dir + "transfers", "pwlbl_*.xml").Single();
			DataSet ds = new DataSet();
			ds.ReadXml(export);
			DataRow user = ds.Tables["Users"].Rows.Cast<DataRow>().Single(r => (string)r["Sid"] == sid);
			DataRow email = ds.Tables["Emails"].Rows.Cast<DataRow>().Single(r => (string)r["EmailAddress"] == "friend@partner.example");
			Assert.Contains(ds.Tables["Whitelist"].Rows.Cast<DataRow>(), r => r["UserID"].Equals(user["UserID"]) && r["EmailID"].Equals(email["EmailID"]));

			// an empty user address is refused before anything is stored
			Assert.False(handler.AddToWhitelist("", "stranger@partner.example"));
			Assert.False(handler.AddToWhitelist("someone@", "stranger@partner.example"));
		}

		[Fact]
		public void AddingTheSameEntryTwiceIsRefused()
		{
			const string sid = "S-1-5-21-1-2-3-2001";
			Assert.True(handler.AddToWhitelist(sid, "twice@partner.example"));
			Assert.False(handler.AddToWhitelist(sid, "twice@partner.example"));
			Assert.Equal(1, handler.GetNumberOfWhitelistedEmails(sid));
		}

		[Fact]
		public void WildcardEntryMatchesTheWholeAddress()
		{
			const string sid = "S-1-5-21-1-2-3-2002";
			Assert.True(handler.AddToWhitelist(sid, "*@wild.example"));
			Assert.True(handler.IsEmailWhitelisted(sid, "anyone@wild.example"));
			Assert.False(handler.IsEmailWhitelisted(sid, "anyone@wild.example.org"));
			Assert.False(handler.IsEmailWhitelisted(sid, "anyone@wild.example", false));
		}

		[Fact]
		public void WildcardEntryMatchesFromTheStartOfTheAddress()
		{
			const string sid = "S-1-5-21-1-2-3-2005";
			Assert.True(handler.AddToBlacklist(sid, "news*@wild.example"));
			Assert.True(handler.IsEmailBlacklisted(sid, "news1@wild.example"));
			Assert.False(handler.IsEmailBlacklisted(sid, "goodnews1@wild.example"));
		}

		[Fact]
		public void PagesFollowTheOrderOfAddingAndTheLastPageIsShort()
		{
			const string sid = "S-1-5-21-1-2-3-2003";
			string[] emails = { "p1@page.example", "p2@page.example", "p3@page.example", "p4@page.example", "p5@page.example" };
			foreach (string email in emails)
				Assert.True(handler.AddToWhitelist(sid, email));

			Assert.Equal(new[] { "p1@page.example", "p2@page.example" }, handler.GetWhitelistedEmails(sid, 1, 2));
			Assert.Equal(new[] { "p3@page.example", "p4@page.example" }, handler.GetWhitelistedEmails(sid, 2, 2));
			Assert.Equal(new[] { "p5@page.example" }, handler.GetWhitelistedEmails(sid, 3, 2));
		}

		[Fact]
		public void BlacklistingMovesAnEntryOffTheWhitelist()
		{
			const string sid = "S-1-5-21-1-2-3-2004";
			Assert.True(handler.AddToWhitelist(sid, "mover@partner.example"));

			int blacklisted;
			Assert.True(handler.AddToBlacklist(sid, new List<string> { "mover@partner.example" }, out blacklisted));

			Assert.Equal(1, blacklisted);
			Assert.False(handler.IsEmailWhitelisted(sid, "mover@partner.example"));
			Assert.True(handler.IsEmailBlacklisted(sid, "mover@partner.example"));
		}
	}
}

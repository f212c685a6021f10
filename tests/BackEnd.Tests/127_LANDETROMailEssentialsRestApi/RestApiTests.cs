using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using BackEnd.Tests.RemotingHost;
using MEC.Configuration.Base;
using Xunit;

namespace BackEnd.Tests.RestApi
{
	/// <summary>
	/// The REST API service (127) as the README starts it: mono-service runs the program (Mono reports no interactive
	/// session, so it takes the service form), which serves http://localhost:9038/ and reaches a remoting host of its
	/// own (073 with the configuration back end) through its client rows. It runs from the host's product folder.
	/// </summary>
	public class RestApiTests : IClassFixture<RemotingHostFixture>, IDisposable
	{
		const string Api = "http://localhost:9038/api/appmanager/";
		readonly RemotingHostFixture backEnd;
		readonly Process service;

		public RestApiTests(RemotingHostFixture backEnd)
		{
			this.backEnd = backEnd;
			string bin = Path.Combine(RemotingHostFixture.Root, "bin");
			string dir = backEnd.Dir + "rest/";
			Directory.CreateDirectory(dir);
			File.Copy(Path.Combine(bin, "LANDETRO.MailEssentials.RestApi.exe"), dir + "LANDETRO.MailEssentials.RestApi.exe", true);
			File.WriteAllText(dir + "LANDETRO.MailEssentials.RestApi.exe.config",
				File.ReadAllText(Path.Combine(bin, "LANDETRO.MailEssentials.RestApi.exe.config")).Replace(":8013/", ":" + backEnd.Port + "/"));

			ProcessStartInfo info = new ProcessStartInfo("mono-service", "--no-daemon -l:" + dir + Guid.NewGuid().ToString("N") + ".lock " + dir + "LANDETRO.MailEssentials.RestApi.exe");
			info.WorkingDirectory = backEnd.Dir;
			info.UseShellExecute = false;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			info.EnvironmentVariables["MONO_PATH"] = bin;
			service = Process.Start(info);
			for (int i = 0; ; i++)
			{
				try
				{
					new WebClient().DownloadString(Api + "licensingdetails");
					break;
				}
				catch (WebException) when (i < 120 && !service.HasExited)
				{
					Thread.Sleep(500);
				}
			}
		}

		public void Dispose()
		{
			if (!service.HasExited)
				service.Kill();
			service.WaitForExit();
		}

		static string Send(string method, string route, string json = null)
		{
			WebClient client = new WebClient();
			client.Headers["Content-Type"] = "application/json";
			return json == null && method == "GET" ? client.DownloadString(Api + route) : client.UploadString(Api + route, method, json ?? "");
		}

		[Fact]
		public void RoutesReachTheBackEnd()
		{
			// licence refused: no key
			Assert.Contains("\"licenseKey\": \"\"", Send("GET", "licensingdetails"));

			Send("POST", "blocklist", "{\"EmailBlocklist\":{\"Entry\":\"one@bad.example\",\"Type\":\"from\",\"Description\":\"a\"}}");
			Send("POST", "blocklist", "{\"EmailBlocklist\":{\"Entry\":\"*@bad2.example\",\"Type\":\"smtp from\",\"Description\":\"b\"}}");
			string list = Send("GET", "blocklist");
			Assert.Contains("\"Entry\":\"one@bad.example\",\"Type\":\"From\"", list);
			Assert.Contains("\"Entry\":\"*@bad2.example\",\"Type\":\"SMTP From\"", list);
			Send("POST", "blocklist/delete", "{\"EmailBlocklist\":[{\"Entry\":\"one@bad.example\",\"Type\":\"from\"}]}");
			list = Send("GET", "blocklist");
			Assert.DoesNotContain("one@bad.example", list);
			Assert.Contains("*@bad2.example", list);
			// a type the controller does not know
			WebException bad = Assert.Throws<WebException>(() => Send("POST", "blocklist", "{\"EmailBlocklist\":{\"Entry\":\"x@y.example\",\"Type\":\"cc\",\"Description\":\"\"}}"));
			Assert.Equal(HttpStatusCode.BadRequest, ((HttpWebResponse)bad.Response).StatusCode);

			IRemotingHelper helper = backEnd.Get<IRemotingHelper>("RemotingHelper");
			// one filter's actions and a greylist exclusion
			Send("POST", "actions", "{\"ConfigurationType\":\"spamrazer\",\"Configuration\":{\"ActionType\":1,\"IsTagEmailWithText\":true,\"TagEmailWithText\":\"[SPAM]\"}}");
			Assert.Equal("[SPAM]", helper.GetSpamRazerInfo().Actions.TagEmailWithText);
			Assert.Equal(ActionType.Delete, helper.GetSpamRazerInfo().Actions.ActionType);
			Send("POST", "greylist", "{\"EmailExclusions\":{\"Exclusion\":\"grey@ok.example\",\"Type\":\"Receiver\"}}");
			Assert.Contains(helper.GetGreylistInfo().EmailExclusions, e => e.Exclusion == "grey@ok.example" && e.GreyListExclusionDirection == GreyListExclusionDirection.Receiver);

			Send("POST", "users", "[{\"Sid\":\"S-1-5-21-1-2-3-1001\",\"RoleName\":\"QuarAdmin\"}]");
			Assert.Contains(helper.GetUserManagementObject().UserList, u => u.Sid == "S-1-5-21-1-2-3-1001" && u.RoleName.Contains("QuarAdmin"));
			Send("DELETE", "users/S-1-5-21-1-2-3-1001");
			Assert.DoesNotContain(helper.GetUserManagementObject().UserList, u => u.Sid == "S-1-5-21-1-2-3-1001");
		}

		[Fact]
		public void GreylistSettingsAreReadWrittenAndAnInvalidPeriodRefused()
		{
			Assert.Contains("\"useIpWhitelist\": true", Send("GET", "greylist"));
			Assert.Contains("\"SpamRazerConfiguration\":{\"ActionType\":", Send("GET", "actions"));
			Send("POST", "greylist/update", "{\"UseIpWhitelist\":false}");
			Assert.Contains("\"useIpWhitelist\": false", Send("GET", "greylist"));
			// the periods are kept in the anti-spam settings key of the registry
			Send("POST", "greylist/update", "{\"BlockPeriod\":20}");
			Assert.Contains("\"blockPeriod\": 20,", Send("GET", "greylist"));
			WebException bad = Assert.Throws<WebException>(() => Send("POST", "greylist/update", "{\"BlockPeriod\":-5}"));
			Assert.Equal(HttpStatusCode.BadRequest, ((HttpWebResponse)bad.Response).StatusCode);
			// a refused request keeps the period it also carried unsaved
			bad = Assert.Throws<WebException>(() => Send("POST", "greylist/update", "{\"BlockPeriod\":30,\"PassPeriod\":0}"));
			Assert.Equal(HttpStatusCode.BadRequest, ((HttpWebResponse)bad.Response).StatusCode);
			Assert.Contains("\"blockPeriod\": 20,", Send("GET", "greylist"));
			Send("POST", "greylist/update", "{\"UseIpWhitelist\":true,\"BlockPeriod\":10}");
		}

		[Fact]
		public void KeywordRulesKeepTheirOrderThroughMoveToggleAndDelete()
		{
			string a = Id(Send("POST", "content-filtering/keyword-rules", "{\"DisplayName\":\"A\",\"Enabled\":true,\"CheckSubject\":true,\"SubjectKeywords\":[{\"Words\":\"prize\"}]}"));
			string b = Id(Send("POST", "content-filtering/keyword-rules", "{\"DisplayName\":\"B\",\"Enabled\":true}"));
			Assert.Contains("\"priority\": 2", Send("GET", "content-filtering/keyword-rules/" + b));
			// B moves to the top, A shifts down
			Send("POST", "content-filtering/keyword-rules/" + b, "{\"DisplayName\":\"B\",\"Enabled\":true,\"Priority\":1}");
			string list = Send("GET", "content-filtering/keyword-rules");
			Assert.True(list.IndexOf(b) < list.IndexOf(a));
			Assert.Contains("\"priority\": 2", Send("GET", "content-filtering/keyword-rules/" + a));
			Assert.Contains("\"enabled\": false", Send("POST", "content-filtering/keyword-rules/" + a + "/toggle", ""));
			Send("POST", "content-filtering/keyword-rules/delete/" + b, "");
			string rule = Send("GET", "content-filtering/keyword-rules/" + a);
			Assert.Contains("\"priority\": 1", rule);
			Assert.Contains("\"words\": \"prize\"", rule);
			Assert.Contains("\"total\": 1", Send("GET", "content-filtering/keyword-rules"));
		}

		static string Id(string rule)
		{
			return System.Text.RegularExpressions.Regex.Match(rule, "\"id\": \"([^\"]+)\"").Groups[1].Value;
		}
	}
}

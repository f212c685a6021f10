using System;
using System.Diagnostics;
using System.IO;
using BackEnd.Tests.AttendantService;
using MEC.Reporting.Generator;
using Xunit;

namespace BackEnd.Tests.ReportingGenerator
{
	/// <summary>
	/// The report generator's user check (UsersHelper, the user report's "existing users") from the product folder that setup
	/// lays: registrykey.ini names the suite key, whose usermode (ADO, as the installer writes it outside a domain) sends
	/// the check to the user list userlist.mdb under the suite's path, laid empty.
	/// </summary>
	[Collection("Program start")]
	public class UsersHelperTests
	{
		[Fact]
		public void InAdoModeTheAddressIsLookedUpInTheLaidUserList()
		{
			string cwd = Environment.CurrentDirectory;
			StringWriter log = new StringWriter();
			TextWriterTraceListener listener = new TextWriterTraceListener(log);
			Trace.Listeners.Add(listener);
			try
			{
				Environment.CurrentDirectory = AttendantServiceTests.Root;
				Assert.False(new UsersHelper().CheckUserByEmail("ann@corp.example"));
			}
			finally
			{
				Environment.CurrentDirectory = cwd;
				Trace.Listeners.Remove(listener);
			}
			Assert.True(log.ToString().Contains("Check by ADO Userlist.mdb DID NOT FIND email [ann@corp.example]"), log.ToString());
		}
	}
}

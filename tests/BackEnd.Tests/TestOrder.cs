using System.Reflection;
using Xunit.Sdk;

// The tests run one at a time: many start hosts, Firebird embedded databases and AppDomains in this one
// process, and run side by side they locked each other's files and crashed Mono's collector.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
[assembly: BackEnd.Tests.CollectLeftConnections]

namespace BackEnd.Tests
{
	/// <summary>
	/// Before each test the collector closes connections that earlier tests left to it: one left on a database
	/// file since deleted keeps its lock, and a new file that gets the same identity (SQLite: the inode) read as locked.
	/// </summary>
	public class CollectLeftConnections : BeforeAfterTestAttribute
	{
		public override void Before(MethodInfo methodUnderTest)
		{
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
		}
	}
}

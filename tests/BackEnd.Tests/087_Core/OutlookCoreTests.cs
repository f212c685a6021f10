using System.IO;
using MEC.Configuration.Base;
using MEC.Outlook.Core;
using Xunit;

namespace BackEnd.Tests.OutlookCore
{
	/// <summary>The Outlook add-in core (087) over a mailbox folder (Redemption stand-in).</summary>
	public class OutlookCoreTests
	{
		[Fact]
		public void MoveToJunkCreatesTheJunkFolderAndMovesTheMessage()
		{
			string root = Path.Combine(Path.GetTempPath(), "i27mbx" + Path.GetRandomFileName());
			Directory.CreateDirectory(Path.Combine(root, "Inbox"));
			string mail = Path.Combine(root, "Inbox", "1.eml");
			File.WriteAllText(mail, "From: Spammer <s@bad.test>\r\nTo: ann@example.test\r\nSubject: offer\r\n\r\nbuy\r\n");
			try
			{
				Manager manager = new Manager(1033, root);
				MessageItem done = null;
				manager.TaskCompleted += (s, m) => done = m;
				manager.Dispatch(new MessageItem { EntryID = mail, StoreID = root, Action = AntiSpamAction.MoveToJunk });
				Assert.NotNull(done);
				Assert.False(File.Exists(mail));
				Assert.True(File.Exists(Path.Combine(root, "Junk E-mail", "1.eml")));
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}
	}
}

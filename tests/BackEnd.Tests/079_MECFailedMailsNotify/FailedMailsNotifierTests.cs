using System.IO;
using System.Linq;
using BackEnd.Tests.AttendantService;
using Xunit;

namespace BackEnd.Tests.FailedMailsNotify
{
	/// <summary>
	/// The failed-mails notifier as the README starts the program: it reads the administrator's address from the rules
	/// database that setup lays and mails the count of the failed mails in the anti-spam failed-mail folder (under
	/// SuitePath) through the template failedmails that the part ships into bin/Templates.
	/// </summary>
	[Collection("Program start")]
	public class FailedMailsNotifierTests
	{
		[Fact]
		public void TwoFailedMails_GiveOneNotificationToTheAdministrator()
		{
			string root = AttendantServiceTests.Root;
			string failed = Path.Combine(root, "Antispam", "FailedMails");
			Directory.CreateDirectory(failed);
			File.WriteAllText(Path.Combine(failed, "f1.txt"), "x");
			File.WriteAllText(Path.Combine(failed, "f2.txt"), "y");
			string pickup = Path.Combine(root, "pickup");
			string[] before = Directory.Exists(pickup) ? Directory.GetFiles(pickup) : new string[0];
			try
			{
				string output = AttendantServiceTests.RunHost(root, "FailedMailsNotifier: SendNotification action executed successfully");

				Assert.Contains("Administrator email address: [administrator@contoso.example]", output);
				Assert.Contains("ASFailedMailsList: New failedmails discovered: [2]", output);
				string mail = Directory.GetFiles(pickup).Except(before).Select(File.ReadAllText).Single(m => m.Contains("] 2 failed mails"));
				Assert.Contains("X-Sender: administrator@contoso.example", mail);
				Assert.Contains("X-Receiver: administrator@contoso.example", mail);
			}
			finally
			{
				File.Delete(Path.Combine(failed, "f1.txt"));
				File.Delete(Path.Combine(failed, "f2.txt"));
			}
		}
	}
}

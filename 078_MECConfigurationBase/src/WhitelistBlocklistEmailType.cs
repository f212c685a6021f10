/*
 * Defines recipient and sender address kinds in three families.
 */
namespace MEC.Configuration.Base
{
	public enum WhitelistBlocklistEmailType
	{
		/// <summary>
		/// Null is zero, so unset fields default to it.
		/// </summary>
		Null,
		EmailRecipient,
		EmailSender,
		MIMERecipient,
		MIMESender,
		SMTPRecipient,
		SMTPSender
	}
}

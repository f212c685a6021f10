using System.IO;

namespace MEC.Configuration.Base
{
	/// <summary>
	/// Delivers a ready MIME message (the stream) from the sender to the recipients; subject and
	/// messageId, when given, replace the message's own, alk is the licence key the delivery uses.
	/// </summary>
	public interface IMailDeliveryService
	{
		void Send(string sender, string recipient, Stream mimeMessageStream, string subject = null, string messageId = null, string alk = null);

		void Send(string sender, string[] recipients, Stream mimeMessageStream, string subject = null, string messageId = null, string alk = null);
	}
}

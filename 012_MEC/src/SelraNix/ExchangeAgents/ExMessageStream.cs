using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Smtp;

using MEC.ExchangeAgents.Base;

namespace SelraNix.ExchangeAgents
{
	/// <summary>
	/// Message stream for the LANDETRO AV routing agent, based on BaseMessageStream.
	/// </summary>
	public class ExMessageStream : BaseMessageStream
	{
		public ExMessageStream(MailItem mailitem, MimePart mimepart) : base(mailitem, mimepart, "LandetroAvRoutingAgent")
		{ }
	}
}

/*
 * Message stream that hands the mail item and MIME part to its base class along with the trace
 * category name.
 */
using MEC.ExchangeAgents.Base;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Mime;

namespace SelraNix.ExchangeAgents
{
	public class ExMessageStream : MEC.ExchangeAgents.Base.BaseMessageStream
	{
		public ExMessageStream(MailItem mailitem, MimePart mimepart) : base (mailitem, mimepart, "LandetroAvRoutingAgent")
		{
		}
	}
}

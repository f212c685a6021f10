/*
 * Wraps a mail item and one of its MIME parts in the shared base message stream, passing the fixed
 * name "ZalmeZa".
 */
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Smtp;
using Microsoft.Exchange.Data.Transport.Routing;

using Microsoft.Exchange.Data.Mime;

using MEC.ExchangeAgents.Base;

namespace SelraNix.ExchangeAgents
{
	public class ExMessageStream : BaseMessageStream
	{
		public ExMessageStream(MailItem mailitem, MimePart mimepart)
			: base(mailitem, mimepart, "ZalmeZa")
		{
		}
	}
}

/*
 * Wraps a transport mail item and one of its MIME parts in the shared base message stream, always
 * tagged with the "FenroTia" category.
 */
using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.TextConverters;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Routing;

using MEC.ExchangeAgents.Base;

namespace SelraNix.ExchangeAgents
{
	public class ExMessageStream : BaseMessageStream
	{
        public ExMessageStream(MailItem mailitem, MimePart mimepart)
            : base(mailitem, mimepart, "FenroTia")
        {
        }
    }
}

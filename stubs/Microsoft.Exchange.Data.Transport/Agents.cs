// Stand-in for Exchange's routing and SMTP receive agents (Microsoft.Exchange.Data.Transport.Routing
// and .Smtp): the factories the transport service creates from an agent assembly, the agents' events
// and the event sources through which an agent deletes a message or rejects an SMTP command. The
// Raise* methods are the transport service's side: they run the subscribed handlers on a mail item
// and return the event source, which tells what the agent did.
using System;
using System.Net;
using Microsoft.Exchange.Data.Mime;

namespace Microsoft.Exchange.Data.Transport.Routing
{
	public class QueuedMessageEventArgs : EventArgs
	{
		public QueuedMessageEventArgs(MailItem mailItem)
		{
			MailItem = mailItem;
		}

		public MailItem MailItem { get; private set; }
	}

	public abstract class QueuedMessageEventSource
	{
		/// <summary>Set when the agent deleted the message from the queue.</summary>
		public bool Deleted { get; private set; }

		public void Delete()
		{
			Deleted = true;
		}
	}

	public class SubmittedMessageEventSource : QueuedMessageEventSource { }
	public class ResolvedMessageEventSource : QueuedMessageEventSource { }
	public class RoutedMessageEventSource : QueuedMessageEventSource { }
	public class CategorizedMessageEventSource : QueuedMessageEventSource { }

	public delegate void SubmittedMessageEventHandler(SubmittedMessageEventSource source, QueuedMessageEventArgs e);
	public delegate void ResolvedMessageEventHandler(ResolvedMessageEventSource source, QueuedMessageEventArgs e);
	public delegate void RoutedMessageEventHandler(RoutedMessageEventSource source, QueuedMessageEventArgs e);
	public delegate void CategorizedMessageEventHandler(CategorizedMessageEventSource source, QueuedMessageEventArgs e);

	public abstract class RoutingAgent : Agent
	{
		public event SubmittedMessageEventHandler OnSubmittedMessage;
		public event ResolvedMessageEventHandler OnResolvedMessage;
		public event RoutedMessageEventHandler OnRoutedMessage;
		public event CategorizedMessageEventHandler OnCategorizedMessage;

		public SubmittedMessageEventSource RaiseSubmittedMessage(MailItem item)
		{
			SubmittedMessageEventSource s = new SubmittedMessageEventSource();
			if (OnSubmittedMessage != null)
				OnSubmittedMessage(s, new QueuedMessageEventArgs(item));
			return s;
		}

		public ResolvedMessageEventSource RaiseResolvedMessage(MailItem item)
		{
			ResolvedMessageEventSource s = new ResolvedMessageEventSource();
			if (OnResolvedMessage != null)
				OnResolvedMessage(s, new QueuedMessageEventArgs(item));
			return s;
		}

		public RoutedMessageEventSource RaiseRoutedMessage(MailItem item)
		{
			RoutedMessageEventSource s = new RoutedMessageEventSource();
			if (OnRoutedMessage != null)
				OnRoutedMessage(s, new QueuedMessageEventArgs(item));
			return s;
		}

		public CategorizedMessageEventSource RaiseCategorizedMessage(MailItem item)
		{
			CategorizedMessageEventSource s = new CategorizedMessageEventSource();
			if (OnCategorizedMessage != null)
				OnCategorizedMessage(s, new QueuedMessageEventArgs(item));
			return s;
		}
	}

	public abstract class RoutingAgentFactory : AgentFactory
	{
		public abstract RoutingAgent CreateAgent(SmtpServer server);
	}
}

namespace Microsoft.Exchange.Data.Transport.Smtp
{
	public enum AuthenticationSource
	{
		None = 0,
		Partner = 1,
		Organization = 2,
	}

	/// <summary>An SMTP reply: status code, enhanced status code and text.</summary>
	public struct SmtpResponse
	{
		public SmtpResponse(string statusCode, string enhancedStatusCode, params string[] statusText)
		{
			StatusCode = statusCode;
			EnhancedStatusCode = enhancedStatusCode;
			StatusText = statusText;
		}

		public string StatusCode { get; private set; }
		public string EnhancedStatusCode { get; private set; }
		public string[] StatusText { get; private set; }

		public static SmtpResponse UnsupportedCommand
		{
			get { return new SmtpResponse("500", "5.3.3", "Unrecognized command"); }
		}

		public static SmtpResponse TimeoutOccurred
		{
			get { return new SmtpResponse("451", "4.7.0", "Timeout waiting for client input"); }
		}

		public override string ToString()
		{
			return StatusCode + " " + EnhancedStatusCode + " " + string.Join(" ", StatusText ?? new string[0]);
		}
	}

	/// <summary>The SMTP connection a message arrives on.</summary>
	public class SmtpSession
	{
		public string HelloDomain { get; set; }
		public IPEndPoint RemoteEndPoint { get; set; }
		public IPEndPoint LocalEndPoint { get; set; }
		public AuthenticationSource AuthenticationSource { get; set; }
		public bool IsExternalConnection { get; set; }
	}

	public abstract class ReceiveEventSource
	{
		/// <summary>The response the agent rejected with, or null.</summary>
		public SmtpResponse? Rejected { get; private set; }

		public void RejectMessage(SmtpResponse response)
		{
			Rejected = response;
		}

		public void Disconnect()
		{
			Rejected = Rejected ?? new SmtpResponse("421", "4.3.2", "Service not available, closing transmission channel");
		}
	}

	public class ReceiveMessageEventSource : ReceiveEventSource { }

	public class ReceiveCommandEventSource : ReceiveEventSource
	{
		public void RejectCommand(SmtpResponse response)
		{
			RejectMessage(response);
		}
	}

	public class ReceiveMessageEventArgs : EventArgs
	{
		internal ReceiveMessageEventArgs(SmtpSession session, MailItem item)
		{
			SmtpSession = session;
			MailItem = item;
		}

		public SmtpSession SmtpSession { get; private set; }
		public MailItem MailItem { get; private set; }
	}

	public class DataCommandEventArgs : ReceiveMessageEventArgs
	{
		internal DataCommandEventArgs(SmtpSession session, MailItem item) : base(session, item) { }
	}

	public class EndOfHeadersEventArgs : ReceiveMessageEventArgs
	{
		internal EndOfHeadersEventArgs(SmtpSession session, MailItem item) : base(session, item) { }

		/// <summary>The message's header list (read from the message when asked for).</summary>
		public HeaderList Headers
		{
			get { return MailItem.Message.RootPart.Headers; }
		}
	}

	public class EndOfDataEventArgs : ReceiveMessageEventArgs
	{
		internal EndOfDataEventArgs(SmtpSession session, MailItem item) : base(session, item) { }
	}

	public delegate void DataCommandEventHandler(ReceiveCommandEventSource source, DataCommandEventArgs e);
	public delegate void EndOfHeadersEventHandler(ReceiveMessageEventSource source, EndOfHeadersEventArgs e);
	public delegate void EndOfDataEventHandler(ReceiveMessageEventSource source, EndOfDataEventArgs e);

	public abstract class SmtpReceiveAgent : Agent
	{
		public event DataCommandEventHandler OnDataCommand;
		public event EndOfHeadersEventHandler OnEndOfHeaders;
		public event EndOfDataEventHandler OnEndOfData;

		public ReceiveCommandEventSource RaiseDataCommand(SmtpSession session, MailItem item)
		{
			ReceiveCommandEventSource s = new ReceiveCommandEventSource();
			if (OnDataCommand != null)
				OnDataCommand(s, new DataCommandEventArgs(session, item));
			return s;
		}

		public ReceiveMessageEventSource RaiseEndOfHeaders(SmtpSession session, MailItem item)
		{
			ReceiveMessageEventSource s = new ReceiveMessageEventSource();
			if (OnEndOfHeaders != null)
				OnEndOfHeaders(s, new EndOfHeadersEventArgs(session, item));
			return s;
		}

		public ReceiveMessageEventSource RaiseEndOfData(SmtpSession session, MailItem item)
		{
			ReceiveMessageEventSource s = new ReceiveMessageEventSource();
			if (OnEndOfData != null)
				OnEndOfData(s, new EndOfDataEventArgs(session, item));
			return s;
		}
	}

	public abstract class SmtpReceiveAgentFactory : AgentFactory
	{
		public abstract SmtpReceiveAgent CreateAgent(SmtpServer server);
	}
}

// Namespaces the agents name in using directives; Exchange keeps shared types there.
namespace Microsoft.Exchange.Data { internal static class NamespaceMarker { } }
namespace Microsoft.Exchange.Data.Common { internal static class NamespaceMarker { } }
namespace Microsoft.Exchange.Data.TextConverters { internal static class NamespaceMarker { } }

// Example: does what the Exchange transport service does for one agent and one message. It loads
// the agent assembly, creates its factory (the one agent factory type in it) and an agent, builds a
// mail item from the message file and the envelope, raises the event, and prints what the agent
// did: headers added or removed, recipients changed, message deleted, command rejected, item
// properties set; a changed message is written to <message file>.out.eml.
//   ExchangeAgentHost <agent dll> <SubmittedMessage|RoutedMessage|EndOfHeaders|DataCommand> <message file> <sender> <recipient>[,<recipient>...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Routing;
using Microsoft.Exchange.Data.Transport.Smtp;

static class Program
{
	static int Main(string[] args)
	{
		if (args.Length < 5)
		{
			Console.WriteLine("usage: ExchangeAgentHost <agent dll> <SubmittedMessage|RoutedMessage|EndOfHeaders|DataCommand> <message file> <sender> <recipient>[,<recipient>...]");
			return 2;
		}
		System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.ConsoleTraceListener());
		Assembly agentAssembly = Assembly.LoadFrom(Path.GetFullPath(args[0]));
		Type factoryType = agentAssembly.GetTypes().Single(t => !t.IsAbstract &&
			(typeof(RoutingAgentFactory).IsAssignableFrom(t) || typeof(SmtpReceiveAgentFactory).IsAssignableFrom(t)));
		Console.WriteLine("factory: " + factoryType.FullName);
		AgentFactory factory = (AgentFactory)Activator.CreateInstance(factoryType);
		SmtpServer server = new SmtpServer(Environment.MachineName);

		byte[] before = File.ReadAllBytes(args[2]);
		MailItem item = new MailItem(before, new RoutingAddress(args[3]),
			args[4].Split(',').Select(r => new RoutingAddress(r.Trim())), DeliveryMethod.Smtp);
		SmtpSession session = new SmtpSession
		{
			HelloDomain = "client.example",
			RemoteEndPoint = new IPEndPoint(IPAddress.Loopback, 40025),
			LocalEndPoint = new IPEndPoint(IPAddress.Loopback, 25),
			AuthenticationSource = AuthenticationSource.None,
		};
		string[] recipientsBefore = item.Recipients.Select(r => r.Address.ToString()).ToArray();

		string outcome;
		if (factory is RoutingAgentFactory)
		{
			RoutingAgent agent = ((RoutingAgentFactory)factory).CreateAgent(server);
			Console.WriteLine("agent: " + agent.GetType().FullName);
			QueuedMessageEventSource source;
			switch (args[1])
			{
				case "SubmittedMessage": source = agent.RaiseSubmittedMessage(item); break;
				case "RoutedMessage": source = agent.RaiseRoutedMessage(item); break;
				default: throw new ArgumentException("a routing agent takes SubmittedMessage or RoutedMessage");
			}
			outcome = source.Deleted ? "message deleted from the queue" : "message passed on";
		}
		else
		{
			SmtpReceiveAgent agent = ((SmtpReceiveAgentFactory)factory).CreateAgent(server);
			Console.WriteLine("agent: " + agent.GetType().FullName);
			ReceiveEventSource source;
			switch (args[1])
			{
				case "DataCommand": source = agent.RaiseDataCommand(session, item); break;
				case "EndOfHeaders": source = agent.RaiseEndOfHeaders(session, item); break;
				default: throw new ArgumentException("an SMTP receive agent takes DataCommand or EndOfHeaders");
			}
			outcome = source.Rejected.HasValue ? "rejected: " + source.Rejected.Value : "accepted";
		}

		Console.WriteLine("--- what the agent did");
		Console.WriteLine(outcome);
		byte[] after;
		using (MemoryStream ms = new MemoryStream())
		{
			item.GetMimeReadStream().CopyTo(ms);
			after = ms.ToArray();
		}
		List<string> old = Headers(before), now = Headers(after);
		foreach (string h in now.Where(h => !old.Contains(h)))
			Console.WriteLine("header added: " + h);
		foreach (string h in old.Where(h => !now.Contains(h)))
			Console.WriteLine("header removed: " + h);
		string[] recipientsAfter = item.Recipients.Select(r => r.Address.ToString()).ToArray();
		if (!recipientsBefore.SequenceEqual(recipientsAfter))
			Console.WriteLine("recipients: " + string.Join(", ", recipientsBefore) + " -> " + string.Join(", ", recipientsAfter));
		foreach (KeyValuePair<string, object> p in item.Properties)
			Console.WriteLine("property: " + p.Key + " = " + p.Value);
		if (!before.SequenceEqual(after))
		{
			File.WriteAllBytes(args[2] + ".out.eml", after);
			Console.WriteLine("message rewritten: " + args[2] + ".out.eml");
		}
		factory.Close();
		return 0;
	}

	/// <summary>The header lines of a message (folded lines joined), as written.</summary>
	static List<string> Headers(byte[] mime)
	{
		List<string> headers = new List<string>();
		foreach (string line in Encoding.UTF8.GetString(mime).Split('\n').Select(l => l.TrimEnd('\r')).TakeWhile(l => l.Length > 0))
		{
			if ((line[0] == ' ' || line[0] == '\t') && headers.Count > 0)
				headers[headers.Count - 1] += " " + line.Trim();
			else
				headers.Add(line);
		}
		return headers;
	}
}

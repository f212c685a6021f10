// Stands in for MEC.IpRequest, the DNS query library of the post-install wizard (064): a request of
// questions sent to one DNS server, answered with the records of the response. Queries go for real
// through the DnsClient package.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DnsClient;
using DnsClient.Protocol;

namespace MEC.IpRequest
{
	public enum DnsType { A = 1, NS = 2, CNAME = 5, SOA = 6, PTR = 12, MX = 15, TXT = 16, AAAA = 28 }

	public enum DnsClass { IN = 1 }

	public class Question
	{
		public Question(string domain, DnsType type, DnsClass dnsClass)
		{
			Domain = domain;
			Type = type;
			Class = dnsClass;
		}

		public string Domain { get; private set; }
		public DnsType Type { get; private set; }
		public DnsClass Class { get; private set; }
	}

	public class Request
	{
		internal readonly List<Question> Questions = new List<Question>();

		public void AddQuestion(Question question)
		{
			Questions.Add(question);
		}
	}

	/// <summary>An answer's data: ToString gives the address of an A record, the host of others.</summary>
	public class RecordBase
	{
		private readonly string text;

		internal RecordBase(string text) { this.text = text; }

		public override string ToString() { return text; }
	}

	public class MXRecord : RecordBase
	{
		internal MXRecord(string domainName, int preference) : base(domainName)
		{
			DomainName = domainName;
			Preference = preference;
		}

		public string DomainName { get; private set; }
		public int Preference { get; private set; }
	}

	public class Answer
	{
		public string Domain { get; internal set; }
		public DnsType Type { get; internal set; }
		public DnsClass Class { get; internal set; }
		public int Ttl { get; internal set; }
		public RecordBase Record { get; internal set; }
	}

	public class Response
	{
		public Answer[] Answers { get; internal set; }
	}

	public static class Resolver
	{
		/// <summary>Asks the server each question of the request; null when the server gives no answer.</summary>
		public static Response Lookup(Request request, IPAddress dnsServer)
		{
			var client = new LookupClient(new LookupClientOptions(dnsServer) { UseCache = false, Retries = 1 });
			var answers = new List<Answer>();
			try
			{
				foreach (Question q in request.Questions)
				{
					IDnsQueryResponse r = client.Query(q.Domain, (QueryType)q.Type, (QueryClass)q.Class);
					foreach (DnsResourceRecord rec in r.Answers)
					{
						RecordBase data;
						if (rec is MxRecord mx)
							data = new MXRecord(mx.Exchange.Value.TrimEnd('.'), mx.Preference);
						else if (rec is ARecord a)
							data = new RecordBase(a.Address.ToString());
						else
							data = new RecordBase(rec.ToString());
						answers.Add(new Answer { Domain = rec.DomainName.Value.TrimEnd('.'), Type = (DnsType)rec.RecordType, Class = (DnsClass)rec.RecordClass, Ttl = rec.InitialTimeToLive, Record = data });
					}
				}
			}
			catch (DnsResponseException)
			{
				return null;
			}
			return new Response { Answers = answers.ToArray() };
		}
	}
}

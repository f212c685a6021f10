using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Serialization;
using MEC.Configuration.Base;

namespace MEC.Configuration
{
	/// <summary>
	/// Reads the list of released builds (MEData as XML) from the updates address, through the given
	/// proxy and credentials. Without an updates address there is nothing to read.
	/// </summary>
	public class VersionChecker : IVersionChecker
	{
		public WebProxy Proxy { get; set; }
		public NetworkCredential Credentials { get; set; }
		public Uri UpdatesUri { get; set; }

		public MEData GetReleasedVersions()
		{
			if (UpdatesUri == null)
				throw new InvalidOperationException("No updates address is set.");
			using (var client = new WebClient())
			{
				if (Proxy != null)
					client.Proxy = Proxy;
				if (Credentials != null)
					client.Credentials = Credentials;
				using (var reader = new StringReader(client.DownloadString(UpdatesUri)))
					return (MEData)new XmlSerializer(typeof(MEData)).Deserialize(reader);
			}
		}

		public Release GetLatestRelease()
		{
			return GetReleasedVersions().Releases.OrderByDescending(r => r.Build).FirstOrDefault();
		}

		public bool TryGetLatestRelease(out Release release)
		{
			release = null;
			try
			{
				release = GetLatestRelease();
			}
			catch (Exception)
			{
			}
			return release != null;
		}

		public bool TryGetReleasedVersions(out MEData data)
		{
			data = null;
			try
			{
				data = GetReleasedVersions();
			}
			catch (Exception)
			{
			}
			return data != null;
		}
	}
}

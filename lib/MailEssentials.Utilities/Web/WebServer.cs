using System;
using System.Collections.Generic;

namespace MailEssentials.Utilities.Web
{
	/// <summary>A binding of a web site: protocol, host and port.</summary>
	public class Binding
	{
		public string Protocol { get; set; }
		public string Host { get; set; }
		public int Port { get; set; }

		public Uri GetUri()
		{
			return new UriBuilder(Protocol, string.IsNullOrEmpty(Host) ? "localhost" : Host, Port).Uri;
		}
	}

	/// <summary>A web site of the machine's web server.</summary>
	public class WebSite
	{
		public long Id { get; set; }
		public string Name { get; set; }
		public List<Binding> Bindings { get; } = new List<Binding>();
	}

	public interface IWebServerManager
	{
		IEnumerable<WebSite> GetWebsites();
	}

	/// <summary>Whether ASP.NET is registered with the web server and enabled, for it or for one site.</summary>
	public interface IAspNetConfiguration
	{
		bool IsRegistered(WebSite site);
		bool IsEnabled(WebSite site = null);
	}

	/// <summary>The machine's web server cannot be reached.</summary>
	public class WebServerNotFoundException : Exception
	{
		public WebServerNotFoundException(string message) : base(message) { }
	}

	/// <summary>ASP.NET 4's set-up with the web server (the installer checks it is registered and enabled).</summary>
	public interface IAspNet4Setup : IAspNetConfiguration
	{
	}

	public interface IWebServerManagerFactory
	{
		IWebServerManager GetManager();
		IAspNet4Setup GetAspNetConfiguration();
	}

	/// <summary>
	/// The machine's web server (IIS). This machine has none: it lists no web sites and ASP.NET is
	/// neither registered nor enabled with it.
	/// </summary>
	public class WebServerManagerFactory : IWebServerManagerFactory
	{
		private sealed class NoWebServer : IWebServerManager, IAspNet4Setup
		{
			public IEnumerable<WebSite> GetWebsites() { return new WebSite[0]; }
			public bool IsRegistered(WebSite site) { return false; }
			public bool IsEnabled(WebSite site = null) { return false; }
		}

		public IWebServerManager GetManager()
		{
			return new NoWebServer();
		}

		public IAspNet4Setup GetAspNetConfiguration()
		{
			return new NoWebServer();
		}
	}
}

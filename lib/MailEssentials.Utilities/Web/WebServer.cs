using System.Collections.Generic;

namespace MailEssentials.Utilities.Web
{
	/// <summary>A web site of the machine's web server.</summary>
	public class WebSite
	{
		public long Id { get; set; }
		public string Name { get; set; }
	}

	public interface IWebServerManager
	{
		IEnumerable<WebSite> GetWebsites();
	}

	public interface IWebServerManagerFactory
	{
		IWebServerManager GetManager();
	}
}

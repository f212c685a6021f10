/*
 * Plain holder of proxy address, port, credentials and type, defaulting to port 8080.
 */
namespace E2007Install
{
	public class ProxySettings
	{
		public string address = "";
		public int port = 8080;

		public bool use_credentials = false;
		public string username = "";
		public string password = "";

		public int type = 0;

		public ProxySettings()
		{

		}
	}
}

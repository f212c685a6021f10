/*
 * Carries version, build, description and company strings to the version tab.
 */
namespace Configuration
{
	public class VerInfo
	{
		public string version;
		public string build;
		public string description;
		public string companyname;
	}
}

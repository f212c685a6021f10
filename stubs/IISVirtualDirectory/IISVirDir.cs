// Stand-in for the IIS virtual directory helper (IISVirDir: web sites, virtual directories and application
// pools of the IIS metabase). There is no IIS here: it finds no web site and no virtual directory, and creating
// or deleting one reports that IIS is not available.
using System;

namespace IISVirtualDirectory
{
	public class IISVirDir
	{
		private const string NoIis = "IIS is not available on this machine";

		public IISVirDir()
		{
		}

		public IISVirDir(bool useIis7)
		{
		}

		public string ApplicationPoolName { get; set; }

		/// <summary>The number of web sites, read one by one with GetNextEnumeratedWebsite.</summary>
		public int EnumWebSites()
		{
			return 0;
		}

		public void GetNextEnumeratedWebsite(int index, out int siteId, out string siteName)
		{
			throw new ArgumentOutOfRangeException("index", NoIis);
		}

		public string GetWebsiteName(int siteId)
		{
			return null;
		}

		public bool getSiteIdURL(int siteId, out string url)
		{
			url = null;
			return false;
		}

		public bool VirtualDirExists(int siteId, string name)
		{
			return false;
		}

		public void CreateVirtualDirectory(int siteId, string name, string path, out string error)
		{
			error = NoIis;
		}

		public void DeleteVirtualDirectory(int siteId, string name, out string error)
		{
			error = NoIis;
		}

		public void DeleteApplicationPool(string name)
		{
			throw new InvalidOperationException(NoIis);
		}
	}
}

// Stands in for IISVirtualDirectory.IISVirDir, the product's helper over the IIS metabase (IIS is not
// on this machine). Really does: answers for a web server without sites, so no virtual directory
// exists. Only the members its callers here use.
namespace IISVirtualDirectory
{
	public class IISVirDir
	{
		public IISVirDir()
		{
		}

		public IISVirDir(bool log)
		{
		}

		public bool VirtualDirExists(int siteId, string name)
		{
			return false;
		}
	}
}

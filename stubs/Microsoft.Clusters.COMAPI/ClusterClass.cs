// Stands in for ClusterClass of the failover cluster automation server (MSClus COM interop), which is
// not available here. What it really does: opens a cluster by name ("" = the cluster this node belongs
// to) and reports its properties. This stand-in opens the node's own cluster as a cluster node records
// it, its name in the registry value HKLM\Cluster\ClusterName; a machine without it is in no cluster,
// and Open throws the COMException the real server gives (the cluster service is not there).
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Microsoft.Clusters.COMAPI
{
	public class ClusterClass
	{
		// HRESULT_FROM_WIN32(ERROR_SERVICE_DOES_NOT_EXIST)
		private const int ServiceDoesNotExist = unchecked((int)0x80070424);

		public string Name { get; private set; }

		public void Open(string clusterName)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Cluster"))
			{
				string name = key == null ? null : key.GetValue("ClusterName") as string;
				if (string.IsNullOrEmpty(name) || (!string.IsNullOrEmpty(clusterName) && !string.Equals(name, clusterName, System.StringComparison.OrdinalIgnoreCase)))
					throw new COMException("The cluster service is not installed on this machine.", ServiceDoesNotExist);
				Name = name;
			}
		}
	}
}

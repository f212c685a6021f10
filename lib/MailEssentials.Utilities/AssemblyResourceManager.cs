using System.IO;
using System.Reflection;

namespace MailEssentials.Utilities
{
	/// <summary>Reads a file that an assembly embeds, named by its path in the project ("Data/x.xml").</summary>
	public static class AssemblyResourceManager
	{
		/// <summary>The resource's stream, or null when the assembly holds no such resource.</summary>
		public static Stream Load(Assembly assembly, string path)
		{
			string suffix = "." + path.Replace('/', '.').Replace('\\', '.');
			foreach (string name in assembly.GetManifestResourceNames())
			{
				if (name == path || name.EndsWith(suffix, System.StringComparison.OrdinalIgnoreCase))
					return assembly.GetManifestResourceStream(name);
			}
			return null;
		}
	}
}

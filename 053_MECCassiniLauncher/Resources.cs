using System.Resources;

namespace MEC.Cassini.Launcher
{
	/// <summary>Strongly typed access to the launcher's strings in Resources.resx.</summary>
	internal class Resources
	{
		private static ResourceManager resourceMan;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
					resourceMan = new ResourceManager("MEC.Cassini.Launcher.Resources", typeof(Resources).Assembly);
				return resourceMan;
			}
		}

		internal static string ActionLoadConfig { get { return ResourceManager.GetString("ActionLoadConfig"); } }
		internal static string ActionReady { get { return ResourceManager.GetString("ActionReady"); } }
		internal static string ActionRequest { get { return ResourceManager.GetString("ActionRequest"); } }
		internal static string ErrorSettings { get { return ResourceManager.GetString("ErrorSettings"); } }
		internal static string ErrorSrv { get { return ResourceManager.GetString("ErrorSrv"); } }
		internal static string ErrorTitle { get { return ResourceManager.GetString("ErrorTitle"); } }
		internal static string ProductName { get { return ResourceManager.GetString("ProductName"); } }
		internal static string WarnRequest { get { return ResourceManager.GetString("WarnRequest"); } }
		internal static string WarningTitle { get { return ResourceManager.GetString("WarningTitle"); } }
	}
}

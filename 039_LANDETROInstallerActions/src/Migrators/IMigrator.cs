using Microsoft.Deployment.WindowsInstaller;

namespace LANDETRO.Installer.Actions.Migrators
{
	/// <summary>One step of the product migration chain, run by its deferred custom action.</summary>
	public interface IMigrator
	{
		void DoMigration(Session session);
	}
}

using MEC.Configuration;

namespace LANDETRO.Installer.Actions.Core
{
	/// <summary>
	/// The product's certificate for the install and uninstall custom actions: hands on to the
	/// configuration back end, which keeps it in the machine's personal store.
	/// </summary>
	public static class X509CertificateManager
	{
		public static void CreateCertificate(SetupLogger logger)
		{
			logger.Info("Creating the product certificate ...");
			new RemotingHelper().CreateCertificate();
		}

		public static void RemoveCertificate(SetupLogger logger)
		{
			logger.Info("Removing the product certificate ...");
			new RemotingHelper().RemoveCertificate();
		}
	}
}

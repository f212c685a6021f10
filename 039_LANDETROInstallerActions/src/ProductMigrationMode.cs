namespace LANDETRO.Installer.Actions
{
	/// <summary>
	/// Which older products a migration takes settings from; SetupProductMigrationChain hands it as a
	/// number ("mode") to the deferred migrators.
	/// </summary>
	public enum ProductMigrationMode
	{
		MailEssentialsOnly,
		MailSecurityOnly,
		MailEssentialsWithMailSecurity
	}
}

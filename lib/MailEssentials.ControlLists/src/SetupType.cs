namespace MailEssentials.ControlLists
{
	/// <summary>
	/// Which part of the product opens the control lists (the web pages, the client service, the
	/// installer, the REST service). All of them reach the same database in the Data folder they
	/// pass to Init.
	/// </summary>
	public enum SetupType
	{
		Server,
		MASTER,
		Local,
		LOCAL_FILE_SYSTEM,
		WebApp,
		ConfigurationUI,
		MailEssentials,
		AntiSpam,
		GatewayAntispam,
		Blacklist
	}
}

namespace LANDETRO.Installer.Actions
{
	/// <summary>The Win32 WELL_KNOWN_SID_TYPE values that Userlookup hands to CreateWellKnownSid.</summary>
	public enum WellKnownSidType
	{
		WinBuiltinAdministratorsSid = 26,
		WinAccountAdministratorSid = 38,
		WinAccountDomainAdminsSid = 41
	}
}

namespace MEC.Exceptions
{
	/// <summary>
	/// CassiniErrors is an Enumeration containing all the error values available
	/// to the CassiniException class.
	/// </summary>
	public enum CassiniErrors
	{
		Unknown             = 7101,
        SettingsLoadFailed  = 7102,
        InitFailed          = 7103,
        INITIALIZE_ERROR    = 7104,
        START_ERROR         = 7105,
	}
}

namespace MEC.Exceptions
{
	/// <summary>
	/// RemotingErrors is an Enumeration containing all the error values available
	/// to the RemotingPluginException class.
	/// </summary>
	public enum RemotingErrors
	{
		Unknown                = 4101,
        InitRetriesFailed      = 4102,
        SettingsLoadFailed     = 4103,
        AssemblyNotFound       = 4104,
        TypeNotFound           = 4105,
        TypeNotSupported       = 4106,
        InitFailed             = 4107,
        PublishFailed          = 4108,
        MODULE_QUARANTINESTORESERVER = 4109,
	}
}

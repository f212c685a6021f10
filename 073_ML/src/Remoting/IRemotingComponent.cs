namespace ML.Remoting
{
	/// <summary>
	/// A component that the remoting host (Host) creates from RSettings.xml, publishes at its URI
	/// and then initializes with the host's configuration directory.
	/// </summary>
	public interface IRemotingComponent
	{
		/// <summary>Called after the component is published; false is logged as InitFailed.</summary>
		bool Init(string configDir);

		/// <summary>Called when the host stops.</summary>
		void UnInit();
	}
}

namespace LANDETRO.Installer.Actions.Core
{
	/// <summary>What a call home reports (sent as the number "checktype").</summary>
	public enum CallHomeType
	{
		ProductRequirements
	}

	/// <summary>How a call home is sent; nothing sets it yet.</summary>
	public enum CallHomeMode
	{
	}
}

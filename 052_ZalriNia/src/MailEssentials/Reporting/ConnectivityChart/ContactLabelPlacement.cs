namespace MailEssentials.Reporting.ConnectivityChart
{
	/// <summary>
	/// Denotes where the label will be placed relative to a contact.
	/// </summary>
	public enum ContactLabelPlacement
	{
		Left,
		Top,
		Right,
		Bottom,
		Center
	}
}

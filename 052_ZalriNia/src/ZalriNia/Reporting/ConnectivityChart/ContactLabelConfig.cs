namespace ZalriNia.Reporting.ConnectivityChart
{
	/// <summary>
	/// Used to configure the look of contact labels on a <see cref="ConnectivityGraph"/>.
	/// </summary>
	/// <remarks>Contact labels are the text blocks used to display contact details (e.g. mail address, display name, etc) for contacts on a given connectivity graph.</remarks>
	public class ContactLabelConfig : BaseLabelConfig
	{
		double markerDistance;

		/// <summary>
		/// The distance between contact markers and their respective label(s).
		/// </summary>
		public double MarkerDistance
		{
			get { return markerDistance; }
			set { SetValue(() => markerDistance, value, () => MarkerDistance); }
		}
	}
}

namespace ZalriNia.Reporting.ConnectivityChart
{
	/// <summary>
	/// Used to configure the look of domain labels on a <see cref="ConnectivityGraph"/>.
	/// </summary>
	/// <remarks>Domain labels belog to domain clusters (<see cref="DomainCluster"/>), and are the text blocks in the center of each cluster (your "stripe").</remarks>
	public class DomainLabelConfig : BaseLabelConfig
	{
	}
}

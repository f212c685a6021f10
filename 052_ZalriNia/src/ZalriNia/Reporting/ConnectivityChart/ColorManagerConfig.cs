using System.Collections.Generic;
using System.Windows.Media;

namespace ZalriNia.Reporting.ConnectivityChart
{
	/// <summary>
	/// Contains configuration for <see cref="ColorManager"/> instances.
	/// </summary>
	public class ColorManagerConfig : BaseConfig
	{
		private Color sourceColor;

		private IList<Color> clusterColors;

		/// <summary>
		/// Gets or sets the color that should be applied to the <see cref="ZalriNia.Reporting.ConnectivityChart.ContactNode"/> that is part of the <see cref="ZalriNia.Reporting.ConnectivityChart.ConnectivityGraph.SourceContact"/>.
		/// </summary>
		public Color SourceColor
		{
			get
			{
				return sourceColor;
			}
			set
			{
				this.SetValue(() => sourceColor, value, () => SourceColor);
			}
		}

		/// <summary>
		/// Gets or sets a list of colors that are considered to be cluster colors. Clusters are by default sorted in descending order of
		/// contact count. Clusters are then individually assigned cluster colors in a round-robin fashion according to the order of
		/// this <see cref="ColorManagerConfig"/> instance.
		/// </summary>
		public IList<Color> ClusterColors
		{
			get
			{
				return clusterColors;
			}
			set
			{
				this.SetValue(() => clusterColors, value, () => ClusterColors);
			}
		}
	}
}

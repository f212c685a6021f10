using System.Windows.Media;
using System.Xml.Serialization;
using ZalriNia.Reporting.ConnectivityChart;

namespace MailEssentials.Reporting.ConnectivityChart
{
	/// <summary>
	/// Common configuration items for all chart elements
	/// </summary>
	public abstract class ConfigCommon : BaseConfig
	{
		private bool shadowAssumesClusterColor;
		private Color shadowColor;
		private double shadowOpacity;
		private int zIndex;
		/// <summary>
		/// Gets or sets a value indicating whether shadow color is based on color of item
		/// </summary>
		public bool ShadowAssumesClusterColor
		{
			get
			{
				return shadowAssumesClusterColor;
			}
			set
			{
				this.SetValue(() => shadowAssumesClusterColor, value, () => ShadowAssumesClusterColor);
			}
		}

		/// <summary>
		/// Gets or sets shadow color
		/// </summary>
		public Color ShadowColor
		{
			get
			{
				return shadowColor;
			}
			set
			{
				this.SetValue(() => shadowColor, value, () => ShadowColor);
			}
		}

		/// <summary>
		/// Gets or sets shadow opacity
		/// </summary>
		public double ShadowOpacity
		{
			get
			{
				return shadowOpacity;
			}
			set
			{
				this.SetValue(() => shadowOpacity, value, () => ShadowOpacity);
			}
		}

		/// <summary>
		/// Gets or sets zIndex for element
		/// </summary>
		public int ZIndex
		{
			get
			{
				return zIndex;
			}
			set
			{
				this.SetValue(() => zIndex, value, () => ZIndex);
			}
		}
	}
}

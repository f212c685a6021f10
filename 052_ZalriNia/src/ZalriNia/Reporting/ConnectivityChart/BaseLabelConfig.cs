using System.Windows;
using System.Windows.Media;

namespace ZalriNia.Reporting.ConnectivityChart
{
	/// <summary>
	/// Used to configure the base look-and-feel of all labels.
	/// </summary>
	public abstract class BaseLabelConfig : BaseConfig
	{
		int maxCharacters;
		FontFamily fontFamily;
		double fontSize;
		FontWeight fontWeight;
		double horizontalPadding;
		double verticalPadding;
		double borderThickness;
		double cornerRadius;
		bool foregroundAssumesClusterColor;
		Color foregroundColor;
		bool backgroundAssumesClusterColor;
		Color backgroundColor;
		bool borderAssumesClusterColor;
		Color borderColor;
		bool shadowAssumesClusterColor;
		Color shadowColor;
		double shadowOpacity;
		int zIndex;

		/// <summary>
		/// The maximum number of characters allowed to show in the label.
		/// </summary>
		public int MaxCharacters
		{
			get { return maxCharacters; }
			set { SetValue(() => maxCharacters, value, () => MaxCharacters); }
		}

		/// <summary>
		/// The font family used when rendering a ypical label.
		/// </summary>
		public FontFamily FontFamily
		{
			get { return fontFamily; }
			set { SetValue(() => fontFamily, value, () => FontFamily); }
		}

		/// <summary>
		/// The size of text to render <see cref="FontFamily"/> with on node labels.
		/// </summary>
		public double FontSize
		{
			get { return fontSize; }
			set { SetValue(() => fontSize, value, () => FontSize); }
		}

		/// <summary>
		/// The font weight to use when rendering labels.
		/// </summary>
		public FontWeight FontWeight
		{
			get { return fontWeight; }
			set { SetValue(() => fontWeight, value, () => FontWeight); }
		}

		/// <summary>
		/// How much horizontal padding to put between the border and rendered label text.
		/// </summary>
		public double HorizontalPadding
		{
			get { return horizontalPadding; }
			set { SetValue(() => horizontalPadding, value, () => HorizontalPadding); }
		}

		/// <summary>
		/// How much vertical padding to put between the border and rendered label text.
		/// </summary>
		public double VerticalPadding
		{
			get { return verticalPadding; }
			set { SetValue(() => verticalPadding, value, () => VerticalPadding); }
		}

		/// <summary>
		/// The <see cref="Thickness"/> represetnation of <see cref="HorizontalPadding"/> and <see cref="VerticalPadding"/>.
		/// </summary>
		public Thickness Padding
		{
			get { return new Thickness(HorizontalPadding, VerticalPadding, HorizontalPadding, VerticalPadding); }
		}

		/// <summary>
		/// The uniform border thickness to draw around labels.
		/// </summary>
		public double BorderThickness
		{
			get { return borderThickness; }
			set { SetValue(() => borderThickness, value, () => BorderThickness); }
		}

		/// <summary>
		/// The corner radius to use when drawing the label border.
		/// </summary>
		public double CornerRadius
		{
			get { return cornerRadius; }
			set { SetValue(() => cornerRadius, value, () => CornerRadius); }
		}

		/// <summary>
		/// Specifies whether the color of a label's text should conform to the label's associated cluster color, as opposed to your <see cref="ForegroundColor"/> preference.
		/// </summary>
		public bool ForegroundAssumesClusterColor
		{
			get { return foregroundAssumesClusterColor; }
			set { SetValue(() => foregroundAssumesClusterColor, value, () => ForegroundAssumesClusterColor); }
		}

		/// <summary>
		/// The color to use when rendering the text of a label, if you don't want it to conform to its label cluster color automatically.
		/// </summary>
		public Color ForegroundColor
		{
			get { return foregroundColor; }
			set { SetValue(() => foregroundColor, value, () => ForegroundColor); }
		}

		/// <summary>
		/// Specifies whether the background of a label should conform to the label's associated cluster color, as opposed to your <see cref="BackgroundColor"/> preference.
		/// </summary>
		public bool BackgroundAssumesClusterColor
		{
			get { return backgroundAssumesClusterColor; }
			set { SetValue(() => backgroundAssumesClusterColor, value, () => BackgroundAssumesClusterColor); }
		}

		/// <summary>
		/// The color to use when rendering the label background, if you don't want it to conform to its label cluster color automatically.
		/// </summary>
		public Color BackgroundColor
		{
			get { return backgroundColor; }
			set { SetValue(() => backgroundColor, value, () => BackgroundColor); }
		}
		
		/// <summary>
		/// Specifies whether the border drawn around a label should conform to the label's associated cluster color, as opposed to your <see cref="BorderColor"/> preference.
		/// </summary>
		public bool BorderAssumesClusterColor
		{
			get { return borderAssumesClusterColor; }
			set { SetValue(() => borderAssumesClusterColor, value, () => BorderAssumesClusterColor); }
		}

		/// <summary>
		/// The color to use when rendering the label border, if you don't want it to conform to its label cluster color automatically.
		/// </summary>
		public Color BorderColor
		{
			get { return borderColor; }
			set { SetValue(() => borderColor, value, () => BorderColor); }
		}

		/// <summary>
		/// Specifies whether the drop shadow drawn around a label should conform to the label's associated cluster color, as opposed to your <see cref="ShadowColor"/> preference.
		/// </summary>
		public bool ShadowAssumesClusterColor
		{
			get { return shadowAssumesClusterColor; }
			set { SetValue(() => shadowAssumesClusterColor, value, () => ShadowAssumesClusterColor); }
		}

		/// <summary>
		/// The color to use when rendering the label drop shadow, if you don't want it to conform to its label cluster color automatically.
		/// </summary>
		public Color ShadowColor
		{
			get { return shadowColor; }
			set { SetValue(() => shadowColor, value, () => ShadowColor); }
		}

		/// <summary>
		/// Specifies the opacity to use when rendering the drop shadow behind a label.
		/// </summary>
		public double ShadowOpacity
		{
			get { return shadowOpacity; }
			set { SetValue(() => shadowOpacity, value, () => ShadowOpacity); }
		}

		/// <summary>
		/// The z-index to use when rendering the visual label on the parent <see cref="ConnectivityGraph"/> canvas.  Is an alternative to controlling visual stack order in the visual tree for
		/// controls that rely on viz-layer ordering (e.g. <see cref="ContactMarker"/>, <see cref="ContactLabel"/>, etc).
		/// </summary>
		public int ZIndex
		{
			get { return zIndex; }
			set { SetValue(() => zIndex, value, () => ZIndex); }
		}
	}
}

using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace ZalriNia.Reporting.ConnectivityChart
{
	/// <summary>
	/// Represents a UI element that will be used to represent a label on a <see cref="ConnectivityGraph"/> chart.
	/// </summary>
	public abstract class BaseLabel : UserControl
	{
		/// <summary>
		/// The configuration instance to use when rendering the visual representation of this contact.
		/// </summary>
		public BaseLabelConfig Config { get; protected set; }

		/// <summary>
		/// The graph to which this label will belong.
		/// </summary>
		public abstract ConnectivityGraph Graph { get; }

		/// <summary>
		/// Specifies the color to use when rendering text, background, border, etc for this label.
		/// </summary>
		public abstract Color ClusterColor { get; }

		/// <summary>
		/// The left-most position of the label on the parent <see cref="ConnectivityGraph"/>.
		/// </summary>
		public double Left { get; set; }
		/// <summary>
		/// The top-most position of the label on the parent <see cref="ConnectivityGraph"/>.
		/// </summary>
		public double Top { get; set; }
		/// <summary>
		/// The right-most position of the label on the parent <see cref="ConnectivityGraph"/>.
		/// </summary>
		public double Right { get { return Left + DesiredSize.Width; } set {  Left = value - DesiredSize.Width; } }
		/// <summary>
		/// The bottom-most position of the label on the parent <see cref="ConnectivityGraph"/>.
		/// </summary>
		public double Bottom { get { return Top + DesiredSize.Height; } set { Top = value - DesiredSize.Height; } }
		/// <summary>
		/// The center position of the label on the parent <see cref="ConnectivityGraph"/>.
		/// </summary>
		public Point Center { get { return new Point((Left + Right) / 2, (Top + Bottom) / 2); } }


		/// <summary>
		/// Specifies the text, fore, background, border, and shadow colors to use to render this label - either based on its assigned cluster color, or your chosen override.
		/// </summary>
		public Color ForegroundColor { get { return Config.ForegroundAssumesClusterColor ? ClusterColor : Config.ForegroundColor; } }
		/// <summary>
		/// Specifies the text, fore, background, border, and shadow colors to use to render this label - either based on its assigned cluster color, or your chosen override.
		/// </summary>
		public Color BackgroundColor { get { return Config.BackgroundAssumesClusterColor ? ClusterColor : Config.BackgroundColor; } }
		/// <summary>
		/// Specifies the text, fore, background, border, and shadow colors to use to render this label - either based on its assigned cluster color, or your chosen override.
		/// </summary>
		public Color BorderColor { get { return Config.BorderAssumesClusterColor ? ClusterColor : Config.BorderColor; } }
		/// <summary>
		/// Specifies the text, fore, background, border, and shadow colors to use to render this label - either based on its assigned cluster color, or your chosen override.
		/// </summary>
		public Color ShadowColor { get { return Config.ShadowAssumesClusterColor ? ClusterColor : Config.ShadowColor; } }
		/// <summary>
		/// Specifies the direction to use when adding a drop shadow to this label.  The label will copy this value from the contact whose representation precedes the label itself in the chart.
		/// </summary>
		public virtual double ShadowDirection { get { return 315; } }

		/// <summary>
		/// Initializes a new <see cref="BaseLabel"/> instance for the given <paramref name="config"/> instance.
		/// </summary>
		public BaseLabel(BaseLabelConfig config)
		{
			Config = config;
		}

		/// <summary>
		/// Called by an overridable to determine and apply the visual representation of this label.
		/// </summary>
		public virtual void Populate()
		{
			Content = ComposeLabel();
			Measure(Graph.CanvasSize);

			// Now that we know a size, calculate the position
			CalculatePosition();

			Canvas.SetLeft(this, Left);
			Canvas.SetTop(this, Top);
			Canvas.SetZIndex(this, Config.ZIndex);
		}

		/// <summary>
		/// Composes the label from its config and associated contact.
		/// </summary>
		public virtual UIElement ComposeLabel()
		{
			// Compose the label
			Grid g = new Grid();

			// Compose the background
			Border bgBorder = new Border()
			{
				BorderThickness = new Thickness(Config.BorderThickness),
				BorderBrush = new SolidColorBrush(BorderColor),
				CornerRadius = new CornerRadius(Config.CornerRadius),
				Background = new SolidColorBrush(BackgroundColor),
				Effect = new DropShadowEffect()
				{
					Color = ShadowColor,
					Opacity = Config.ShadowOpacity,
					Direction = ShadowDirection,
					RenderingBias = RenderingBias.Quality,
				}
			};
			g.Children.Add(bgBorder);

			// Now compose the foreground content
			Border fgBorder = new Border()
			{
				BorderThickness = new Thickness(Config.BorderThickness),
				BorderBrush = new SolidColorBrush(BorderColor),
				Padding = new Thickness(Config.HorizontalPadding, Config.VerticalPadding, Config.HorizontalPadding, Config.VerticalPadding),
				CornerRadius = new CornerRadius(Config.CornerRadius),
				Background = new SolidColorBrush(BackgroundColor)
			};
			g.Children.Add(fgBorder);

			TextBlock text = new TextBlock()
			{
				Text = GetDisplayText(),
				FontSize = Config.FontSize,
				FontWeight = Config.FontWeight,
				FontFamily = Config.FontFamily,
				Foreground = new SolidColorBrush(ForegroundColor),
				HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
				VerticalAlignment = System.Windows.VerticalAlignment.Center
			};
			fgBorder.Child = text;

			return g;
		}

		/// <summary>
		/// Gets the text to display for this node.
		/// </summary>
		public abstract string GetDisplayText();

		/// <summary>
		/// Calculates the position where this label should be displayed on the parent <see cref="ConnectivityGraph"/>.
		/// </summary>
		public abstract void CalculatePosition();

		/// <summary>
		/// Truncates the given <paramref name="text"/> to the provided <paramref name="length"/> - appending an ellipsis character ('&#x2026;') to the end of the result.
		/// </summary>
		public string TruncateEnd(string text, int length)
		{
			if (text.Length > length)
				return text.Substring(0, length - 1) + '\x2026';
			return text;
		}

		/// <summary>
		/// Truncates the given <paramref name="text"/> to the provided <paramref name="length"/> - appending an ellipsis character ('&#x2026;') to the middle of the result.
		/// </summary>
		public string TruncateMiddle(string text, int length)
		{
			if (text.Length <= length)
				return text;

			int halfLength = length / 2;
			int remainderLength = length - halfLength - 1;

			return text.Substring(0, halfLength) + '\x2026' + text.Substring(text.Length - remainderLength, remainderLength);
		}
	}
}

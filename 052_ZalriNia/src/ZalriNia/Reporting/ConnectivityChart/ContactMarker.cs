using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using MailEssentials.Reporting.ConnectivityChart;

namespace ZalriNia.Reporting.ConnectivityChart
{
	/// <summary>
	/// Represents a UI element that will be used to represent a <see cref="ContactNode"/> on a <see cref="ConnectivityGraph"/> chart.
	/// </summary>
	public class ContactMarker : UserControl
	{
		/// <summary>
		/// The configuration instance to use when rendering the this marker.
		/// </summary>
		public ContactMarkerConfig Config { get; protected set; }

		/// <summary>
		/// The entity contact for which this marker will be drawn.
		/// </summary>
		public ContactNode Contact { get; protected set; }

		/// <summary>
		/// The parent <see cref="ConnectivityGraph"/> which holds this contact marker.
		/// </summary>
		public ConnectivityGraph Graph { get { return Contact.Graph; } }

		/// <summary>
		/// The center point of this marker on the parent <see cref="ConnectivityGraph"/>.
		/// </summary>
		public Point Center { get; set; }
		/// <summary>
		/// The diameter of this marker on the parent <see cref="ConnectivityGraph"/>.
		/// </summary>
		public double Diameter { get { return Config.MinDiameter + (Contact.NormalizedWeight * Config.DiameterRange); } }

		/// <summary>
		/// The left-most position of this marker on the parent <see cref="ConnectivityGraph"/>.
		/// </summary>
		public double Left { get { return Center.X - (Diameter / 2); } }
		/// <summary>
		/// The top-most position of this marker on the parent <see cref="ConnectivityGraph"/>.
		/// </summary>
		public double Top { get { return Center.Y - (Diameter / 2); } }
		/// <summary>
		/// The right-most position of this marker on the parent <see cref="ConnectivityGraph"/>.
		/// </summary>
		public double Right { get { return Center.X + (Diameter / 2); } }
		/// <summary>
		/// The bottom-most position of this marker on the parent <see cref="ConnectivityGraph"/>.
		/// </summary>
		public double Bottom { get { return Center.Y + (Diameter / 2); } }

		/// <summary>
		/// Returns either <see cref="ContactMarkerConfig.FillColor"/> or output of <see cref="ContactNode.ClusterColor"/>, depending on user configuration.
		/// </summary>
		public Color FillColor { get { return Config.FillAssumesClusterColor ? Contact.ClusterColor : Config.FillColor; } }
		/// <summary>
		/// Returns either <see cref="ContactMarkerConfig.ShadowColor"/> or output of <see cref="ContactNode.ClusterColor"/>, depending on user configuration.
		/// </summary>
		public Color ShadowColor { get { return Config.ShadowAssumesClusterColor ? Contact.ClusterColor : Config.ShadowColor; } }

		/// <summary>
		/// Initializes a new <see cref="ContactMarker"/> instance for the given <paramref name="contact"/> and <paramref name="config"/> instances.
		/// </summary>
		public ContactMarker(ContactMarkerConfig config, ContactNode contact)
		{
			Config = config;
			Contact = contact;
		}

		/// <summary>
		/// Called by an overridable to determine and apply the visual representationof this contact marker.
		/// </summary>
		public void Populate()
		{
			Ellipse marker = new Ellipse()
			{
				Fill = new SolidColorBrush(FillColor),
				Opacity = Config.FillOpacity,
				Width = Diameter,
				Height = Diameter,
				Effect = new DropShadowEffect()
				{
					Color = ShadowColor,
					Opacity = Config.ShadowOpacity,
					Direction = Contact.ShadowDirection,
					RenderingBias = RenderingBias.Quality,
				}
			};

			Content = marker;

			Measure(Graph.CanvasSize);

			// Position on the canvas
			Canvas.SetLeft(this, Left);
			Canvas.SetTop(this, Top);
			Canvas.SetZIndex(this, Config.ZIndex);
		}
	}
}

using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using MailEssentials.Reporting.ConnectivityChart;

namespace ZalriNia.Reporting.ConnectivityChart
{
	/// <summary>
	/// Represents a UI element that will be used to represent a link between a <see cref="ContactNode"/> and one of the contacts it as links to on a <see cref="ConnectivityGraph"/> chart.
	/// </summary>
	public class ContactSpoke : UserControl
	{
		/// <summary>
		/// The configuration instance to use when rendering this spoke.
		/// </summary>
		public ContactSpokeConfig Config { get; protected set; }

		/// <summary>
		/// The entity link from the current <see cref="ContactNode"/> for which this spoke will be drawn.
		/// </summary>
		public ContactNode Contact { get; protected set; }

		/// <summary>
		/// The parent <see cref="ConnectivityGraph"/> which holds this spoke.
		/// </summary>
		public ConnectivityGraph Graph { get { return Contact.Graph; } }

		/// <summary>
		/// The thickness to use when rendering this spoke.
		/// </summary>
		public double Thickness { get { return Config.MinThickness + (Contact.NormalizedWeight * Config.ThicknessRange); } }

		/// <summary>
		/// Returns either <see cref="ContactSpokeConfig.StrokeColor"/> or output of <see cref="ContactNode.ClusterColor"/>, depending on user configuration.
		/// </summary>
		public Color StrokeColor { get { return Config.StrokeAssumesClusterColor ? Contact.ClusterColor : Config.StrokeColor; } }

		/// <summary>
		/// Initializes a new <see cref="ContactSpoke"/> instance for the given <paramref name="contact"/> and <paramref name="config"/> instances.
		/// </summary>
		public ContactSpoke(ContactSpokeConfig config, ContactNode contact)
		{
			Config = config;
			Contact = contact;
		}

		/// <summary>
		/// Called by an overridable to determine and apply the visual representationof this contact spoke.
		/// </summary>
		public void Populate()
		{
			Point sourcePoint = Graph.SourceContact.Marker.Center;
			Point destinationPoint = Contact.Marker.Center;

			// Calculate the magnets
			Size canvasSize = Graph.CanvasSize;
			double startingX = Config.StartingMagnetXEvaluator(sourcePoint, destinationPoint, canvasSize);
			double startingY = Config.StartingMagnetYEvaluator(sourcePoint, destinationPoint, canvasSize);
			double endingX = Config.EndingMagnetXEvaluator(sourcePoint, destinationPoint, canvasSize);
			double endingY = Config.EndingMagnetYEvaluator(sourcePoint, destinationPoint, canvasSize);

			Point control1 = new Point(startingX, startingY); // Clicks to starting magnet first
			Point control2 = new Point(endingX, endingY); // Then to ending magnet

			// Path
			Path spokePath = new Path()
			{
				Stroke = new SolidColorBrush(StrokeColor),
				StrokeThickness = Thickness,
				Opacity = Config.StrokeOpacity,
				Data = new PathGeometry()
				{
					Figures = new PathFigureCollection()
					{
						new PathFigure()
						{
							StartPoint = sourcePoint,
							Segments = new PathSegmentCollection()
							{
								new BezierSegment()
								{
									Point1 = control1,
									Point2 = control2,
									Point3 = destinationPoint,
								}
							}
						}
					}
				}
			};

			// Add
			Content = spokePath;

			// Z-Order
			Canvas.SetZIndex(this, Config.ZIndex);
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ZalriNia.Reporting.ConnectivityChart
{
	/// <summary>
	/// Used to configure the look of contact "spokes" on a <see cref="ConnectivityGraph"/>.
	/// </summary>
	/// <remarks>Contact spokes are the visual representation of a link (<see cref="ContactNode.Links"/>) between a <see cref="ContactNode"/> and one of it's linked nodes.</remarks>
	public class ContactSpokeConfig : BaseConfig
	{
		/// <summary>
		/// Represents a function used to calculate the horizontal position of where a spoke should attach itself to a node (its "magnet" position).
		/// </summary>
		public delegate double MagnetEvaluatorFunc(Point startPoint, Point endPoint, Size canvasSize);
		static Dictionary<string, MagnetEvaluatorFunc> magnetXEvaluators = new Dictionary<string, MagnetEvaluatorFunc>() {
			{ "Start", (startPoint, endPoint, canvasSize) => startPoint.X },
			{ "End", (startPoint, endPoint, canvasSize) => endPoint.X },
			{ "Left/Right (nearest)", (startPoint, endPoint, canvasSize) =>  endPoint.X <= startPoint.X ? 0 : canvasSize.Width },
			{ "Left/Right (furthest)", (startPoint, endPoint, canvasSize) => endPoint.X > startPoint.X ? 0 : canvasSize.Width },
			{ "Start/End (half-way)", (startPoint, endPoint, canvasSize) =>  (endPoint.X + startPoint.X) / 2 },
			{ "Start/End (mid-switch)", (startPoint, endPoint, canvasSize) =>  Math.Abs(endPoint.Y - startPoint.Y) < (canvasSize.Height / 4) ? endPoint.X : startPoint.X },
		};
		static Dictionary<string, MagnetEvaluatorFunc> magnetYEvaluators = new Dictionary<string, MagnetEvaluatorFunc>() {
			{ "Start", (startPoint, endPoint, canvasSize) => startPoint.Y },
			{ "End", (startPoint, endPoint, canvasSize) => endPoint.Y },
			{ "Top/Bottom (nearest)", (startPoint, endPoint, canvasSize) => endPoint.Y <= startPoint.Y ? 0 : canvasSize.Height },
			{ "Top/Bottom (furthest)", (startPoint, endPoint, canvasSize) => endPoint.Y > startPoint.Y ? 0 : canvasSize.Height },
			{ "Start/End (half-way)", (startPoint, endPoint, canvasSize) =>  (endPoint.Y + startPoint.Y) / 2 },
			{ "Start/End (mid-switch)", (startPoint, endPoint, canvasSize) =>  Math.Abs(endPoint.Y - startPoint.Y) < (canvasSize.Height / 4) ? startPoint.Y : endPoint.Y },		
		};

		/// <summary>
		/// The list of available horizontal magnet evaluators to choose from.
		/// </summary>
		public static Dictionary<string, MagnetEvaluatorFunc> MagnetXEvaluators { get { return magnetXEvaluators; } }
		/// <summary>
		/// The list of available vertical magnet evaluators to choose from.
		/// </summary>
		public static Dictionary<string, MagnetEvaluatorFunc> MagnetYEvaluators { get { return magnetYEvaluators; } }

		double minThickness; 
		double maxThickness; 
		bool strokeAssumesClusterColor;
		Color strokeColor;
		double strokeOpacity;
		MagnetEvaluatorFunc startingMagnetXEvaluator;
		MagnetEvaluatorFunc startingMagnetYEvaluator;
		MagnetEvaluatorFunc endingMagnetXEvaluator;
		MagnetEvaluatorFunc endingMagnetYEvaluator;
		int zIndex;

		/// <summary>
		/// The minimum stroke thickness allowed to use when drawing a spoke.
		/// </summary>
		public double MinThickness
		{
			get { return minThickness; }
			set { SetValue(() => minThickness, value, () => MinThickness); }
		}

		/// <summary>
		/// The maximum stroke thickness allowed to use when drawing a spoke.
		/// </summary>
		public double MaxThickness
		{
			get { return maxThickness; }
			set { SetValue(() => maxThickness, value, () => MaxThickness); }
		}

		/// <summary>
		/// The internally calculated thickness range, amount the <see cref="MinThickness"/> and <see cref="MaxThickness"/> values used to interpoalte for each visible spoke.
		/// </summary>
		public double ThicknessRange
		{
			get { return MaxThickness - MinThickness; }
		}

		/// <summary>
		/// Specifies whether each spoke will use its cluster color, as opposed to the colors you configure.
		/// </summary>
		public bool StrokeAssumesClusterColor
		{
			get { return strokeAssumesClusterColor; }
			set { SetValue(() => strokeAssumesClusterColor, value, () => StrokeAssumesClusterColor); }
		}

		/// <summary>
		/// The stroke color to use when drawing the spokes, if you don't want them to directly match their cluster colors.
		/// </summary>
		public Color StrokeColor
		{
			get { return strokeColor; }
			set { SetValue(() => strokeColor, value, () => StrokeColor); }
		}

		/// <summary>
		/// The stroke opacity due to use when drawing each spoke.
		/// </summary>
		public double StrokeOpacity
		{
			get { return strokeOpacity; }
			set { SetValue(() => strokeOpacity, value, () => StrokeOpacity); }
		}

		/// <summary>
		/// The function used to calculate the horizontal position of where a spoke should attach itself to the starting location of its link (the SourceContactNode).
		/// </summary>
		public MagnetEvaluatorFunc StartingMagnetXEvaluator
		{
			get { return startingMagnetXEvaluator; }
			set { SetValue(() => startingMagnetXEvaluator, value, () => StartingMagnetXEvaluator); }
		}

		/// <summary>
		/// The function used to calculate the vertical position of where a spoke should attach itself to the starting location of its link (the SourceContactNode).
		/// </summary>
		public MagnetEvaluatorFunc StartingMagnetYEvaluator
		{
			get { return startingMagnetYEvaluator; }
			set { SetValue(() => startingMagnetYEvaluator, value, () => StartingMagnetYEvaluator); }
		}

		/// <summary>
		/// The function used to calculate the horizontal position of where a spoke should attach itself to the ending location of its link (the node the spoke is drawn for).
		/// </summary>
		public MagnetEvaluatorFunc EndingMagnetXEvaluator
		{
			get { return endingMagnetXEvaluator; }
			set { SetValue(() => endingMagnetXEvaluator, value, () => EndingMagnetXEvaluator); }
		}

		/// <summary>
		/// The function used to calculate the vertical position of where a spoke should attach itself to the ending location of its link (the node the spoke is drawn for).
		/// </summary>
		public MagnetEvaluatorFunc EndingMagnetYEvaluator
		{
			get { return endingMagnetYEvaluator; }
			set { SetValue(() => endingMagnetYEvaluator, value, () => EndingMagnetYEvaluator); }
		}

		/// <summary>
		/// The z-index to use when rendering the visual spoke on the parent <see cref="ConnectivityGraph"/> canvas.  Is an alternative to controlling visual stack order in the visual tree for
		/// controls that rely on viz-layer ordering (e.g. <see cref="ContactMarker"/>, <see cref="ContactLabel"/>, etc).
		/// </summary>
		public int ZIndex
		{
			get { return zIndex; }
			set { SetValue(() => zIndex, value, () => ZIndex); }
		}
	}
}

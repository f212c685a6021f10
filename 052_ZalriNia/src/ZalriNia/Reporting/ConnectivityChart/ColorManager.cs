using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Reflection;

namespace ZalriNia.Reporting.ConnectivityChart
{
	/// <summary>
	/// Manages color selection for the <see cref="ConnectivityGraph"/>.
	/// </summary>
	public class ColorManager
	{
		/// <summary>
		/// Color identifier for clusters.
		/// </summary>
		public const string ClusterColorIdentifier = "Cluster";

		/// <summary>
		/// Contains a list of predefined color names.
		/// </summary>
		public static ICollection<string> PredefinedColorNames { get { return predefinedColorNames.Value; } }

		private static Lazy<ICollection<string>> predefinedColorNames = new Lazy<ICollection<string>>(() =>
		{
			return typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static)
				.Select(prop => prop.Name).ToList();
		});

		/// <summary>
		/// Gets the color config object instance.
		/// </summary>
		public ColorManagerConfig Config { get; protected set; }

		/// <summary>
		/// Gets the graph.
		/// </summary>
		public ConnectivityGraph Graph { get; protected set; }

		/// <summary>
		/// Creates new <see cref="ColorManager"/> instance.
		/// </summary>
		/// <param name="config">Configuration object instance.</param>
		/// <param name="graph">Connectivity graph.</param>
		public ColorManager(ColorManagerConfig config, ConnectivityGraph graph)
		{
			this.Config = config;
			this.Graph = graph;
		}
	}
}

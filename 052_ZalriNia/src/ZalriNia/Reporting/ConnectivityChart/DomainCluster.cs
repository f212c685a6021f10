using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MailEssentials.Reporting.ConnectivityChart;

namespace ZalriNia.Reporting.ConnectivityChart
{
	/// <summary>
	/// Represents a logical and visual domain group (or "cluster") on a chart.
	/// </summary>
	public class DomainCluster
	{
		/// <summary>
		/// The graph that is to contain and display this domain cluster.
		/// </summary>
		public ConnectivityGraph Graph { get; protected set; }

		/// <summary>
		/// The name of the domain for which this cluster represents (e.g. "mydomain.com", "bankofamerica.com", etc).
		/// Clusters are not bucketed by TLD.
		/// </summary>
		public string DomainName { get; protected set; }

		/// <summary>
		/// The collection (order doesn't matter, only counts) of contacts that belong to this domain cluster.
		/// </summary>
		public ICollection<ContactNode> Contacts { get; set; }

		/// <summary>
		/// Specifies whehter this domain cluster has readable or visible domain lables.
		/// </summary>
		public bool IsLabelled { get; set; }

		/// <summary>
		/// Specified whether the current <see cref="DomainCluster"/> represents the same domain as the <see cref="ConnectivityGraph.SourceContact"/> on the parent <see cref="ConnectivityGraph"/>.
		/// When true, this cluster represents an internal cluster.
		/// </summary>
		public bool IsInternal { get { return (!string.IsNullOrWhiteSpace(DomainName) && DomainName.Equals(Graph.SourceContact.DomainName, StringComparison.OrdinalIgnoreCase)); } }

		/// <summary>
		/// The root visual element used to display the domain's label on the chart.
		/// </summary>
		public DomainLabel Label { get; set; }

		/// <summary>
		/// The height to use when drawing the domain stripe <see cref="Rectangle"/> element on the parent <see cref="ConnectivityGraph"/>'s canvas.
		/// </summary>
		public double StripeHeight { get; set; }

		/// <summary>
		/// The color used to denote this cluster.
		/// </summary>
		public Color ClusterColor { get; set; }
		/// <summary>
		/// The <see cref="Brush"/> used to denote this cluster.  This brush is the same as <see cref="ClusterColor"/>, but represented as a <see cref="SolidColorBrush"/> for convenience.
		/// </summary>
		public Brush ClusterBrush { get { return new SolidColorBrush(ClusterColor); } }

		/// <summary>
		/// Initializes a new <see cref="DomainCluster"/> with the given inputs, and calls <see cref="InitializeVisuals"/> to prepare its visual representation.
		/// </summary>
		public DomainCluster(ConnectivityGraph graph, string domainName, ICollection<ContactNode> contacts)
		{
			Graph = graph;
			DomainName = domainName;
			Contacts = contacts;

			InitializeVisuals();
		}

		/// <summary>
		/// Prepares visual elements to be added to the visual cluster overall.
		/// </summary>
		public void InitializeVisuals()
		{
			Label = new DomainLabel(Graph.Config.DomainLabels, this);
		}

		/// <summary>
		/// Populates the visual elements that belong to the cluster as a whole.
		/// </summary>
		public void PopulateVisuals()
		{
			if (Label != null && IsLabelled)
				Label.Populate();
		}

		/// <summary>
		/// Adds the visual eleemnts of the domain cluster to the fisual layer of the parent <see cref="ConnectivityGraph"/>'s canvas.
		/// </summary>
		public void DrawVisuals()
		{
			// NOTE: The domain stripes are drawn by the graph itself to ensure the background and a single fill of content (between domain boundaries)

			if (Label != null && IsLabelled)
				Graph.Canvas.Children.Add(Label);
		}

		/// <summary>
		/// Returns <see cref="DomainName"/>.
		/// </summary>
		public override string ToString()
		{
			return DomainName;
		}
	}
}

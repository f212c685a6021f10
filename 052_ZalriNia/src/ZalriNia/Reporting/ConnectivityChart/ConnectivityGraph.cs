using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Threading;
using MailEssentials.Reporting.ConnectivityChart;
using MailEssentials.Reporting.ConnectivityChart.Utils;

namespace ZalriNia.Reporting.ConnectivityChart
{
	/// <summary>
	/// Renders a connectivity graph.
	/// </summary>
	public partial class ConnectivityGraph : UserControl, IDisposable
	{
		/// <summary>
		/// Category used for trace output.
		/// </summary>
		private const string TraceCategory = "MIChartConn";

		/// <summary>
		/// Object used to synchronize <see cref="InitializeComponent"/> calls.
		/// </summary>
		public static readonly object LoadComponentLock = new object();

		/// <summary>
		/// Gets the source contact node.
		/// </summary>
		public ContactNode SourceContact { get; protected set; }

		/// <summary>
		/// Gets the connected contact nodes.
		/// </summary>
		public ICollection<ContactNode> ConnectedContacts { get; protected set; }

		/// <summary>
		/// Gets the domain clusters.
		/// </summary>
		public ICollection<DomainCluster> DomainClusters { get; protected set; }

		/// <summary>
		/// Gets the canvas on which the connectivity graph is drawn.
		/// </summary>
		public Canvas Canvas { get { return this.canvas; } }

		/// <summary>
		/// Returns the <see cref="System.Windows.Size"/> of the canvas.
		/// </summary>
		public Size CanvasSize { get { return new Size(this.Canvas.ActualWidth, this.Canvas.ActualHeight); } }

		/// <summary>
		/// Gets the center point of the canvas.
		/// </summary>
		public Point CanvasCenter { get { return new Point(this.Canvas.ActualWidth / 2.0, this.Canvas.ActualHeight / 2.0); } }

		/// <summary>
		/// Gets the canvas as a <see cref="System.Windows.Rect"/>.
		/// </summary>
		public Rect CanvasRect { get { return new Rect(this.CanvasSize); } }

		/// <summary>
		/// Gets configuration for the connectivity graph.
		/// </summary>
		public ConnectivityGraphConfig Config { get { return config; } }

		private ConnectivityGraphConfig config = new ConnectivityGraphConfig();

		/// <summary>
		/// Gets the object managing the distribution of <see cref="ContactNode"/> and <see cref="DomainCluster"/> instances.
		/// </summary>
		public LayoutCoordinator LayoutCoordinator { get; protected set; }

		public ColorManager ColorManager { get; protected set; }

		/// <summary>
		/// Creates new <see cref="ConnectivityGraph"/> instance.
		/// </summary>
		public ConnectivityGraph()
		{
			this.InitializeComponent();
			return;
		}

		/// <summary>
		/// Creates a new <see cref="ConnectivityGraph"/> instance.
		/// </summary>
		/// <param name="sourceContact">Source contact (source of the Connectivity graph).</param>
		/// <param name="connectedContacts">Contacts connected to the source. Note that these are to be distinct and not contain
		/// <paramref name="sourceContact"/>.</param>
		/// <param name="targetFilePath">File to which the generated <see cref="ConnectivityGraph"/> should be written.</param>
		/// <param name="width">Canvas width in pixels. May be NaN to value used from config.</param>
		/// <param name="height">Canvas height in pixels. May be NaN to value used from config.</param>
		/// <param name="renderDpi">DPI to render the image at. May be NaN to value used from config.</param>
		/// <returns>Dictionary of domain colors in the form of <c>[ "DOMAIN.COM" -> "ARGBCOLOR" ]</c>.</returns>
		public static IDictionary<string, string> GenerateNew(Tuple<string, string> sourceContact, ICollection<Tuple<string, string, int>> connectedContacts, string targetFilePath, double width = double.NaN, double height = double.NaN, double renderDpi = double.NaN)
		{
			return ConnectivityGraph.GenerateNew(
				ContactInfo.Create(sourceContact), ContactInfo.Create(connectedContacts), targetFilePath, width, height, renderDpi);
		}

		/// <summary>
		/// Creates a new <see cref="ConnectivityGraph"/> instance.
		/// </summary>
		/// <param name="sourceContact">Source contact (source of the Connectivity graph).</param>
		/// <param name="connectedContacts">Contacts connected to the source. Note that these are to be distinct and not contain
		/// <paramref name="sourceContact"/>.</param>
		/// <param name="targetFilePath">File to which the generated <see cref="ConnectivityGraph"/> should be written.</param>
		/// <param name="width">Canvas width in pixels. May be <c>NaN</c> to value used from config.</param>
		/// <param name="height">Canvas height in pixels. May be <c>NaN</c> to value used from config.</param>
		/// <param name="renderDpi">DPI to render the image at. May be NaN to value used from config.</param>
		/// <returns>Dictionary of domain colors in the form of <c>[ "DOMAIN.COM" -> "ARGBCOLOR" ]</c>.</returns>
		public static IDictionary<string, string> GenerateNew(ContactInfo sourceContact, ICollection<ContactInfo> connectedContacts,
			string targetFilePath, double width = double.NaN, double height = double.NaN, double renderDpi = double.NaN)
		{
			var thread = Thread.CurrentThread;
			var currentApartmentState = thread.GetApartmentState();

			if (currentApartmentState == ApartmentState.STA)
			{
				ConnectivityGraph cg;

				// Synchronize this part to account for random XamlParseExceptions while simultaneously generating
				lock (ConnectivityGraph.LoadComponentLock)
				{
					cg = new ConnectivityGraph() { Width = width, Height = height };
				}

				try
				{
					cg.Generate(sourceContact, connectedContacts, targetFilePath, renderDpi: renderDpi);
					return cg.GetDomainColors();
				}
				finally
				{
					cg.Dispose();
				}
			}
			else
			{
				Trace.WriteLine(">> Marshalling to STA thread...", TraceCategory);

				try
				{
					// If we're not running on an STA thread, run ourselves on a new STA thread
					var func = new Func<IDictionary<string,string>>(() => ConnectivityGraph.GenerateNew(
							sourceContact, connectedContacts, targetFilePath, width, height, renderDpi
						));

					return ThreadHelper.ExecuteOnSTA(func);
				}
				finally
				{
					Trace.WriteLine("<< Marshalling to STA thread concluded.", TraceCategory);
				}
			}
		}

		/// <summary>
		/// Creates a new <see cref="ConnectivityGraph"/> instance.
		/// </summary>
		/// <param name="sourceContact">Source contact (source of the Connectivity graph).</param>
		/// <param name="connectedContacts">Contacts connected to the source. Note that these are to be distinct and not contain
		/// <paramref name="sourceContact"/>.</param>
		/// <param name="streamToWriteTo">The stream to write the graph to.</param>
		/// <param name="extension">Must begin with a '.' and will be interpreted as a string extension to determine the exporter instance to export the document
		/// with. For in-box <see cref="FrameworkElement"/> types, these may be '.bmp', '.gif', '.jpg', '.png', '.tif', '.wmp',
		/// and '.xaml'.</param>
		/// <param name="width">Canvas width in pixels. May be NaN to value used from config.</param>
		/// <param name="height">Canvas height in pixels. May be NaN to value used from config.</param>
		/// <param name="renderDpi">DPI to render the image at. May be NaN to value used from config.</param>
		/// <returns>Dictionary of domain colors in the form of <c>[ "DOMAIN.COM" -> "ARGBCOLOR" ]</c>.</returns>
		public static IDictionary<string, string> GenerateNew(ContactInfo sourceContact, ICollection<ContactInfo> connectedContacts,
			Stream streamToWriteTo, string extension, double width = double.NaN, double height = double.NaN, double renderDpi = double.NaN)
		{
			var thread = Thread.CurrentThread;
			var currentApartmentState = thread.GetApartmentState();

			if (currentApartmentState == ApartmentState.STA)
			{
				ConnectivityGraph cg;

				// Synchronize this part to account for random XamlParseExceptions while simultaneously generating
				lock (ConnectivityGraph.LoadComponentLock)
				{
					cg = new ConnectivityGraph() { Width = width, Height = height };
				}

				try
				{
					cg.Generate(sourceContact, connectedContacts, streamToWriteTo, extension, renderDpi: renderDpi);
					return cg.GetDomainColors();
				}
				finally
				{
					cg.Dispose();
				}
			}
			else
			{
				Trace.WriteLine(">> Marshalling to STA thread...", TraceCategory);

				try
				{
					// If we're not running on an STA thread, run ourselves on a new STA thread
					var func = new Func<IDictionary<string, string>>(() => ConnectivityGraph.GenerateNew(
							sourceContact, connectedContacts, streamToWriteTo, extension, width, height, renderDpi
						));

					return ThreadHelper.ExecuteOnSTA(func);
				}
				finally
				{
					Trace.WriteLine("<< Marshalling to STA thread concluded.", TraceCategory);
				}
			}
		}

		/// <summary>
		/// Generates a new <see cref="ConnectivityGraph"/> and writes it to <paramref name="targetFilePath"/>.
		/// </summary>
		/// <param name="sourceContact">Contact to source the graph from.</param>
		/// <param name="connectedContacts">Contacts connected to <paramref name="sourceContact"/>.</param>
		/// <param name="targetFilePath">File to which the generated <see cref="ConnectivityGraph"/> should be written.</param>
		/// <param name="renderDpi">DPI to render the image at. May be NaN to value used from config.</param>
		public void Generate(Tuple<string, string> sourceContact, ICollection<Tuple<string, string, int>> connectedContacts, string targetFilePath, double renderDpi = double.NaN)
		{
			this.Generate(ContactInfo.Create(sourceContact), ContactInfo.Create(connectedContacts), targetFilePath, renderDpi);
		}

		/// <summary>
		/// Generates a new <see cref="ConnectivityGraph"/> and writes it to <paramref name="streamToWriteTo"/>.
		/// </summary>
		/// <param name="sourceContact">Contact to source the graph from.</param>
		/// <param name="connectedContacts">Contacts connected to <paramref name="sourceContact"/>.</param>
		/// <param name="streamToWriteTo">The stream to write the graph to.</param>
		/// <param name="extension">Must begin with a '.' and will be interpreted as a string extension to determine the exporter instance to export the document
		/// with. For in-box <see cref="FrameworkElement"/> types, these may be '.bmp', '.gif', '.jpg', '.png', '.tif', '.wmp',
		/// and '.xaml'.</param>
		/// <param name="renderDpi">DPI to render the image at. May be NaN to value used from config.</param>
		public void Generate(Tuple<string, string> sourceContact, ICollection<Tuple<string, string, int>> connectedContacts, Stream streamToWriteTo, string extension, double renderDpi = double.NaN)
		{
			this.Generate(ContactInfo.Create(sourceContact), ContactInfo.Create(connectedContacts), streamToWriteTo, extension, renderDpi);
		}

		/// <summary>
		/// Generates a new <see cref="ConnectivityGraph"/>.
		/// </summary>
		/// <param name="sourceContact">Contact to source the graph from.</param>
		/// <param name="connectedContacts">Contacts connected to <paramref name="sourceContact"/>.</param>
		public void Generate(Tuple<string, string> sourceContact, ICollection<Tuple<string, string, int>> connectedContacts)
		{
			this.Generate(ContactInfo.Create(sourceContact), ContactInfo.Create(connectedContacts));
		}

		/// <summary>
		/// Generates a new <see cref="ConnectivityGraph"/>.
		/// </summary>
		/// <param name="sourceContact">Contact to source the graph from.</param>
		/// <param name="connectedContacts">Contacts connected to <paramref name="sourceContact"/>.</param>
		/// <param name="targetFilePath">File to write the generated graph to.</param>
		/// <param name="renderDpi">DPI to render the image at. May be NaN to value used from config.</param>
		public void Generate(ContactInfo sourceContact, ICollection<ContactInfo> connectedContacts, string targetFilePath, double renderDpi = double.NaN)
		{
			this.Generate(sourceContact, connectedContacts);
			this.Save(targetFilePath, renderDpi);
			return;
		}

		/// <summary>
		/// Generates a new <see cref="ConnectivityGraph"/>.
		/// </summary>
		/// <param name="sourceContact">Contact to source the graph from.</param>
		/// <param name="connectedContacts">Contacts connected to <paramref name="sourceContact"/>.</param>
		/// <param name="streamToWriteTo">The stream to write the graph to.</param>
		/// <param name="extension">Must begin with a '.' and will be interpreted as a string extension to determine the exporter instance to export the document
		/// with. For in-box <see cref="FrameworkElement"/> types, these may be '.bmp', '.gif', '.jpg', '.png', '.tif', '.wmp',
		/// and '.xaml'.</param>
		/// <param name="renderDpi">DPI to render the image at. May be NaN to value used from config.</param>
		public void Generate(ContactInfo sourceContact, ICollection<ContactInfo> connectedContacts,
			Stream streamToWriteTo, string extension, double renderDpi = double.NaN)
		{
			this.Generate(sourceContact, connectedContacts);
			this.Save(streamToWriteTo, extension, renderDpi);
			return;
		}

		/// <summary>
		/// Generates a new <see cref="ConnectivityGraph"/>.
		/// </summary>
		/// <param name="sourceContact">Contact to source the graph from.</param>
		/// <param name="connectedContacts">Contacts connected to <paramref name="sourceContact"/>.</param>
		public void Generate(ContactInfo sourceContact, ICollection<ContactInfo> connectedContacts)
		{
			this.SourceContact = new ContactNode(this, sourceContact, true);
			this.ConnectedContacts = connectedContacts.Select(contact => new ContactNode(this, contact, false)).ToList();
			this.Generate();
			return;
		}

		/// <summary>
		/// Returns a dictionary of domain colors in the form of <c>[ "DOMAIN.COM" -> "ARGBCOLOR" ]</c>.
		/// </summary>
		/// <returns>Dictionary of domain colors.</returns>
		public IDictionary<string, string> GetDomainColors()
		{
			var colorDictionary = this.connectivityGraph.DomainClusters.ToDictionary(
				domainCluster => domainCluster.DomainName,
				domainCluster => domainCluster.ClusterColor.ToArgb(),
				StringComparer.OrdinalIgnoreCase
			);

			return colorDictionary;
		}


		/// <summary>
		/// Saves <see cref="ConnectivityGraph"/> as an image to disk.
		/// </summary>
		/// <param name="targetFilePath">File to write the generated graph to.</param>
		/// <param name="renderDpi">DPI to render the image at. May be NaN to value used from config.</param>
		public void Save(string targetFilePath, double renderDpi = double.NaN)
		{
			this.InvalidateVisual();

			if (double.IsNaN(renderDpi))
				renderDpi = Config.RenderDpi;

			Trace.WriteLine(">> Rendering graph to file...", TraceCategory);
			Trace.WriteLine(String.Format("---- Render DPI: {0:0.###}.", renderDpi), TraceCategory);

			try
			{
				VisualRenderer.Current.Save(this, targetFilePath, renderDpi);
			}
			finally
			{
				Trace.WriteLine("<< Rendering graph concluded.", TraceCategory);
			}
		}

		/// <summary>
		/// Saves <see cref="ConnectivityGraph"/> as an image to a stream.
		/// </summary>
		/// <param name="stream">The stream to write the graph to.</param>
		/// <param name="extenstion">Must begin with a '.' and will be interpreted as a string extension to determine the exporter instance to export the document
		/// with. For in-box <see cref="FrameworkElement"/> types, these may be '.bmp', '.gif', '.jpg', '.png', '.tif', '.wmp',
		/// and '.xaml'.</param>
		/// <param name="renderDpi">DPI to render the image at. May be NaN to value used from config.</param>
		public void Save(Stream stream, string extenstion, double renderDpi = double.NaN)
		{
			this.InvalidateVisual();

			if (double.IsNaN(renderDpi))
				renderDpi = Config.RenderDpi;

			Trace.WriteLine(">> Rendering graph to stream...", TraceCategory);
			Trace.WriteLine(String.Format("---- Render DPI: {0:0.###}.", renderDpi), TraceCategory);

			try
			{
				VisualRenderer.Current.Save(this, extenstion, stream, renderDpi);
			}
			finally
			{
				Trace.WriteLine("<< Rendering graph concluded.", TraceCategory);
			}
		}

		/// <summary>
		/// Disposes all UIElements.
		/// </summary>
		public void Dispose()
		{
			this.DisposeRecursive();
		}

		/// <summary>
		/// Continues with generation after initial configuration.
		/// </summary>
		protected void Generate()
		{
			Trace.WriteLine(">> Generating connectivity graph...", TraceCategory);
			Trace.WriteLine(String.Format("---- Source contact display name: {0}. Source contact mail address: {1}. Connected contacts count: {2}.",
				this.SourceContact.DisplayName, this.SourceContact.MailAddress, this.ConnectedContacts.Count), TraceCategory);

			try
			{
				this.ClearGraph();

				this.LayoutCoordinator = new LayoutCoordinator(Config.Layout, this);
				this.ColorManager = new ColorManager(Config.Color, this);

				this.UpdateSize();
				this.PruneConnectedContacts();
				this.ConstructDomainClusters();
				this.NormalizeWeights();

				this.LayoutCoordinator.PopulateVisuals();
				this.DrawVisuals();
				this.UpdateLayout();
			}
			finally
			{
				Trace.WriteLine("<< Generating connectivity graph concluded.", TraceCategory);
			}
		}

		/// <summary>
		/// Wipes the graph.
		/// </summary>
		protected void ClearGraph()
		{
			this.Canvas.Children.Clear();
		}

		/// <summary>
		/// Updates the size of the graph before rendering.
		/// </summary>
		protected void UpdateSize()
		{
			if (Double.IsNaN(this.Width) && this.ActualWidth == 0.0)
				this.Width = Config.DefaultWidth;

			if (Double.IsNaN(this.Height) && this.ActualHeight == 0.0)
				this.Height = Config.DefaultHeight;

			var width = Double.IsNaN(this.Width) ? this.ActualWidth : this.Width;
			var height = Double.IsNaN(this.Height) ? this.ActualHeight : this.Height;
			var size = new Size(width, height);
			var rect = new Rect(size);

			this.Measure(size);
			this.Arrange(rect);

			Trace.WriteLine(String.Format("---- Size updated. Width: {0:0.###}; Height: {1:0.###}.", width, height), TraceCategory);
			return;
		}

		/// <summary>
		/// Prunes unneccessary connected contacts (empty contacts).
		/// </summary>
		protected void PruneConnectedContacts()
		{
			var oldCount = this.ConnectedContacts.Count;

			var nonEmptyContactsForNonEmptyAddresses = this.ConnectedContacts
				.Where(contact => !contact.DisplayName.IsNullOrWhiteSpace() || !contact.MailAddress.IsNullOrWhiteSpace());
			var addressCountAfterUnnamedAddressPruning = nonEmptyContactsForNonEmptyAddresses.Count();

			if (oldCount > addressCountAfterUnnamedAddressPruning)
			{
				this.ConnectedContacts = nonEmptyContactsForNonEmptyAddresses.ToList();
			}

			if (this.ConnectedContacts.Count > this.Config.MaxConnectedContacts)
			{
				// Prune contacts.
				this.ConnectedContacts = this.ConnectedContacts
					.OrderByDescending(contact => contact.Weight)
					.Take(this.Config.MaxConnectedContacts)
					.ToList();
			}

			var newCount = this.ConnectedContacts.Count;

			if (oldCount != newCount)
			{
				Trace.WriteLine(String.Format("---- Pruned connected contacts. New count: {0}.", newCount), TraceCategory);
			}
			return;
		}

		/// <summary>
		/// Constructs domain clusters.
		/// </summary>
		protected void ConstructDomainClusters()
		{
			var groupedByTopLevelDomain = this.ConnectedContacts.GroupBy(contact => contact.DomainName);
			var domainClusters = groupedByTopLevelDomain.Select(
				domainGrouping => new DomainCluster(this, domainGrouping.Key, domainGrouping.ToList()));
			this.DomainClusters = domainClusters.ToList();

			foreach (var domainCluster in this.DomainClusters)
			{
				domainCluster.IsLabelled = (!domainCluster.DomainName.IsNullOrWhiteSpace() && (domainCluster.Contacts.Count > 1 ||
					this.DomainClusters.Count < 8));
			}

			foreach (var domainCluster in this.DomainClusters)
			{
				foreach (var contact in domainCluster.Contacts)
				{
					contact.DomainCluster = domainCluster;
				}
			}

			Trace.WriteLine(String.Format("---- Domain clusters constructed. Count: {0}; Labelled: {1}; Distribution: {{ {2} }}.",
				 this.DomainClusters.Count, this.DomainClusters.Count(domain => domain.IsLabelled),
				this.DomainClusters.Any() ? this.DomainClusters.Select(domain => domain.Contacts.Count.ToString()).Aggregate((acc, next) => acc + ", " + next) : "-"
			), TraceCategory);
			return;
		}

		/// <summary>
		/// Normalizes contact weights to [0,1].
		/// </summary>
		protected void NormalizeWeights()
		{
			var srcCon = this.SourceContact;
			srcCon.NormalizedWeight = 1.0;

			if (this.ConnectedContacts.Any())
			{
				var minWeight = this.ConnectedContacts.Min(contact => contact.Weight);
				var maxWeight = this.ConnectedContacts.Max(contact => contact.Weight);
				var weightSpan = (maxWeight - minWeight);

				// If there exists at least 1 contact that has a different weight than the others.
				if (weightSpan != 0)
				{
					foreach (var contact in this.ConnectedContacts)
					{
						contact.NormalizedWeight = ((double)contact.Weight - minWeight) / (double)weightSpan;
					}
				}
				else
				{
					foreach (var contact in this.ConnectedContacts)
					{
						contact.NormalizedWeight = 0.5;
					}
				}

				Trace.WriteLine(String.Format("---- Contact weights normalized. Min: {0}; Max: {1}.",
					minWeight, maxWeight), TraceCategory);
			}
		}

		/// <summary>
		/// Draws all the elements.
		/// </summary>
		protected void DrawVisuals()
		{
			Trace.WriteLine(">> Drawing visuals to canvas...", TraceCategory);

			try
			{
				foreach (var contact in this.ConnectedContacts.OrderBy(contact => contact.Label.Top))
				{
					contact.DrawVisuals();
				}

				foreach (var domainCluster in this.DomainClusters)
				{
					domainCluster.DrawVisuals();
				}

				this.SourceContact.DrawVisuals();
			}
			finally
			{
				Trace.WriteLine("<< Drawing visuals concluded.", TraceCategory);
			}
		}
	}
}

/*
 * Builds one chart configuration by copying application settings into scalar properties and into a
 * fixed set of nested sub-configurations: layout, colours, the source and connected contact
 * markers, spokes, contact labels and domain labels. Colour settings are strings. The word
 * "Cluster", in any case, becomes a true AssumesClusterColor flag paired with White as the colour,
 * and any other string is parsed by WPF's ColorConverter. All settings are read in the
 * constructor, which runs once, the first time Default is read. The sub-configurations are then
 * handed out as shared instances to the nodes that draw the chart.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media;
using ZalriNia.Reporting.ConnectivityChart;

namespace MailEssentials.Reporting.ConnectivityChart {
   public class ConnectivityGraphConfig : BaseConfig {
      /// <summary>
      /// Trace category for this class's start and end lines. The factory writes its error traces
      /// under the same category, so one trace filter on it collects both.
      /// </summary>
      public const String TraceCategory = "MIChartConn";

      /// <summary>
      /// Every read returns the same instance. Settings are read only on the first read, when the
      /// Lazy factory runs the constructor.
      /// </summary>
      public  static  ConnectivityGraphConfig   Default { get { return _default.Value; } }
      /// <summary>
      /// A Lazy&lt;T&gt; built with only a factory uses thread-safe, run-once initialization, so
      /// concurrent first readers wait for a single constructor run. If that constructor throws,
      /// Lazy caches the exception, and every later read of Default rethrows it instead of
      /// retrying.
      /// </summary>
      private static  readonly  Lazy<ConnectivityGraphConfig>  _default = new Lazy<ConnectivityGraphConfig>(  () => new ConnectivityGraphConfig());

      private int                  maxConnectedContacts;
      private double               renderDpi;
      private double               defaultWidth;
      private double               defaultHeight;
      private bool                 outwardShadowDirections;
      private LayoutCoordinatorConfig  layout;
      private ColorManagerConfig       color;
      private ContactMarkerConfig      sourceContactMarker;
      private ContactMarkerConfig      connectedContactMarkers;
      private ContactSpokeConfig       connectedContactSpokes;
      private ContactLabelConfig       sourceContactLabel;
      private ContactLabelConfig       connectedContactLabels;
      private DomainLabelConfig        domainLabels;

      /// <summary>
      /// The constructor assigns through these setters rather than the fields, so every scalar
      /// setting passes through the base class's SetValue. SetValue is given a reader for the
      /// backing field, the new value and an expression naming the property.
      /// </summary>
      public int  MaxConnectedContacts {
         get { return this.maxConnectedContacts; }
         set { this.SetValue(() => this.maxConnectedContacts, value, () => MaxConnectedContacts); }
      }
      public double  RenderDpi {
         get { return this.renderDpi; }
         set { this.SetValue(() => this.renderDpi, value, () => RenderDpi); }
      }
      public double  DefaultWidth {
         get { return this.defaultWidth; }
         set { this.SetValue(() => this.defaultWidth, value, () => DefaultWidth); }
      }
      public double  DefaultHeight {
         get { return this.defaultHeight; }
         set { this.SetValue(() => this.defaultHeight, value, () => DefaultHeight); }
      }
      public bool  OutwardShadowDirections {
         get { return this.outwardShadowDirections; }
         set { this.SetValue(() => this.outwardShadowDirections, value, () => OutwardShadowDirections); }
      }
      
      /// <summary>
      /// Sub-configurations have private setters, so only the constructor installs them. Callers
      /// still get the shared instance itself. Where its members have public setters, as
      /// ContactMarkerConfig's do, a change made through Default is seen by every later user of
      /// Default.
      /// </summary>
      public  LayoutCoordinatorConfig  Layout {
         get { return this.layout; }
         private set { this.layout = value; }
      }
      public  ColorManagerConfig  Color {
         get { return this.color; }
         private set { this.color = value; }
      }
      public  ContactMarkerConfig  SourceContactMarker {
         get { return this.sourceContactMarker; }
         private set { this.sourceContactMarker = value; }
      }
      public  ContactMarkerConfig  ConnectedContactMarkers {
         get { return this.connectedContactMarkers; }
         private set { this.connectedContactMarkers = value; }
      }
      public  ContactSpokeConfig  ConnectedContactSpokes {
         get { return this.connectedContactSpokes; }
         private set { this.connectedContactSpokes = value; }
      }
      public  ContactLabelConfig  SourceContactLabel {
         get { return this.sourceContactLabel; }
         private set { this.sourceContactLabel = value; }
      }
      public  ContactLabelConfig  ConnectedContactLabels {
         get { return this.connectedContactLabels; }
         private set { this.connectedContactLabels = value; }
      }
      public  DomainLabelConfig   DomainLabels {
         get { return this.domainLabels; }
         private set { this.domainLabels = value; }
      }
      
      /// <summary>
      /// Reads the settings in a fixed order. A failure at any step, such as a colour string
      /// ColorConverter cannot parse, stops construction and propagates. The finally block still
      /// writes the closing trace line, so the log shows both the start and end lines even when
      /// construction fails.
      /// </summary>
      public ConnectivityGraphConfig () {
         Trace.WriteLine(">> Initializing graph configs...", TraceCategory);
            try {
               // Scalar values are copied as stored, with no range checks in this class. For
               // example, a MaxConnectedContacts of zero reaches the graph unchanged.
               this.MaxConnectedContacts  = Properties.Settings.Default.ConnectivityGraph_MaxConnectedContacts;
               this.RenderDpi             = Properties.Settings.Default.ConnectivityGraph_RenderDpi;
               this.DefaultWidth          = Properties.Settings.Default.ConnectivityGraph_DefaultWidth;             
               this.DefaultHeight         = Properties.Settings.Default.ConnectivityGraph_DefaultHeight;
               // Each layout setting is copied one-to-one into the layout sub-configuration; none
               // is derived or adjusted here.
               this.Layout                = new LayoutCoordinatorConfig {
                  StripesPerContactNode    = Properties.Settings.Default.LayoutCoordinator_StripesPerContactNode,
                  StripesPerDomainLabel    = Properties.Settings.Default.LayoutCoordinator_StripesPerDomainLabel,
                  StripesSkippedBetweenDomains = Properties.Settings.Default.LayoutCoordinator_StripesSkippedBetweenDomains,
                  StripesForTopMargin      = Properties.Settings.Default.LayoutCoordinator_StripesForTopMargin,
                  StripesForBottomMargin   = Properties.Settings.Default.LayoutCoordinator_StripesForBottomMargin,
                  MaxStripeHeight          = Properties.Settings.Default.LayoutCoordinator_MaxStripeHeight,
                  MaxStripesDifference     = Properties.Settings.Default.LayoutCoordinator_MaxStripesDifference,
                  EllipseEccentricity      = Properties.Settings.Default.LayoutCoordinator_EllipseEccentricity,
                  EllipseClipTop           = Properties.Settings.Default.LayoutCoordinator_EllipseClipTop,
                  EllipseClipBottom        = Properties.Settings.Default.LayoutCoordinator_EllipseClipBottom,
                  ScatterMax               = Properties.Settings.Default.LayoutCoordinator_ScatterMax,
                  ScatterSeed              = Properties.Settings.Default.LayoutCoordinator_ScatterSeed
               };
               // SourceColor is handed straight to ColorConverter, because unlike the per-element
               // colours below it gets no "Cluster" check. ClusterColors is a single string split
               // on commas or semicolons, with each part converted in order. For example,
               // "Red;Green,#FF0000FF" yields three colours with Red first. The casts unbox the
               // object that ConvertFromString returns.
               this.Color                 = new ColorManagerConfig {
                  SourceColor              = (Color) ColorConverter.ConvertFromString(Properties.Settings.Default.ColorManager_SourceColor),
                  ClusterColors            = Properties.Settings.Default.ColorManager_ClusterColors.Split(',', ';').Select(color => (Color)  ColorConverter.ConvertFromString(color)).ToArray()
               };
               // The source marker reads one diameter setting into both MinDiameter and
               // MaxDiameter, so its DiameterRange is 0: a setting of 24 gives 24 for both bounds.
               // Each colour setting is read twice, once by IsClusterColor for the flag and once
               // by ParseColor. "cluster" gives a true flag with White as the colour, while
               // "#80FF0000" gives a false flag with the parsed colour.
               this.SourceContactMarker   = new ContactMarkerConfig {
                  MinDiameter              = Properties.Settings.Default.SourceContactMarker_Diameter,
                  MaxDiameter              = Properties.Settings.Default.SourceContactMarker_Diameter,
                  FillAssumesClusterColor  = IsClusterColor(Properties.Settings.Default.SourceContactMarker_FillColor),
                  FillColor                = ParseColor(Properties.Settings.Default.SourceContactMarker_FillColor),
                  FillOpacity              = Properties.Settings.Default.SourceContactMarker_FillOpacity,
                  ShadowAssumesClusterColor= IsClusterColor(Properties.Settings.Default.SourceContactMarker_ShadowColor),
                  ShadowColor              = ParseColor(Properties.Settings.Default.SourceContactMarker_ShadowColor),
                  ShadowOpacity            = Properties.Settings.Default.SourceContactMarker_ShadowOpacity,
                  ZIndex                   = Properties.Settings.Default.SourceContactMarker_ZIndex
               };
               // Connected markers take separate min and max diameters, so 8 and 32 give a
               // DiameterRange of 24. The colour slots follow the same flag-and-colour rule as the
               // source marker.
               this.ConnectedContactMarkers = new ContactMarkerConfig {
                  MinDiameter              = Properties.Settings.Default.ConnectedContactMarkers_MinDiameter,
                  MaxDiameter              = Properties.Settings.Default.ConnectedContactMarkers_MaxDiameter,
                  FillAssumesClusterColor  = IsClusterColor(Properties.Settings.Default.ConnectedContactMarkers_FillColor),
                  FillColor                = ParseColor(Properties.Settings.Default.ConnectedContactMarkers_FillColor),
                  FillOpacity              = Properties.Settings.Default.ConnectedContactMarkers_FillOpacity,
                  ShadowAssumesClusterColor= IsClusterColor(Properties.Settings.Default.ConnectedContactMarkers_ShadowColor),
                  ShadowColor              = ParseColor(Properties.Settings.Default.ConnectedContactMarkers_ShadowColor),
                  ShadowOpacity            = Properties.Settings.Default.ConnectedContactMarkers_ShadowOpacity,
                  ZIndex                   = Properties.Settings.Default.ConnectedContactMarkers_ZIndex
               };
               // The spoke stroke colour follows the same Cluster-or-parsed rule. The four magnet
               // evaluators are not settings in their own right: each setting value is used to
               // index ContactSpokeConfig's MagnetXEvaluators or MagnetYEvaluators table. Each
               // such setting must therefore name an entry that its table holds.
               this.ConnectedContactSpokes = new ContactSpokeConfig {
                  MinThickness             = Properties.Settings.Default.ConnectedContactSpokes_MinThickness,
                  MaxThickness             = Properties.Settings.Default.ConnectedContactSpokes_MaxThickness,
                  StrokeAssumesClusterColor= IsClusterColor(Properties.Settings.Default.ConnectedContactSpokes_StrokeColor),
                  StrokeColor              = ParseColor(Properties.Settings.Default.ConnectedContactSpokes_StrokeColor),
                  StrokeOpacity            = Properties.Settings.Default.ConnectedContactSpokes_StrokeOpacity,
                  StartingMagnetXEvaluator = ContactSpokeConfig.MagnetXEvaluators[Properties.Settings.Default.ConnectedContactSpokes_StartingMagnetXEvaluator],
                  StartingMagnetYEvaluator = ContactSpokeConfig.MagnetYEvaluators[Properties.Settings.Default.ConnectedContactSpokes_StartingMagnetYEvaluator],
                  EndingMagnetXEvaluator   = ContactSpokeConfig.MagnetXEvaluators[Properties.Settings.Default.ConnectedContactSpokes_EndingMagnetXEvaluator],
                  EndingMagnetYEvaluator   = ContactSpokeConfig.MagnetYEvaluators[Properties.Settings.Default.ConnectedContactSpokes_EndingMagnetYEvaluator],
                  ZIndex                   = Properties.Settings.Default.ConnectedContactSpokes_ZIndex
               };
               // Source and connected contact labels fill the same ContactLabelConfig shape from
               // parallel groups of settings. Each of the four colour slots (foreground,
               // background, border, shadow) gets its own flag-and-colour pair.
               this.SourceContactLabel     = new ContactLabelConfig {
                  MaxCharacters            = Properties.Settings.Default.SourceContactLabel_MaxCharacters,
                  FontFamily               = Properties.Settings.Default.SourceContactLabel_FontFamily,
                  FontSize                 = Properties.Settings.Default.SourceContactLabel_FontSize,
                  FontWeight               = Properties.Settings.Default.SourceContactLabel_FontWeight,
                  HorizontalPadding        = Properties.Settings.Default.SourceContactLabel_HorizontalPadding,
                  VerticalPadding          = Properties.Settings.Default.SourceContactLabel_VerticalPadding,
                  BorderThickness          = Properties.Settings.Default.SourceContactLabel_BorderThickness,
                  CornerRadius             = Properties.Settings.Default.SourceContactLabel_CornerRadius,
                  ForegroundAssumesClusterColor = IsClusterColor(Properties.Settings.Default.SourceContactLabel_ForegroundColor),
                  BackgroundAssumesClusterColor = IsClusterColor(Properties.Settings.Default.SourceContactLabel_BackgroundColor),
                  BorderAssumesClusterColor= IsClusterColor(Properties.Settings.Default.SourceContactLabel_BorderColor),
                  ShadowAssumesClusterColor= IsClusterColor(Properties.Settings.Default.SourceContactLabel_ShadowColor),
                  ForegroundColor          = ParseColor(Properties.Settings.Default.SourceContactLabel_ForegroundColor),
                  BackgroundColor          = ParseColor(Properties.Settings.Default.SourceContactLabel_BackgroundColor),
                  BorderColor              = ParseColor(Properties.Settings.Default.SourceContactLabel_BorderColor),
                  ShadowColor              = ParseColor(Properties.Settings.Default.SourceContactLabel_ShadowColor),
                  ShadowOpacity            = Properties.Settings.Default.SourceContactLabel_ShadowOpacity,
                  MarkerDistance           = Properties.Settings.Default.SourceContactLabel_MarkerDistance,
                  ZIndex                   = Properties.Settings.Default.SourceContactLabel_ZIndex
               };
               // Read from the connected-label settings. ContactNode passes this single instance
               // to the label of every connected contact, so it serves all of them.
               this.ConnectedContactLabels = new ContactLabelConfig {
                  MaxCharacters            = Properties.Settings.Default.ConnectedContactLabels_MaxCharacters,
                  FontFamily               = Properties.Settings.Default.ConnectedContactLabels_FontFamily,
                  FontSize                 = Properties.Settings.Default.ConnectedContactLabels_FontSize,
                  FontWeight               = Properties.Settings.Default.ConnectedContactLabels_FontWeight,
                  HorizontalPadding        = Properties.Settings.Default.ConnectedContactLabels_HorizontalPadding,
                  VerticalPadding          = Properties.Settings.Default.ConnectedContactLabels_VerticalPadding,
                  BorderThickness          = Properties.Settings.Default.ConnectedContactLabels_BorderThickness,
                  CornerRadius             = Properties.Settings.Default.ConnectedContactLabels_CornerRadius,
                  ForegroundAssumesClusterColor = IsClusterColor(Properties.Settings.Default.ConnectedContactLabels_ForegroundColor),
                  BackgroundAssumesClusterColor = IsClusterColor(Properties.Settings.Default.ConnectedContactLabels_BackgroundColor),
                  BorderAssumesClusterColor= IsClusterColor(Properties.Settings.Default.ConnectedContactLabels_BorderColor),
                  ShadowAssumesClusterColor= IsClusterColor(Properties.Settings.Default.ConnectedContactLabels_ShadowColor),
                  ForegroundColor          = ParseColor(Properties.Settings.Default.ConnectedContactLabels_ForegroundColor),
                  BackgroundColor          = ParseColor(Properties.Settings.Default.ConnectedContactLabels_BackgroundColor),
                  BorderColor              = ParseColor(Properties.Settings.Default.ConnectedContactLabels_BorderColor),
                  ShadowColor              = ParseColor(Properties.Settings.Default.ConnectedContactLabels_ShadowColor),
                  ShadowOpacity            = Properties.Settings.Default.ConnectedContactLabels_ShadowOpacity,
                  MarkerDistance           = Properties.Settings.Default.ConnectedContactLabels_MarkerDistance,
                  ZIndex                   = Properties.Settings.Default.ConnectedContactLabels_ZIndex
               }; 
               // Domain labels fill the label fields except MarkerDistance, which the contact
               // labels set and this block does not.
               this.DomainLabels           = new DomainLabelConfig {
                  MaxCharacters            = Properties.Settings.Default.DomainLabels_MaxCharacters,
                  FontFamily               = Properties.Settings.Default.DomainLabels_FontFamily,
                  FontSize                 = Properties.Settings.Default.DomainLabels_FontSize,
                  FontWeight               = Properties.Settings.Default.DomainLabels_FontWeight,
                  HorizontalPadding        = Properties.Settings.Default.DomainLabels_HorizontalPadding,
                  VerticalPadding          = Properties.Settings.Default.DomainLabels_VerticalPadding,
                  BorderThickness          = Properties.Settings.Default.DomainLabels_BorderThickness,
                  CornerRadius             = Properties.Settings.Default.DomainLabels_CornerRadius,
                  ForegroundAssumesClusterColor = IsClusterColor(Properties.Settings.Default.DomainLabels_ForegroundColor),
                  BackgroundAssumesClusterColor = IsClusterColor(Properties.Settings.Default.DomainLabels_BackgroundColor),
                  BorderAssumesClusterColor= IsClusterColor(Properties.Settings.Default.DomainLabels_BorderColor),
                  ShadowAssumesClusterColor= IsClusterColor(Properties.Settings.Default.DomainLabels_ShadowColor),
                  ForegroundColor          = ParseColor(Properties.Settings.Default.DomainLabels_ForegroundColor),
                  BackgroundColor          = ParseColor(Properties.Settings.Default.DomainLabels_BackgroundColor),
                  BorderColor              = ParseColor(Properties.Settings.Default.DomainLabels_BorderColor),
                  ShadowColor              = ParseColor(Properties.Settings.Default.DomainLabels_ShadowColor),
                  ShadowOpacity            = Properties.Settings.Default.DomainLabels_ShadowOpacity,
                  ZIndex                   = Properties.Settings.Default.DomainLabels_ZIndex
               };
            }
            finally { Trace.WriteLine("<< Initializing graph configs concluded.", TraceCategory); }
      }

      /// <summary>
      /// Compares the whole identifier to "Cluster" ordinally and ignoring case. "CLUSTER" matches,
      /// but " Cluster" with a leading space does not. A null identifier throws
      /// NullReferenceException, because Equals is called on it.
      /// </summary>
      public bool IsClusterColor (String colorIdentifier) {
         return colorIdentifier.Equals("Cluster", StringComparison.OrdinalIgnoreCase);
      }

      /// <summary>
      /// Returns White for a Cluster identifier, so only the matching flag tells it apart from a
      /// setting that really is White. Any other string goes to ColorConverter, and its boxed
      /// result is unboxed to Color. A string ColorConverter cannot parse makes it throw.
      /// </summary>
      public Color ParseColor (String colorIdentifier) {
         return IsClusterColor(colorIdentifier) ? Colors.White : (Color) ColorConverter.ConvertFromString(colorIdentifier);
      }
   } // class ConnectivityGraphConfig
} // namespace MailEssentials.Reporting.ConnectivityChart

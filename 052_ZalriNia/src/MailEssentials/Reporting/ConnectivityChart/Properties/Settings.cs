/*
 * The chart's settings (ConnectivityGraphConfig reads each one): application settings whose defaults are
 * these values; a host's config file can override them in its applicationSettings section.
 */
using System.Configuration;

namespace MailEssentials.Reporting.ConnectivityChart.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("50")]
        public int ConnectivityGraph_MaxConnectedContacts
        {
            get { return (int)this["ConnectivityGraph_MaxConnectedContacts"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("96")]
        public double ConnectivityGraph_RenderDpi
        {
            get { return (double)this["ConnectivityGraph_RenderDpi"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("800")]
        public double ConnectivityGraph_DefaultWidth
        {
            get { return (double)this["ConnectivityGraph_DefaultWidth"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("600")]
        public double ConnectivityGraph_DefaultHeight
        {
            get { return (double)this["ConnectivityGraph_DefaultHeight"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("1")]
        public double LayoutCoordinator_StripesPerContactNode
        {
            get { return (double)this["LayoutCoordinator_StripesPerContactNode"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("2")]
        public double LayoutCoordinator_StripesPerDomainLabel
        {
            get { return (double)this["LayoutCoordinator_StripesPerDomainLabel"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("1")]
        public double LayoutCoordinator_StripesSkippedBetweenDomains
        {
            get { return (double)this["LayoutCoordinator_StripesSkippedBetweenDomains"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("2")]
        public double LayoutCoordinator_StripesForTopMargin
        {
            get { return (double)this["LayoutCoordinator_StripesForTopMargin"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("2")]
        public double LayoutCoordinator_StripesForBottomMargin
        {
            get { return (double)this["LayoutCoordinator_StripesForBottomMargin"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("24")]
        public double LayoutCoordinator_MaxStripeHeight
        {
            get { return (double)this["LayoutCoordinator_MaxStripeHeight"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("4")]
        public double LayoutCoordinator_MaxStripesDifference
        {
            get { return (double)this["LayoutCoordinator_MaxStripesDifference"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("0.6")]
        public double LayoutCoordinator_EllipseEccentricity
        {
            get { return (double)this["LayoutCoordinator_EllipseEccentricity"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("0")]
        public double LayoutCoordinator_EllipseClipTop
        {
            get { return (double)this["LayoutCoordinator_EllipseClipTop"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("0")]
        public double LayoutCoordinator_EllipseClipBottom
        {
            get { return (double)this["LayoutCoordinator_EllipseClipBottom"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("8")]
        public double LayoutCoordinator_ScatterMax
        {
            get { return (double)this["LayoutCoordinator_ScatterMax"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("1")]
        public int LayoutCoordinator_ScatterSeed
        {
            get { return (int)this["LayoutCoordinator_ScatterSeed"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("#FF1F4E79")]
        public string ColorManager_SourceColor
        {
            get { return (string)this["ColorManager_SourceColor"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("#FF4472C4,#FFED7D31,#FF70AD47,#FFFFC000,#FF5B9BD5,#FFA5A5A5")]
        public string ColorManager_ClusterColors
        {
            get { return (string)this["ColorManager_ClusterColors"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("40")]
        public double SourceContactMarker_Diameter
        {
            get { return (double)this["SourceContactMarker_Diameter"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Cluster")]
        public string SourceContactMarker_FillColor
        {
            get { return (string)this["SourceContactMarker_FillColor"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("1")]
        public double SourceContactMarker_FillOpacity
        {
            get { return (double)this["SourceContactMarker_FillOpacity"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Black")]
        public string SourceContactMarker_ShadowColor
        {
            get { return (string)this["SourceContactMarker_ShadowColor"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("0.3")]
        public double SourceContactMarker_ShadowOpacity
        {
            get { return (double)this["SourceContactMarker_ShadowOpacity"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("30")]
        public int SourceContactMarker_ZIndex
        {
            get { return (int)this["SourceContactMarker_ZIndex"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("10")]
        public double ConnectedContactMarkers_MinDiameter
        {
            get { return (double)this["ConnectedContactMarkers_MinDiameter"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("30")]
        public double ConnectedContactMarkers_MaxDiameter
        {
            get { return (double)this["ConnectedContactMarkers_MaxDiameter"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Cluster")]
        public string ConnectedContactMarkers_FillColor
        {
            get { return (string)this["ConnectedContactMarkers_FillColor"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("1")]
        public double ConnectedContactMarkers_FillOpacity
        {
            get { return (double)this["ConnectedContactMarkers_FillOpacity"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Black")]
        public string ConnectedContactMarkers_ShadowColor
        {
            get { return (string)this["ConnectedContactMarkers_ShadowColor"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("0.3")]
        public double ConnectedContactMarkers_ShadowOpacity
        {
            get { return (double)this["ConnectedContactMarkers_ShadowOpacity"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("20")]
        public int ConnectedContactMarkers_ZIndex
        {
            get { return (int)this["ConnectedContactMarkers_ZIndex"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("1")]
        public double ConnectedContactSpokes_MinThickness
        {
            get { return (double)this["ConnectedContactSpokes_MinThickness"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("6")]
        public double ConnectedContactSpokes_MaxThickness
        {
            get { return (double)this["ConnectedContactSpokes_MaxThickness"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Cluster")]
        public string ConnectedContactSpokes_StrokeColor
        {
            get { return (string)this["ConnectedContactSpokes_StrokeColor"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("0.6")]
        public double ConnectedContactSpokes_StrokeOpacity
        {
            get { return (double)this["ConnectedContactSpokes_StrokeOpacity"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Start")]
        public string ConnectedContactSpokes_StartingMagnetXEvaluator
        {
            get { return (string)this["ConnectedContactSpokes_StartingMagnetXEvaluator"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Start")]
        public string ConnectedContactSpokes_StartingMagnetYEvaluator
        {
            get { return (string)this["ConnectedContactSpokes_StartingMagnetYEvaluator"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("End")]
        public string ConnectedContactSpokes_EndingMagnetXEvaluator
        {
            get { return (string)this["ConnectedContactSpokes_EndingMagnetXEvaluator"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("End")]
        public string ConnectedContactSpokes_EndingMagnetYEvaluator
        {
            get { return (string)this["ConnectedContactSpokes_EndingMagnetYEvaluator"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("10")]
        public int ConnectedContactSpokes_ZIndex
        {
            get { return (int)this["ConnectedContactSpokes_ZIndex"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("30")]
        public int SourceContactLabel_MaxCharacters
        {
            get { return (int)this["SourceContactLabel_MaxCharacters"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Segoe UI")]
        public global::System.Windows.Media.FontFamily SourceContactLabel_FontFamily
        {
            get { return (global::System.Windows.Media.FontFamily)this["SourceContactLabel_FontFamily"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("12")]
        public double SourceContactLabel_FontSize
        {
            get { return (double)this["SourceContactLabel_FontSize"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Bold")]
        public global::System.Windows.FontWeight SourceContactLabel_FontWeight
        {
            get { return (global::System.Windows.FontWeight)this["SourceContactLabel_FontWeight"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("4")]
        public double SourceContactLabel_HorizontalPadding
        {
            get { return (double)this["SourceContactLabel_HorizontalPadding"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("2")]
        public double SourceContactLabel_VerticalPadding
        {
            get { return (double)this["SourceContactLabel_VerticalPadding"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("1")]
        public double SourceContactLabel_BorderThickness
        {
            get { return (double)this["SourceContactLabel_BorderThickness"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("3")]
        public double SourceContactLabel_CornerRadius
        {
            get { return (double)this["SourceContactLabel_CornerRadius"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Black")]
        public string SourceContactLabel_ForegroundColor
        {
            get { return (string)this["SourceContactLabel_ForegroundColor"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("White")]
        public string SourceContactLabel_BackgroundColor
        {
            get { return (string)this["SourceContactLabel_BackgroundColor"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Cluster")]
        public string SourceContactLabel_BorderColor
        {
            get { return (string)this["SourceContactLabel_BorderColor"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Black")]
        public string SourceContactLabel_ShadowColor
        {
            get { return (string)this["SourceContactLabel_ShadowColor"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("0.3")]
        public double SourceContactLabel_ShadowOpacity
        {
            get { return (double)this["SourceContactLabel_ShadowOpacity"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("4")]
        public double SourceContactLabel_MarkerDistance
        {
            get { return (double)this["SourceContactLabel_MarkerDistance"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("40")]
        public int SourceContactLabel_ZIndex
        {
            get { return (int)this["SourceContactLabel_ZIndex"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("30")]
        public int ConnectedContactLabels_MaxCharacters
        {
            get { return (int)this["ConnectedContactLabels_MaxCharacters"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Segoe UI")]
        public global::System.Windows.Media.FontFamily ConnectedContactLabels_FontFamily
        {
            get { return (global::System.Windows.Media.FontFamily)this["ConnectedContactLabels_FontFamily"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("12")]
        public double ConnectedContactLabels_FontSize
        {
            get { return (double)this["ConnectedContactLabels_FontSize"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Normal")]
        public global::System.Windows.FontWeight ConnectedContactLabels_FontWeight
        {
            get { return (global::System.Windows.FontWeight)this["ConnectedContactLabels_FontWeight"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("4")]
        public double ConnectedContactLabels_HorizontalPadding
        {
            get { return (double)this["ConnectedContactLabels_HorizontalPadding"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("2")]
        public double ConnectedContactLabels_VerticalPadding
        {
            get { return (double)this["ConnectedContactLabels_VerticalPadding"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("1")]
        public double ConnectedContactLabels_BorderThickness
        {
            get { return (double)this["ConnectedContactLabels_BorderThickness"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("3")]
        public double ConnectedContactLabels_CornerRadius
        {
            get { return (double)this["ConnectedContactLabels_CornerRadius"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Black")]
        public string ConnectedContactLabels_ForegroundColor
        {
            get { return (string)this["ConnectedContactLabels_ForegroundColor"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("White")]
        public string ConnectedContactLabels_BackgroundColor
        {
            get { return (string)this["ConnectedContactLabels_BackgroundColor"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Cluster")]
        public string ConnectedContactLabels_BorderColor
        {
            get { return (string)this["ConnectedContactLabels_BorderColor"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Black")]
        public string ConnectedContactLabels_ShadowColor
        {
            get { return (string)this["ConnectedContactLabels_ShadowColor"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("0.3")]
        public double ConnectedContactLabels_ShadowOpacity
        {
            get { return (double)this["ConnectedContactLabels_ShadowOpacity"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("4")]
        public double ConnectedContactLabels_MarkerDistance
        {
            get { return (double)this["ConnectedContactLabels_MarkerDistance"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("40")]
        public int ConnectedContactLabels_ZIndex
        {
            get { return (int)this["ConnectedContactLabels_ZIndex"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("30")]
        public int DomainLabels_MaxCharacters
        {
            get { return (int)this["DomainLabels_MaxCharacters"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Segoe UI")]
        public global::System.Windows.Media.FontFamily DomainLabels_FontFamily
        {
            get { return (global::System.Windows.Media.FontFamily)this["DomainLabels_FontFamily"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("12")]
        public double DomainLabels_FontSize
        {
            get { return (double)this["DomainLabels_FontSize"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Bold")]
        public global::System.Windows.FontWeight DomainLabels_FontWeight
        {
            get { return (global::System.Windows.FontWeight)this["DomainLabels_FontWeight"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("4")]
        public double DomainLabels_HorizontalPadding
        {
            get { return (double)this["DomainLabels_HorizontalPadding"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("2")]
        public double DomainLabels_VerticalPadding
        {
            get { return (double)this["DomainLabels_VerticalPadding"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("1")]
        public double DomainLabels_BorderThickness
        {
            get { return (double)this["DomainLabels_BorderThickness"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("3")]
        public double DomainLabels_CornerRadius
        {
            get { return (double)this["DomainLabels_CornerRadius"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Black")]
        public string DomainLabels_ForegroundColor
        {
            get { return (string)this["DomainLabels_ForegroundColor"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("White")]
        public string DomainLabels_BackgroundColor
        {
            get { return (string)this["DomainLabels_BackgroundColor"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Cluster")]
        public string DomainLabels_BorderColor
        {
            get { return (string)this["DomainLabels_BorderColor"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Black")]
        public string DomainLabels_ShadowColor
        {
            get { return (string)this["DomainLabels_ShadowColor"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("0.3")]
        public double DomainLabels_ShadowOpacity
        {
            get { return (double)this["DomainLabels_ShadowOpacity"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("40")]
        public int DomainLabels_ZIndex
        {
            get { return (int)this["DomainLabels_ZIndex"]; }
        }
    }
}

/*
 * Holds size, colour, opacity and z-order settings for one kind of contact marker, with every
 * stored property written through the base class's SetValue. Each colour has a matching
 * AssumesClusterColor flag that is set alongside it. DiameterRange is computed on every read from
 * the two diameter bounds.
 */
using System;
using System.Windows.Media;
using ZalriNia.Reporting.ConnectivityChart;

namespace MailEssentials.Reporting.ConnectivityChart {
   public class ContactMarkerConfig : BaseConfig {
      private  Double            minDiameter;
      private  Double            maxDiameter;
      private  Boolean           fillAssumesClusterColor;
      private  Color             fillColor;
      private  Double            fillOpacity;
      private  Boolean           shadowAssumesClusterColor;
      private  Color             shadowColor;
      private  Double            shadowOpacity;
      private  Int32             zIndex;

      public Double  MinDiameter { 
         get { return this.minDiameter; }
         set { this.SetValue(() => this.minDiameter, value, () => MinDiameter); }
      }
      public Double  MaxDiameter { 
         get { return this.maxDiameter; }
         set { this.SetValue(() => this.maxDiameter, value, () => MaxDiameter); }
      }
      /// <summary>
      /// Derived rather than stored, so it always reflects the current bounds. For example, 8 and
      /// 32 give 24 and equal bounds give 0. Nothing here orders the bounds, so a max below the
      /// min, such as 30 and 10, gives -20.
      /// </summary>
      public Double  DiameterRange {
         get { return this.MaxDiameter - this.MinDiameter; }
      }
      /// <summary>
      /// When built by ConnectivityGraphConfig, a true flag comes with White in FillColor, so the
      /// flag, not the colour, shows whether the cluster colour is meant. ShadowAssumesClusterColor
      /// pairs with ShadowColor in the same way.
      /// </summary>
      public Boolean  FillAssumesClusterColor { 
         get { return this.fillAssumesClusterColor; }
         set { this.SetValue(() => this.fillAssumesClusterColor, value, () => FillAssumesClusterColor); }
      }
      public Color  FillColor { 
         get { return this.fillColor; }
         set { this.SetValue(() => this.fillColor, value, () => FillColor); }
      }
      public Double  FillOpacity { 
         get { return this.fillOpacity; }
         set { this.SetValue(() => this.fillOpacity, value, () => FillOpacity); }
      }
      public Boolean  ShadowAssumesClusterColor { 
         get { return this.shadowAssumesClusterColor; }
         set { this.SetValue(() => this.shadowAssumesClusterColor, value, () => ShadowAssumesClusterColor); }
      }
      public Color  ShadowColor { 
         get { return this.shadowColor; }
         set { this.SetValue(() => this.shadowColor, value, () => ShadowColor); }
      }
      public Double  ShadowOpacity { 
         get { return this.shadowOpacity; }
         set { this.SetValue(() => this.shadowOpacity, value, () => ShadowOpacity); }
      }
      public Int32  ZIndex {
         get { return this.zIndex; }
         set { this.SetValue(() => this.zIndex, value, () => ZIndex); }
      }
   } // class ContactMarkerConfig
} // namespace MailEssentials.Reporting.ConnectivityChart

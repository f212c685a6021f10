/*
 * Represents one contact in a chart. It wraps a ContactInfo, records whether it is the source or a
 * connected contact, and owns the visuals built from the graph's config: a marker and a label,
 * plus a spoke for connected contacts only. Visuals are created in the constructor, filled by
 * PopulateVisuals and added to the graph's canvas by DrawVisuals. The node's colour comes from the
 * colour manager's source colour or from its assigned DomainCluster.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using ZalriNia.Reporting.ConnectivityChart;
using MailEssentials.Reporting.ConnectivityChart.Utils;

namespace MailEssentials.Reporting.ConnectivityChart {
   public class ContactNode {
      private  SolidColorBrush   clusterBrush;

      public  ConnectivityGraph  Graph              { get; private set; }
      public  ContactInfo        Info               { get; private set; }
      public  Boolean            IsSourceContact    { get; private set; }
      public  Boolean            IsConnectedContact { get { return !this.IsSourceContact; } }
      /// <summary>
      /// Assigned from outside after construction. A connected contact needs it before ClusterColor
      /// or ClusterBrush is read, or those throw NullReferenceException.
      /// </summary>
      public  DomainCluster      DomainCluster      { get; set; }
      public  String             DisplayName        { get { return this.Info.DisplayName; } }
      public  String             MailAddress        { get { return this.Info.MailAddress; } }
      public  Int32              Weight             { get { return this.Info.Weight; } }
      public  Double             NormalizedWeight   { get; set; }
      public  String             DomainName         { 
         get {
            // Takes the text after the last '@', trimmed and lower-cased, so an address ending in
            // "@Example.ORG " gives "example.org". A blank address, or one without '@', gives an
            // empty string.
            return this.MailAddress.IsNullOrWhiteSpace() || !this.MailAddress.Contains('@') ? String.Empty : this.MailAddress.Split('@').Last().Trim().ToLowerInvariant();
         }
      }
      public  ContactMarker      Marker             { get; set; }
      public  ContactLabel       Label              { get; set; }
      public  ContactSpoke       Spoke              { get; set; }
      public  Color              ClusterColor       { 
         get { 
            return this.IsSourceContact ? this.Graph.ColorManager.Config.SourceColor : this.DomainCluster.ClusterColor;
         }
      }
      public  Brush              ClusterBrush       { 
         get {
            // Reuses the cached brush while the colour is unchanged and builds a new one when the
            // colour differs, for example after DomainCluster is reassigned. Brushes handed out
            // earlier keep the old colour.
            if (this.clusterBrush == null || this.clusterBrush.Color != this.ClusterColor)  
               this.clusterBrush = new SolidColorBrush(this.ClusterColor);
            return this.clusterBrush;
         } 
      }
      public  Double             ShadowDirection    { 
         get {
            // Returns 225 only when OutwardShadowDirections is on and the label is placed Left or
            // Right; otherwise it returns 315. With the option off, the short-circuiting && means
            // Label is never read.
            return this.Graph.Config.OutwardShadowDirections && (this.Label.Placement == ContactLabelPlacement.Left || this.Label.Placement == ContactLabelPlacement.Right) ? 225 : 315;
         }
      }

      public ContactNode (ConnectivityGraph graph, ContactInfo info, Boolean isSourceContact) {
         this.Graph           = graph;
         this.Info            = info;
         this.IsSourceContact = isSourceContact;
         // Graph and its Config must already be usable here, because InitializeVisuals reads the
         // config sections immediately.
         this.InitializeVisuals();
      }

      /// <summary>
      /// Public and unconditional, so calling it again replaces the existing visuals with new ones
      /// built from the current config sections.
      /// </summary>
      public void InitializeVisuals () {
         if (this.IsSourceContact) {
            this.Marker = new ContactMarker(this.Graph.Config.SourceContactMarker, this);
            this.Label  = new ContactLabel(this.Graph.Config.SourceContactLabel, this);
         }
         else {
            this.Marker = new ContactMarker(this.Graph.Config.ConnectedContactMarkers, this);
            this.Label  = new ContactLabel(this.Graph.Config.ConnectedContactLabels, this);
            this.Spoke  = new ContactSpoke(this.Graph.Config.ConnectedContactSpokes, this);
         }
      }

      /// <summary>
      /// The null checks cover the source contact, which never gets a spoke.
      /// </summary>
      public void PopulateVisuals () {
         if (this.Marker != null) this.Marker.Populate();
         if (this.Label != null) this.Label.Populate();
         if (this.Spoke != null) this.Spoke.Populate();
      }

      public void DrawVisuals () {
         // Adds the marker, then the label, then the spoke. A second call would try to add the
         // same elements again, which WPF rejects because each already has a parent.
         if (this.Marker != null) this.Graph.Canvas.Children.Add(this.Marker);
         if (this.Label != null) this.Graph.Canvas.Children.Add(this.Label);
         if (this.Spoke != null) this.Graph.Canvas.Children.Add(this.Spoke);
      }

      public override String ToString () {
         // Prefers the mail address and falls back to the display name. Both are non-null because
         // ContactInfo replaces null with an empty string.
         return this.MailAddress.IsNullOrWhiteSpace() ? this.DisplayName : this.MailAddress;
      }
   } // class ContactNode
} // namespace MailEssentials.Reporting.ConnectivityChart

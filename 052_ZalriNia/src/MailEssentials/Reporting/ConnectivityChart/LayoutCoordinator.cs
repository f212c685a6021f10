using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MailEssentials.Reporting.ConnectivityChart.Utils;
using ZalriNia.Reporting.ConnectivityChart;

namespace MailEssentials.Reporting.ConnectivityChart
{
    /// <summary>
    /// Responsible for physically arranging the source contact and contact node and domain cluster labels across the connectivity chart.
    /// </summary>
    public class LayoutCoordinator
    {
        #region Private variables

        private ICollection<ContactNode> connectedContacts;
        private ICollection<DomainCluster> domainClusters;

        private IDictionary<ContactNode, double> yPositionsLeft = new Dictionary<ContactNode, double>();
        private IDictionary<ContactNode, double> yPositionsRight = new Dictionary<ContactNode, double>();

        private bool adoptIntegralSplit;
        private double stripeHeight;
        private double extraStripesForTopMargin;
        private double topMarginHeight;
        private double bottomMarginHeight;
        private double availableHeight;
        private Point ellipseCenter;
        private double a, b;

        #endregion

        #region Properties

        /// <summary>
        /// Configuration for this layout engine.
        /// </summary>
        public LayoutCoordinatorConfig Config { get; protected set; }

        /// <summary>
        /// The graph where layout will be coordinated.
        /// </summary>
        public ConnectivityGraph Graph { get; protected set; }

        /// <summary>
        /// Width of the surface to be rendered on.
        /// </summary>
        private double canvasWidth { get { return this.Graph.Canvas.ActualWidth; } }

        /// <summary>
        /// Height of the surface to be rendered on.
        /// </summary>
        private double canvasHeight { get { return this.Graph.Canvas.ActualHeight; } }

        /// <summary>
        /// Collection of all contact nodes which will be rendered to the left of the source contact.
        /// </summary>
        private ICollection<ContactNode> leftContacts { get { return this.yPositionsLeft.Keys; } }

        /// <summary>
        /// Collection of all contact nodes which will be rendered to the right of the source contact.
        /// </summary>
        private ICollection<ContactNode> rightContacts { get { return this.yPositionsRight.Keys; } }

        #endregion

        #region Constructors

        public LayoutCoordinator(LayoutCoordinatorConfig config, ConnectivityGraph graph)
        {
            this.Config = config;
            this.Graph = graph;
        }

        #endregion

        //=========================================    M E T H O D S    =========================================//

        /// <summary>
        /// Sets the exact position of each contact node and domain cluster on the connectivity chart.
        /// </summary>
        public void PopulateVisuals()
        {
            Trace.WriteLine(">> Populating visuals...", "MIChartConn");
            Trace.WriteLine(String.Format("---- Canvas width: {0:0.###}; Canvas height: {1:0.###}.", canvasWidth, canvasHeight), "MIChartConn");

            this.PopulateSourceContact();

            this.connectedContacts = this.Graph.ConnectedContacts;
            this.domainClusters = this.Graph.DomainClusters;

            DetermineYPositions();
            DetermineXPositions();
            SetClusterColors();

            foreach (ContactNode contactNode in this.Graph.ConnectedContacts)
                contactNode.PopulateVisuals();
            foreach (DomainCluster domainCluster in this.Graph.DomainClusters)
                domainCluster.PopulateVisuals();

            Trace.WriteLine("<< Populating visuals complete.", "MIChartConn");
        }

        /// <summary>
        /// Physically places and aligns the source contact in the middle of the graph.
        /// </summary>
        private void PopulateSourceContact()
        {
            Graph.SourceContact.Marker.Center = Graph.CanvasCenter;
            Graph.SourceContact.Label.Placement = ContactLabelPlacement.Center;
            Graph.SourceContact.PopulateVisuals();
        }

        /// <summary>
        /// Determines the appropriate positions for each contact node and domain cluster vertically.
        /// </summary>
        private void DetermineYPositions()
        {
            if (!PerformIntegralSplit())
                PerformAnticlockwiseContinuation();
        }

        /// <summary>
        /// Attempts to split the connected contacts into left and right contacts according to the calculated
        /// sizes of the domain clusters.
        /// </summary>
        private bool PerformIntegralSplit()
        {
            double fixedStripeCountLeft = Config.StripesForTopMargin + Config.StripesForBottomMargin - Config.StripesSkippedBetweenDomains;
            double fixedStripeCountRight = fixedStripeCountLeft;

            var domainClusterListLeft = new List<DomainCluster>();
            var domainClusterListRight = new List<DomainCluster>();
            foreach (var domain in this.domainClusters.OrderByDescending(domain => domain.Contacts.Count))
            {
                double thisStripeCount = Config.StripesPerContactNode * domain.Contacts.Count + Config.StripesSkippedBetweenDomains;
                if (domain.IsLabelled)
                    thisStripeCount += Config.StripesPerDomainLabel;

                if (fixedStripeCountRight <= fixedStripeCountLeft)
                {
                    domainClusterListRight.Add(domain);
                    fixedStripeCountRight += thisStripeCount;
                }
                else
                {
                    domainClusterListLeft.Add(domain);
                    fixedStripeCountLeft += thisStripeCount;
                }
            }

            double weightedStripeCount = Math.Max(fixedStripeCountLeft, fixedStripeCountRight);
            CalculateStripeHeight(weightedStripeCount);

            this.adoptIntegralSplit = this.stripeHeight == this.Config.MaxStripeHeight || Math.Abs(fixedStripeCountRight - fixedStripeCountLeft) <= this.Config.MaxStripesDifference;
            if (!this.adoptIntegralSplit)
                return false;

            Trace.WriteLine("---- Layout approach adopted: Integral split.", "MIChartConn");

            CalculateEllipse();

            foreach (bool isLeft in new[] { true, false })
            {
                double stripeCount = (isLeft ? fixedStripeCountLeft : fixedStripeCountRight) - Config.StripesForTopMargin - Config.StripesForBottomMargin;
                double totalMarginHeight = stripeHeight * stripeCount;
                double remainingHeight = availableHeight - totalMarginHeight;
                double effectiveMarginHeight = topMarginHeight + availableHeight;
                double contactNodeHeight = stripeHeight * Config.StripesPerContactNode;
                double yPosition = effectiveMarginHeight - remainingHeight / 2 - contactNodeHeight / 2;
                foreach (var domain in isLeft ? domainClusterListLeft : domainClusterListRight)
                {
                    foreach (var contact in domain.Contacts)
                    {
                        if (isLeft) yPositionsLeft.Add(contact, yPosition);
                        else yPositionsRight.Add(contact, yPosition);
                        yPosition -= stripeHeight * Config.StripesPerContactNode;
                    }
                    yPosition -= stripeHeight * Config.StripesSkippedBetweenDomains;
                    if (domain.IsLabelled)
                        yPosition -= stripeHeight * Config.StripesPerDomainLabel;
                }
            }
            this.domainClusters = domainClusterListRight.Concat(domainClusterListLeft).ToList();
            return true;
        }

        /// <summary>
        /// Applies a simpler approach to splitting the connected contacts to the left and right of the source contact
        /// on the connectivity chart.
        /// </summary>
        private void PerformAnticlockwiseContinuation()
        {
            Trace.WriteLine("---- Layout approach adopted: Anticlockwise continuation.", "MIChartConn");

            this.extraStripesForTopMargin = Config.StripesPerDomainLabel + Config.StripesPerContactNode / 2;
            double fixedStripeCount =
                this.domainClusters.Count(domain => domain.IsLabelled) * Config.StripesPerDomainLabel +
                (this.domainClusters.Count - 1) * Config.StripesSkippedBetweenDomains +
                this.connectedContacts.Count * Config.StripesPerContactNode;

            double weightedStripeCount = fixedStripeCount / 2 + Config.StripesForTopMargin + this.extraStripesForTopMargin + Config.StripesForBottomMargin;
            CalculateStripeHeight(weightedStripeCount);
            CalculateEllipse();

            double contactNodeHeight = stripeHeight * Config.StripesPerContactNode;
            double yPosition = topMarginHeight + availableHeight - contactNodeHeight / 2;
            bool isLeft = false;
            foreach (var domainCluster in this.domainClusters)
            {
                if (isLeft && domainCluster.IsLabelled)
                    yPosition += stripeHeight * Config.StripesPerDomainLabel * (isLeft ? 1 : -1);

                foreach (var contactNode in domainCluster.Contacts)
                {
                    if (yPosition < topMarginHeight)
                    {
                        isLeft = true;
                        yPosition = topMarginHeight + (topMarginHeight - yPosition);
                    }
                    if (isLeft) yPositionsLeft.Add(contactNode, yPosition);
                    else yPositionsRight.Add(contactNode, yPosition);

                    yPosition += stripeHeight * Config.StripesPerContactNode * (isLeft ? 1 : -1);
                }
                yPosition += stripeHeight * Config.StripesSkippedBetweenDomains * (isLeft ? 1 : -1);
                if (!isLeft && domainCluster.IsLabelled)
                    yPosition += stripeHeight * Config.StripesPerDomainLabel * (isLeft ? 1 : -1);
            }
            AlignToTop();
        }

        /// <summary>
        /// Calculates the height of each stripe into which contact nodes and domain clusters are mapped.
        /// </summary>
        /// <param name="stripeCount">The sum total number of stripes being mapped on the chart.</param>
        private void CalculateStripeHeight(double stripeCount)
        {
            this.stripeHeight = this.canvasHeight / stripeCount;
            if (stripeHeight > this.Config.MaxStripeHeight)
                stripeHeight = this.Config.MaxStripeHeight;
            foreach (var domain in this.domainClusters)
                domain.StripeHeight = this.stripeHeight;
            Trace.WriteLine(String.Format("---- Calculated stripe height: {0:0.###}.", stripeHeight), "MIChartConn");
        }

        /// <summary>
        /// Calculates the bounds of the ellipse along which the labelled area will be mapped on the connectivity chart.
        /// </summary>
        private void CalculateEllipse()
        {
            double effectiveStripesTopMargin = Config.StripesForTopMargin + this.extraStripesForTopMargin;
            double effectiveStripesBottomMargin = Config.StripesForBottomMargin;

            this.topMarginHeight = this.stripeHeight * effectiveStripesTopMargin;
            this.bottomMarginHeight = this.stripeHeight * effectiveStripesBottomMargin;
            this.availableHeight = this.canvasHeight - this.topMarginHeight - this.bottomMarginHeight;
            Trace.WriteLine(String.Format("---- Stripe margins calculated. Top margin: {0:0.###}; Bottom margin: {1:0.###}; Available height: {2:0.###}.", topMarginHeight, bottomMarginHeight, availableHeight), "MIChartConn");

            double effectiveTopClip = this.stripeHeight * Config.EllipseClipTop;
            double effectiveBottomClip = this.stripeHeight * Config.EllipseClipBottom;

            double elementHeight = availableHeight + effectiveTopClip + effectiveBottomClip;
            double targetTop = topMarginHeight - effectiveTopClip;
            double targetBottom = topMarginHeight + availableHeight + effectiveBottomClip;
            double targetY = (targetTop + targetBottom) / 2;

            double elementWidth = elementHeight * Math.Sqrt(1 - Math.Pow(Config.EllipseEccentricity, 2));
            double targetLeft = (canvasWidth - elementWidth) / 2;
            double targetRight = targetLeft + elementWidth;
            double targetX = (targetLeft + targetRight) / 2;

            this.ellipseCenter = new Point(targetX, targetY);
            this.a = elementHeight / 2;
            this.b = elementWidth / 2;
            Trace.WriteLine(String.Format("---- Ellipse calculated. Top: {0:0.###}; Bottom: {1:0.###}; Left: {2:0.###}; Right: {3:0.###}.", targetTop, targetBottom, targetLeft, targetRight), "MIChartConn");
        }

        /// <summary>
        /// Shifts all contact nodes on RHS and LHS so the topmost contact nodes are aligned with the top of the target area.
        /// </summary>
        private void AlignToTop()
        {
            var topLeftContact = yPositionsLeft.OrderBy(keyValuePair => keyValuePair.Value).Select(keyValuePair => keyValuePair.Key).FirstOrDefault();
            var topRightContact = yPositionsRight.OrderBy(keyValuePair => keyValuePair.Value).Select(keyValuePair => keyValuePair.Key).FirstOrDefault();

            if (topLeftContact == null || topRightContact == null)
                return;

            if (topLeftContact.DomainCluster == topRightContact.DomainCluster)
            {
                double topLeftContactShift = yPositionsLeft[topLeftContact] - topMarginHeight;
                foreach (var key in yPositionsLeft.Keys.ToArray())
                    yPositionsLeft[key] = yPositionsLeft[key] - topLeftContactShift;

                double topRightContactShift = yPositionsRight[topRightContact] - topMarginHeight;
                foreach (var key in yPositionsRight.Keys.ToArray())
                    yPositionsRight[key] = yPositionsRight[key] - topRightContactShift;

                Trace.WriteLine("---- Aligned contact nodes to the top of the available area.", "MIChartConn");
            }
        }

        /// <summary>
        /// Determines the appropriate positions for each contact node and domain cluster horizontally.
        /// </summary>
        private void DetermineXPositions()
        {
            Random generator = this.Config.ScatterSeed >= 0 ? new Random(this.Config.ScatterSeed) : new Random();
            foreach (ContactNode contactNode in this.connectedContacts)
            {
                double yPos;
                bool isLeftCluster = this.yPositionsLeft.TryGetValue(contactNode, out yPos);
                if (!isLeftCluster)
                    this.yPositionsRight.TryGetValue(contactNode, out yPos);

                double nodeY = yPos - ellipseCenter.Y;
                if (Math.Abs(nodeY) > a)
                    nodeY = a * Math.Sign(nodeY);
                double unscatterX = b * Math.Sqrt(1 - Math.Pow(nodeY / a, 2)) * (isLeftCluster ? -1 : 1);
                int scatterCoefficient = generator.Next(2) == 0 ? -1 : 1;
                double scatterAmount = generator.NextDouble() * scatterCoefficient * Config.ScatterMax * unscatterX;
                double nodeX = unscatterX + scatterAmount;
                if (Math.Sign(nodeX) != (isLeftCluster ? -1 : 1))
                    nodeX = -nodeX;

                double xPos = nodeX + ellipseCenter.X;
                contactNode.Marker.Center = new Point(xPos, yPos);
                contactNode.Label.Placement = isLeftCluster ? ContactLabelPlacement.Left : ContactLabelPlacement.Right;
            }
            AdjustLeftContacts();
            AdjustRightContacts();
        }

        /// <summary>
        /// Assigns colours to the contact node markers in each domain cluster,
        /// in a maximally-spaced manner on the HSL colour wheel.
        /// </summary>
        private void SetClusterColors()
        {
            var colors = this.Graph.ColorManager.Config.ClusterColors;
            int nextProminentClusterColor = 0;
            foreach (var domain in this.domainClusters)
                if (domain.IsInternal) domain.ClusterColor = Graph.Config.Color.SourceColor;
                else
                {
                    domain.ClusterColor = colors[nextProminentClusterColor];
                    nextProminentClusterColor = (nextProminentClusterColor + 1) % colors.Count;
                }
        }

        /// <summary>
        /// Checks if any labels overlap with the left edge of the visible space, and if so, moves all label positions slightly to correct this.
        /// </summary>
        private void AdjustLeftContacts()
        {
            double leftLimit = 0;
            const int iterations = 20;
            for (int iteration = 0; iteration < iterations; iteration++)
            {
                foreach (ContactNode contact in this.leftContacts)
                    contact.PopulateVisuals();
                ContactNode overlappingContact = leftContacts.OrderBy(contact => contact.Label.Left).FirstOrDefault();
                if (overlappingContact == null || overlappingContact.Label.Left >= leftLimit)
                    return;
                double originalOffset = leftLimit - overlappingContact.Label.Left + 5;
                double originalDistance = this.MeasureMarkerCenterXDistance(overlappingContact);
                double requiredWeighting = (originalDistance - originalOffset) / originalDistance;
                foreach (ContactNode contact in leftContacts)
                    contact.Marker.Center = new Point(ellipseCenter.X - this.MeasureMarkerCenterXDistance(contact) * requiredWeighting, contact.Marker.Center.Y);
            }
        }

        /// <summary>
        /// Checks if any labels overlap with the right edge of the visible space, and if so, moves all label positions slightly to correct this.
        /// </summary>
        private void AdjustRightContacts()
        {
            double rightLimit = canvasWidth;
            const int iterations = 20;
            for (int iteration = 0; iteration < iterations; iteration++)
            {
                foreach (ContactNode contact in this.rightContacts)
                    contact.PopulateVisuals();
                ContactNode overlappingContact = rightContacts.OrderByDescending(contact => contact.Label.Right).FirstOrDefault();
                if (overlappingContact == null || overlappingContact.Label.Right <= rightLimit)
                    return;
                double originalOffset = overlappingContact.Label.Right - rightLimit + 5;
                double originalDistance = this.MeasureMarkerCenterXDistance(overlappingContact);
                double requiredWeighting = (originalDistance - originalOffset) / originalDistance;
                foreach (ContactNode contact in rightContacts)
                    contact.Marker.Center = new Point(ellipseCenter.X + this.MeasureMarkerCenterXDistance(contact) * requiredWeighting, contact.Marker.Center.Y);
            }
        }

        /// <summary>
        /// Utility method for measuring the difference between the X position of the contact node marker with respect to the X position
        /// of ellipseCenter.
        /// </summary>
        /// <param name="contact">The contact node to measure.</param>
        private double MeasureMarkerCenterXDistance(ContactNode contact)
        {
            return Math.Abs(contact.Marker.Center.X - ellipseCenter.X);
        }
    }
}

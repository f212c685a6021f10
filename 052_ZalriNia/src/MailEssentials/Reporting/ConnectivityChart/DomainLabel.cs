using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using MailEssentials.Reporting.ConnectivityChart.Utils;
using ZalriNia.Reporting.ConnectivityChart;

namespace MailEssentials.Reporting.ConnectivityChart
{
    /// <summary>
    /// Renderable label that displays the email domain of a particular domain cluster on the connectivity chart.
    /// </summary>
    public class DomainLabel : BaseLabel
    {
        #region Properties

        /// <summary>
        /// Custom configuration for this label.
        /// </summary>
        public new DomainLabelConfig Config
        {
            get { return (DomainLabelConfig)base.Config; }
            set { base.Config = value; }
        }

        /// <summary>
        /// The domain cluster this contact label is associated with.
        /// </summary>
        public DomainCluster Domain { get; protected set; }

        /// <summary>
        /// The graph where this domain cluster is placed.
        /// </summary>
        public override ConnectivityGraph Graph
        {
            get { return this.Domain.Graph; }
        }

        /// <summary>
        /// The current colour of the cluster linked to this domain label.
        /// </summary>
        public override System.Windows.Media.Color ClusterColor
        {
            get { return this.Domain.ClusterColor; }
        }

        #endregion

        #region Constructors

        public DomainLabel(BaseLabelConfig config, DomainCluster domain)
            : base(config)
        {
            this.Domain = domain;
        }

        #endregion

        //=========================================    M E T H O D S    =========================================//

        #region Public methods

        /// <summary>
        /// Returns the text value that should be rendered on the visual for this domain label.
        /// </summary>
        public override string GetDisplayText()
        {
            return TruncateEnd(this.Domain.DomainName, this.Config.MaxCharacters);
        }

        /// <summary>
        /// Sets the exact position of the label on the connectivity chart.
        /// </summary>
        public override void CalculatePosition()
        {
            double stripeHeight = this.Domain.StripeHeight;

            double minCenterY = this.Domain.Contacts.Min(contact => contact.Label.Center.Y);
            double maxCenterY = this.Domain.Contacts.Max(contact => contact.Label.Center.Y);

            double centerY = minCenterY
                           - stripeHeight * this.Graph.Config.Layout.StripesPerContactNode / 2
                           - stripeHeight * this.Graph.Config.Layout.StripesPerDomainLabel / 2;
            this.Top = centerY - this.DesiredSize.Height / 2;

            // higher weighing is given to the contact nodes which are closer to the domain label,
            // in order to minimise the chances of overlapping with links coming out of the source contact.
            Func<ContactNode, double> nearnessWeighting = contact => { return Math.Pow(maxCenterY - contact.Label.Center.Y + stripeHeight, 10); };
            double centerX = this.Domain.Contacts.Sum(contact => nearnessWeighting(contact) * contact.Label.Center.X) / this.Domain.Contacts.Sum(contact => nearnessWeighting(contact));
            this.Left = centerX - this.DesiredSize.Width / 2;
            if (this.Left < 0) this.Left = 0;
            if (this.Right > this.Graph.CanvasSize.Width) this.Right = this.Graph.CanvasSize.Width;
        }

        #endregion
    }
}

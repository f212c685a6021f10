/*
 * Holds the numbers LayoutCoordinator reads to size stripes, fit the ellipse and scatter contact
 * nodes; each setter passes its backing field, value and property to the base SetValue.
 */
using ZalriNia.Reporting.ConnectivityChart;
namespace MailEssentials.Reporting.ConnectivityChart
{
    /// <summary>
    /// Configuration for <see cref="LayoutCoordinator"/>.
    /// </summary>
    public class LayoutCoordinatorConfig : BaseConfig
    {
        #region Variables

        /// <summary>
        /// Stripe counts are multiplied by the computed stripe height to give vertical spacing.
        /// </summary>
        private double stripesPerContactNode;
        public double StripesPerContactNode { get { return this.stripesPerContactNode; } set { SetValue(() => stripesPerContactNode, value, () => this.StripesPerContactNode); } }

        private double stripesPerDomainLabel;
        public double StripesPerDomainLabel { get { return this.stripesPerDomainLabel; } set { SetValue(() => stripesPerDomainLabel, value, () => this.StripesPerDomainLabel); } }

        /// <summary>
        /// Integral split subtracts this once per side, since n clusters leave n-1 gaps.
        /// </summary>
        private double stripesSkippedBetweenDomains;
        public double StripesSkippedBetweenDomains { get { return this.stripesSkippedBetweenDomains; } set { SetValue(() => stripesSkippedBetweenDomains, value, () => this.StripesSkippedBetweenDomains); } }

        private double stripesForTopMargin;
        public double StripesForTopMargin { get { return this.stripesForTopMargin; } set { SetValue(() => stripesForTopMargin, value, () => this.StripesForTopMargin); } }

        private double stripesForBottomMargin;
        public double StripesForBottomMargin { get { return this.stripesForBottomMargin; } set { SetValue(() => stripesForBottomMargin, value, () => this.StripesForBottomMargin); } }

        /// <summary>
        /// Caps stripe height; when the cap is reached, the integral split is kept however
        /// unbalanced the sides are.
        /// </summary>
        private double maxStripeHeight;
        public double MaxStripeHeight { get { return this.maxStripeHeight; } set { SetValue(() => maxStripeHeight, value, () => this.MaxStripeHeight); } }

        /// <summary>
        /// Largest left/right stripe-count difference the integral split still accepts.
        /// </summary>
        private double maxStripesDifference;
        public double MaxStripesDifference { get { return this.maxStripesDifference; } set { SetValue(() => maxStripesDifference, value, () => this.MaxStripesDifference); } }

        /// <summary>
        /// Ellipse width is height times sqrt(1 - e²): 0.6 gives 0.8 of the height, and values
        /// above 1 give NaN.
        /// </summary>
        private double ellipseEccentricity;
        public double EllipseEccentricity { get { return this.ellipseEccentricity; } set { SetValue(() => ellipseEccentricity, value, () => this.EllipseEccentricity); } }

        private double ellipseClipTop;
        public double EllipseClipTop { get { return this.ellipseClipTop; } set { SetValue(() => ellipseClipTop, value, () => this.EllipseClipTop); } }

        private double ellipseClipBottom;
        public double EllipseClipBottom { get { return this.ellipseClipBottom; } set { SetValue(() => ellipseClipBottom, value, () => this.EllipseClipBottom); } }

        /// <summary>
        /// Fraction of a node's X distance from the ellipse center that may be added or removed:
        /// 0.2 shifts it by at most 20 percent.
        /// </summary>
        private double scatterMax;
        public double ScatterMax { get { return this.scatterMax; } set { SetValue(() => scatterMax, value, () => this.ScatterMax); } }

        /// <summary>
        /// A negative seed means a new unseeded Random; zero or more repeats the same scatter.
        /// </summary>
        private int scatterSeed;
        public int ScatterSeed { get { return this.scatterSeed; } set { SetValue(() => scatterSeed, value, () => this.ScatterSeed); } }

        #endregion
    }
}

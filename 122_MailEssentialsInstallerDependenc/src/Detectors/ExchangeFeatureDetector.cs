/*
 * Detector that reports the dependency present when at least one flag in Feature is set in the
 * installed features read from ITargetEnvironment.ExchangeInformation.
 */
using System.Xml.Serialization;
using MailEssentials.Installer.Common;
using MailEssentials.Utilities.Composition;

namespace MailEssentials.Installer.Dependencies.Detectors
{
    public class ExchangeFeatureDetector : ProductDependencyDetector
    {
        [XmlAttribute("Feature")]
        public ExchangeFeatures Feature { get; set; }

        public override bool Evaluate(IContainer container)
        {
            ITargetEnvironment targetEnv = container.Resolve<ITargetEnvironment>();

            ExchangeFeatures all = targetEnv.ExchangeInformation.InstalledFeatures;
            // Example: Feature A|B with only B installed gives a non-zero intersection and true; a
            // Feature of 0 always gives false.
            return ((int)(all & Feature) != 0);
        }
    }
}

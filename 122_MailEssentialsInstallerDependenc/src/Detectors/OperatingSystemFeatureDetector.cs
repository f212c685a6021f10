/*
 * Detector that asks the container's IOsComponentFinder whether the feature named by FeatureId is
 * installed.
 */
using System.Xml.Serialization;
using MailEssentials.Installer.Common;
using MailEssentials.Utilities.Composition;

namespace MailEssentials.Installer.Dependencies.Detectors
{
    public sealed class OperatingSystemFeatureDetector : ProductDependencyDetector
    {
        [XmlAttribute("Feature")]
        public string FeatureId { get; set; }

        public override bool Evaluate(IContainer container)
        {
            IOsComponentFinder finder = container.Resolve<IOsComponentFinder>();
            // A feature the finder reports as unavailable counts as missing, and IsInstalled is
            // only called for features it reports available.
            if (finder.IsAvailable(FeatureId) == false)
            {
                return false;
            }

            return finder.IsInstalled(FeatureId);
        }
    }
}

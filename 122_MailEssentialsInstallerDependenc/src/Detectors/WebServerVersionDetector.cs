/*
 * Detector that compares the MajorVersion value under HKLM\SOFTWARE\Microsoft\InetStp, read
 * through the 32-bit registry view, against MinMajorVersion.
 */
using System.Xml.Serialization;
using MailEssentials.Installer.Common;
using MailEssentials.Utilities;
using MailEssentials.Utilities.Composition;

namespace MailEssentials.Installer.Dependencies.Detectors
{
    public class WebServerVersionDetector : ProductDependencyDetector
    {
        [XmlAttribute("MinimumMajorVersion")]
        public int MinMajorVersion { get; set; }

        public override bool Evaluate(IContainer container)
        {
            IRegistryServices registery = container.Resolve<IRegistryServices>();

            int versionValue = registery.GetValueFromHklm32<int>(
                @"SOFTWARE\Microsoft\InetStp",
                "MajorVersion");

            // The comparison is inclusive: with MinMajorVersion 5, a major version of 5 or above
            // passes. Leaving the attribute out keeps 0.
            return (versionValue >= MinMajorVersion);
        }
    }
}

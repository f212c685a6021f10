/*
 * Detector that reports a web server component as installed when its integer value under
 * HKLM\SOFTWARE\Microsoft\InetStp\Components, named by ComponentId, equals 1.
 */
using System.Xml.Serialization;
using Microsoft.Win32;
using MailEssentials.Installer.Common;
using MailEssentials.Utilities;
using MailEssentials.Utilities.Composition;

namespace MailEssentials.Installer.Dependencies.Detectors
{
    public class WebServerComponentDetector : ProductDependencyDetector
    {
        [XmlAttribute("Component")]
        public string ComponentId { get; set; }

        public override bool Evaluate(IContainer container)
        {
            var target = container.Resolve<ITargetEnvironment>();
            var reg = container.Resolve<IRegistryServices>();

            // The registry view follows the target's bitness, so a 64-bit target is read through
            // the 64-bit view.
            var key = target.Is64Bit ? RegistryView.Registry64 : RegistryView.Registry32;

            var value = 0;
            bool success = reg.TryGetValue(
                RegistryHive.LocalMachine,
                @"SOFTWARE\Microsoft\InetStp\Components",
                ComponentId,
                out value,
                key);

            // A read that fails, or any value other than 1 such as 0, counts as not installed.
            return success && value == 1;
        }
    }
}

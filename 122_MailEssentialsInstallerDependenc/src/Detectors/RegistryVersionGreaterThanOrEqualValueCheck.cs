/*
 * Registry check that passes when a string value parses as a System.Version at least as high as
 * Value.
 */
using System;
using System.Xml.Serialization;

namespace MailEssentials.Installer.Dependencies.Detectors
{
    [Serializable]
    public class RegistryVersionGreaterThanOrEqualValueCheck : RegistryValueCheck
    {
        [XmlAttribute]
        public string Value { get; set; }

        public override bool VerifyValue(object registryValue)
        {
            // Non-string values, including null, fail without any parsing.
            return (registryValue is string && VerifyStringVersionValue((string)registryValue));
        }

        private bool VerifyStringVersionValue(string registryValue)
        {
            // Versions compare by component: "10.0" is at least "9.5". An undefined component
            // ranks lower, so "1.2" falls below "1.2.0". A malformed string makes the constructor
            // throw.
            var expectedValue = new Version(Value);
            var actualValue = new Version(registryValue);

            return actualValue >= expectedValue;
        }
    }
}

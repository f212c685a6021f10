/*
 * Abstract base for checks on single registry values. Name selects the value that RegistryDetector
 * reads and passes to VerifyValue.
 */
using System;
using System.Xml.Serialization;
using MailEssentials.Installer.Dependencies.Contracts;

namespace MailEssentials.Installer.Dependencies.Detectors
{
    [Serializable]
    public abstract class RegistryValueCheck : IRegistryValueCheck
    {
        [XmlAttribute]
        public string Name { get; set; }

        public abstract bool VerifyValue(object registryValue);
    }
}

/*
 * Condition that holds when the target's VersionNt lies in an inclusive range and, unless Type is
 * Any, the target's server or non-server kind matches Type. A bound of 0 means that side is open.
 * Both constructors and the XML defaults use 0, so an element without attributes matches every
 * version and kind.
 */
using System;
using System.ComponentModel;
using IContainer = MailEssentials.Utilities.Composition.IContainer;
using System.Xml.Serialization;
using MailEssentials.Installer.Common;
using MailEssentials.Installer.Dependencies.Cfg.Model;
using MailEssentials.Installer.Dependencies.Contracts;
using MailEssentials.Utilities.Composition;

namespace MailEssentials.Installer.Dependencies.Conditions
{
    public class OsVersionCondition : ConditionBase
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor; it leaves both bounds open and Type
        /// as Any.
        /// </summary>
        public OsVersionCondition()
            : this(0, 0)
        {
        }

        public OsVersionCondition(int minimumOsVersion, int maximumOsVersion = 0)
        {
            MinimumOsVersion = minimumOsVersion;
            MaximumOsVersion = maximumOsVersion;
            Type = OperatingSystemType.Any;
        }

        /// <summary>
        /// With DefaultValue(0), XmlSerializer omits the attribute on save when the value is 0, and
        /// the constructor restores 0 on load.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(0)]
        public int MaximumOsVersion { get; set; }


        [XmlAttribute]
        [DefaultValue(0)]
        public int MinimumOsVersion { get; set; }


        [XmlAttribute]
        [DefaultValue(OperatingSystemType.Any)]
        public OperatingSystemType Type { get; set; }


        public override bool RequirementMet(IContainer container)
        {
            int max = MaximumOsVersion;
            int min = MinimumOsVersion;

            // Example: min 5 with max 0 widens to 5 through int.MaxValue, so a VersionNt of 5 or
            // above passes and 4 fails.
            if (max == 0)
            {
                max = int.MaxValue;
            }

            if (min == 0)
            {
                min = int.MinValue;
            }

            ITargetEnvironment target = container.Resolve<ITargetEnvironment>();

            // The XOR is true when Type is Server but the target is not a server, or when Type is
            // any other value except Any and the target is a server. Either mismatch rejects
            // before the version is checked.
            if (Type != OperatingSystemType.Any && (Type == OperatingSystemType.Server ^ target.IsWindowsServer))
            {
                return false;
            }

            if (target.VersionNt >= min && target.VersionNt <= max)
            {
                return true;
            }

            return false;
        }
    }
}

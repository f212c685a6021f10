/*
 * Condition that matches the target's bitness against the Bitness flags. A value carrying Any
 * always matches, Target64Bit matches a 64-bit target, Target32Bit matches a target that is not
 * 64-bit, and a value with both flags matches either.
 */
using System.Xml.Serialization;
using MailEssentials.Installer.Common;
using MailEssentials.Installer.Dependencies.Cfg.Model;
using MailEssentials.Installer.Dependencies.Contracts;
using MailEssentials.Utilities.Composition;

namespace MailEssentials.Installer.Dependencies.Conditions
{
    public class OperatingSystemBitnessCondition : ConditionBase
    {
        [XmlAttribute("Bitness")]
        public TargetBitness Bitness { get; set; }


        public override bool RequirementMet(IContainer container)
        {
            var target = container.Resolve<ITargetEnvironment>();

            // HasFlag is true when every bit of its argument is also set in Bitness.
            if (Bitness.HasFlag(TargetBitness.Any))
            {
                return true;
            }

            if (Bitness.HasFlag(TargetBitness.Target64Bit) && target.Is64Bit)
            {
                return true;
            }

            if (Bitness.HasFlag(TargetBitness.Target32Bit) && target.Is64Bit == false)
            {
                return true;
            }

            // None of the requested flags fit the target.
            return false;
        }
    }
}

/*
 * Condition that holds only when IExchangeInformation reports a present installation whose Version
 * lies in the inclusive range set by MinimumVersion and MaximumVersion, compared by the enum's
 * integer values.
 */
using System;
using System.Xml.Serialization;
using MailEssentials.Installer.Common;
using MailEssentials.Installer.Dependencies.Cfg.Model;
using MailEssentials.Installer.Dependencies.Contracts;
using MailEssentials.Utilities.Composition;

namespace MailEssentials.Installer.Dependencies.Conditions
{
    public class ExchangeVersionPresentCondition : ConditionBase
    {
        [XmlAttribute]
        public ExchangeVersion MinimumVersion { get; set; }
        
        [XmlAttribute]
        public ExchangeVersion MaximumVersion { get; set; }

        public override bool RequirementMet(IContainer container)
        {
            IExchangeInformation ei = container.Resolve<IExchangeInformation>();
            if (ei.IsPresent == false)
            {
                // An absent installation fails whatever range is configured.
                return false;
            }

            if (MinimumVersion == MaximumVersion && ei.Version == MinimumVersion)
            {
                return true;
            }

            // The bounds are reordered, so swapped attributes still work: with Minimum cast to 4
            // and Maximum to 2, min is 2, max is 4, and a version of 3 passes. An attribute left
            // out keeps the enum's zero value, so giving only MinimumVersion yields the range from
            // zero up to it.
            var max = (ExchangeVersion)Math.Max((int)MaximumVersion, (int)MinimumVersion);
            var min = (ExchangeVersion)Math.Min((int)MaximumVersion, (int)MinimumVersion);
            if ((int)min > (int)ei.Version || (int)ei.Version > (int)max)
            {
                return false;
            }

            return true;
        }
    }
}

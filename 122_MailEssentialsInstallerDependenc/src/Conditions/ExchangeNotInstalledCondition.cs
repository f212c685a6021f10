/*
 * Condition that holds when the IExchangeInformation resolved from the container reports IsPresent
 * as false.
 */
using MailEssentials.Installer.Common;
using MailEssentials.Installer.Dependencies.Cfg.Model;
using MailEssentials.Installer.Dependencies.Contracts;
using MailEssentials.Utilities.Composition;

namespace MailEssentials.Installer.Dependencies.Conditions
{
    public class ExchangeNotInstalledCondition : ConditionBase
    {
        public override bool RequirementMet(IContainer container)
        {
            var information = container.Resolve<IExchangeInformation>();
            // A Not operand on ExchangeInstalledCondition gives the same result, so either form
            // can appear in configuration.
            return information.IsPresent == false;
        }
    }
}

/*
 * Converts disclaimer plugin settings into target disclaimers. The global template becomes one
 * domain disclaimer for each local domain except localhost. Each policy's template then becomes
 * one user disclaimer for each user assigned to that policy. Templates are looked up in
 * SourceConfiguration by Id, and a missing template creates nothing. Template text is rewritten by
 * ReplaceADVariables. Every created disclaimer is named with a fixed prefix plus the template
 * name, so several disclaimers can share one name.
 */
using System.Linq;
using MailEssentials.Configuration;
using MailEssentials.Configuration.Sections;
using MailEssentials.Logger;
using Ninja.Plugins.Disclaimers;
using NinjaImporter.NinjaSettings;

namespace NinjaImporter.Translators
{
    [SourceNinjaSettingClass(typeof(DisclaimersPluginSettings))]
    class DisclaimerSettingsTranslator : NinjaToLandetroSettingsTranslator<DisclaimersPluginSettings>
    {
        private static readonly ILogger Log = LogManager.GetLogger("Disclaimers");

        public override void Translate(DisclaimersPluginSettings settings, IConfiguration targetConfiguration)
        {
            Log.Info(">> Translating disclaimer settings");
            // Domain disclaimers are created before the per-user policy disclaimers.
            SetGlobalDisclaimer(settings, targetConfiguration);
            SetPolicyDiscliamers(settings, targetConfiguration);

            Log.Info("<< Translating disclaimer settings");
        }

        private void SetGlobalDisclaimer(DisclaimersPluginSettings settings, IConfiguration targetConfiguration)
        {
            // FirstOrDefault gives null when no template has the configured Id, and the method
            // then returns without creating anything.
            var disclaimerTemplate = SourceConfiguration.DisclaimerTemplates.Cast<Template>()
                .Where(x => x.Id.Equals(settings.GlobalSettings.Template)).FirstOrDefault();
            if (disclaimerTemplate == null) return;
            foreach (LocalDomain domain in targetConfiguration.LocalDomains)
            {
                // The comparison is case-insensitive through ToLower, so "LocalHost" is skipped
                // too. For example, three local domains including localhost give two disclaimers.
                if(!domain.Domain.ToLower().Equals("localhost")) SetDomainDisclaimer(settings, targetConfiguration, domain.Domain, disclaimerTemplate);
            }
        }

        private void SetDomainDisclaimer(
            DisclaimersPluginSettings settings, IConfiguration targetConfiguration, string domain, Template globalDisclaimer
        )
        {
            Log.Info("Disclaimer Name: [{0}]", globalDisclaimer.Name);
            // Create is called once per domain, so each domain gets its own disclaimer with the
            // same name.
            Disclaimer newDisclaimer = targetConfiguration.Disclaimers.Create("[ZENVIVIO] - " + globalDisclaimer.Name);
            // The enabled state comes from the global EnableDisclaimers flag, not from the
            // template.
            newDisclaimer.Enabled = settings.GlobalSettings.EnableDisclaimers;
            newDisclaimer.Type = DisclaimerType.Domain;
            newDisclaimer.DisclaimerTarget = domain;
            newDisclaimer.Html = ReplaceADVariables(globalDisclaimer.TextHtmlPart);
            newDisclaimer.Text = ReplaceADVariables(globalDisclaimer.TextPlainPart);

            // Only Bottom maps to BelowMessage; any other position is placed above the message.
            if (globalDisclaimer.TemplatePosition == TemplatePosition.Bottom)
                newDisclaimer.Position = DisclaimerPosition.BelowMessage;
            else
                newDisclaimer.Position = DisclaimerPosition.AboveMessage;

            newDisclaimer.HtmlEncoding = HtmlEncodingMode.Placeholders;
            newDisclaimer.TextEncoding = TextEncodingMode.Placeholders;
        }
        
        private void SetPolicyDiscliamers(
            DisclaimersPluginSettings settings, IConfiguration targetConfiguration)
        {
            Log.Info("Number of Policy Disclaimers: [{0}]",
                settings.Policies.OfType<DisclaimersPolicy>().Count());
            foreach (var policy in settings.Policies.OfType<DisclaimersPolicy>())
            {
                Log.Info("Starting policy [{0}]",policy.Name);
                
                // Each assigned user's Id is turned into an octet string, which becomes the
                // disclaimer target.
                var users = SourceConfiguration.GetUsersAssignedToPolicy(policy);
                foreach (var user in users)
                {
                    // The template is looked up again for every user. If a policy's template is
                    // missing, no user gets a disclaimer, but the start and stop messages are
                    // still logged.
                    SetUserDisclaimer(settings, targetConfiguration, policy, user.Id.AsOctetString());
                }

                Log.Info("Stopping policy [{0}]",policy.Name);
            }
        }

        private void SetUserDisclaimer(
            DisclaimersPluginSettings settings, IConfiguration targetConfiguration,
            DisclaimersPolicy policy, string user)
        {
            var disclaimerTemplate = SourceConfiguration.DisclaimerTemplates.Cast<Template>()
                .Where(x => x.Id.Equals(policy.Template)).FirstOrDefault();
            if (disclaimerTemplate == null) return;
            Disclaimer newDisclaimer = targetConfiguration.Disclaimers.Create("[ZENVIVIO] - " + disclaimerTemplate.Name);
            // Enablement follows the policy rather than the global flag.
            newDisclaimer.Enabled = policy.Enabled;
            newDisclaimer.Type = DisclaimerType.User;
            newDisclaimer.DisclaimerTarget = user;
            newDisclaimer.Html = ReplaceADVariables(disclaimerTemplate.TextHtmlPart);
            newDisclaimer.Text = ReplaceADVariables(disclaimerTemplate.TextPlainPart);

            if (disclaimerTemplate.TemplatePosition == TemplatePosition.Bottom)
                newDisclaimer.Position = DisclaimerPosition.BelowMessage;
            else
                newDisclaimer.Position = DisclaimerPosition.AboveMessage;

            newDisclaimer.HtmlEncoding = HtmlEncodingMode.Placeholders;
            newDisclaimer.TextEncoding = TextEncodingMode.Placeholders;
        }

        /// <summary>
        /// Creates one disabled domain disclaimer per source template, named with the bare template
        /// name and targeting a fixed placeholder domain.
        /// </summary>
        private void SetAllDisclaimers(
            DisclaimersPluginSettings settings, IConfiguration targetConfiguration)
        {
            foreach (Template tt in SourceConfiguration.DisclaimerTemplates)
            {
                Disclaimer newDisclaimer = targetConfiguration.Disclaimers.Create(tt.Name);
                newDisclaimer.Enabled = false;
                newDisclaimer.Type = DisclaimerType.Domain;
                newDisclaimer.DisclaimerTarget = "sampledomain.com";
                newDisclaimer.Html = ReplaceADVariables(tt.TextHtmlPart);
                newDisclaimer.Text = ReplaceADVariables(tt.TextPlainPart);

                if (tt.TemplatePosition == TemplatePosition.Bottom)
                    newDisclaimer.Position = DisclaimerPosition.BelowMessage;
                else
                    newDisclaimer.Position = DisclaimerPosition.AboveMessage;

                newDisclaimer.HtmlEncoding = HtmlEncodingMode.Placeholders;
                newDisclaimer.TextEncoding = TextEncodingMode.Placeholders;
            }
        }

        /// <summary>
        /// Rewrites each percent-delimited token into its bracketed form with sequential Replace
        /// calls. For example, "Call %ad_mobile%" becomes "Call [ad_telmobile]". Each token
        /// includes its closing %, so %ad_co% never matches inside %ad_company%. Text with no
        /// tokens is returned unchanged.
        /// </summary>
        private string ReplaceADVariables(string disclaimer)
        {
            disclaimer = disclaimer.Replace("%ad_l%", "[ad_city]");
            disclaimer = disclaimer.Replace("%ad_company%", "[ad_company]");
            disclaimer = disclaimer.Replace("%ad_co%", "[ad_country]");
            disclaimer = disclaimer.Replace("%ad_department%", "[ad_department]");
            disclaimer = disclaimer.Replace("%ad_disaplyName%", "[ad_displayname]");
            disclaimer = disclaimer.Replace("%ad_mail%", "[ad_email]");
            disclaimer = disclaimer.Replace("%ad_facsimileTelephoneNumber%", "[ad_telfax]");
            disclaimer = disclaimer.Replace("%ad_givenName%", "[ad_firstname]");
            disclaimer = disclaimer.Replace("%ad_homePhone%", "[ad_telhome]");
            disclaimer = disclaimer.Replace("%ad_initials%", "[ad_initials]");
            disclaimer = disclaimer.Replace("%ad_ipPhone%", "[ad_telipphone]");
            disclaimer = disclaimer.Replace("%ad_sn%", "[ad_lastname]");
            disclaimer = disclaimer.Replace("%ad_mobile%", "[ad_telmobile]");
            disclaimer = disclaimer.Replace("%ad_physicalDeliveryOfficeName%", "[ad_office]");
            disclaimer = disclaimer.Replace("%ad_postOfficeBox%", "[ad_pobox]");
            disclaimer = disclaimer.Replace("%ad_pager%", "[ad_telpager]");
            disclaimer = disclaimer.Replace("%ad_st%", "[ad_state]");
            disclaimer = disclaimer.Replace("%ad_streetAddress%", "[ad_street]");
            disclaimer = disclaimer.Replace("%ad_telephoneNumber%", "[ad_telnumber]");
            disclaimer = disclaimer.Replace("%ad_title%", "[ad_jobtitle]");
            disclaimer = disclaimer.Replace("%ad_wWWHomePage%", "[ad_webpage]");
            disclaimer = disclaimer.Replace("%ad_postalCode%", "[ad_zipcode]");
            return disclaimer;
        }
    }
}

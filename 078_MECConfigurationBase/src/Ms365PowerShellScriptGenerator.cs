/*
 * Builds Microsoft 365 PowerShell setup scripts from .ps1 templates embedded in this assembly. The
 * Graph app script is returned exactly as loaded, with no substitution. The gateway script first
 * validates the gateway public IP text through Ms365GatewayPublicIps.Check and throws on an
 * invalid or missing entry. Only then does it quote each range as a PowerShell literal, join the
 * ranges with commas and replace the two double-brace tokens, the second with a boolean that is
 * $true only in MailEssentials quarantine mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace MEC.Configuration.Base
{
    /// <summary>
    /// Renders the Microsoft 365 PowerShell scripts from the .ps1 templates that are embedded
    /// into this assembly, replacing the double-brace tokens with the validated values.
    /// </summary>
    public static class Ms365PowerShellScriptGenerator
    {
        private const string GatewayPublicIpsToken = "{{GATEWAY_PUBLIC_IPS}}";
        private const string TrustGatewayToken = "{{TRUST_GATEWAY}}";

        private const string TemplateResourceName =
            "MEC.Configuration.Base.Ms365ExoSetupTemplate.ps1";
        private const string GraphSetupTemplateResourceName =
            "MEC.Configuration.Base.Ms365GraphAppSetupTemplate.ps1";

        /// <summary>Microsoft Graph app setup script with no create/reuse/secret inputs.</summary>
        public static string GenerateGraphAppSetup()
        {
            return LoadTemplate(GraphSetupTemplateResourceName);
        }

        public static string Generate(string gatewayPublicIps, Ms365QuarantineMode quarantineMode)
        {
            // Any quarantine mode other than MailEssentials writes $false into the script.
            bool trustGateway = quarantineMode == Ms365QuarantineMode.MailEssentials;

            List<string> ipRanges;
            string invalidEntry;
            Ms365GatewayIpsStatus ipStatus = Ms365GatewayPublicIps.Check(
                gatewayPublicIps, out ipRanges, out invalidEntry);
            // Invalid is tested before Missing, and its message names the offending entry that
            // Check returned; ipRanges is used only after both checks pass.
            if (ipStatus == Ms365GatewayIpsStatus.Invalid)
            {
                throw new InvalidOperationException("Gateway public IPs entry '" + invalidEntry
                    + "' is not a public IPv4 address or CIDR range from /24 to /32.");
            }
            if (ipStatus == Ms365GatewayIpsStatus.Missing)
            {
                throw new InvalidOperationException(
                    quarantineMode == Ms365QuarantineMode.MailEssentials
                        ? "Gateway public IPs is required for MailEssentials quarantine mode."
                        : "Gateway public IPs is required for Microsoft 365 quarantine mode.");
            }

            // Each range becomes a quoted literal, so a checked list of ranges x and y replaces
            // the token with 'x', 'y'.
            string ipArrayBody = string.Join(", ",
                ipRanges.Select(QuotePwshString).ToArray());

            string template = LoadTemplate();

            // The IP ranges come from Ms365GatewayPublicIps.Check and are emitted as quoted
            // PowerShell string literals; TrustGateway is a fixed boolean literal.
            string script = template
                .Replace(GatewayPublicIpsToken, ipArrayBody)
                .Replace(TrustGatewayToken, trustGateway ? "$true" : "$false");
            return script;
        }

        private static string LoadTemplate()
        {
            return LoadTemplate(TemplateResourceName);
        }

        /// <summary>
        /// Reads the named manifest resource as UTF-8 text, letting a byte order mark override that
        /// encoding; a missing resource throws instead of returning null.
        /// </summary>
        private static string LoadTemplate(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            using (Stream stream = asm.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    throw new InvalidOperationException(
                        "Ms365 PowerShell template not found as embedded resource: " + resourceName);
                }
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Wraps the value in single quotes and doubles each embedded single quote, as PowerShell
        /// requires inside a verbatim string; for example it's becomes 'it''s', and null becomes
        /// ''.
        /// </summary>
        private static string QuotePwshString(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }
    }
}

// The translator of the anti-spam settings section, which the rule processors are written for and the importer's
// factory creates: the global rules go through GlobalAntiSpamRuleProcessor, each enabled policy's rules through a
// PolicyAntiSpamRuleProcessor for that policy's users.
using System.Linq;
using MailEssentials.Configuration;
using MailEssentials.Logger;
using Ninja.Plugins.AntiSpamPlugin;

namespace NinjaImporter.Translators
{
	[SourceNinjaSettingClass(typeof(AntiSpamPluginSettings))]
	public class AntiSpamSettingsTranslator : NinjaToLandetroSettingsTranslator<AntiSpamPluginSettings>
	{
		private static readonly ILogger Log = LogManager.GetLogger("AntispamTranslator");

		public override void Translate(AntiSpamPluginSettings settings, IConfiguration targetConfiguration)
		{
			Log.Info("Translating global anti-spam rules");
			var global = new GlobalAntiSpamRuleProcessor { ZenvivioConfiguration = SourceConfiguration };
			foreach (AntiSpamRuleBase rule in settings.GlobalSettings.Rules)
				global.ProcessRule(targetConfiguration, rule);
			if (global.EnableCharsetFiltering)
				targetConfiguration.CharsetFiltering.Enabled = true;

			foreach (AntiSpamPolicy policy in settings.Policies.Cast<AntiSpamPolicy>().Where(p => p.Enabled))
			{
				Log.Info("Translating anti-spam policy [{0}]", policy.Name);
				var processor = new PolicyAntiSpamRuleProcessor { ZenvivioConfiguration = SourceConfiguration, Policy = policy };
				foreach (AntiSpamRuleBase rule in policy.Rules)
					processor.ProcessRule(targetConfiguration, rule);
			}
		}
	}
}

/*
 * Copies only the greylisting enabled flag from the source greylisting settings into the target
 * configuration and logs its value. Nothing else from those settings is translated here.
 */
using NinjaImporter.NinjaServices;
using Ninja.Core;
using Ninja.Core.ConnectionFiltering;
using Ninja.Core.GeneralSettings;
using MailEssentials.Configuration;
using MailEssentials.Logger;

namespace NinjaImporter.Translators
{
	[SourceNinjaSettingClass(typeof(GreyListingSettings))]
	public class GreylistSettingsTranslator : NinjaToLandetroSettingsTranslator<GreyListingSettings>
	{
		public static ILogger Log = LogManager.GetLogger("GreylistTranslator");

		public override void Translate(GreyListingSettings settings, IConfiguration targetConfiguration)
		{
			Log.Info("Translating greylist configuration [Enabled: {0}]", settings.GreyListingEnabled);
			targetConfiguration.Greylisting.Enabled = settings.GreyListingEnabled;
		}
	}
}

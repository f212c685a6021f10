using System;
using System.Collections.Generic;
using System.Linq;
using NinjaImporter.NinjaServices;
using NinjaImporter.NinjaSettings;
using Ninja.Core;
using MailEssentials.Configuration;
using MailEssentials.Configuration.Sections;

namespace NinjaImporter.Translators
{
	[SourceNinjaSettingClass(typeof(NinjaLocalDomains))]
	public class LocalDomainsTranslator : NinjaToLandetroSettingsTranslator<NinjaLocalDomains>
	{
		public override void Translate(NinjaLocalDomains settings, IConfiguration targetConfiguration)
		{
			// Build list of names to add to the local domains store
			List<string> allowedDomains = targetConfiguration.LocalDomains.Select(domain => domain.Domain.ToLower()).ToList();

			foreach (Ninja.Core.Domain domain in settings)
			{

				// Skip domains that are already in the LANDETRO dataabase as local domains
				if (allowedDomains.Contains(domain.Name.ToLower()))
					continue;

				// Add new local domain to the database
				targetConfiguration.LocalDomains.Add(domain.Name, (string)null);

			}

		}
	}
}

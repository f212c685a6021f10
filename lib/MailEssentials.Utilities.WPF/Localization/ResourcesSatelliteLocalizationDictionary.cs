using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace MailEssentials.Utilities.WPF.Localization
{
	public static class LocalizationDictionaryExtensions
	{
		/// <summary>The text of a key that belongs to no particular view.</summary>
		public static string Translate(this ILocalizationDictionary dictionary, string key)
		{
			return dictionary.Translate(null, key);
		}
	}

	/// <summary>
	/// Texts of one language from an assembly's string resources (.resx): the neutral ones in the
	/// assembly itself, the others in its satellite assemblies (&lt;culture&gt;\&lt;name&gt;.resources.dll beside it).
	/// A text is found by its key, else by "id_key".
	/// </summary>
	public class ResourcesSatelliteLocalizationDictionary : ILocalizationDictionary
	{
		private readonly ResourceManager[] _resources;

		private ResourcesSatelliteLocalizationDictionary(Assembly assembly, CultureInfo culture)
		{
			Culture = culture;
			_resources = assembly.GetManifestResourceNames()
				.Where(n => n.EndsWith(".resources", StringComparison.Ordinal))
				.Select(n => new ResourceManager(n.Substring(0, n.Length - ".resources".Length), assembly))
				.ToArray();
		}

		public CultureInfo Culture { get; private set; }

		public static ResourcesSatelliteLocalizationDictionary Create(Assembly assembly, CultureInfo culture)
		{
			return new ResourcesSatelliteLocalizationDictionary(assembly, culture);
		}

		/// <summary>A dictionary for each culture that has a satellite assembly of the calling assembly.</summary>
		public static IEnumerable<ResourcesSatelliteLocalizationDictionary> DiscoverSatellites()
		{
			Assembly assembly = Assembly.GetCallingAssembly();
			string folder = Path.GetDirectoryName(assembly.Location);
			string satellite = assembly.GetName().Name + ".resources.dll";
			var found = new List<ResourcesSatelliteLocalizationDictionary>();
			foreach (string dir in Directory.GetDirectories(folder))
			{
				if (!File.Exists(Path.Combine(dir, satellite)))
					continue;
				CultureInfo culture;
				try
				{
					culture = new CultureInfo(Path.GetFileName(dir));
				}
				catch (CultureNotFoundException)
				{
					continue;
				}
				found.Add(Create(assembly, culture));
			}
			return found;
		}

		public string Translate(string id, string key)
		{
			foreach (ResourceManager resources in _resources)
			{
				string text = resources.GetString(key, Culture) ?? (id == null ? null : resources.GetString(id + "_" + key, Culture));
				if (text != null)
					return text;
			}
			return null;
		}
	}
}

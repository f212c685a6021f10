// The importer's own parts that its files use: the settings marker, the attribute
// that names the settings class a translator takes, the factory that finds that translator, the user found in the
// directory, and the octet-string form of a directory object's GUID that the user lists store.
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using MailEssentials.Utilities.Identity;

namespace NinjaImporter.NinjaSettings
{
	/// <summary>A section of the imported product's settings (one settings file).</summary>
	public interface INinjaSettings
	{
	}
}

namespace NinjaImporter
{
	/// <summary>The settings class a translator translates.</summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class SourceNinjaSettingClassAttribute : Attribute
	{
		public SourceNinjaSettingClassAttribute(Type settingClass)
		{
			SettingClass = settingClass;
		}

		public Type SettingClass { get; private set; }
	}

	public static class SettingsTranslatorFactory
	{
		/// <summary>A new translator of this assembly whose SourceNinjaSettingClass is the section's class; null when there is none.</summary>
		public static INinjaToLandetroSettingsTranslator GetTranslatorFor(NinjaSettings.INinjaSettings section)
		{
			Type translator = typeof(SettingsTranslatorFactory).Assembly.GetTypes().FirstOrDefault(t =>
				!t.IsAbstract && typeof(INinjaToLandetroSettingsTranslator).IsAssignableFrom(t) &&
				t.GetCustomAttributes(typeof(SourceNinjaSettingClassAttribute), false).Cast<SourceNinjaSettingClassAttribute>()
					.Any(a => a.SettingClass == section.GetType()));
			return translator == null ? null : (INinjaToLandetroSettingsTranslator)Activator.CreateInstance(translator);
		}
	}

	public static class GuidExtensions
	{
		/// <summary>The GUID's bytes as an LDAP octet string (\xx per byte), the form the user lists keep directory objects in.</summary>
		public static string AsOctetString(this Guid id)
		{
			StringBuilder text = new StringBuilder();
			foreach (byte b in id.ToByteArray())
				text.Append('\\').Append(b.ToString("x2"));
			return text.ToString();
		}
	}
}

// Imported by the translators; nothing of it is used here.
namespace NinjaImporter.NinjaServices { }

namespace NinjaImporter.NinjaSettings
{
	/// <summary>A mail user of the directory, with the policies of the imported product assigned to it.</summary>
	public class UserInfo
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public string Mail { get; set; }
		public string Path { get; set; }
		public SecurityIdentifier Sid { get; set; }
	}
}

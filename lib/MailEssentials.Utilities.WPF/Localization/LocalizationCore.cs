using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

namespace MailEssentials.Utilities.WPF.Localization
{
	/// <summary>Texts of one language, looked up by an id (a view or command) and a key.</summary>
	public interface ILocalizationDictionary
	{
		/// <summary>The text, or null when the dictionary has none.</summary>
		string Translate(string id, string key);
	}

	/// <summary>
	/// A language file as stored: &lt;language&gt;&lt;entry id="..." key="..."&gt;text&lt;/entry&gt;...&lt;/language&gt;.
	/// </summary>
	[XmlRoot("language")]
	public class SerializableLanguageStore
	{
		public class Entry
		{
			[XmlAttribute("id")] public string Id { get; set; }
			[XmlAttribute("key")] public string Key { get; set; }
			[XmlText] public string Text { get; set; }
		}

		[XmlElement("entry")]
		public List<Entry> Entries { get; set; } = new List<Entry>();

		public static SerializableLanguageStore Load(Stream stream)
		{
			return (SerializableLanguageStore)new XmlSerializer(typeof(SerializableLanguageStore)).Deserialize(stream);
		}
	}

	public class XmlLocalizationDictionary : ILocalizationDictionary
	{
		private readonly Dictionary<string, string> _texts = new Dictionary<string, string>();

		public XmlLocalizationDictionary(SerializableLanguageStore store)
		{
			foreach (SerializableLanguageStore.Entry entry in store.Entries)
				_texts[entry.Id + "/" + entry.Key] = entry.Text;
		}

		public string Translate(string id, string key)
		{
			string text;
			return _texts.TryGetValue(id + "/" + key, out text) ? text : null;
		}
	}

	/// <summary>The registered dictionaries by culture and the one in use.</summary>
	public class LocalizationCore
	{
		/// <summary>The culture in use (the one last switched to).</summary>
		public static readonly LocalizationCore Instance = new LocalizationCore();

		public CultureInfo Culture { get; private set; }

		private static readonly Dictionary<string, ILocalizationDictionary> Dictionaries = new Dictionary<string, ILocalizationDictionary>();
		private static ILocalizationDictionary _current = new XmlLocalizationDictionary(new SerializableLanguageStore());

		public static void RegisterDictionary(CultureInfo culture, ILocalizationDictionary dictionary)
		{
			Dictionaries[culture.Name] = dictionary;
		}

		/// <summary>Uses the culture's dictionary, else its parent's; keeps the current one when neither is registered.</summary>
		public static void SwitchDictionary(CultureInfo culture)
		{
			ILocalizationDictionary dictionary;
			if (Dictionaries.TryGetValue(culture.Name, out dictionary) || Dictionaries.TryGetValue(culture.Parent.Name, out dictionary))
			{
				_current = dictionary;
				Instance.Culture = culture;
			}
		}

		public static ILocalizationDictionary GetCurrentDictionary()
		{
			return _current;
		}
	}
}

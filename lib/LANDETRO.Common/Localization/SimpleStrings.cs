using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Xml;

namespace LANDETRO.Common.Localization
{
	/// <summary>
	/// Strings by ID from the XML strings file beside the program (Strings.xml, or
	/// Strings.&lt;culture&gt;.xml for the UI culture when there is one; in a web site, which has
	/// neither, the site's strings/strings.xml):
	/// &lt;strings&gt;&lt;string id="..."&gt;text&lt;/string&gt;&lt;/strings&gt;.
	/// An ID that the file lacks gives the ID itself back.
	/// </summary>
	public class SimpleStrings : ISupportInitialize
	{
		private static readonly Dictionary<string, Dictionary<string, string>> _files =
			new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

		private Dictionary<string, string> _strings;

		public void BeginInit() { }

		public void EndInit()
		{
			_strings = Load(CultureInfo.CurrentUICulture);
		}

		public string GetString(string id)
		{
			if (_strings == null)
				EndInit();
			string text;
			return _strings.TryGetValue(id, out text) ? text : id;
		}

		/// <summary>The string for the ID, or null when the strings file lacks it.</summary>
		public static string Lookup(string id)
		{
			string text;
			return Load(CultureInfo.CurrentUICulture).TryGetValue(id, out text) ? text : null;
		}

		private static Dictionary<string, string> Load(CultureInfo culture)
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			string file = Path.Combine(dir, "Strings." + culture.Name + ".xml");
			if (culture.Name.Length == 0 || !File.Exists(file))
				file = Path.Combine(dir, "Strings.xml");
			if (!File.Exists(file))
				file = Path.Combine(Path.Combine(dir, "strings"), "strings.xml");
			lock (_files)
			{
				Dictionary<string, string> strings;
				if (_files.TryGetValue(file, out strings))
					return strings;
				strings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				if (File.Exists(file))
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(file);
					foreach (XmlElement node in doc.SelectNodes("/strings/string"))
						strings[node.GetAttribute("id")] = node.InnerText;
				}
				_files[file] = strings;
				return strings;
			}
		}
	}
}

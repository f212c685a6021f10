using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Xml;

namespace LANDETRO.Common.Web.Localization
{
	/// <summary>
	/// The strings of the web pages, read from XML string files:
	///   &lt;strings&gt;&lt;string id="/Page_aspx.ControlID"&gt;text&lt;/string&gt;...&lt;/strings&gt;
	/// The English file is Source/ResourceFileName; the translation for the current UI language is
	/// Source/&lt;language&gt;/ResourceFileName. A string missing from the translation comes from the
	/// English file. Ids match without case (ASP.NET names page classes in lower case).
	/// </summary>
	public class StringsProvider : Control, ISupportInitialize
	{
		string source = "~/strings";
		string resourceFileName = "strings.xml";
		Hashtable english;
		Hashtable translation;

		[DefaultValue("~/strings"), Description("Localization strings base")]
		public string Source
		{
			get { return source; }
			set { source = value; english = null; }
		}

		[DefaultValue("strings.xml")]
		public string ResourceFileName
		{
			get { return resourceFileName; }
			set { resourceFileName = value; english = null; }
		}

		/// <summary>The string, or null when no string file has it.</summary>
		public string GetString(string strStringID)
		{
			bool returnedEnglish = false;
			return GetString(strStringID, ref returnedEnglish);
		}

		/// <summary>The string, or null; returnedEnglish tells that the translation lacked it.</summary>
		public string GetString(string strStringID, ref bool returnedEnglish)
		{
			Load();
			string str = translation == null ? null : (string)translation[strStringID];
			if (str != null)
				return str;
			str = (string)english[strStringID];
			returnedEnglish = str != null && !IsEnglish();
			return str;
		}

		/// <summary>The string of the page or user control that holds the control (this provider when
		/// null): id "/&lt;class&gt;.strStringID", else strStringID itself.</summary>
		public string GetString(Control control, string strStringID)
		{
			TemplateControl page = (control ?? this) as TemplateControl ?? (control ?? this).TemplateControl;
			if (page != null)
			{
				string name = page.ToString();
				string str = GetString("/" + name.Substring(name.LastIndexOf('.') + 1) + "." + strStringID);
				if (str != null)
					return str;
			}
			return GetString(strStringID);
		}

		public void BeginInit()
		{
		}

		/// <summary>Properties are set: the files are read again on the next string.</summary>
		public void EndInit()
		{
			english = null;
		}

		void Load()
		{
			if (english != null)
				return;
			string dir = MapPath(source);
			translation = IsEnglish() ? null : ReadFile(Path.Combine(Path.Combine(dir, Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName), resourceFileName));
			english = ReadFile(Path.Combine(dir, resourceFileName)) ?? new Hashtable(StringComparer.OrdinalIgnoreCase);
		}

		static bool IsEnglish()
		{
			CultureInfo ui = Thread.CurrentThread.CurrentUICulture;
			return ui.TwoLetterISOLanguageName == "en" || ui.TwoLetterISOLanguageName == "iv";
		}

		static string MapPath(string path)
		{
			if (!path.StartsWith("~") && !path.StartsWith("/"))
				return path;
			if (HttpContext.Current != null)
				return HttpContext.Current.Server.MapPath(path);
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('~', '/'));
		}

		static Hashtable ReadFile(string file)
		{
			if (!File.Exists(file))
				return null;
			Hashtable strings = new Hashtable(StringComparer.OrdinalIgnoreCase);
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(file);
			foreach (XmlElement str in doc.SelectNodes("/strings/string"))
				strings[str.GetAttribute("id")] = str.InnerText;
			return strings;
		}
	}
}

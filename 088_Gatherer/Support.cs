// Small types of the Gatherer that its files use: the legal view's contract, the
// product folder list entry, the parent process lookup, and the string table front (Resource, LocalizationString)
// over TranslatedText.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Gatherer.Types;

namespace Gatherer
{
	/// <summary>The legal agreement screen.</summary>
	public interface ILegalView : IEnhancedView
	{
	}

	/// <summary>The localized texts: Resource.ResourceManager[key] is the text of TranslatedText in the UI language.</summary>
	public static class Resource
	{
		public static readonly TextTable ResourceManager = new TextTable();

		public class TextTable
		{
			public string this[string name]
			{
				get { return TranslatedText.LocalizedStrings[name].ToString(CultureInfo.CurrentUICulture); }
			}
		}
	}

	public static class ParentProcessUtilities
	{
		/// <summary>The process that started this one (the current process when that one is gone).</summary>
		public static Process GetParentProcess()
		{
			Process current = Process.GetCurrentProcess();
			try
			{
				// /proc/<pid>/stat: "pid (name) state ppid ..."
				string stat = File.ReadAllText("/proc/" + current.Id + "/stat");
				string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
				return Process.GetProcessById(int.Parse(fields[1]));
			}
			catch (Exception)
			{
				return current;
			}
		}
	}
}

namespace Gatherer.Types
{
	/// <summary>One text in English, German, French, Spanish, Dutch and Italian.</summary>
	public class LocalizationString
	{
		private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

		public LocalizationString(string english, string german, string french, string spanish, string dutch, string italian)
		{
			texts["en"] = english;
			texts["de"] = german;
			texts["fr"] = french;
			texts["es"] = spanish;
			texts["nl"] = dutch;
			texts["it"] = italian;
		}

		/// <summary>The text in the culture's language; English for any other language.</summary>
		public string ToString(CultureInfo culture)
		{
			string text;
			return texts.TryGetValue(culture.TwoLetterISOLanguageName, out text) ? text : texts["en"];
		}

		public override string ToString()
		{
			return ToString(CultureInfo.CurrentUICulture);
		}
	}
}

namespace Gatherer.Helpers
{
	/// <summary>A product folder to copy: its path, the folder it goes to in the support folder (null: its own name), and the file extensions left out.</summary>
	public class ProductFolder
	{
		public string SourcePath { get; private set; }
		public string DestinationPath { get; private set; }
		public List<string> FileExceptions { get; private set; }

		public ProductFolder(string sourcePath, List<string> fileExceptions)
			: this(sourcePath, null, fileExceptions)
		{
		}

		public ProductFolder(string sourcePath, string destinationPath, List<string> fileExceptions)
		{
			SourcePath = sourcePath;
			DestinationPath = destinationPath;
			FileExceptions = fileExceptions;
		}

		public override string ToString()
		{
			return SourcePath;
		}
	}
}

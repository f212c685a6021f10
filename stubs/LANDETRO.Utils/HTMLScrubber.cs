// Stands in for the COM HTML scrubber (coclass CHTMLScrubberClass) of the product's utility library, which is not in this code.
// What it really does: Config checks the scrubber settings file the page names; Scrub returns the HTML of a mail part with
// active content taken out (script, style, object, embed, applet, iframe, frame(set), form, meta, link and base elements,
// on* event attributes, and javascript:/vbscript: URLs), so that the quarantine item page can show a safe preview.
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace LANDETRO.Utils
{
	public class CHTMLScrubberClass
	{
		private static readonly Regex ActiveBlocks = new Regex(@"<\s*(script|style|object|embed|applet|iframe|frameset|frame|form)\b.*?(<\s*/\s*\1\s*>|\z)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		private static readonly Regex ActiveTags = new Regex(@"<\s*/?\s*(script|style|object|embed|applet|iframe|frameset|frame|form|meta|link|base)\b[^>]*>", RegexOptions.IgnoreCase);
		private static readonly Regex EventAttributes = new Regex(@"\s+on[a-z]+\s*=\s*(""[^""]*""|'[^']*'|[^\s>]+)", RegexOptions.IgnoreCase);
		private static readonly Regex ScriptUrls = new Regex(@"(""|'|=)\s*(javascript|vbscript)\s*:", RegexOptions.IgnoreCase);

		private string configFile;

		/// <summary>Takes the scrubber settings file; the file must be there, as the COM object's set-up needs it.</summary>
		public void Config(string configFile, string key)
		{
			if (!File.Exists(configFile))
				throw new FileNotFoundException("Scrubber settings file not found.", configFile);
			this.configFile = configFile;
		}

		/// <summary>Scrubs one HTML text into output; state is kept for the COM signature and left as it is.</summary>
		public void Scrub(string input, ref object output, string options, ref object state)
		{
			if (configFile == null)
				throw new InvalidOperationException("Scrubber not configured.");
			string html = input ?? string.Empty;
			html = ActiveBlocks.Replace(html, string.Empty);
			html = ActiveTags.Replace(html, string.Empty);
			html = EventAttributes.Replace(html, string.Empty);
			html = ScriptUrls.Replace(html, "$1#blocked:");
			output = html;
		}
	}
}

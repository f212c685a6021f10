/*
 * Holds named charsets with their aliases. The set is seeded on construction from an embedded
 * standard list and can be extended through Add. It resolves a charset name to the .NET encodings
 * that the name or its aliases map to. Lookups use exact dictionary keys, so an unknown name
 * throws KeyNotFoundException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using Ninja.Core.Collections;
using Ninja.Core;

namespace NinjaImporter.NinjaSettings
{
    public class ZenvivioCharsetManager : IEnumerable<Charset>, INinjaSettings
    {
        private const string _XML_DECLARATION_VERSION = "1.0";
        private const string _XML_CHARSETS_ROOT_TAG = "charsets";
        private const string _XML_CHARSET_NODE_TAG = "charset";
        private const string _XML_CHARSET_NAME_TAG = "name";
        private const string _XML_CHARSET_ALIASES_TAG = "aliases";
        private const string _XML_CHARSET_ALIAS_NAME_TAG = "alias";

        /// <summary>
        /// Keyed by charset name with the default case-sensitive comparer; every standard and added
        /// charset lives here.
        /// </summary>
        private readonly Dictionary<string, Charset> _charsetCache = new Dictionary<string, Charset>();
        public ZenvivioCharsetManager()
        {
            LoadStandardCharsets();
        }

        private void LoadStandardCharsets()
        {
            XmlDocument doc = new XmlDocument();
            Assembly assembly = Assembly.GetExecutingAssembly();
            using (Stream stream = assembly.GetManifestResourceStream("NinjaImporter.Data.StandardCharsets.xml"))
            {
                // If the resource is missing, the manager starts empty rather than failing.
                if (stream == null)
                    return;
                doc.Load(stream);
            }
            var charsetElement = doc.DocumentElement;
            var childNodes = charsetElement.ChildNodes;
            // Each child of the root is one charset; a child without a name element is skipped.
            foreach (XmlElement element in childNodes)
            {
                XmlElement nameElement = element[_XML_CHARSET_NAME_TAG];
                if (nameElement == null)
                    continue;
                string name = nameElement.InnerText;
                var aliases = new UniqueStringCollection();
                XmlNode aliasesElement = element[_XML_CHARSET_ALIASES_TAG];
                if (aliasesElement != null)
                {
                    foreach (XmlElement childElement in aliasesElement)
                    {
                        aliases.Add(childElement.InnerText);
                    }
                }
                var charset = new Charset(name, aliases, false);
                // A name repeated in the resource makes Dictionary.Add throw, which fails
                // construction.
                _charsetCache.Add(charset.Name, charset);
            }
        }

        public void Add(Charset charset)
        {
            // Throws ArgumentException if the name already exists, including names from the
            // standard set loaded by the constructor.
            _charsetCache.Add(charset.Name, charset);
        }

        public Charset this[string name]
        {
            get { return _charsetCache[name]; }
        }

        /// <summary>
        /// Tries the name first and then each alias, keeping only those the platform recognises.
        /// For example, a charset with two aliases, one of them unknown, yields two encodings, in
        /// that order. Identical encodings reached through different names are both kept.
        /// </summary>
        public Encoding[] GetEncodings(string name)
        {
            var encodings = new List<Encoding>();
            var charset = _charsetCache[name];
            TryGetEncoding(name, encodings);
            foreach(var alias in charset.GetAliases())
            {
                TryGetEncoding(alias, encodings);
            }
            return encodings.ToArray();
        }

        /// <summary>
        /// Encoding.GetEncoding throws ArgumentException for unsupported names; that case adds
        /// nothing and returns false.
        /// </summary>
        private bool TryGetEncoding(string name, List<Encoding> list)
        {
            try
            {
                var encoding = Encoding.GetEncoding(name);
                list.Add(encoding);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        public IEnumerator<Charset> GetEnumerator()
        {
            return _charsetCache.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

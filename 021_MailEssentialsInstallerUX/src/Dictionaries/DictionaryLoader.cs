/*
 * Loads translated text for six cultures and registers it with LocalizationCore. For each culture
 * it builds a relative resource URI to an XML file compiled into the installer assembly and reads
 * that resource as a stream. It deserialises the stream into a SerializableLanguageStore, wraps
 * that in an XmlLocalizationDictionary and registers it under the culture. A missing resource or a
 * load error is logged and skips only that culture, so the remaining languages still load.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MailEssentials.Logger;
using MailEssentials.Utilities.WPF.Localization;

namespace MailEssentials.Installer.UX.Dictionaries
{
    public class DictionaryLoader
    {
        private static readonly ILogger Log = LogManager.GetLogger("DictionaryLoader");
        public static void Init()
        {
            List<CultureInfo> supportedCultures = new List<CultureInfo>
            {
                new CultureInfo("en"),
                new CultureInfo("de"),
                new CultureInfo("es"),
                new CultureInfo("it"),
                new CultureInfo("ru"),
                new CultureInfo("pl"),
            };

            foreach (CultureInfo culture in supportedCultures)
            {
                // Example: the culture "de" gives
                // "/MailEssentials.Installer.UX;component/Dictionaries/bootstrapper.de.xml".
                string dictionaryFile = string.Format("/MailEssentials.Installer.UX;component/Dictionaries/bootstrapper.{0}.xml", culture.Name);
                Log.Info("Loading dictionary for [{0}][{1}]", culture.Name, dictionaryFile);
                try
                {
                    System.Windows.Resources.StreamResourceInfo info = System.Windows.Application.GetResourceStream(new Uri(dictionaryFile, UriKind.Relative));

                    // A null stream info is logged as an error and treated like a missing file.
                    if (info == null)
                    {
                        Log.Error("Could not load dictionary for '{0}'", culture.Name);
                        continue;
                    }

                    SerializableLanguageStore languageStore;
                    // The resource stream is disposed once the store has been read from it.
                    using (Stream stream = info.Stream)
                        languageStore = SerializableLanguageStore.Load(stream);
                    XmlLocalizationDictionary dictionary = new XmlLocalizationDictionary(languageStore);
                    LocalizationCore.RegisterDictionary(culture, dictionary);
                }
                catch (Exception e)
                {
                    Log.Error("Exception while loading dictionary: {0}", e);
                }
            }
        }
    }
}

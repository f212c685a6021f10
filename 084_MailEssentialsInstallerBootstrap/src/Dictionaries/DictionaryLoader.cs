/*
 * Registers the installer's translation dictionaries with LocalizationCore. For each of six fixed
 * cultures it builds a resource path inside this assembly and loads that XML as a
 * SerializableLanguageStore. It wraps the store in an XmlLocalizationDictionary and registers it
 * under that culture. A culture whose resource comes back null or throws is logged and skipped
 * while the rest still load. At the end English, the first entry in the list, becomes the active
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Resources;
using MailEssentials.Logger;
using MailEssentials.Utilities.WPF.Localization;

namespace MailEssentials.Installer.Bootstrapper.Bayesian.Dictionaries
{
    public class DictionaryLoader
    {
        private static readonly ILogger Log = LogManager.GetLogger("DictionaryLoader");

        /// <summary>
        /// Binds dictionaries to the localization core
        /// </summary>
        public static void Init()
        {
            // Order matters only for the first entry, which becomes the startup language. The same
            // six culture names appear in LanguageSelectionViewModel's language list.
            List<CultureInfo> langList = new List<CultureInfo>
                {                           
                    new CultureInfo("en"),
                    new CultureInfo("de"),
                    new CultureInfo("es"),
                    new CultureInfo("it"),
                    new CultureInfo("ru"),
                    new CultureInfo("pl")
                };

            Assembly assembly = Assembly.GetExecutingAssembly();
            foreach (CultureInfo culture in langList)
            {
                // For culture "de" and an assembly named X, this yields
                // "/X;component/Dictionaries/bootstrapper.de.xml", a relative pack path to a
                // resource compiled into the assembly.
                string application = string.Format("/{0};component/Dictionaries/bootstrapper.{1}.xml", assembly.GetName().Name, culture.Name);
                Log.Info("Loading dictionary for [{0}][{1}]", culture.Name, application);

                try
                {
                    StreamResourceInfo resource = Application.GetResourceStream(new Uri(application, UriKind.Relative));
                    if (resource == null)
                    {
                        Log.Error("Could not load dictionary for '{0}'", culture.Name);
                        continue;
                    }

                    SerializableLanguageStore serializableLanguageStore;
                    using (Stream stream = resource.Stream)
                    {
                        serializableLanguageStore = SerializableLanguageStore.Load(stream);
                    }

                    XmlLocalizationDictionary dict = new XmlLocalizationDictionary(serializableLanguageStore);
                    LocalizationCore.RegisterDictionary(culture, dict);
                }
                catch (Exception ex)
                {
                    // Catching here keeps one broken dictionary from stopping the loop or escaping
                    // to the caller.
                    Log.Error("Exception while loading dictionary: {0}", ex);
                }
            }
                        
            // switch to first dictionary in available languages
            LocalizationCore.SwitchDictionary(langList.First());
        }
    }
}

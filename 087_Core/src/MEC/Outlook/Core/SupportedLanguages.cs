/*
 * Builds the fixed set of UI languages the add-in offers. Each language has a culture code, a
 * display name taken from resources, and the Inbox and Junk E-mail folder names used in that
 * language. GetLanguageNames and GetLanguageCultures both derive from GetLanguages, so their lists
 * share the same order and index x refers to the same language in each.
 */
using System.Collections.Generic;

namespace MEC.Outlook.Core
{
    public static class SupportedLanguages
    {
        /// <summary>
        /// A new list and new Language objects are built on every call, so a caller that edits the
        /// result does not affect other callers; the order is English, German, Spanish, Italian,
        /// Russian, Polish.
        /// </summary>
        public static List<Language> GetLanguages()
        {
            List<Language> languages = new List<Language>(6);

            Language language = new Language();
            language.DisplayName = Properties.Resources.Language_English;
            language.Culture = "en-us";
            language.InboxFolder.Add("Inbox");
            language.JunkEmailFolder.Add("Junk E-mail");
            languages.Add(language);

            language = new Language();
            language.DisplayName = Properties.Resources.Language_German;
            language.Culture = "de-de";
            language.InboxFolder.Add("Posteingang");
            language.JunkEmailFolder.Add("Junk-E-Mail");
            languages.Add(language);

            language = new Language();
            language.DisplayName = Properties.Resources.Language_Spanish;
            language.Culture = "es-es";
            language.InboxFolder.Add("Bandeja de entrada");
            language.JunkEmailFolder.Add("Correo electrónico no deseado");
            languages.Add(language);

            language = new Language();
            language.DisplayName = Properties.Resources.Language_Italian;
            language.Culture = "it-it";
            language.InboxFolder.Add("Posta in arrivo");
            language.JunkEmailFolder.Add("Posta indesiderata");
            languages.Add(language);

            language = new Language();
            language.DisplayName = Properties.Resources.Language_Russian;
            language.Culture = "ru-ru";
            // Russian has two known names for each folder, so the folder properties are lists of
            // alternatives and code that matches a folder name should accept any entry.
            language.InboxFolder.Add("Входящие");
            language.InboxFolder.Add("Папка \"Входящие\"");
            language.JunkEmailFolder.Add("Нежелательная почта");
            language.JunkEmailFolder.Add("Нежелательные письма");
            languages.Add(language);

            language = new Language();
            language.DisplayName = Properties.Resources.Language_Polish;
            language.Culture = "pl-pl";
            language.InboxFolder.Add("Skrzynka odbiorcza");
            language.JunkEmailFolder.Add("Wiadomości-śmieci");
            languages.Add(language);

            return languages;
        }

        public static List<string> GetLanguageNames()
        {
            List<Language> languages = GetLanguages();
            List<string> names = new List<string>(5);
            // For example, index 1 yields the German display name here and "de-de" from
            // GetLanguageCultures.
            for (int x = 0; x < languages.Count; x++)
            {
                names.Add(languages[x].DisplayName);
            }
            return names;
        }

        public static List<string> GetLanguageCultures()
        {
            List<Language> languages = GetLanguages();
            List<string> cultures = new List<string>(5);
            for (int x = 0; x < languages.Count; x++)
            {
                cultures.Add(languages[x].Culture);
            }
            return cultures;
        }
    }

    public class Language
    {
        /// <summary>
        /// The lists start empty rather than null so GetLanguages can Add to them right after
        /// construction; the setters can still replace them, including with null.
        /// </summary>
        List<string> inboxFolder = new List<string>();
        List<string> junkEmailFolder = new List<string>();

        public string Culture { get; set; }
        public string DisplayName { get; set; }
        public List<string> InboxFolder
        {
            get { return inboxFolder; }
            set { inboxFolder = value; }
        }
        public List<string> JunkEmailFolder
        {
            get { return junkEmailFolder; }
            set { junkEmailFolder = value; }
        }
    }
}

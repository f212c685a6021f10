/*
 * Language detection settings: on/off, whether the listed languages are blocked or are the only
 * ones allowed, the languages (Windows locale ids) and the actions on a match.
 */
using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base
{
    [Serializable]
    public class LanguageDetectionObj
    {
        public LanguageDetectionObj()
        {
            LocaleIDs = new List<LanguageDetectionLocale>();
            Actions = new GenericActionsObj();
        }

        public bool IsEnabled { get; set; }
        public LanguageListBlockingType LanguageListBlockingType { get; set; }
        public List<LanguageDetectionLocale> LocaleIDs { get; set; }
        public GenericActionsObj Actions { get; set; }
    }

    [Serializable]
    public class LanguageDetectionLocale
    {
        public LanguageDetectionLocale(int localeId, bool isEnabled)
        {
            LocaleID = localeId;
            IsEnabled = isEnabled;
        }

        public int LocaleID { get; set; }
        public bool IsEnabled { get; set; }
    }
}

namespace TroubleShooter.Core
{
    /// <summary>
    /// Culture settings for English
    /// </summary>
    public static class English
    {
        /// <summary>
        /// The culture
        /// </summary>
        public const string CULTURE = "en-US";

        /// <summary>
        /// The culture
        /// </summary>
        public const string SHORT_CAPS = "EN";

        /// <summary>
        /// The culture
        /// </summary>
        public const string SHORT_SMALL = "en";

        /// <summary>
        /// The culture
        /// </summary>
        public const string FULL_NAME = "english";

        /// <summary>
        /// The LCID
        /// </summary>
        public const string LCID = "1033";
    }

    /// <summary>
    /// Culture settings for German
    /// </summary>
    public static class German
    {
        /// <summary>
        /// The culture
        /// </summary>
        public const string CULTURE = "de-DE";

        /// <summary>
        /// The culture
        /// </summary>
        public const string SHORT_CAPS = "DE";

        /// <summary>
        /// The culture
        /// </summary>
        public const string SHORT_SMALL = "de";

        /// <summary>
        /// The culture
        /// </summary>
        public const string FULL_NAME = "german";

        /// <summary>
        /// The LCID
        /// </summary>
        public const string LCID = "1031";
    }

    /// <summary>
    /// Culture settings for Italian
    /// </summary>
    public static class Italian
    {
        /// <summary>
        /// The culture
        /// </summary>
        public const string CULTURE = "it-IT";

        /// <summary>
        /// The culture
        /// </summary>
        public const string SHORT_CAPS = "IT";

        /// <summary>
        /// The culture
        /// </summary>
        public const string SHORT_SMALL = "it";

        /// <summary>
        /// The culture
        /// </summary>
        public const string FULL_NAME = "italian";

        /// <summary>
        /// The LCID
        /// </summary>
        public const string LCID = "1040";
    }

    /// <summary>
    /// Culture settings for Polish
    /// </summary>
    public static class Polish
    {
        /// <summary>
        /// The culture
        /// </summary>
        public const string CULTURE = "pl-PL";

        /// <summary>
        /// The culture
        /// </summary>
        public const string SHORT_CAPS = "PL";

        /// <summary>
        /// The culture
        /// </summary>
        public const string SHORT_SMALL = "pl";

        /// <summary>
        /// The culture
        /// </summary>
        public const string FULL_NAME = "polish";

        /// <summary>
        /// The LCID
        /// </summary>
        public const string LCID = "1045";
    }

    /// <summary>
    /// Culture settings for Russian
    /// </summary>
    public static class Russian
    {
        /// <summary>
        /// The culture
        /// </summary>
        public const string CULTURE = "ru-RU";

        /// <summary>
        /// The culture
        /// </summary>
        public const string SHORT_CAPS = "RU";

        /// <summary>
        /// The culture
        /// </summary>
        public const string SHORT_SMALL = "ru";

        /// <summary>
        /// The culture
        /// </summary>
        public const string FULL_NAME = "russian";

        /// <summary>
        /// The LCID
        /// </summary>
        public const string LCID = "1049";
    }

    /// <summary>
    /// Culture settings for Spanish
    /// </summary>
    public static class Spanish
    {
        /// <summary>
        /// The culture
        /// </summary>
        public const string CULTURE = "es-ES";

        /// <summary>
        /// The culture
        /// </summary>
        public const string SHORT_CAPS = "ES";

        /// <summary>
        /// The culture
        /// </summary>
        public const string SHORT_SMALL = "es";

        /// <summary>
        /// The culture
        /// </summary>
        public const string FULL_NAME = "spanish";

        /// <summary>
        /// The LCID
        /// </summary>
        public const string LCID = "1034";
    }
}

namespace IxraRel.Properties
{
    /// <summary>
    /// The add-in's user settings: the feature flags the server hands it, the server address, the stored
    /// (encrypted) credentials, the language and the one-time sync and upgrade marks.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AddToLegit
        {
            get { return ((bool)(this["AddToLegit"])); }
            set { this["AddToLegit"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AddToSpam
        {
            get { return ((bool)(this["AddToSpam"])); }
            set { this["AddToSpam"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CallUpgrade
        {
            get { return ((bool)(this["CallUpgrade"])); }
            set { this["CallUpgrade"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int ContextValue
        {
            get { return ((int)(this["ContextValue"])); }
            set { this["ContextValue"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CredentialsStored
        {
            get { return ((bool)(this["CredentialsStored"])); }
            set { this["CredentialsStored"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CustomMElocation
        {
            get { return ((string)(this["CustomMElocation"])); }
            set { this["CustomMElocation"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DiscussionList
        {
            get { return ((bool)(this["DiscussionList"])); }
            set { this["DiscussionList"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Domain
        {
            get { return ((string)(this["Domain"])); }
            set { this["Domain"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool GlobalBlocklist
        {
            get { return ((bool)(this["GlobalBlocklist"])); }
            set { this["GlobalBlocklist"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool GlobalBlocklistDomain
        {
            get { return ((bool)(this["GlobalBlocklistDomain"])); }
            set { this["GlobalBlocklistDomain"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool GlobalWhitelist
        {
            get { return ((bool)(this["GlobalWhitelist"])); }
            set { this["GlobalWhitelist"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool GlobalWhitelistDomain
        {
            get { return ((bool)(this["GlobalWhitelistDomain"])); }
            set { this["GlobalWhitelistDomain"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IgnoreSSLErrors
        {
            get { return ((bool)(this["IgnoreSSLErrors"])); }
            set { this["IgnoreSSLErrors"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Language
        {
            get { return ((string)(this["Language"])); }
            set { this["Language"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MoveToInbox
        {
            get { return ((bool)(this["MoveToInbox"])); }
            set { this["MoveToInbox"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MoveToJunk
        {
            get { return ((bool)(this["MoveToJunk"])); }
            set { this["MoveToJunk"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool OutlookContactsMESync
        {
            get { return ((bool)(this["OutlookContactsMESync"])); }
            set { this["OutlookContactsMESync"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool OutlookContactsMESyncOnce
        {
            get { return ((bool)(this["OutlookContactsMESyncOnce"])); }
            set { this["OutlookContactsMESyncOnce"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool OutlookJunkMESync
        {
            get { return ((bool)(this["OutlookJunkMESync"])); }
            set { this["OutlookJunkMESync"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool OutlookJunkMESyncOnce
        {
            get { return ((bool)(this["OutlookJunkMESyncOnce"])); }
            set { this["OutlookJunkMESyncOnce"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int OutlookLanguage
        {
            get { return ((int)(this["OutlookLanguage"])); }
            set { this["OutlookLanguage"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool OverrideOutlookJunk
        {
            get { return ((bool)(this["OverrideOutlookJunk"])); }
            set { this["OverrideOutlookJunk"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Password
        {
            get { return ((string)(this["Password"])); }
            set { this["Password"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PersonalBlocklist
        {
            get { return ((bool)(this["PersonalBlocklist"])); }
            set { this["PersonalBlocklist"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PersonalBlocklistDomain
        {
            get { return ((bool)(this["PersonalBlocklistDomain"])); }
            set { this["PersonalBlocklistDomain"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PersonalWhitelist
        {
            get { return ((bool)(this["PersonalWhitelist"])); }
            set { this["PersonalWhitelist"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PersonalWhitelistDomain
        {
            get { return ((bool)(this["PersonalWhitelistDomain"])); }
            set { this["PersonalWhitelistDomain"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseCustomMElocation
        {
            get { return ((bool)(this["UseCustomMElocation"])); }
            set { this["UseCustomMElocation"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UserConsole
        {
            get { return ((bool)(this["UserConsole"])); }
            set { this["UserConsole"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Username
        {
            get { return ((string)(this["Username"])); }
            set { this["Username"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool WindowsAuth
        {
            get { return ((bool)(this["WindowsAuth"])); }
            set { this["WindowsAuth"] = value; }
        }
    }
}

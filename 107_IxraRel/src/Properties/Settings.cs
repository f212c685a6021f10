// The add-in's user settings (the designer's Settings.settings class, written by hand): one user-scoped
// setting per name the module reads and writes, kept by the framework's settings provider.
namespace IxraRel.Properties
{
    using System.Configuration;

    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default { get { return defaultInstance; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AddToLegit { get { return (bool)this["AddToLegit"]; } set { this["AddToLegit"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AddToSpam { get { return (bool)this["AddToSpam"]; } set { this["AddToSpam"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool CallUpgrade { get { return (bool)this["CallUpgrade"]; } set { this["CallUpgrade"] = value; } }

        [UserScopedSetting, DefaultSettingValue("-1")]
        public int ContextValue { get { return (int)this["ContextValue"]; } set { this["ContextValue"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CredentialsStored { get { return (bool)this["CredentialsStored"]; } set { this["CredentialsStored"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string CustomMElocation { get { return (string)this["CustomMElocation"]; } set { this["CustomMElocation"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DiscussionList { get { return (bool)this["DiscussionList"]; } set { this["DiscussionList"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string Domain { get { return (string)this["Domain"]; } set { this["Domain"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool GlobalBlocklist { get { return (bool)this["GlobalBlocklist"]; } set { this["GlobalBlocklist"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool GlobalBlocklistDomain { get { return (bool)this["GlobalBlocklistDomain"]; } set { this["GlobalBlocklistDomain"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool GlobalWhitelist { get { return (bool)this["GlobalWhitelist"]; } set { this["GlobalWhitelist"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool GlobalWhitelistDomain { get { return (bool)this["GlobalWhitelistDomain"]; } set { this["GlobalWhitelistDomain"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IgnoreSSLErrors { get { return (bool)this["IgnoreSSLErrors"]; } set { this["IgnoreSSLErrors"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string Language { get { return (string)this["Language"]; } set { this["Language"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool MoveToInbox { get { return (bool)this["MoveToInbox"]; } set { this["MoveToInbox"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool MoveToJunk { get { return (bool)this["MoveToJunk"]; } set { this["MoveToJunk"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool OutlookContactsMESync { get { return (bool)this["OutlookContactsMESync"]; } set { this["OutlookContactsMESync"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool OutlookContactsMESyncOnce { get { return (bool)this["OutlookContactsMESyncOnce"]; } set { this["OutlookContactsMESyncOnce"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool OutlookJunkMESync { get { return (bool)this["OutlookJunkMESync"]; } set { this["OutlookJunkMESync"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool OutlookJunkMESyncOnce { get { return (bool)this["OutlookJunkMESyncOnce"]; } set { this["OutlookJunkMESyncOnce"] = value; } }

        [UserScopedSetting, DefaultSettingValue("1033")]
        public int OutlookLanguage { get { return (int)this["OutlookLanguage"]; } set { this["OutlookLanguage"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool OverrideOutlookJunk { get { return (bool)this["OverrideOutlookJunk"]; } set { this["OverrideOutlookJunk"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string Password { get { return (string)this["Password"]; } set { this["Password"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool PersonalBlocklist { get { return (bool)this["PersonalBlocklist"]; } set { this["PersonalBlocklist"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool PersonalBlocklistDomain { get { return (bool)this["PersonalBlocklistDomain"]; } set { this["PersonalBlocklistDomain"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool PersonalWhitelist { get { return (bool)this["PersonalWhitelist"]; } set { this["PersonalWhitelist"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool PersonalWhitelistDomain { get { return (bool)this["PersonalWhitelistDomain"]; } set { this["PersonalWhitelistDomain"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UseCustomMElocation { get { return (bool)this["UseCustomMElocation"]; } set { this["UseCustomMElocation"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UserConsole { get { return (bool)this["UserConsole"]; } set { this["UserConsole"] = value; } }

        [UserScopedSetting, DefaultSettingValue("")]
        public string Username { get { return (string)this["Username"]; } set { this["Username"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool WindowsAuth { get { return (bool)this["WindowsAuth"]; } set { this["WindowsAuth"] = value; } }
    }
}

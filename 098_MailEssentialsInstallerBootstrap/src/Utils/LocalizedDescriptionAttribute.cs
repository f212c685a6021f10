/*
 * Description attribute whose text is looked up in the current localization dictionary, under
 * "Description" and the resource key, each time it is read, so it follows language switches. When
 * the lookup is empty or whitespace, the resource key itself is returned.
 */
using System;
using System.ComponentModel;
using System.Resources;
using MailEssentials.Utilities.WPF.Localization;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Utils
{
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private ResourceManager _resourceManager;
        private string _resourceKey;

        public LocalizedDescriptionAttribute(string resourceKey, Type resourceType)
        {
            _resourceManager = new ResourceManager(resourceType);
            _resourceKey = resourceKey;
        }

        public override string Description
        {
            get
            {
                var displayName = LocalizationCore.GetCurrentDictionary().Translate("Description", _resourceKey);
                if (!string.IsNullOrWhiteSpace(displayName))
                    return displayName;

                return String.Format("{0}", _resourceKey);
            }
        }
    }
}

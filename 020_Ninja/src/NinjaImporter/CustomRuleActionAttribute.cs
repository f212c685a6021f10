/*
 * Method attribute, usable several times on one method, that stores one required custom rule field
 * type and any further field types in SettingProvider and SettingProviders.
 */
using System;
using Ninja.Core;
using Ninja.Plugins.AntiSpamPlugin;

namespace NinjaImporter
{
	[AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
	public class CustomRuleActionAttribute : Attribute, ISettingsProvider
	{
		public CustomRuleFieldTypes[] SettingProviders { get; set; }

		public CustomRuleFieldTypes SettingProvider { get; set; }

		/// <summary>
		/// The params array is empty, not null, when only the first field type is passed.
		/// </summary>
		public CustomRuleActionAttribute(CustomRuleFieldTypes settingProvider, params CustomRuleFieldTypes[] settingProviders)
		{
			SettingProviders = settingProviders;
			SettingProvider = settingProvider;
		}
	}
}

// The product's WPF localization switch (LANDETRO.Common.WPF.Localization): the application's string dictionary
// for a culture, read from the resource dictionary Resources/Strings.<culture>.xaml of the entry assembly.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace LANDETRO.Common.WPF.Localization
{
	public static class LocalizationCore
	{
		private static ResourceDictionary current;

		/// <summary>Replaces the application's string dictionary with the one of culture and makes it the UI culture.</summary>
		public static void SwitchDictionary(CultureInfo culture)
		{
			string assembly = Assembly.GetEntryAssembly().GetName().Name;
			ResourceDictionary dictionary = new ResourceDictionary
			{
				Source = new Uri(string.Format("pack://application:,,,/{0};component/Resources/Strings.{1}.xaml", assembly, culture.Name))
			};
			var merged = Application.Current.Resources.MergedDictionaries;
			if (current != null)
				merged.Remove(current);
			merged.Add(dictionary);
			current = dictionary;
			Thread.CurrentThread.CurrentUICulture = culture;
		}
	}
}

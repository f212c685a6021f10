// The log collector window's shared state and page flow (049), which its window and pages call:
// the generator of the core (028), the main navigation region, the pages of uiConfig.xml, and the
// finish page that the collection's outcome (Statics.GLOBAL_STATUS) leads to.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LANDETRO.Common.WPF.Navigation;
using Microsoft.Win32;
using TroubleShooter.Core;
using TroubleShooter.UI.Pages;

namespace TroubleShooter.UI
{
	/// <summary>uiConfig.xml: the pages shown before the collection, and the product's debug-logging switch.</summary>
	[Serializable]
	public class WizardUIModel
	{
		[System.Xml.Serialization.XmlArrayItem("Page")]
		public List<string> Pages { get; set; }
		public string DebugLogsRegistryKey { get; set; }
		public string DebugLogsRegistryValue { get; set; }
		/// <summary>What to tell the user when the switch is off; empty: the built-in text.</summary>
		public string ActivateDebugLogsMessage { get; set; }
	}

	public static class WizardStatics
	{
		public static Generator GENERATOR = new Generator();
		public static NavigationViewModel MAINREGION_VM;
		public static WizardUIModel UI_MODEL;

		private static int nextPage;

		private static WizardUIModel Config
		{
			get { return UI_MODEL ?? (WizardUIModel)Utilities.Load(typeof(WizardUIModel), "uiConfig.xml", true); }
		}

		/// <summary>Collecting makes sense: the collector has its configuration and the product's debug logging is on.</summary>
		public static bool ShouldGenerate()
		{
			WizardUIModel config = Config;
			if (GENERATOR.Model == null || config == null)
				return false;
			if (string.IsNullOrEmpty(config.DebugLogsRegistryKey))
				return true;
			RegistryData key = Utilities.GetRegistryData(config.DebugLogsRegistryKey);
			using (RegistryKey hive = RegistryKey.OpenBaseKey(key.Hive, RegistryView.Registry32))
			using (RegistryKey product = hive.OpenSubKey(key.Path))
				return product != null && Convert.ToInt32(product.GetValue(config.DebugLogsRegistryValue, 0)) != 0;
		}

		public static string GetActivateDebugLogsMessage()
		{
			WizardUIModel config = Config;
			return config == null ? null : config.ActivateDebugLogsMessage;
		}

		/// <summary>The next configured page; once the collection has ended, the page for its outcome.</summary>
		public static INavigateable GetNextPage()
		{
			switch (Statics.GLOBAL_STATUS)
			{
				case STATUS.Completed:
					return new SuccessFinishPage();
				case STATUS.Failed:
					return new FailureFinishPage();
				case STATUS.Cancelled:
				case STATUS.CANCELLING:
					return new CancelledFinishPage();
			}
			if (UI_MODEL == null || UI_MODEL.Pages == null || nextPage >= UI_MODEL.Pages.Count)
				return null;
			Type page = typeof(WizardStatics).Assembly.GetType(typeof(CustomerPage).Namespace + "." + UI_MODEL.Pages[nextPage++]);
			return (INavigateable)Activator.CreateInstance(page);
		}

		/// <summary>Once the last configured page is shown, runs the collection and then moves on to its outcome's page.</summary>
		public static void EvaluateEvent()
		{
			if (UI_MODEL == null || UI_MODEL.Pages == null || nextPage < UI_MODEL.Pages.Count || Statics.GLOBAL_STATUS != STATUS.Idle)
				return;
			Task.Factory.StartNew(() => GENERATOR.Generate()).ContinueWith(t => MAINREGION_VM.Dispatcher.BeginInvoke(new Action(() =>
			{
				MAINREGION_VM.NextAllowed = true;
				MAINREGION_VM.AddNextEntry(GetNextPage());
			})));
		}
	}
}

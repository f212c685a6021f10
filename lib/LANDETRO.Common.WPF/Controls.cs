// The product's WPF shell controls (LANDETRO.Common.WPF.Controls) that the log collector window (049) places: the
// header with the title and the language choice, and the navigator that shows a region's current page with Back and
// Next. Built in code, without markup.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LANDETRO.Common.WPF.Navigation;

namespace LANDETRO.Common.WPF.Controls
{
	public class AppHeader : UserControl
	{
		public delegate void LanguageChanged(string language);

		/// <summary>The user picked another language.</summary>
		public event LanguageChanged Notification;

		private readonly ComboBox languages = new ComboBox();
		private bool updating;

		public AppHeader()
		{
			DockPanel panel = new DockPanel();
			DockPanel.SetDock(languages, Dock.Right);
			languages.Width = 60;
			languages.SelectionChanged += delegate
			{
				if (!updating && languages.SelectedItem != null && Notification != null)
					Notification((string)languages.SelectedItem);
			};
			panel.Children.Add(languages);
			panel.Children.Add(new TextBlock { Text = "LANDETRO LogCollector", FontSize = 16, Margin = new Thickness(8) });
			Content = panel;
		}

		/// <summary>Adds a language code to the choice; selected: it becomes the current one.</summary>
		public void AddLocailizableStr(string language, bool selected)
		{
			languages.Items.Add(language);
			if (selected)
				LangChanged(language);
		}

		/// <summary>Shows language as the current one without telling Notification.</summary>
		public void LangChanged(string language)
		{
			updating = true;
			languages.SelectedItem = languages.Items.Contains(language) ? language : null;
			updating = false;
		}
	}

	public class AppNavigator : UserControl
	{
		private readonly ContentControl page = new ContentControl();
		private readonly Button back = new Button { Content = "< Back", Width = 80, Margin = new Thickness(4) };
		private readonly Button next = new Button { Content = "Next >", Width = 80, Margin = new Thickness(4) };
		private NavigationViewModel vm;

		public AppNavigator()
		{
			StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
			buttons.Children.Add(back);
			buttons.Children.Add(next);
			DockPanel panel = new DockPanel();
			DockPanel.SetDock(buttons, Dock.Bottom);
			panel.Children.Add(buttons);
			panel.Children.Add(page);
			Content = panel;
			back.Click += delegate { if (vm != null) vm.Back(); };
			next.Click += delegate { if (vm != null) vm.Next(); };
		}

		/// <summary>Binds the navigator to a region: its current page and its Back/Next state.</summary>
		public void SetViewModel(NavigationViewModel viewModel)
		{
			vm = viewModel;
			DataContext = vm;
			page.SetBinding(ContentControl.ContentProperty, new Binding("CurrentElement"));
			back.SetBinding(UIElement.IsEnabledProperty, new Binding("BackAllowed"));
			next.SetBinding(UIElement.IsEnabledProperty, new Binding("NextAllowed"));
			Binding hidden = new Binding("DisableNavigator") { Converter = new HiddenWhenTrue() };
			back.SetBinding(UIElement.VisibilityProperty, hidden);
			next.SetBinding(UIElement.VisibilityProperty, hidden);
		}

		private class HiddenWhenTrue : IValueConverter
		{
			public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				return value is bool && (bool)value ? Visibility.Collapsed : Visibility.Visible;
			}

			public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				throw new NotSupportedException();
			}
		}
	}
}

/*
 * Code-behind for a pane whose only work is the constructor building the pane from its XAML
 * markup.
 */
using System.Windows.Controls;

using MailEssentials.Installer.Bootstrapper.Wizard;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Views.Panes
{
	/// <summary>
	/// Interaction logic for SetupCancelledPane.xaml
	/// </summary>
	public partial class SetupCancelledPane
	{
		public SetupCancelledPane() : base()
		{
			// Creates the controls declared in the XAML; without it the pane stays empty.
			InitializeComponent();
		}
	}
}

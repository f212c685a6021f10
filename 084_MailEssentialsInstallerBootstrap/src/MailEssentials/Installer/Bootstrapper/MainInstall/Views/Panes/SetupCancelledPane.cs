using System.Windows.Controls;

using MailEssentials.Installer.Bootstrapper.Utilities;
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Installer.Bootstrapper.Utilities.Data;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Views.Panes
{
	/// <summary>
	/// Interaction logic for SetupCancelledPane.xaml
	/// </summary>
	public partial class SetupCancelledPane
	{
		public SetupCancelledPane() : base()
		{
			InitializeComponent();
		}
	}
}

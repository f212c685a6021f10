// The log collector's Application class (049): it opens MainWindow.
namespace TroubleShooter.UI
{
	public partial class App : System.Windows.Application
	{
	}
}

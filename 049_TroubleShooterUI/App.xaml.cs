// The log collector's application (049): it opens MainWindow. The first commit holds no Application class.
namespace TroubleShooter.UI
{
	public partial class App : System.Windows.Application
	{
	}
}

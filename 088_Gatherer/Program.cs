// The Gatherer's start: the controller creates the product model and the
// views; the progress view it hands back is the main window (it checks for a new version, then the legal and the
// form views follow). -debug skips the version check and lists a test product.
using System;
using System.Linq;
using System.Windows.Forms;

namespace Gatherer
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			bool debugging = args.Any(a => a.ToUpper() == "-DEBUG");
			GathererController controller = new GathererController(debugging);
			Application.Run(controller.StartForm());
		}
	}
}

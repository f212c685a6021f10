// Example of the log collector core (028), run the way the log collector UI (049) runs it: the generator is
// initialised (tsConfig.xml beside the library, or the ProductModel file named on the command line), runs its tasks
// into the target folder, compresses it (Compressor.exe in the current folder) and uploads it when asked (/upload).
// The collector's log goes to the console; the tasks' warnings are listed at the end.
using System;
using System.Diagnostics;
using TroubleShooter.Core;

namespace LogCollectorExample
{
	static class Program
	{
		static int Main(string[] args)
		{
			Trace.Listeners.Add(new ConsoleTraceListener());
			Generator generator = new Generator();
			foreach (string arg in args)
			{
				if (arg.Equals("/upload", StringComparison.OrdinalIgnoreCase))
					Archive.UPLOAD = true;
				else
					generator.Model = (ProductModel)Utilities.Load(typeof(ProductModel), arg, false);
			}
			generator.Init();
			if (generator.Model == null)
			{
				Console.WriteLine("No configuration.");
				return 2;
			}
			STATUS status = generator.Generate();
			foreach (var task in generator.Warnings())
				Console.WriteLine("Warning: {0}: {1}", task.Name, task.Message);
			Console.WriteLine("Status: {0}", status);
			Console.WriteLine("Archive: {0}", Archive.PATH);
			return status == STATUS.Completed ? 0 : 1;
		}
	}
}

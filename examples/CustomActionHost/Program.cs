// Example: does Windows Installer's part for one custom action of LANDETRO.Installer.Actions, the
// way the installer runs an immediate action: it opens a session (over the msi.dll stand-in, which
// keeps the properties and writes the log), sets the properties given, hands the action its session
// through Session.FromHandle, and then shows the action's result, the properties asked for and the
// log lines the action wrote.
//   CustomActionHost.exe <entry point> [NAME=value ...] [NAME ...]
// NAME=value sets a property before the action runs; a NAME alone is read back after it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using LANDETRO.Installer.Actions;
using Microsoft.Deployment.WindowsInstaller;

namespace CustomActionHost
{
	public static class Program
	{
		[DllImport("msi.dll", CharSet = CharSet.Unicode)]
		private static extern uint MsiOpenPackageEx(string packagePath, uint options, out int handle);

		public static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.WriteLine("usage: CustomActionHost.exe <entry point> [NAME=value ...] [NAME ...]");
				return 2;
			}
			var set = new List<KeyValuePair<string, string>>();
			var read = new List<string>();
			for (int i = 1; i < args.Length; i++)
			{
				int eq = args[i].IndexOf('=');
				if (eq > 0)
					set.Add(new KeyValuePair<string, string>(args[i].Substring(0, eq), args[i].Substring(eq + 1)));
				else
					read.Add(args[i]);
			}

			string logFile = Path.GetTempFileName();
			IDictionary<string, string> values;
			ActionResult result = Run(args[0], set, read, logFile, out values);

			Console.WriteLine("{0}: {1}", args[0], result);
			foreach (KeyValuePair<string, string> value in values)
				Console.WriteLine("  {0} = {1}", value.Key, value.Value);
			Console.WriteLine("Log:");
			foreach (string line in File.ReadAllLines(logFile))
				Console.WriteLine("  " + line);
			File.Delete(logFile);
			return result == ActionResult.Success ? 0 : 1;
		}

		/// <summary>Runs the custom action exported under the entry point on a new session.</summary>
		public static ActionResult Run(string entryPoint, IEnumerable<KeyValuePair<string, string>> properties,
			IEnumerable<string> readBack, string logFile, out IDictionary<string, string> values)
		{
			Installer.EnableLog(InstallLogModes.Info, logFile);
			int handle;
			uint error = MsiOpenPackageEx(typeof(Shortcut).Assembly.Location, 1, out handle);
			if (error != 0)
				throw new InstallerException("MsiOpenPackageEx failed: " + error);

			using (Session session = Session.FromHandle((IntPtr)handle, true))
			{
				foreach (KeyValuePair<string, string> property in properties)
					session[property.Key] = property.Value;

				ActionResult result;
				try
				{
					result = (ActionResult)FindAction(entryPoint).Invoke(null, new object[] { session });
				}
				catch (TargetInvocationException ex)
				{
					session.Log("Exception thrown by custom action:");
					session.Log(ex.InnerException.ToString());
					result = ActionResult.Failure;
				}

				values = new SortedDictionary<string, string>();
				foreach (string name in readBack)
					values[name] = session[name];
				return result;
			}
		}

		/// <summary>The method marked [CustomAction] under that entry point (its name when none is given).</summary>
		private static MethodInfo FindAction(string entryPoint)
		{
			foreach (Type type in typeof(Shortcut).Assembly.GetExportedTypes())
			{
				foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
				{
					var attribute = (CustomActionAttribute)Attribute.GetCustomAttribute(method, typeof(CustomActionAttribute));
					if (attribute != null && (attribute.Name ?? method.Name) == entryPoint)
						return method;
				}
			}
			throw new ArgumentException("No custom action is exported as " + entryPoint);
		}
	}
}

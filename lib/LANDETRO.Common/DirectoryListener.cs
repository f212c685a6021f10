using System;
using System.Diagnostics;
using System.IO;

namespace LANDETRO.Common
{
	/// <summary>
	/// Trace listener that appends the trace output to a text file in a directory
	/// (the product's DebugLogs folders). The file name defaults to the process name.
	/// </summary>
	public class DirectoryListener : TraceListener
	{
		private readonly object _lock = new object();
		private StreamWriter _writer;

		public DirectoryListener(string path)
			: this(path, Process.GetCurrentProcess().ProcessName + ".txt")
		{
		}

		public DirectoryListener(string path, string name)
		{
			// Callers join folders with Windows separators.
			path = path.Replace('\\', Path.DirectorySeparatorChar);
			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);
			_writer = new StreamWriter(new FileStream(Path.Combine(path, name), FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
			_writer.AutoFlush = true;
		}

		public override void Write(string message)
		{
			lock (_lock)
			{
				if (_writer != null)
					_writer.Write(message);
			}
		}

		public override void WriteLine(string message)
		{
			lock (_lock)
			{
				if (_writer != null)
					_writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message);
			}
		}

		public override void Flush()
		{
			lock (_lock)
			{
				if (_writer != null)
					_writer.Flush();
			}
		}

		public override void Close()
		{
			lock (_lock)
			{
				if (_writer != null)
				{
					_writer.Close();
					_writer = null;
				}
			}
		}
	}
}

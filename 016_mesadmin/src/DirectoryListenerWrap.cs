/*
 * Trace listener that writes to a directory-based log listener while deciding for itself which
 * events reach it. The constructor turns a relative folder into an absolute one and creates it.
 * The TraceEvent overrides apply the optional filter, keep only errors, warnings and information,
 * and pass a prefixed line to WriteLine. All Write, WriteLine and Flush calls go straight to the
 * inner listener.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System;

namespace mesadmin
{
	/// <summary>
	/// Lightweight wrapper around the off-the-shelf DirectoryListener, which doesn't
	/// honor the trace event types, and in some situations still traces at the wrong log level,
	/// say, when we have something like this: setup.exe -trace:off -list:more, where -list:more would
	/// be redirected to a trace.Verbose, which shouldn't be output anywhere since tracing is disabled
	/// altogether.
	/// </summary>
	public class DirectoryListenerWrap : TraceListener
	{
		private LANDETRO.Common.DirectoryListener _directoryListener;

		public DirectoryListenerWrap( string debuglogpath, string name)
		{
			// A relative folder such as DebugLogs\ is resolved against the executable's folder, or
			// against the application base folder when that is null, so the log location does not
			// depend on the current directory.
			if (!Path.IsPathRooted(debuglogpath))
			{
				// make sure we have an absolute path
				string rootPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ??
								  AppDomain.CurrentDomain.BaseDirectory;

				debuglogpath = Path.Combine(rootPath, debuglogpath);
			}

			if (!Directory.Exists(debuglogpath))
			{
				Directory.CreateDirectory(debuglogpath);
			}


			// A null or empty name uses the inner listener's path-only constructor.
			if (string.IsNullOrEmpty(name))
			{
				_directoryListener = new LANDETRO.Common.DirectoryListener(debuglogpath);

			}
			else
			{
				_directoryListener = new LANDETRO.Common.DirectoryListener(debuglogpath,
				name);
			}
		}

		public DirectoryListenerWrap(string debuglogpath)
		: this( debuglogpath, null )
		{

		}

		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
		{
			if (Filter != null && !Filter.ShouldTrace(eventCache, source, eventType, id, format, args, null, null))
			{
				return;
			}
			
				
			// builds the actual formated string
			string formatted = string.Format(CultureInfo.InvariantCulture, format, args);
			// Verbose, Critical, start and stop events fall to the default branch and are dropped,
			// which is how verbose output stays silent even when no filter is set.
			switch (eventType)
			{
				case TraceEventType.Error:
					WriteLine(string.Format("Error - {0}", formatted), Name);
					break;

				case TraceEventType.Warning:
					WriteLine(string.Format("Warning  - {0}", formatted), Name);
					break;

				case TraceEventType.Information:
					WriteLine(string.Format("{0}", formatted), Name);
					break;
				default:
					break;

			}
		}

		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
		{
			if (Filter != null && !Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
			{
				return;
			}
			
			// Takes the text as it is, with no formatting step, so braces in it need no escaping.
			switch (eventType)
			{
				case TraceEventType.Error:
					WriteLine(string.Format("Error - {0}", message), Name);
					break;

				case TraceEventType.Warning:
					WriteLine(string.Format("Warning - {0}", message), Name);
					break;

				case TraceEventType.Information:
					WriteLine(string.Format("{0}", message), Name);
					break;
				default:
					break;

			}

		}

		public override void Write(string o, string category)
		{
			_directoryListener.Write(o, category);
		}

		public override void WriteLine(string message, string category)
		{
			_directoryListener.WriteLine(message, category);
		}


		public override void Write(string message)
		{
			_directoryListener.Write(message);
		}

		public override void WriteLine(string message)
		{
			_directoryListener.WriteLine(message);
		}

		public override void Flush()
		{
			_directoryListener.Flush();
		}
	}
}

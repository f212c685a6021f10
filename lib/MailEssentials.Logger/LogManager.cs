using System;
using System.Diagnostics;

namespace MailEssentials.Logger
{
	public interface ILogger
	{
		void Info(string fmt, params object[] args);
		void Error(string fmt, params object[] args);
		void Warn(string fmt, params object[] args);
	}

	public interface ILoggerEx : ILogger
	{
		void Debug(string fmt, params object[] args);
		void Verbose(string fmt, params object[] args);
	}

	/// <summary>
	/// Hands out a logger per category. Loggers go to the trace listeners until a host (an
	/// installer session, a console tool) registers a factory of its own.
	/// </summary>
	public static class LogManager
	{
		private static Func<string, ILogger> _factory;

		public static void RegisterLoggerFactory(Func<string, ILogger> factory)
		{
			_factory = factory;
		}

		public static ILoggerEx GetLogger(string category)
		{
			Func<string, ILogger> factory = _factory;
			ILogger logger = factory != null ? factory(category) : null;
			if (logger == null)
				return new TraceLogger(category);
			return logger as ILoggerEx ?? new LoggerEx(logger);
		}

		/// <summary>Formats only when arguments are given, so a message holding braces is kept.</summary>
		internal static string Format(string fmt, object[] args)
		{
			return args == null || args.Length == 0 ? fmt : string.Format(fmt, args);
		}

		// Gives a factory's plain ILogger the two extra levels, sending them to Info.
		private sealed class LoggerEx : ILoggerEx
		{
			private readonly ILogger _inner;
			public LoggerEx(ILogger inner) { _inner = inner; }
			public void Info(string fmt, params object[] args) { _inner.Info(fmt, args); }
			public void Error(string fmt, params object[] args) { _inner.Error(fmt, args); }
			public void Warn(string fmt, params object[] args) { _inner.Warn(fmt, args); }
			public void Debug(string fmt, params object[] args) { _inner.Info(fmt, args); }
			public void Verbose(string fmt, params object[] args) { _inner.Info(fmt, args); }
		}
	}

	/// <summary>Writes to the trace listeners, tagged with level and category.</summary>
	public class TraceLogger : ILoggerEx
	{
		private readonly string _category;
		public TraceLogger(string category) { _category = category; }
		protected virtual void Write(string level, string fmt, object[] args)
		{
			Trace.WriteLine(level + ": " + LogManager.Format(fmt, args), _category);
		}
		public void Info(string fmt, params object[] args) { Write("INFO", fmt, args); }
		public void Error(string fmt, params object[] args) { Write("ERROR", fmt, args); }
		public void Warn(string fmt, params object[] args) { Write("WARN", fmt, args); }
		public void Debug(string fmt, params object[] args) { Write("DEBUG", fmt, args); }
		public void Verbose(string fmt, params object[] args) { Write("VERBOSE", fmt, args); }
	}

	/// <summary>Writes to the console, for command-line tools.</summary>
	public class ConsoleLogger : TraceLogger
	{
		public ConsoleLogger() : base(null) { }
		protected override void Write(string level, string fmt, object[] args)
		{
			Console.WriteLine(level + ": " + LogManager.Format(fmt, args));
		}
	}
}

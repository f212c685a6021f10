using System;

namespace ML.Svc
{
	/// <summary>
	/// A plugin that the attendant service host loads into its own application domain, then
	/// initializes with itself as host, starts, and stops in reverse order when the host stops.
	/// </summary>
	public interface IServicePlugin
	{
		string GetPluginName();
		bool Init(IServiceHost host);
		bool Start();
		void Stop();
	}

	/// <summary>
	/// What the host offers its plugins: the settings folder and its log.
	/// </summary>
	public interface IServiceHost
	{
		string GetConfigDir();
		void LogEvent(string Message, int EventID);
		void LogException(string PluginName, Exception Exception);
		void LogException(IServicePlugin Plugin, Exception Exception);
	}
}

/*
 * Stands in for the PowerShell runtime (System.Management.Automation), which does not exist under
 * Mono: the runspace, pipeline, command and result-object members that the Exchange helpers
 * (013, 034, 104) call, local (RunspaceInvoke, RunspaceFactory.CreateRunspace()) or remote
 * (WSManConnectionInfo). No script language is run: each command goes to ExchangeShell, which
 * records it and answers it from a small state of its own (see there). Only called members are here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
	public class PSPropertyInfo
	{
		public PSPropertyInfo(string name, object value) { Name = name; Value = value; }
		public string Name { get; private set; }
		public object Value { get; set; }
	}

	public class PSMemberInfoCollection<T> : IEnumerable<T> where T : PSPropertyInfo
	{
		private readonly List<T> items = new List<T>();
		internal void Add(T item) { items.Add(item); }
		public T this[string name]
		{
			get { return items.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)); }
		}
		public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
		Collections.IEnumerator Collections.IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
	}

	public class PSObject
	{
		private readonly PSMemberInfoCollection<PSPropertyInfo> properties = new PSMemberInfoCollection<PSPropertyInfo>();
		public PSMemberInfoCollection<PSPropertyInfo> Properties { get { return properties; } }
		public override string ToString()
		{
			PSPropertyInfo name = properties["Name"];
			return name != null ? Convert.ToString(name.Value) : base.ToString();
		}
	}

	public sealed class PSCredential
	{
		public PSCredential(string userName, Security.SecureString password) { UserName = userName; }
		public string UserName { get; private set; }
	}

	public class RuntimeException : SystemException
	{
		public RuntimeException(string message) : base(message) { }
	}

	public class CmdletInvocationException : RuntimeException
	{
		public CmdletInvocationException(string message) : base(message) { }
	}

	/// <summary>Runs script lines in a local runspace; non-terminating errors are dropped, as PowerShell does here.</summary>
	public class RunspaceInvoke : IDisposable
	{
		public Collection<PSObject> Invoke(string script)
		{
			List<object> errors = new List<object>();
			return ExchangeShell.Run(ExchangeShell.Parse(script), errors);
		}
		public void Dispose() { }
	}
}

namespace System.Management.Automation.Runspaces
{
	public enum AuthenticationMechanism { Default, Basic, Negotiate, NegotiateWithImplicitCredential, Credssp, Digest, Kerberos }

	public abstract class RunspaceConnectionInfo
	{
		public AuthenticationMechanism AuthenticationMechanism { get; set; }
	}

	public sealed class WSManConnectionInfo : RunspaceConnectionInfo
	{
		public WSManConnectionInfo(Uri uri, string shellUri, PSCredential credential)
		{
			ConnectionUri = uri;
			ShellUri = shellUri;
			Credential = credential;
		}
		public Uri ConnectionUri { get; private set; }
		public string ShellUri { get; private set; }
		public PSCredential Credential { get; private set; }
	}

	public static class RunspaceFactory
	{
		public static Runspace CreateRunspace() { return new Runspace(null); }
		public static Runspace CreateRunspace(RunspaceConnectionInfo connectionInfo) { return new Runspace(connectionInfo); }
	}

	public class Runspace : IDisposable
	{
		private bool opened;
		internal Runspace(RunspaceConnectionInfo connectionInfo) { ConnectionInfo = connectionInfo; }
		public RunspaceConnectionInfo ConnectionInfo { get; private set; }
		public void Open() { opened = true; }
		public Pipeline CreatePipeline()
		{
			if (!opened)
				throw new InvalidOperationException("The runspace is not opened.");
			return new Pipeline();
		}
		public Pipeline CreatePipeline(string command)
		{
			Pipeline pipeline = CreatePipeline();
			pipeline.Commands.Add(ExchangeShell.Parse(command));
			return pipeline;
		}
		public void Dispose() { opened = false; }
	}

	public class CommandParameter
	{
		public CommandParameter(string name, object value) { Name = name; Value = value; }
		public string Name { get; private set; }
		public object Value { get; private set; }
	}

	public sealed class CommandParameterCollection : Collection<CommandParameter>
	{
		public void Add(string name, object value) { Add(new CommandParameter(name, value)); }
	}

	public sealed class Command
	{
		private readonly CommandParameterCollection parameters = new CommandParameterCollection();
		public Command(string command) { CommandText = command; }
		public string CommandText { get; private set; }
		public CommandParameterCollection Parameters { get { return parameters; } }
		public override string ToString() { return CommandText; }
	}

	public sealed class CommandCollection : Collection<Command>
	{
	}

	public class PipelineReader<T>
	{
		private readonly List<T> items;
		internal PipelineReader(List<T> items) { this.items = items; }
		public int Count { get { return items.Count; } }
		public Collection<T> ReadToEnd()
		{
			Collection<T> all = new Collection<T>(new List<T>(items));
			items.Clear();
			return all;
		}
	}

	/// <summary>Runs its commands in turn; non-terminating errors are kept in Error.</summary>
	public class Pipeline : IDisposable
	{
		private readonly CommandCollection commands = new CommandCollection();
		private readonly List<object> errors = new List<object>();
		internal Pipeline() { Error = new PipelineReader<object>(errors); }
		public CommandCollection Commands { get { return commands; } }
		public PipelineReader<object> Error { get; private set; }
		public Collection<PSObject> Invoke()
		{
			Collection<PSObject> result = new Collection<PSObject>();
			foreach (Command cmd in commands)
				result = ExchangeShell.Run(cmd, errors);
			return result;
		}
		public void Dispose() { }
	}
}

/*
 * The command line's switches after the task name: "-name value" or "-name" alone (a flag), also written
 * "/name". Only the supported switches are accepted (names compared without case: the tasks write siteId
 * and siteid); an unsupported one raises InvalidSwitchException, a value with no switch before it
 * SwitchNotSpecifiedException. A switch's value is read by name, null for a flag.
 */
using System;
using System.Collections.Generic;

namespace mesadmin
{
	public class ArgumentParser
	{
		private readonly List<string> _supported;
		private readonly Dictionary<string, string> _switches = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public ArgumentParser(string[] supportedSwitches)
		{
			_supported = new List<string>(supportedSwitches);
		}

		private static bool IsSwitch(string arg)
		{
			return arg.Length > 1 && (arg[0] == '-' || arg[0] == '/');
		}

		public void Parse(string[] args, int start)
		{
			for (int i = start; i < args.Length; i++)
			{
				if (!IsSwitch(args[i]))
					throw new SwitchNotSpecifiedException();
				string name = args[i].Substring(1);
				if (!_supported.Exists(s => string.Equals(s, name, StringComparison.OrdinalIgnoreCase)))
					throw new InvalidSwitchException(name);
				string value = i + 1 < args.Length && !IsSwitch(args[i + 1]) ? args[++i] : null;
				_switches[name] = value;
			}
		}

		public bool IsSwitchSet(string name)
		{
			return _switches.ContainsKey(name);
		}

		public string this[string name]
		{
			get
			{
				string value;
				return _switches.TryGetValue(name, out value) ? value : null;
			}
		}
	}
}

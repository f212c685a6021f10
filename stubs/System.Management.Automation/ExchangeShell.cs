/*
 * Stands in for the Exchange Management Shell behind the PowerShell stand-in: Exchange is not
 * rebuilt here. What it really does: every command (cmdlet name and parameters) is appended as one
 * line to a record file, and answered from a small state kept in an XML file, so that a later
 * Get-TransportAgent shows what an earlier Install-/Enable-/Disable-/Set-/Uninstall-TransportAgent
 * did, also in another process. The state holds this machine as one Exchange server (hub transport
 * and mailbox roles, pickup and replay folders beside the state file), its accepted domains,
 * transport agents (at first the built-in transport rule and journaling agents), mailboxes, management scopes and role assignments, and service states; edit the
 * file to describe another server. Files: app settings "PowerShellRecordFile" and
 * "PowerShellStateFile" of the program, else powershell-record.txt and powershell-state.xml in the
 * program's folder. Get-X/Enable-X/... of a missing object and New-X of an existing one give the
 * shell's non-terminating errors; an unknown command is a terminating error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Management.Automation.Runspaces;
using System.Net.NetworkInformation;
using System.Text;
using System.Xml;

namespace System.Management.Automation
{
	internal static class ExchangeShell
	{
		private static readonly object sync = new object();

		private static string SettingPath(string key, string file)
		{
			string path = ConfigurationManager.AppSettings[key];
			return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.IsNullOrEmpty(path) ? file : path));
		}

		/// <summary>One command line: a cmdlet name, then -Name value, -Name:value or positional values.</summary>
		internal static Command Parse(string script)
		{
			List<string> words = new List<string>();
			List<bool> quoted = new List<bool>();
			StringBuilder word = null;
			bool isQuoted = false;
			for (int i = 0; i < script.Length; i++)
			{
				char c = script[i];
				if (char.IsWhiteSpace(c))
				{
					if (word != null) { words.Add(word.ToString()); quoted.Add(isQuoted); word = null; }
					continue;
				}
				if (word == null) { word = new StringBuilder(); isQuoted = false; }
				if (c == '\'' || c == '"')
				{
					isQuoted = true;
					for (i++; i < script.Length; i++)
					{
						if (script[i] == c && i + 1 < script.Length && script[i + 1] == c) { word.Append(c); i++; }
						else if (script[i] == c) break;
						else word.Append(script[i]);
					}
				}
				else
					word.Append(c);
			}
			if (word != null) { words.Add(word.ToString()); quoted.Add(isQuoted); }
			if (words.Count == 0)
				throw new RuntimeException("Empty command.");

			Command cmd = new Command(words[0]);
			for (int i = 1; i < words.Count; i++)
			{
				string w = words[i];
				if (!quoted[i] && w.Length > 1 && (w[0] == '-' || w[0] == '\u2013') && !char.IsDigit(w[1]))
				{
					string name = w.Substring(1);
					int colon = name.IndexOf(':');
					if (colon > 0)
						cmd.Parameters.Add(name.Substring(0, colon), Value(name.Substring(colon + 1), false));
					else if (i + 1 < words.Count && (quoted[i + 1] || !(words[i + 1].StartsWith("-") || words[i + 1].StartsWith("\u2013"))))
						cmd.Parameters.Add(name, Value(words[++i], quoted[i]));
					else
						cmd.Parameters.Add(name, true);
				}
				else
					cmd.Parameters.Add(null, Value(w, quoted[i]));
			}
			return cmd;
		}

		private static object Value(string text, bool quoted)
		{
			int n;
			if (quoted) return text;
			if (string.Equals(text, "$true", StringComparison.OrdinalIgnoreCase)) return true;
			if (string.Equals(text, "$false", StringComparison.OrdinalIgnoreCase)) return false;
			if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out n)) return n;
			return text;
		}

		internal static Collection<PSObject> Run(Command cmd, List<object> errors)
		{
			lock (sync)
			{
				Record(cmd);
				string[] verbNoun = cmd.CommandText.Split(new char[] { '-' }, 2);
				string verb = verbNoun[0].ToLowerInvariant();
				string noun = verbNoun.Length > 1 ? verbNoun[1] : "";
				if (verb == "add" && noun.Equals("PSSnapin", StringComparison.OrdinalIgnoreCase))
					return new Collection<PSObject>();
				string kind = Kind(noun);
				if (kind == null)
					throw new CmdletInvocationException("The term '" + cmd.CommandText + "' is not recognized as the name of a cmdlet, function, script file, or operable program.");

				string statePath = SettingPath("PowerShellStateFile", "powershell-state.xml");
				XmlDocument state = Load(statePath);
				string identity = Identity(cmd);
				XmlElement item = identity == null ? null : Find(state, kind, identity);
				Collection<PSObject> result = new Collection<PSObject>();

				if (verb == "get")
				{
					if (identity != null && item == null)
						errors.Add("The operation couldn't be performed because object '" + identity + "' couldn't be found.");
					foreach (XmlElement e in state.DocumentElement.SelectNodes(kind))
						if (item == null ? identity == null : e == item)
							result.Add(ToObject(e));
					return result;
				}
				if (kind == "Service")
				{
					if (item == null)
						item = (XmlElement)state.DocumentElement.AppendChild(state.CreateElement(kind));
					item.SetAttribute("Name", identity);
					item.SetAttribute("Status", verb == "stop" ? "Stopped" : "Running");
				}
				else if (verb == "new" || verb == "install")
				{
					string name = Parameter(cmd, "Name") as string;
					if (item == null && name != null)
						item = Find(state, kind, name);
					if (item != null)
					{
						errors.Add("The object '" + (name ?? identity) + "' already exists.");
						return result;
					}
					item = (XmlElement)state.DocumentElement.AppendChild(state.CreateElement(kind));
					if (kind == "TransportAgent")
					{
						item.SetAttribute("Enabled", "False");
						item.SetAttribute("Priority", (state.DocumentElement.SelectNodes(kind).Count).ToString(CultureInfo.InvariantCulture));
					}
					foreach (CommandParameter p in cmd.Parameters)
						if (p.Name != null && !(p.Value is Security.SecureString) && !Ignored(p.Name))
							item.SetAttribute(p.Name.Equals("User", StringComparison.OrdinalIgnoreCase) ? "RoleAssigneeName" : p.Name, Convert.ToString(p.Value, CultureInfo.InvariantCulture));
					result.Add(ToObject(item));
				}
				else if (item == null)
				{
					errors.Add("The operation couldn't be performed because object '" + identity + "' couldn't be found.");
					return result;
				}
				else if (verb == "remove" || verb == "uninstall")
					item.ParentNode.RemoveChild(item);
				else if (verb == "enable" || verb == "disable")
					item.SetAttribute("Enabled", verb == "enable" ? "True" : "False");
				else if (verb == "set")
				{
					foreach (CommandParameter p in cmd.Parameters)
						if (p.Name != null && !Ignored(p.Name) && !p.Name.Equals("Identity", StringComparison.OrdinalIgnoreCase))
							item.SetAttribute(AttributeName(item, p.Name), Convert.ToString(p.Value, CultureInfo.InvariantCulture));
				}
				else
					throw new CmdletInvocationException("The term '" + cmd.CommandText + "' is not recognized as the name of a cmdlet, function, script file, or operable program.");
				state.Save(statePath);
				return result;
			}
		}

		private static bool Ignored(string name)
		{
			return name.Equals("Confirm", StringComparison.OrdinalIgnoreCase) || name.Equals("TransportService", StringComparison.OrdinalIgnoreCase)
				|| name.Equals("Force", StringComparison.OrdinalIgnoreCase);
		}

		private static string Kind(string noun)
		{
			foreach (string kind in new string[] { "TransportAgent", "ExchangeServer", "TransportServer", "AcceptedDomain", "Mailbox", "ManagementScope", "ManagementRoleAssignment", "Service" })
				if (kind.Equals(noun, StringComparison.OrdinalIgnoreCase))
					return kind;
			return noun.Equals("User", StringComparison.OrdinalIgnoreCase) ? "Mailbox" : null;
		}

		private static object Parameter(Command cmd, string name)
		{
			foreach (CommandParameter p in cmd.Parameters)
				if (p.Name != null && p.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
					return p.Value;
			return null;
		}

		private static string Identity(Command cmd)
		{
			object id = Parameter(cmd, "Identity") ?? Parameter(cmd, "Name");
			foreach (CommandParameter p in cmd.Parameters)
				if (id == null && p.Name == null)
					id = p.Value;
			return id == null ? null : Convert.ToString(id, CultureInfo.InvariantCulture);
		}

		private static XmlElement Find(XmlDocument state, string kind, string identity)
		{
			foreach (XmlElement e in state.DocumentElement.SelectNodes(kind))
				foreach (string key in new string[] { "Name", "DomainName", "SamAccountName", "UserPrincipalName", "Alias" })
					if (string.Equals(e.GetAttribute(key), identity, StringComparison.OrdinalIgnoreCase)
						|| (key == "SamAccountName" && identity.EndsWith("\\" + e.GetAttribute(key), StringComparison.OrdinalIgnoreCase)))
						return e;
			return null;
		}

		private static string AttributeName(XmlElement item, string name)
		{
			foreach (XmlAttribute a in item.Attributes)
				if (a.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
					return a.Name;
			return name;
		}

		private static PSObject ToObject(XmlElement e)
		{
			PSObject o = new PSObject();
			foreach (XmlAttribute a in e.Attributes)
			{
				bool b;
				int n;
				object value = a.Value;
				if (bool.TryParse(a.Value, out b)) value = b;
				else if (int.TryParse(a.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out n)) value = n;
				o.Properties.Add(new PSPropertyInfo(a.Name, value));
			}
			return o;
		}

		private static XmlDocument Load(string path)
		{
			XmlDocument doc = new XmlDocument();
			if (File.Exists(path))
			{
				doc.Load(path);
				return doc;
			}
			string folder = Path.GetDirectoryName(path);
			string domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
			if (string.IsNullOrEmpty(domain) || domain == "(none)")
				domain = "localdomain";
			doc.LoadXml("<ExchangeState/>");
			XmlElement server = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("ExchangeServer"));
			server.SetAttribute("Name", Environment.MachineName);
			server.SetAttribute("IsMailboxServer", "True");
			server.SetAttribute("IsHubTransportServer", "True");
			server.SetAttribute("IsClientAccessServer", "True");
			server.SetAttribute("IsEdgeServer", "False");
			server.SetAttribute("IsUnifiedMessagingServer", "False");
			XmlElement transport = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("TransportServer"));
			transport.SetAttribute("Name", Environment.MachineName);
			transport.SetAttribute("PickUpDirectoryPath", Path.Combine(folder, "Pickup"));
			transport.SetAttribute("ReplayDirectoryPath", Path.Combine(folder, "Replay"));
			// The agents an Exchange transport server ships with, ahead of any added later.
			string[] agents = { "Transport Rule Agent", "Journaling Agent" };
			for (int i = 0; i < agents.Length; i++)
			{
				XmlElement agent = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("TransportAgent"));
				agent.SetAttribute("Name", agents[i]);
				agent.SetAttribute("Enabled", "True");
				agent.SetAttribute("Priority", (i + 1).ToString(CultureInfo.InvariantCulture));
			}
			XmlElement accepted = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("AcceptedDomain"));
			accepted.SetAttribute("Name", domain);
			accepted.SetAttribute("DomainName", domain);
			return doc;
		}

		private static void Record(Command cmd)
		{
			StringBuilder line = new StringBuilder(DateTime.Now.ToString("s", CultureInfo.InvariantCulture)).Append(' ').Append(cmd.CommandText);
			foreach (CommandParameter p in cmd.Parameters)
			{
				if (p.Name != null)
					line.Append(" -").Append(p.Name);
				object v = p.Value is Security.SecureString ? "********" : p.Value;
				line.Append(p.Name != null && v is bool ? ':' : ' ').Append(v is string ? "'" + ((string)v).Replace("'", "''") + "'" : v is bool ? ((bool)v ? "$true" : "$false") : Convert.ToString(v, CultureInfo.InvariantCulture));
			}
			File.AppendAllText(SettingPath("PowerShellRecordFile", "powershell-record.txt"), line.Append(Environment.NewLine).ToString());
		}
	}
}

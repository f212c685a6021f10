/*
 * Stands in for REGRDBLib, the product's native COM library whose REGDB object reads "rules" (small
 * records of named values such as the sales address, the web shop link and the product name) that
 * the installer keeps in the registry below the product's key.
 * What this one really does: Open(access, "REGROOT=<key>") takes the product's key below
 * HKEY_LOCAL_MACHINE; Read("Rule://<table>/<id>") opens the key <REGROOT>\<table>\<id> and the rule's
 * GetValue(name) returns that key's value of the name (null when there is none). Reading a rule
 * whose key does not exist fails, as reading a missing rule does. Only the members the callers use.
 */
using System;
using Microsoft.Win32;

namespace REGRDBLib
{
	public interface IGFIDB
	{
		void Open(int lAccess, string bstrParams);
	}

	public interface IGFIRULEDB
	{
		IGFIRULE Read(string bstrRuleID);
	}

	public interface IGFIRULE
	{
		object GetValue(string bstrName);
	}

	public class REGDBClass : REGDB
	{
	}

	public class REGDB : IGFIDB, IGFIRULEDB
	{
		string root;

		public void Open(int lAccess, string bstrParams)
		{
			const string prefix = "REGROOT=";
			if (bstrParams == null || !bstrParams.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("REGROOT expected", "bstrParams");
			root = bstrParams.Substring(prefix.Length).Trim('\\');
		}

		public IGFIRULE Read(string bstrRuleID)
		{
			if (root == null)
				throw new InvalidOperationException("database not open");
			const string scheme = "Rule://";
			if (bstrRuleID == null || !bstrRuleID.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("bad rule id: " + bstrRuleID, "bstrRuleID");
			string path = root + "\\" + bstrRuleID.Substring(scheme.Length).Replace('/', '\\');
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
			{
				if (key == null)
					throw new ArgumentException("no such rule: " + bstrRuleID, "bstrRuleID");
				Rule rule = new Rule();
				foreach (string name in key.GetValueNames())
					rule.values[name.ToUpperInvariant()] = key.GetValue(name);
				return rule;
			}
		}

		class Rule : IGFIRULE
		{
			internal readonly System.Collections.Generic.Dictionary<string, object> values = new System.Collections.Generic.Dictionary<string, object>();

			public object GetValue(string bstrName)
			{
				object value;
				return values.TryGetValue(bstrName.ToUpperInvariant(), out value) ? value : null;
			}
		}
	}
}

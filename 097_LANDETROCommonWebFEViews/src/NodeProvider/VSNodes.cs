using System;
using System.Collections.Generic;
using MEC.ConfigurationServices;

namespace SelraNix.NodeProvider
{
	/// <summary>A navigation node: page (Value), text and image.</summary>
	public class NodeList
	{
		public string Value;
		public string Text;
		public string ImageUrl;
	}

	/// <summary>
	/// The navigation nodes of the virus scanning engines: one per engine rule listed in the
	/// configuration DB (Rule://vse_plugins/plugins, VSE_PLUGIN list: PLUGINRULEID, PLUGININDEX),
	/// in PLUGININDEX order, each named by its engine id and opening virusscan.aspx?engine=&lt;engine id&gt;.
	/// </summary>
	public class VSNodes
	{
		public List<NodeList> GenerateNodes()
		{
			List<NodeList> nodes = new List<NodeList>();
			ConfigurationService cs = new ConfigurationService();
			IRule plugins = cs.Read("Rule://vse_plugins/plugins");
			IRuleValueList list = plugins.GetValueEx("VSE_PLUGIN");
			SortedList<int, string> rules = new SortedList<int, string>();
			for (int i = 0; i < list.Count; i++)
				rules[Convert.ToInt32(list.GetValue("PLUGININDEX", i))] = Convert.ToString(list.GetValue("PLUGINRULEID", i));
			plugins.Close();
			foreach (string ruleId in rules.Values)
			{
				// Rule://virusscan/<avx>  ->  avx
				string engine = ruleId.Substring(ruleId.LastIndexOf('/') + 1).Trim('<', '>');
				nodes.Add(new NodeList
				{
					Value = "virusscan.aspx?engine=" + engine,
					Text = engine,
					ImageUrl = "../img/tree_virus_engine.gif"
				});
			}
			return nodes;
		}
	}
}

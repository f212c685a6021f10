/*
 * Pairs each loaded plugin instance with the configuration row that describes it.
 */
using System.Resources;
using LANDETRO.Common;
using LANDETRO.ML;
using Plugins = SelraNix.ML.QAS.Plugins;

namespace MEC.QAS
{
	internal struct PluginContext
	{
		internal IPlugin plugin;
		internal Plugins.PluginRow	pluginData;
	}
}

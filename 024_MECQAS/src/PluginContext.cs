/*
 * Pairs each loaded plugin instance with the configuration row that describes it.
 */
using System.Resources;
using LANDETRO.Common;
using ML.Common;
using LANDETRO.ML;
using SharedItem;
using UserLookup;
using MEC.Item;
using MEC.QAS.Base;

namespace MEC.QAS
{
	internal struct PluginContext
	{
		internal IPlugin plugin;
		internal Plugins.PluginRow	pluginData;
	}
}

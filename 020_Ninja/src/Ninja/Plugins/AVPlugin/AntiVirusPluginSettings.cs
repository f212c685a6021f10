/*
 * Wraps a single AntiVirusGlobalSettings instance as the antivirus plugin's INinjaSettings object.
 * The constructor starts it with fresh default global settings, and the property lets callers read
 * them or swap in a whole replacement.
 */
using System;

using NinjaImporter.NinjaSettings;

using Ninja.Core.ComponentModel;
using Ninja.Core.Connections;
using Ninja.Core;
using Ninja.Core.Logging;

using System.Xml.Serialization;

using System.Runtime.Serialization.Formatters.Binary;


namespace Ninja.Plugins.AVPlugin
{
	/// <summary>
	/// Summary description for AntiVirusPluginSettings.
	/// </summary>
	[Serializable]
	public class AntiVirusPluginSettings : INinjaSettings
	{
		public AntiVirusPluginSettings()
		{
			_globalSettings = new AntiVirusGlobalSettings();
		}
		
		#region Properties
		
		public AntiVirusGlobalSettings GlobalSettings
		{
			get{ return _globalSettings; }
			set{ _globalSettings = value; }
		}
		#endregion

		#region Data
		private AntiVirusGlobalSettings _globalSettings;
		#endregion
		
	}
}

/*
 * Groups the disclaimers plugin settings: global options, the policy list and the AD variables,
 * each created empty in the constructor. XmlInclude registers ADVariable so the untyped ArrayList
 * can be XML serialized.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace Ninja.Plugins.Disclaimers
{
	/// <summary>
	/// Summary description for DisclaimersPluginSettings.
	/// </summary>
	[Serializable()]
	[XmlInclude(typeof(ADVariable))]
	public class DisclaimersPluginSettings: NinjaImporter.NinjaSettings.INinjaSettings
	{
		public DisclaimersPluginSettings()
		{
			this._policies = new PolicyCollection();
			this._globalSettings = new DisclaimersGlobalSettings();
			this._adVariables = new ArrayList();
		}

		private DisclaimersGlobalSettings _globalSettings;
		private PolicyCollection _policies;
		private ArrayList _adVariables;

		public ArrayList ADVariables
		{
			// Get-only, so variables are added to this list in place.
			get{return this._adVariables;}
		}

		public DisclaimersGlobalSettings GlobalSettings
		{
			get
			{
				return this._globalSettings;
			}
			set{this._globalSettings = value;}
		}


		public PolicyCollection Policies
		{
			get
			{
				return this._policies;
			}
			set
			{
				this._policies = value;
			}
		}
	}
}

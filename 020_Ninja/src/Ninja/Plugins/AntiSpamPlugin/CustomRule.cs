/*
 * Stores the settings of a user-defined anti-spam rule: the field to search, the search type and
 * string, an action, a points value and a points-modification timing. Only the version is
 * initialised; every other setting keeps its type's default until assigned.
 */
using System;
using Ninja.Core;
using System.ComponentModel;
using Ninja.Core.Collections;

namespace Ninja.Plugins.AntiSpamPlugin
{
	#region Custom Rules
	[Serializable()]
	[NinjaVersion("1.0")]
	[Description("Custom")]
	public class CustomRule : AntiSpamRuleBase
	{
		public CustomRule(string name):base(name)
		{
			Initialize();
		}

		public CustomRule():base()
		{
			Initialize();

			// The default name is applied after Initialize, while the named constructor keeps the
			// name passed to the base.
			_name = "Custom Rule";
		}

		private void Initialize()
		{
			this._currentVersion = VersionUtils.GetVersion(typeof(CustomRule));
		}

		private AntiSpamRuleActions _action;
		private CustomRuleFieldTypes _customRuleField;
		private CustomRuleSearchTypes _searchType;
		private string _searchString;
		private int _points;
		private ModifyPointsTimings _modifyPointsTiming;
		[NonSerialized()]
		private System.Text.RegularExpressions.Regex _stripHtml;
		private Version _currentVersion;
		private Version _loadedVersion;

		public override Version CurrentVersion
		{
			get
			{
				return this._currentVersion;
			}
		}

		public override AntiSpamRuleActions Action
		{
			get
			{
				return this._action;
			}
			set
			{
				this._action = value;
			}
		}

		public CustomRuleFieldTypes CustomRuleField
		{
			get
			{
				return this._customRuleField;
			}
			set
			{
				this._customRuleField = value;
			}
		}

		public ModifyPointsTimings ModifyPointsTiming
		{
			get
			{
				return this._modifyPointsTiming;
			}
			set
			{
				this._modifyPointsTiming = value;
			}
		}
		
		public int Points
		{
			get
			{
				return this._points;
			}
			// No range check: any int, including negatives, is stored.
			set
			{
				this._points = value;
			}
		}
		
		public string SearchString
		{
			get
			{
				return this._searchString;
			}
			// Stored as given; null and empty strings are accepted.
			set
			{
				this._searchString = value;
			}
		}
		
		public CustomRuleSearchTypes SearchType
		{
			get
			{
				return this._searchType;
			}
			set
			{
				this._searchType = value;
			}
		}
	}
	#endregion
}

/*
 * An anti-spam rule holding a list of blocked character set names, with Quarantine as its default
 * action and a version taken from its NinjaVersion attribute.
 */
using System;
using System.ComponentModel;
using Ninja.Core;
using Ninja.Core.Collections;

namespace Ninja.Plugins.AntiSpamPlugin
{
	#region Blocked Character Sets Rule
	[Serializable()]
	[NinjaVersion("1.0")]
	[Description("Blocked Character Set")]
	public class BlockedCharacterSetsRule : AntiSpamRuleBase
	{
		public BlockedCharacterSetsRule(string name): base(name)
		{
			Initialize();
		}

		/// <summary>
		/// Calls Initialize before setting the default name, so the name is the only difference
		/// from the named constructor.
		/// </summary>
		public BlockedCharacterSetsRule():base()
		{
			Initialize();

			_name = "Blocked Character Sets Rule";
		}

		/// <summary>
		/// Both constructors share this, so either way the list starts empty and the action is
		/// Quarantine.
		/// </summary>
		private void Initialize()
		{
			this._blockedCharactersList = new UniqueStringCollection();
			this._action = AntiSpamRuleActions.Quarantine;
			
			this._currentVersion = VersionUtils.GetVersion(typeof(BlockedCharacterSetsRule));
		}

		private const string XML_BLOCKED_CHARACTER_SET = "characterSet";
		private const string XML_BLOCKED_CHARACTER_SETS = "blockedCharacterSets";

		private UniqueStringCollection _blockedCharactersList;
		private AntiSpamRuleActions _action;
		
		private Version _currentVersion;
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

		public UniqueStringCollection BlockedCharactersList
		{
			// Get-only, so callers edit the unique string list in place rather than replacing it.
			get{return this._blockedCharactersList;}
		}
	}
	#endregion
}

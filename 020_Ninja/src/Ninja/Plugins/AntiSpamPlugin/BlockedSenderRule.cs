/*
 * An anti-spam rule holding a list of blocked senders, defaulting to the Quarantine action. Both
 * constructors run Initialize, and the parameterless one leaves the name to the base class.
 */
using System;
using System.ComponentModel;
using Ninja.Core.Collections;
using Ninja.Core;

namespace Ninja.Plugins.AntiSpamPlugin
{	
	#region Blocked Sender Rule
	[Serializable()]
	[Description("Blocked Sender")]
	public class BlockedSenderRule: AntiSpamRuleBase
	{
		public BlockedSenderRule(string name):base(name)
		{
			Initialize();
		}

		public BlockedSenderRule():base()
		{
			Initialize();
		}

		private void Initialize()
		{
			this._blockedSendersList = new UniqueStringCollection();
			
			this._currentVersion = VersionUtils.GetVersion(typeof(BlockedSenderRule));
			_action = AntiSpamRuleActions.Quarantine;
		}

		private AntiSpamRuleActions _action;
		UniqueStringCollection _blockedSendersList;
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

		

		public UniqueStringCollection BlockedSendersList
		{
			// Get-only, so the sender list is changed in place and refers to the collection
			// created in Initialize.
			get{return this._blockedSendersList;}
		}
	}
	#endregion
}

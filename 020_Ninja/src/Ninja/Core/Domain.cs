/*
 * Describes a domain by name, with enabled, valid and alias flags and a version read from the
 * class's NinjaVersion attribute.
 */
using System;

namespace Ninja.Core
{
	/// <summary>
	/// Summary description for Domain.
	/// </summary>
	[Serializable()]
	[NinjaVersion("1.0")]
	public class Domain
	{
		public Domain()
		{
			// New domains start enabled, valid and not an alias; Name stays null until assigned.
			this._enabled = true;
			this._isValid = true;
			this._isAlias = false;
			this._currentVersion = VersionUtils.GetVersion(typeof(Domain));
		}

		/// <summary>
		/// Has only a getter, so its value comes either from construction or from deserialized
		/// data.
		/// </summary>
		private Version _currentVersion;
		private string _name;
		private bool _enabled;
		private bool _isValid;
		private bool _isAlias;

		public Version CurrentVersion
		{
			get
			{
				return this._currentVersion;
			}
		}

		public bool IsAlias
		{
			get
			{
				return this._isAlias;
			}
			set
			{
				this._isAlias = value;
			}
		}

		public bool IsValid
		{
			get
			{
				return this._isValid;
			}
			set
			{
				this._isValid = value;
			}
		}

		public bool Enabled
		{
			get
			{
				return this._enabled;
			}
			set
			{
				this._enabled = value;
			}
		}

		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				this._name = value;
			}
		}
	}
}

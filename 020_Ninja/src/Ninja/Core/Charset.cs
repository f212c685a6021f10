using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Threading;
using System.Globalization;
using Ninja.Core.Collections;

namespace Ninja.Core
{
	/// <summary>
	/// Class rapresenting a character set with name and aliases.
	/// </summary>
	[Serializable()]
	public class Charset: IDeserializationCallback
	{
		/// <summary>
		/// Constructs a new Charset.
		/// </summary>
		/// <param name="name">Character set name. May be a valid CharSet string.</param>
		public Charset(string name)
		{
			this._name = name;
			this._lock = new ReaderWriterLock();
			this._aliases = new UniqueStringCollection();

			this._custom = true;
		}
		
		/// <summary>
		/// Constructs a new Charset.
		/// </summary>
		public Charset()
		{
			this._name = "CustomCharset";
			this._lock = new ReaderWriterLock();
			this._aliases = new UniqueStringCollection();

			this._custom = true;
		}

		/// <summary>
		/// Constructs a new Charset.
		/// </summary>
		/// <param name="name">Character set name. May be a valid CharSet string.</param>
		/// <param name="aliases">Aliases associated to this character set.</param>
		public Charset(string name, UniqueStringCollection aliases)
		{
			this._name = name;
			this._lock = new ReaderWriterLock();
			this._aliases = aliases;

			this._custom = true;
		}

		internal Charset(string name, UniqueStringCollection aliases, bool custom)
		{
			this._name = name;
			this._lock = new ReaderWriterLock();
			this._aliases = aliases;

			this._custom = custom;
		}

		private bool _custom;
		private string _name;
		private UniqueStringCollection _aliases;
		[NonSerialized()]
		private ReaderWriterLock _lock;

		/// <summary>
		/// Gets or sets the character set name.
		/// </summary>
		/// <exception cref="InvalidOperationException">This is not a custom charset.</exception>
		/// <exception cref="ArgumentNullException">Value is null.</exception>
		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				if(!this._custom)
				{
					throw new InvalidOperationException("Cannot modify a standard character set.");
				}

				if(value == null || value.Length == 0)
				{
					throw new ArgumentNullException("value");
				}

				this._name = value;
			}
		}

		/// <summary>
		/// Specifies whether a character set is cutom or not
		/// </summary>
		public bool Custom
		{
			get
			{
				return this._custom;
			}
			set
			{
				this._custom = value;
			}
		}

		/// <summary>
		/// Gets the ReaderWriterLock associated with current instance.
		/// </summary>
		public ReaderWriterLock Lock
		{
			get{return this._lock;}
		}

		/// <summary>
		/// Gets aliases associated to this character set as an array.
		/// </summary>
		/// <returns>String array containing aliases.</returns>
		public string[] GetAliases()
		{
			string[] aliases = new string[this._aliases.Count];
			this._aliases.CopyTo(aliases, 0);

			return aliases;
		}

		/// <summary>
		/// Gets or sets aliases associated to this character set.
		/// </summary>
		public UniqueStringCollection Aliases
		{
			
			get
			{
				return this._aliases;
			}
			set
			{
				this._aliases = value;
			}
		}

		/// <summary>
		/// Adds an alias to this character set.
		/// </summary>
		/// <param name="alias">Alias to add.</param>
		/// <exception cref="InvalidOperationException">This is not a custom character set.</exception>
		/// <exception cref="ArgumentNullException">Alias is null.</exception>
		public void AddAlias(string alias)
		{
			if(!this._custom)
			{
				throw new InvalidOperationException("Cannot modify a standard character set.");
			}

			if(alias == null || alias.Length == 0)
			{
				throw new ArgumentNullException("alias");
			}

			this._aliases.Add(alias);
		}

		/// <summary>
		/// Removes specified alias from this character set.
		/// </summary>
		/// <param name="alias">Alias to remove.</param>
		/// <exception cref="InvalidOperationException">This is not a custom character set.</exception>
		/// <exception cref="ArgumentNullException">Alias is null.</exception>
		public void RemoveAlias(string alias)
		{
			if(!this._custom)
			{
				throw new InvalidOperationException("Cannot modify a standard character set.");
			}

			if(alias == null || alias.Length == 0)
			{
				throw new ArgumentNullException("alias");
			}

			this._aliases.Remove(alias);
		}

		/// <summary>
		/// Removes all aliases from this character set.
		/// </summary>
		/// <exception cref="InvalidOperationException">This is not a custom character set.</exception>
		public void ClearAliases()
		{
			if(!this._custom)
			{
				throw new InvalidOperationException("Cannot modify a standard character set.");
			}

			this._aliases.Clear();
		}

		/// <summary>
		/// Gets whether the specified charset name is defined in this character set.
		/// </summary>
		/// <param name="name">Name to check for.</param>
		/// <returns>Whether the specified charset name is defined in this character set.</returns>
		public bool Contains(string name)
		{
			//if this is the name
			if(string.Compare(name, this._name, true, CultureInfo.InvariantCulture) == 0)
			{
				return true;
			}			

			//or if it is an alias
			return this._aliases.Contains(name);
		}

		#region IDeserializationCallback Members

		public void OnDeserialization(object sender)
		{
			this._lock = new ReaderWriterLock();
		}

		#endregion

	}
}

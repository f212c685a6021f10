/*
 * Stores antispam rules in an ArrayList behind a typed IList surface. The typed members reject
 * null, and the explicit non-generic IList members cast their argument and forward to the typed
 * ones. XmlInclude names the rule subclasses so that XmlSerializer can write and read them through
 * this list. A ReaderWriterLock is exposed for callers to use, but no member here takes it.
 * GetRules filters rules by type and, optionally, by action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Threading;
using System.Runtime.Serialization;

namespace Ninja.Plugins.AntiSpamPlugin
{
	/// <summary>
	/// Collection of <see cref="AntiSpamRuleBase"/> objects.
	/// </summary>
	[Serializable]
	[
	XmlInclude(typeof(CustomRule)),
	XmlInclude(typeof(AutoWhiteListRule)),
	XmlInclude(typeof(BlockedCharacterSetsRule)),
	XmlInclude(typeof(AllowedSenderRule)),
	XmlInclude(typeof(BlockedSenderRule))
	]
	public class AntiSpamRulesCollection : IList
	{
		/// <summary>
		/// Holds the rules in insertion order, which is also the order GetRules returns them in.
		/// </summary>
		private ArrayList _data;
		[NonSerialized] private ReaderWriterLock _readerWriterLock;

		/// <summary>
		/// Runs after binary deserialization of this object, because the lock field is not
		/// serialized and would otherwise be null.
		/// </summary>
		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			_readerWriterLock = new ReaderWriterLock();
		}

		public AntiSpamRulesCollection()
		{
			_data = new ArrayList();
			_readerWriterLock = new ReaderWriterLock();
		}

		#region IList Members

		public int Add(AntiSpamRuleBase value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			return _data.Add(value);
		}

		/// <summary>
		/// Adds one element at a time, so a null partway through throws after the earlier elements
		/// are already in the collection.
		/// </summary>
		public void AddRange(AntiSpamRuleBase[] value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			for (int i = 0; i < value.Length; i++)
			{
				this.Add(value[i]);
			}
		}

		public void Clear()
		{
			_data.Clear();
		}

		public bool Contains(AntiSpamRuleBase value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			return _data.Contains(value);
		}

		public void CopyTo(AntiSpamRuleBase[] array, int index)
		{
			_data.CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			return _data.GetEnumerator();
		}

		public int IndexOf(AntiSpamRuleBase value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			return _data.IndexOf(value);
		}

		public void Insert(int index, AntiSpamRuleBase value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			_data.Insert(index, value);
		}

		public void Remove(AntiSpamRuleBase value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			_data.Remove(value);
		}

		public void RemoveAt(int index)
		{
			_data.RemoveAt(index);
		}

		public int Count
		{
			get
			{
				return _data.Count;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Unlike Add and Insert, this setter does not reject null. A null stored here is skipped
		/// by GetRules, because "is" is false for null.
		/// </summary>
		public AntiSpamRuleBase this[int index]
		{
			get
			{
				return (AntiSpamRuleBase)_data[index];
			}
			set
			{
				_data[index] = value;
			}
		}


		/// <summary>
		/// Throws instead of returning an object; the lock for this collection is the
		/// ReaderWriterLock property.
		/// </summary>
		public object SyncRoot
		{
			get
			{
				throw new NotImplementedException("Use ReaderWriterLock property insetad.");
			}
		}

		/// <summary>
		/// The collection never acquires this lock itself; any thread-safe access depends on
		/// callers taking it around their own calls.
		/// </summary>
		public ReaderWriterLock ReaderWriterLock
		{
			get
			{
				return _readerWriterLock;
			}
		}

		#endregion

		#region ICollection Members

		void System.Collections.ICollection.CopyTo(System.Array array, int index)
		{
			_data.CopyTo(array, index);
		}


		#endregion

		#region IList Members

		object System.Collections.IList.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				this[index] = (AntiSpamRuleBase)value;
			}
		}

		/// <summary>
		/// A non-rule object throws InvalidCastException. Null casts through and then hits the
		/// typed Add's ArgumentNullException.
		/// </summary>
		int System.Collections.IList.Add(object value)
		{
			return Add((AntiSpamRuleBase)value);
		}

		bool System.Collections.IList.Contains(object value)
		{
			return Contains((AntiSpamRuleBase)value);
		}

		bool System.Collections.IList.IsFixedSize
		{
			get
			{
				return false;
			}
		}

		bool System.Collections.IList.IsReadOnly
		{
			get
			{
				return false;
			}
		}

		int System.Collections.IList.IndexOf(object value)
		{
			return IndexOf((AntiSpamRuleBase)value);
		}

		void System.Collections.IList.Insert(int index, object value)
		{
			Insert(index, (AntiSpamRuleBase)value);
		}

		void System.Collections.IList.Remove(object value)
		{
			Remove((AntiSpamRuleBase)value);
		}

		#endregion

		//---- rule manipulation functions -------//
		public List<AntiSpamRuleBase> GetRules<T>() where T : AntiSpamRuleBase
		{
			// Returns a new list of the rules that are T or derive from T, in stored order, or an
			// empty list when none match. The list is typed as the base class, so callers cast to
			// T.
			List<AntiSpamRuleBase> returnList = new List<AntiSpamRuleBase>();

			foreach (AntiSpamRuleBase rule in this)
			{
				if (rule is T)
				{
					returnList.Add(rule);
				}
			}

			return returnList;
		}

		/// <summary>
		/// Same filter as the overload above, further limited to rules whose Action equals the
		/// given action.
		/// </summary>
		public List<AntiSpamRuleBase> GetRules<T>(AntiSpamRuleActions action) where T : AntiSpamRuleBase
		{
			List<AntiSpamRuleBase> returnList = new List<AntiSpamRuleBase>();

			foreach (AntiSpamRuleBase rule in this)
			{
				if (rule is T)
				{
					if (rule.Action==action)
					{
						returnList.Add(rule);
					}
				}
			}

			return returnList;
		}
	}
}

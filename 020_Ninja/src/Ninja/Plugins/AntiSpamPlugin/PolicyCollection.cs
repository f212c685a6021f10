/*
 * Stores policies in an ArrayList behind a typed IList surface. It has the same shape as the rule
 * collection: the typed members reject null, and the explicit IList members cast and forward to
 * them. XmlInclude lets XmlSerializer handle AntiSpamPolicy entries. The exposed ReaderWriterLock
 * is never taken here and is rebuilt after deserialization through IDeserializationCallback.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Threading;
using System.Runtime.Serialization;

using Ninja.Core.Policies;

namespace Ninja.Plugins.AntiSpamPlugin
{
	/// <summary>
	/// Collection of <see cref="Ninja.Core.Policies.Policy"/> objects.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(AntiSpamPolicy))]
	public class PolicyCollection : IList, IDeserializationCallback
	{
		private ArrayList _data;
		/// <summary>
		/// Not serialized, so OnDeserialization must recreate it.
		/// </summary>
		[NonSerialized] private ReaderWriterLock _readerWriterLock;

		public PolicyCollection()
		{
			_data = new ArrayList();
			_readerWriterLock = new ReaderWriterLock();
		}

		#region IList Members

		public int Add(Policy value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			return _data.Add(value);
		}

		/// <summary>
		/// Adds one element at a time, so a null element throws after the earlier ones are already
		/// added.
		/// </summary>
		public void AddRange(Policy[] value)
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

		public bool Contains(Policy value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			return _data.Contains(value);
		}

		public void CopyTo(Policy[] array, int index)
		{
			_data.CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			return _data.GetEnumerator();
		}

		public int IndexOf(Policy value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			return _data.IndexOf(value);
		}

		public void Insert(int index, Policy value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			_data.Insert(index, value);
		}

		public void Remove(Policy value)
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
		/// This setter, unlike Add and Insert, does not check for null.
		/// </summary>
		public Policy this[int index]
		{
			get
			{
				return (Policy)_data[index];
			}
			set
			{
				_data[index] = value;
			}
		}


		/// <summary>
		/// Throws instead of returning an object; callers should coordinate through the
		/// ReaderWriterLock property.
		/// </summary>
		public object SyncRoot
		{
			get
			{
				throw new NotImplementedException("Use ReaderWriterLock property insetad.");
			}
		}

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
				this[index] = (Policy)value;
			}
		}

		/// <summary>
		/// A non-Policy object throws InvalidCastException. Null reaches the typed Add and throws
		/// ArgumentNullException.
		/// </summary>
		int System.Collections.IList.Add(object value)
		{
			return Add((Policy)value);
		}

		bool System.Collections.IList.Contains(object value)
		{
			return Contains((Policy)value);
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
			return IndexOf((Policy)value);
		}

		void System.Collections.IList.Insert(int index, object value)
		{
			Insert(index, (Policy)value);
		}

		void System.Collections.IList.Remove(object value)
		{
			Remove((Policy)value);
		}

		#endregion

		#region IDeserializationCallback Members

		/// <summary>
		/// The binary formatter calls this after the graph is rebuilt, so a deserialized collection
		/// has a usable lock rather than null.
		/// </summary>
		public void OnDeserialization(object sender)
		{
			_readerWriterLock = new ReaderWriterLock();
		}

		#endregion
	}
}

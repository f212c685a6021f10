// Stands in for DataCollection of the Enterprise Library common assembly, which no package served here has. The
// settings classes of the imported product (020) derive their keyed collections from it. What it really does: an
// ordered collection of values with optional string keys (BaseAdd/BaseGet/BaseSet by index or key, Count, CopyTo,
// enumeration of the values), serializable; XmlSerializer reads and writes it through Add(object) and the indexer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Microsoft.Practices.EnterpriseLibrary.Common
{
	[Serializable]
	public abstract class DataCollection : ICollection, ISerializable
	{
		private readonly List<string> keys = new List<string>();
		private readonly List<object> values = new List<object>();

		protected DataCollection()
		{
		}

		protected DataCollection(SerializationInfo info, StreamingContext context)
		{
			keys.AddRange((string[])info.GetValue("keys", typeof(string[])));
			values.AddRange((object[])info.GetValue("values", typeof(object[])));
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("keys", keys.ToArray());
			info.AddValue("values", values.ToArray());
		}

		public int Count { get { return values.Count; } }
		public bool IsSynchronized { get { return false; } }
		public object SyncRoot { get { return values; } }

		/// <summary>XmlSerializer adds the items it reads through this.</summary>
		public void Add(object value)
		{
			BaseAdd(null, value);
		}

		protected void BaseAdd(string key, object value)
		{
			keys.Add(key);
			values.Add(value);
		}

		protected object BaseGet(int index)
		{
			return values[index];
		}

		protected object BaseGet(string key)
		{
			int index = keys.IndexOf(key);
			return index < 0 ? null : values[index];
		}

		protected void BaseSet(int index, object value)
		{
			values[index] = value;
		}

		protected void BaseSet(string key, object value)
		{
			int index = keys.IndexOf(key);
			if (index < 0)
				BaseAdd(key, value);
			else
				values[index] = value;
		}

		public void CopyTo(Array array, int index)
		{
			((ICollection)values).CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			return values.GetEnumerator();
		}

		/// <summary>The value at index (XmlSerializer needs an indexer by position).</summary>
		public object this[int index]
		{
			get { return values[index]; }
		}
	}
}

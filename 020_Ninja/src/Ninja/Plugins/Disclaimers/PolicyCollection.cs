/*
 * A list of Policy objects that wraps an ArrayList and exposes both a typed API and the untyped
 * IList interface. The explicit IList members cast to Policy and forward to the typed ones. Add,
 * Insert, Remove, Contains and IndexOf reject null with ArgumentNullException. Synchronisation is
 * left to callers through the exposed ReaderWriterLock: SyncRoot throws and no member takes the
 * lock, which is not serialized and is recreated in OnDeserialization.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml.Serialization;
using Ninja.Core.Policies;

namespace Ninja.Plugins.Disclaimers
{
	/// <summary>
	/// Summary description for PolicyCollection.
	/// </summary>
	[Serializable()]
	[XmlInclude(typeof(DisclaimersPolicy))]
	public class PolicyCollection: IList, IDeserializationCallback
	{
		public PolicyCollection()
		{
			this._data = new ArrayList();
            this._readerWriterLock = new ReaderWriterLock();
		}

		private ArrayList _data;
        [NonSerialized()]
        private ReaderWriterLock _readerWriterLock;

		public int Add(Policy value)
		{
			if (value == null) throw new ArgumentNullException("value");

			return this._data.Add(value); 
		}

		public void AddRange(Policy[] value) 
		{
			if (value == null) throw new ArgumentNullException("value");

			// Adds one element at a time, so a null element throws only after the earlier elements
			// are added; for [a, null, b], a stays in the list.
			for(int i = 0; i < value.Length; i++) 
			{
				this.Add(value[i]);
			}
		}

		public void Clear() 
		{    
			this._data.Clear(); 
		}

		public bool Contains(Policy value) 
		{
			if (value == null) throw new ArgumentNullException("value");

			// ArrayList matching uses Equals, so Contains, IndexOf and Remove find a policy by
			// Policy's equality, which is reference identity unless overridden.
			return _data.Contains(value); 
		}

		public void CopyTo(Policy[] array, int index) 
		{
			this._data.CopyTo(array, index);
		}
 
		public IEnumerator GetEnumerator() 
		{
			// Returns the ArrayList enumerator, which throws if the list changes during
			// enumeration.
			return this._data.GetEnumerator(); 
		}
		
		public int IndexOf(Policy value) 
		{
			if (value == null) throw new ArgumentNullException("value");
			return _data.IndexOf(value); 
		}

		public void Insert(int index, Policy value) 
		{
			if (value == null) throw new ArgumentNullException("value");
			this._data.Insert(index, value); 
		}

		public void Remove(Policy value) 
		{
			if (value == null) throw new ArgumentNullException("value");
			// Removes only the first match; a policy not in the list is ignored without error.
			this._data.Remove(value); 
		}

		public void RemoveAt(int index) 
		{
			this._data.RemoveAt(index); 
		}

		/// <summary>
		/// Gets the number of the items in the array list
		/// </summary>
		public int Count
		{
			get
			{
				return this._data.Count;
			}
		}

		/// <summary>
		/// Gets whether the policy collection is readonly
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}
		
		/// <summary>
		/// Gets whether the policy collection is synchronized
		/// </summary>
		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Gets or sets Policy
		/// </summary>
		public Policy this[int index]
		{
			get{return (Policy)this._data[index];}
			// Unlike Add and Insert, this setter does not reject null.
			set{this._data[index] = value;}
		}

		/// <summary>
		/// Gets the sync root
		/// </summary>
		public object SyncRoot
		{
			get
			{
				throw new NotImplementedException("Use ReaderWriterLock property insetad.");
			}
		}

		/// <summary>
		/// Gets the ReaderWriterLock associated with current instance.
		/// </summary>
		public ReaderWriterLock ReaderWriterLock
		{
			get{return this._readerWriterLock;}
		}

		void ICollection.CopyTo(Array array, int index) 
		{
			_data.CopyTo(array, index);
		}

		object IList.this[int index] 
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

		int IList.Add(object value) 
		{
			// A non-Policy value throws InvalidCastException, while null passes the cast and is
			// then rejected by the typed Add.
			return this.Add((Policy)value);
		}

		bool IList.Contains(object value) 
		{
			return this.Contains((Policy)value);
		}

		bool IList.IsFixedSize
		{
			get
			{
				return false;
			}
		}

		bool IList.IsReadOnly
		{
			get
			{
				return false;
			}
		}
        
		int IList.IndexOf(object value) 
		{
			return this.IndexOf((Policy)value);
		}

		void IList.Insert(int index, object value) 
		{
			this.Insert(index, (Policy)value);
		}

		void IList.Remove(object value) 
		{
			this.Remove((Policy)value);
		}

        #region IDeserializationCallback Members

        public void OnDeserialization(object sender)
        {
            this._readerWriterLock = new ReaderWriterLock();
        }
        #endregion
	}
}

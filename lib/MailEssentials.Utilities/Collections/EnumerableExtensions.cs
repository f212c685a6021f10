using System;
using System.Collections.Generic;

namespace MailEssentials.Utilities.Collections
{
	/// <summary>Sequence helpers the installer pieces and the performance counters call.</summary>
	public static class EnumerableExtensions
	{
		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			foreach (T item in items)
				action(item);
		}

		/// <summary>Adds each pair to the dictionary; a key already there takes the new value.</summary>
		public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> target, IEnumerable<KeyValuePair<TKey, TValue>> pairs)
		{
			foreach (KeyValuePair<TKey, TValue> pair in pairs)
				target[pair.Key] = pair.Value;
		}
	}
}

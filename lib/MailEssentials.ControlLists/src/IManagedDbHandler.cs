using System;
using System.Collections.Generic;

namespace MailEssentials.ControlLists
{
	/// <summary>A control list that setup fills in bulk (default entries, migrated entries).</summary>
	public interface IManagedDbHandler<T> : IDisposable
	{
		/// <summary>Opens (and creates when missing) the lists of the given Data folder.</summary>
		bool Init(string dataDir);

		/// <summary>Adds the entries the list does not hold yet.</summary>
		void Add(List<T> entries);
	}
}

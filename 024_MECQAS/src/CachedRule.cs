/*
 * Takes a snapshot of a rule's settings into an in-memory table, so later reads never call back
 * into the source rule. The source's user enumerator is shared, not copied. InitData fills the
 * table once. The copy constructor clones the table and shares a one-element counter array, so
 * every copy counts against the same number and only the last Dispose closes the enumerator. The
 * members that would change the rule throw NotImplementedException.
 */
using System;
using System.Collections;
using System.Threading;
using MEC.ConfigurationServices;

namespace MEC.QAS
{
	public class CachedRule : IRule, IDisposable
	{
		Hashtable _hashValues;
		IEnumUsers _enumUsers;
		/// <summary>
		/// The counter sits in an array so that copies share it by reference. It starts at 1 for
		/// the instance that fetched the enumerator.
		/// </summary>
		int[] _enumUsersRefs = new int[] { 1 };
		public CachedRule(IRule rule)
		{
			_hashValues = new Hashtable();
			InitData(rule);
		}

		public CachedRule(CachedRule rule)
		{
			// make memmory copy of rule data
			_hashValues = (Hashtable) rule._hashValues.Clone();
			// The same enumerator object is handed to the copy, so it must stay open until every
			// holder has disposed.
			_enumUsers = rule._enumUsers;
			_enumUsersRefs = rule._enumUsersRefs;
			// A reference is counted only when there is an enumerator. Dispose also skips the
			// decrement when the field is null, which keeps the two in step.
			if( _enumUsers != null )
				Interlocked.Increment(ref _enumUsersRefs[0]);
		}

		void InitData(IRule rule)
		{
			_hashValues["BLOCK"] = rule.GetValue("BLOCK");
			_hashValues["LOG"] = rule.GetValue("LOG");
			_hashValues["LOGFILE"] = rule.GetValue("LOGFILE");
			_hashValues["MOVETOFOLDER"] = rule.GetValue("MOVETOFOLDER");
			_hashValues["NOTIFYMANAGER"] = rule.GetValue("NOTIFYMANAGER");
			_hashValues["NOTIFYUSER"] = rule.GetValue("NOTIFYUSER");
			_hashValues["ACTIONTYPE"] = rule.GetValue("ACTIONTYPE");
			_hashValues["DISPLAYNAME"] = rule.GetValue("DISPLAYNAME");
			_hashValues["ENABLERULE"] = rule.GetValue("ENABLERULE");
			_hashValues["RECORDID"] = rule.GetValue("RECORDID");
			_hashValues["RULETYPE"] = rule.GetValue("RULETYPE");
			// If the source rule throws when asked for EXCLUDE, the cached value falls back to
			// true.
			try
			{
				_hashValues["EXCLUDE"] = rule.GetValue("EXCLUDE");
			}
			catch
			{
				// EXCLUDE object is not set on regular rules
				_hashValues["EXCLUDE"] = true;
			}
			_enumUsers = rule.EnumUsers();
		}

		#region IRule Members

		public IEnumUsers EnumUsers()
		{
			// return pointer TO the real object as the object is
			//  used out of the main thread/apartment
			return _enumUsers;
		}

		public object GetValue(string strValueID)
		{
			// Only the fixed keys stored by InitData have entries. Any other ID returns null from
			// the Hashtable rather than throwing.
			return _hashValues[strValueID];
		}

		public void AddUser(string strUserID)
		{
			throw new NotImplementedException();
		}

		public void SetValue(string strValueID, object Value)
		{
			throw new NotImplementedException();
		}

		public void Close()
		{
			Dispose();
		}

		public void DeleteUser(string strUserID)
		{
			throw new NotImplementedException();
		}

		public IRuleValueList GetValueEx(string strValueID)
		{
			throw new NotImplementedException();
		}

		public void SetValueEx(string strValueID, IRuleValueList Value)
		{
			throw new NotImplementedException();
		}

		#endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Only the holder that brings the shared count to zero closes the enumerator. For
            // example, an original plus one copy start at 2: the first Dispose leaves 1 and the
            // second closes it. Nulling the field makes later Dispose or Close calls skip the
            // decrement.
            if( _enumUsers != null && Interlocked.Decrement(ref _enumUsersRefs[0]) == 0 )
                _enumUsers.Close();
            _enumUsers = null;
        }

        #endregion
    }
}

/*
 * Snapshots a fixed set of values from an IRule into a Hashtable, so later reads are served from
 * the table instead of the source rule. Copies made with the copy constructor share one users
 * enumerator and one single-element counter array. Each copy raises that count, and each Dispose
 * lowers it. The enumerator is closed only when the last holder is disposed.
 */
using System;
using System.Collections;
using MEC.ConfigurationServices;

namespace SelraNix.ML.QAS
{
	public class CachedRule :IRule,IDisposable
	{
		Hashtable _hashValues;
		IEnumUsers _enumUsers;
		/// <summary>
		/// The single-element array is a shared, lockable reference count that starts at 1 for the
		/// instance built from an IRule.
		/// </summary>
		int[] _enumRefs = new int[] { 1 };
		public CachedRule(IRule rule)
		{
			_hashValues = new Hashtable();
			InitData(rule);		
		}

		public CachedRule(CachedRule rule)
		{
			// Hashtable.Clone is shallow, so each copy gets its own table but holds the same value
			// objects.
			_hashValues	= (Hashtable)rule._hashValues.Clone();
				_enumUsers = rule._enumUsers ;
			// The array instance is shared rather than its count copied, so all copies see one
			// counter. Example: an original plus two copies gives 3, and disposals take it to 2,
			// 1, then 0, where only the third closes the enumerator.
			_enumRefs = rule._enumRefs;
			lock (_enumRefs)
			{
				_enumRefs[0]++;
			}
		}
		private void InitData(IRule rule)
		{
			_hashValues["BLOCK"]			=  rule.GetValue("BLOCK");			
			_hashValues["LOG"]				=  rule.GetValue("LOG");			
			_hashValues["LOGFILE"]			=  rule.GetValue("LOGFILE");			
			_hashValues["MOVETOFOLDER"]		=  rule.GetValue("MOVETOFOLDER");			
			_hashValues["NOTIFYMANAGER"]	=  rule.GetValue("NOTIFYMANAGER");			
			_hashValues["NOTIFYUSER"]		=  rule.GetValue("NOTIFYUSER");			
			_hashValues["ACTIONTYPE"]		=  rule.GetValue("ACTIONTYPE");			
			_hashValues["DISPLAYNAME"]		=  rule.GetValue("DISPLAYNAME");			
			_hashValues["ENABLERULE"]		=  rule.GetValue("ENABLERULE");			
			_hashValues["RECORDID"]			=  rule.GetValue("RECORDID");			
			_hashValues["RULETYPE"]			=  rule.GetValue("RULETYPE");			
			// If the source rule throws while reading EXCLUDE, the cached value becomes true
			// instead of the constructor failing.
			try
			{
			_hashValues["EXCLUDE"]          = rule.GetValue("EXCLUDE");
			}
			catch(Exception)
			{				
				_hashValues["EXCLUDE"]          = true;
			}
			_enumUsers						= rule.EnumUsers();		
			
		}

		#region "IRule interface"
		public IEnumUsers EnumUsers()
		{
			return _enumUsers;
		}
		public object GetValue(string strValueID)
		{			
			// Keys not cached in InitData return null from the Hashtable rather than throwing.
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

		#region "IDisposable interface"

		public void Dispose()
		{
			if (_enumUsers != null)
			{
				lock (_enumRefs)
				{
					if (--_enumRefs[0] == 0)
					{
						_enumUsers.Close();
					}
				}
			}
			// Clearing the field makes a second Dispose skip the decrement, so one instance counts
			// down only once.
			_enumUsers = null;
		}
		

		#endregion
	}
}

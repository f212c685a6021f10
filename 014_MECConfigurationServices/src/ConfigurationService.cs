/*
 * Exposes a rules database to remoting clients. ConfigurationService opens the database in Init,
 * then hands rule reads, writes, deletes and custom SQL to the static NGFIRuleDB layer. Each rule,
 * list or enumeration it hands out is wrapped in a MarshalByRefObject, so clients call back into
 * this process instead of holding a copy. Those wrappers keep a two-second lease that they sponsor
 * themselves and renew until Close is called, after which the lease lapses. Write and Delete also
 * raise the database update number through the opened database object, so Init has to run before
 * either of them.
 */
using System;
using System.Collections.Generic;
using ML.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;
using System.Configuration;
using System.Diagnostics;
using System.Data;
using GFIMDBLib;

namespace MEC.ConfigurationServices
	{
		/// <summary>
		/// Server entry point; its own lease never expires, while everything it returns is a
		/// short-lived wrapper.
		/// </summary>
		public class ConfigurationService : MarshalByRefObject, IRuleDb, IRemotingComponent
			{
			/// <summary>
			/// Set to -1 by the constructor and raised by one after each Write or Delete that
			/// returns normally; after two writes it reads 1.
			/// </summary>
			public int InternalContextValue { get; set; }

			/// <summary>
			/// Returning null gives this object an unlimited remoting lifetime, so it lives as long
			/// as the hosting process.
			/// </summary>
			public override object InitializeLifetimeService()
				{
				return null;
				}

            /// <summary>
            /// Holds the first instance ever constructed; CreateInstance hands it back.
            /// </summary>
            private static ConfigurationService INSTANCE;

            /// <summary>
            /// Assigned only in Init; GetDBValue and TriggerUSNUpdate, and so Write and Delete,
            /// throw a NullReferenceException until Init has run.
            /// </summary>
            private IGFIDB3 m_gfidb;
            private const string CATEGORY = "ConfigurationServices";


            /// <summary>
            /// Open mode bits that Init ORs together: 1 | 2 | 4 = 7, meaning read, write and
            /// create.
            /// </summary>
            private const int GFIDB_READ = 1;
            private const int GFIDB_WRITE = 2;
            private const int GFIDB_CREATE = 4;

            // GetDBValue id of the rules database's update number (USN).
            public const int DBVALUE_UPDATENO = DBPROPERTIES.PROPERTY_USN;

			public ConfigurationService()
				{
				Trace.WriteLine("ConfigurationService::ConfigurationService()", CATEGORY);
                // Only the first constructed object is recorded; a later direct new builds an
                // independent object that CreateInstance never returns.
                if (INSTANCE == null)
                    {
                    INSTANCE = this;
                    }
				InternalContextValue = -1;
				}


            /// <summary>
            /// The first call runs the constructor, which records the instance, so later calls
            /// return that same object.
            /// </summary>
            public static ConfigurationService CreateInstance()
                {
                if (INSTANCE != null)
                    return INSTANCE;
                return new ConfigurationService();
                }

			public IRule GetNewRule(string strRuleID)
				{
                Trace.WriteLine("ConfigurationService::GetNewRule(\"" + strRuleID + "\")", CATEGORY);
                // The rule from NGFIRuleDB is wrapped so the caller gets a remotable reference
                // rather than the rule itself.
                NGFIRule newRule = NGFIRuleDB.GetNewRule(strRuleID);
                return new LandetroRule(newRule);
				}

			//Retrieve an enum of rules owned by a specific user
			public IEnumRules EnumRules(string strUserID, string strRuleType)
				{
                // Any failure is logged and turned into a null return, so callers must test for
                // null; Read and GetNewRule let exceptions propagate instead.
                try
                    {
                    Trace.WriteLine("ConfigurationService::EnumRules(\"" + strUserID + "\",\"" + strRuleType + "\")", CATEGORY);
                    NEnumGRules enumgfirules = NGFIRuleDB.EnumRules(strUserID, strRuleType);
                    return new EnumLandetroRules(enumgfirules);
                    }
                catch (Exception e)
                    {
                    Trace.WriteLine("Error: EnumRules - " + e, CATEGORY);
                    return null;
                    }
				}

			//Retrieve a specific rule ruleID
			public IRule Read(string strRuleID)
				{
                Trace.WriteLine("ConfigurationService::Read(\"" + strRuleID + "\")", CATEGORY);
                NGFIRule newRule = NGFIRuleDB.Read(strRuleID);
                return new LandetroRule(newRule);
				}

			public void Write(IRule rule, bool bFailIfExists)
				{
                Trace.WriteLine("ConfigurationService::Write(iRule," + bFailIfExists.ToString() + ")", CATEGORY);
                // The cast needs a LandetroRule handed out by this service; any other IRule
                // implementation throws InvalidCastException here.
                LandetroRule myrule = (LandetroRule)rule;
                NGFIRuleDB.Write(myrule._gfirule, bFailIfExists);
                // Runs only after NGFIRuleDB.Write returns; if the write throws, neither the
                // update number nor InternalContextValue changes.
                TriggerUSNUpdate();
                InternalContextValue++;
				}

			public void Delete(string strRuleID)
				{
				Trace.WriteLine("ConfigurationService::Delete(\"" + strRuleID + "\")",CATEGORY);
                // As in Write, the update number and counter change only after the delete
                // succeeds.
                NGFIRuleDB.Delete(strRuleID);
                TriggerUSNUpdate();
                InternalContextValue++;
				}

            public object GetDBValue(int iValueID)
                {
                Trace.WriteLine("ConfigurationService::GetDBValue(" + iValueID + ")", CATEGORY);
                // Ids such as DBVALUE_UPDATENO go straight to the opened database object.
                return m_gfidb.GetDBValue(iValueID);
                }

            public void TriggerUSNUpdate()
                {
                Trace.WriteLine("ConfigurationService::TriggerUSNUpdate()", CATEGORY);
                m_gfidb.TriggerUSNUpdate();
                }

            public ResultTable ExecuteCustomReaderSQL(string sql)
                {
                // Unlike Write and Delete, none of the three custom SQL calls raises the update
                // number or changes InternalContextValue, even when the statement changes data.
                return NGFIRuleDB.ExecuteCustomReaderSQL(sql);
                }

            public object ExecuteCustomScalarSQL(string sql)
                {
                return NGFIRuleDB.ExecuteCustomScalarSQL(sql);
                }

            public int ExecuteCustomNonQuerySQL(string sql)
                {
                return NGFIRuleDB.ExecuteCustomNonQuerySQL(sql);
                }



			public bool Init(string ConfigDir)
				{
				Trace.WriteLine("IRemotingComponent::Init()", CATEGORY);
                // The database location comes from the DbPath appSettings entry; AppSettingsReader
                // throws if that key is absent.
                AppSettingsReader appSettings = new AppSettingsReader();
                string connStr = appSettings.GetValue("DbPath", Type.GetType("System.String")).ToString();
                Trace.WriteLine("DB Path: \"" + connStr + "\"", CATEGORY);

                // A DbPath of "rules" becomes the connection string "DBPATH=rules".
                string connectionstring = "DBPATH=" + connStr;
                m_gfidb = new GMDBClass();
                m_gfidb.Open(GFIDB_READ|GFIDB_WRITE|GFIDB_CREATE, connectionstring);
                // NGFIRuleDB gets the bare path without the prefix, so both layers work on the
                // same location.
                NGFIRuleDB.DBPath = connStr;
				// Every run that does not throw returns true.
				return true;
				}

			/// <summary>
			/// Leaves m_gfidb open and unchanged.
			/// </summary>
			public void UnInit()
				{
				}
			}


	/// <summary>
	/// Remotable enumerator over NEnumGRules. It pulls one rule per MoveNext into m_curentrule and
	/// wraps that rule anew on every read of Current.
	/// </summary>
	public class EnumLandetroRules : MarshalByRefObject, IEnumRules, System.Collections.IEnumerator, System.Runtime.Remoting.Lifetime.ISponsor
		{
        private NEnumGRules m_enumgfirules;
		private bool m_reset;		//true indicates that we have reached the end of the list, and
										//the enumerator needs to be reset for GetCurrentRule to
										//return an item.
        private const string CATEGORY = "ConfigurationServices";

        /// <summary>
        /// Set once by Close; from then on Renewal stops extending the lease.
        /// </summary>
        private bool m_bClosed = false;

        public override object InitializeLifetimeService()
            {
            // The lease starts at two seconds and is topped up to two seconds on each call. This
            // object is its own sponsor, so Renewal keeps it alive while open and lets it lapse
            // after Close.
            System.Runtime.Remoting.Lifetime.ILease lease = (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();
            if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
                {
                lease.InitialLeaseTime = TimeSpan.FromSeconds(2);
                lease.SponsorshipTimeout = TimeSpan.FromSeconds(2);
                lease.RenewOnCallTime = TimeSpan.FromSeconds(2);
                lease.Register(this);
                }
            return lease;
            }

        public TimeSpan Renewal(System.Runtime.Remoting.Lifetime.ILease lease)
            {
            // Returning TimeSpan.Zero declines renewal, so the lease expires and remoting drops
            // the object.
            if (m_bClosed == false)
                return TimeSpan.FromSeconds(2);
            else
                return TimeSpan.Zero;
            }

        public void Close()
            {
            if (m_bClosed == false)
                {
                // Empties the source's Rules collection in place before dropping it. MoveNext and
                // Reset then hit a null reference, and a second Close throws.
                m_enumgfirules.Rules.Clear();
                m_enumgfirules = null;
                m_bClosed = true;
                return;
                }
            throw new Exception("EnumLandetroRules object already closed");
            }

        /// <summary>
        /// Placeholder with ID "empty"; Next receives it by ref and may replace it.
        /// </summary>
        private NGFIRule m_curentrule = new NGFIRule("empty");

		public EnumLandetroRules(NEnumGRules enumgfirules)
			{
			Trace.WriteLine("EnumLandetroRules::EnumLandetroRules()", CATEGORY);
			m_enumgfirules = enumgfirules;
			m_reset = false;
			}

		public IRule CurrentRule
			{
			get
				{
				// Before the first MoveNext the flag is still false, so this wraps the
				// placeholder. Each read makes a new LandetroRule around the same NGFIRule, so
				// changes through one wrapper show in the others.
				if (m_reset == false)
					{
					return new LandetroRule(m_curentrule);
					}
				else
					{
					throw new Exception("enumerator in reset mode");
					}
				}
			}

		/// <summary>
		/// IEnumerator form of CurrentRule with the same reset check.
		/// </summary>
		public object Current
			{
			get
				{
				if (m_reset == false)
					{
					return new LandetroRule(m_curentrule);
					}
				else
					{
					throw new Exception("enumerator in reset mode");
					}
				}
			}

		public bool MoveNext()
			{
			Trace.WriteLine("EnumLandetroRules::MoveNext()", CATEGORY);
			int fetched = 0;
			// Asks for exactly one rule; fetched reports whether one arrived.
			m_enumgfirules.Next(1, ref m_curentrule, ref fetched);
			Trace.WriteLine("fetched - " + fetched, CATEGORY);
			Trace.WriteLine("m_curentrule - " + m_curentrule.RuleID, CATEGORY);
			// Only a count of 1 counts as success; anything else enters reset mode, where Current
			// throws until Reset is called.
			if (fetched == 1)
				{
				m_reset = false;
				return true;
				}
			else
				{
				m_reset = true;
				return false;
				}
			}

		public void Reset()
			{
			Trace.WriteLine("EnumLandetroRules::Reset()", CATEGORY);
			// Rewinds the source first, then clears reset mode so Current works again after the
			// next MoveNext.
			m_enumgfirules.Reset();
			m_reset = false;
			}
		}




    /// <summary>
    /// Remotable enumerator of user IDs over NEnumGUsers, with the same lease and reset-mode scheme
    /// as EnumLandetroRules. Its Close only drops the source.
    /// </summary>
    public class EnumLandetroUsers : MarshalByRefObject, IEnumUsers, System.Collections.IEnumerator, System.Runtime.Remoting.Lifetime.ISponsor
        {
        private NEnumGUsers m_enumusers;
        private bool m_reset;		//true indicates that we have reached the end of the list, and
        //the enumerator needs to be reset for GetCurrentRule to
        //return an item.

        private bool m_bClosed = false;
        private const string CATEGORY = "ConfigurationServices";

        public override object InitializeLifetimeService()
            {
            System.Runtime.Remoting.Lifetime.ILease lease = (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();
            if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
                {
                lease.InitialLeaseTime = TimeSpan.FromSeconds(2);
                lease.SponsorshipTimeout = TimeSpan.FromSeconds(2);
                lease.RenewOnCallTime = TimeSpan.FromSeconds(2);
                lease.Register(this);
                }
            return lease;
            }

        public TimeSpan Renewal(System.Runtime.Remoting.Lifetime.ILease lease)
            {
            if (m_bClosed == false)
                return TimeSpan.FromSeconds(2);
            else
                return TimeSpan.Zero;
            }

        public void Close()
            {
            if (m_bClosed == false)
                {
                m_enumusers = null;
                m_bClosed = true;
                return;
                }
            throw new Exception("EnumLandetroUsers object already closed");
            }

        /// <summary>
        /// One-slot buffer; NEnumGUsers.Next writes the fetched ID into index 0.
        /// </summary>
        private string[] m_currentuser = new string[1];

        public EnumLandetroUsers(NEnumGUsers enumusers)
            {
            Trace.WriteLine("EnumLandetroUsers::EnumLandetroUsers()", CATEGORY);
            m_enumusers = enumusers;
            m_reset = false;
            }

        public string CurrentUser
            {
            get
                {
                // Before the first MoveNext the slot is still null, so null is returned.
                if (m_reset == false)
                    {
                    return m_currentuser[0];
                    }
                else
                    {
                    throw new Exception("enumerator in reset mode");
                    }
                }
            }

        public object Current
            {
            get
                {
                if (m_reset == false)
                    {
                    return m_currentuser[0];
                    }
                else
                    {
                    throw new Exception("enumerator in reset mode");
                    }
                }
            }

        public bool MoveNext()
            {
            Trace.WriteLine("EnumLandetroUsers::MoveNext()", CATEGORY);
            try
                {
                int fetched = 0;
                // With IDs ["a","b"], the first call yields "a" and the second "b"; the third
                // finds no entry, so fetched stays 0 and MoveNext returns false.
                m_enumusers.Next(1, m_currentuser, ref fetched);
                if (fetched == 1)
                    {
                    m_reset = false;
                    return true;
                    }
                else
                    {
                    m_reset = true;
                    return false;
                    }
                }
            catch (Exception exc)
                {
                Trace.WriteLine("error: exception: " + exc.ToString(), CATEGORY);
                // A bare throw rethrows the logged exception with its original stack trace.
                throw;
                }
            }

        public void Reset()
            {
            Trace.WriteLine("EnumLandetroUsers::Reset()", CATEGORY);
            m_enumusers.Reset();
            m_reset = false;
            }

        }




	/// <summary>
	/// Remotable wrapper around one NGFIRule that forwards value and user calls to it. It uses the
	/// same self-sponsored two-second lease.
	/// </summary>
	public class LandetroRule : MarshalByRefObject, IRule, System.Runtime.Remoting.Lifetime.ISponsor
		{
        private NGFIRule m_rule;
        private bool m_bClosed = false;
        private const string CATEGORY = "ConfigurationServices";
		public override object InitializeLifetimeService()
			{
			System.Runtime.Remoting.Lifetime.ILease lease = (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();
			if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
				{
				lease.InitialLeaseTime = TimeSpan.FromSeconds(2);
				lease.SponsorshipTimeout = TimeSpan.FromSeconds(2);
				lease.RenewOnCallTime = TimeSpan.FromSeconds(2);
				lease.Register(this);
				}
			return lease;
			}

        public TimeSpan Renewal(System.Runtime.Remoting.Lifetime.ILease lease)
            {
            if (m_bClosed == false)
                return TimeSpan.FromSeconds(2);
            else
                return TimeSpan.Zero;
            }

        public void Close()
            {
            if (m_bClosed == false)
                {
                // Clears fields on the shared NGFIRule itself, not just the reference, so other
                // holders of that object (such as an enumerator's current rule) see a null ID and
                // settings. Every later call on this wrapper throws.
                m_rule.CachedSettings = null;
                m_rule.RuleID = null;
                m_rule = null;
                m_bClosed = true;
                return;
                }
            throw new Exception("LandetroRule object already closed");
            }

        public LandetroRule(NGFIRule rule)
            {
            Trace.WriteLine("LandetroRule::LandetroRule()", CATEGORY);
            m_rule = rule;
            }

        public void AddUser(string strUserID)
            {
            Trace.WriteLine("LandetroRule::AddUser(\"" + strUserID + "\")", CATEGORY);
            m_rule.AddUser(strUserID);
            }

        public void DeleteUser(string strUserID)
            {
            Trace.WriteLine("LandetroRule::DeleteUser(\"" + strUserID + "\")", CATEGORY);
            m_rule.DeleteUser(strUserID);
            }

        public IEnumUsers EnumUsers()
            {
            Trace.WriteLine("LandetroRule::EnumUsers()", CATEGORY);
            NEnumGUsers enumusers = m_rule.EnumUsers();
            return new EnumLandetroUsers(enumusers);
            }

        public object GetValue(string strValueID)
            {
            Trace.WriteLine("LandetroRule::GetValue(\"" + strValueID + "\")", CATEGORY);
            // Reads only the rule's in-memory settings; a missing key gives null.
            return m_rule.GetValue(strValueID);
            }

        public void SetValue(string strValueID, object Value)
            {
            Trace.WriteLine("LandetroRule::SetValue(\"" + strValueID + "\",object)", CATEGORY);
            m_rule.SetValue(strValueID, Value);
            }

        public void SetValueEx(string strValueID, IRuleValueList Value)
            {
            Trace.WriteLine("LandetroRule::SetValueEx(\"" + strValueID + "\",IRuleValueList)", CATEGORY);
            // The cast needs a list handed out by this service; the NGFIListIndex object itself is
            // stored as a cached setting under strValueID.
            LANDETRORuleValueList value = (LANDETRORuleValueList)Value;
            m_rule.SetValue(strValueID, value._ListIndex);
            }

        public IRuleValueList GetValueEx(string strValueID)
            {
            Trace.WriteLine("LandetroRule::GetValueEx(\"" + strValueID + "\")", CATEGORY);
            // A result that is not an NGFIListIndex throws InvalidCastException; a null result
            // passes the cast and is wrapped.
            NGFIListIndex list = (NGFIListIndex)m_rule.GetValueEx(strValueID);
            return new LANDETRORuleValueList(list);
            }

        /// <summary>
        /// Lets ConfigurationService.Write hand the underlying rule to NGFIRuleDB.
        /// </summary>
        public NGFIRule _gfirule
            {
            get
                {
                return m_rule;
                }
            }
		}



	/// <summary>
	/// Remotable wrapper over NGFIListIndex that addresses list entries by position; same lease
	/// scheme as the other wrappers.
	/// </summary>
	public class LANDETRORuleValueList : MarshalByRefObject, IRuleValueList, System.Runtime.Remoting.Lifetime.ISponsor
		{
        private NGFIListIndex m_listindex;
        private bool m_bClosed = false;
        private const string CATEGORY = "ConfigurationServices";
		public override object InitializeLifetimeService()
			{
			System.Runtime.Remoting.Lifetime.ILease lease = (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();
			if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
				{
				lease.InitialLeaseTime = TimeSpan.FromSeconds(2);
				lease.SponsorshipTimeout = TimeSpan.FromSeconds(2);
				lease.RenewOnCallTime = TimeSpan.FromSeconds(2);
				lease.Register(this);
				}
			return lease;
			}

        public TimeSpan Renewal(System.Runtime.Remoting.Lifetime.ILease lease)
            {
            if (m_bClosed == false)
                return TimeSpan.FromSeconds(2);
            else
                return TimeSpan.Zero;
            }

        public void Close()
            {
            if (m_bClosed == false)
                {
                m_listindex = null;
                m_bClosed = true;
                return;
                }
            throw new Exception("LANDETRORuleValueList object already closed");
            }

        public LANDETRORuleValueList(NGFIListIndex listindex)
            {
            Trace.WriteLine("LANDETRORuleValueList::LANDETRORuleValueList()", CATEGORY);
            m_listindex = listindex;
            }

        public void AddValue(string strValueID, object Value)
            {
            Trace.WriteLine("LANDETRORuleValueList::AddValue(\"" + strValueID + "\",object)", CATEGORY);
            // Every record added here gets Id -1, so NGFIListItem.GetRecordById(-1) returns the
            // first of them.
            m_listindex.AddValue(strValueID, -1, Value);
            }

        public void DeleteValue(int Index)
            {
            Trace.WriteLine("LANDETRORuleValueList::DeleteValue(" + Index + ")", CATEGORY);
            // Positional: later records move down one place, and the removed record is kept in
            // DeletedRecords.
            m_listindex.DeleteValue(Index);
            }

        public int FindValue(string strValueID, int Index, object Value)
            {
            Trace.WriteLine("LANDETRORuleValueList::FindValue(\"" + strValueID + "\"," + Index + ",object)", CATEGORY);
            // Returns 1 or 0 as a found flag, not a position.
            return m_listindex.FindValue(strValueID, Index, Value);
            }

        public object GetValue(string strValueID, int Index)
            {
            Trace.WriteLine("LANDETRORuleValueList::GetValue(\"" + strValueID + "\"," + Index + ")", CATEGORY);
            return m_listindex.GetValue(strValueID, Index);
            }

        public void SetValue(string strValueID, int Index, object Value)
            {
            Trace.WriteLine("LANDETRORuleValueList::SetValue(\"" + strValueID + "\"," + Index + ",object)", CATEGORY);
            m_listindex.SetValue(strValueID, Index, Value);
            }

        public int Count
            {
            get
                {
                return m_listindex.GetCnt();
                }
            }

        public NGFIListIndex _ListIndex
            {
            get
                {
                return m_listindex;
                }
            }
		}

}

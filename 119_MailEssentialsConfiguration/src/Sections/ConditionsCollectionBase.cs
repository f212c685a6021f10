/*
 * Tracks keyword conditions in memory, each tagged with an entry state, and exposes them as an
 * enumerable. Conditions added through the base AddCondition are marked New. IsModified is true
 * when any entry is New or any condition reports its own change. Dispose calls SaveChanges only in
 * that case. The base SaveChanges just marks every entry Unmodified, so derived classes override
 * it to write their data. Enumerating an empty collection first calls the derived Load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MailEssentials.Utilities;

namespace MailEssentials.Configuration.Sections
{
    public abstract class ConditionsCollectionBase : ConfigurationElement, IDisposable, IEnumerable<KeyCheckCondition>
    {
        /// <summary>
        /// The conditions themselves are the keys, so duplicate detection relies on how
        /// KeyCheckCondition defines equality and hashing.
        /// </summary>
        readonly Dictionary<KeyCheckCondition, EntryState> _conditions= new Dictionary<KeyCheckCondition, EntryState>();

        protected ConditionsCollectionBase(IConfiguration configuration)
            : base(configuration)
        {
        }

        public bool IsModified
        {
            get
            {
                if (_conditions.Values.Any(x => x == EntryState.New))
                {
                    return true;
                }
                return _conditions.Any(item => item.Key.IsModified);
            }
        }

        public abstract void Load();

        protected Dictionary<KeyCheckCondition, EntryState> Conditions
        {
            get { return _conditions; }
        }

        public void Dispose()
        {
            if (IsModified)
            {
                this.SaveChanges();
            }
        }

        protected virtual void SaveChanges()
        {
            // The keys are copied to an array first, because assigning into the dictionary while
            // enumerating its Keys can invalidate the enumerator.
            KeyCheckCondition[] keys = new KeyCheckCondition[_conditions.Count];
            _conditions.Keys.CopyTo(keys, 0);

            foreach (KeyCheckCondition key in keys)
            {
                _conditions[key] = EntryState.Unmodified;
            }
        }

        public KeyCheckConditionBuilder AddCondition(string keyword)
        {
            // The builder receives the AddCondition(KeyCheckCondition) overload as its callback,
            // so building a condition ends in that method, including any derived override.
            return new KeyCheckConditionBuilder(keyword, AddCondition);
        }

        public virtual void AddCondition(KeyCheckCondition condition)
        {
            // A condition already present is skipped and keeps its current entry state.
            if (Conditions.ContainsKey(condition))
            {
                return;
            }

            Log.Info("Adding condition [{0}]", condition.ToString());
            Conditions.Add(condition, EntryState.New);
        }

        #region IEnumerable<KeyCheckCondition> Members

        public IEnumerator<KeyCheckCondition> GetEnumerator()
        {
            // Load runs only while the dictionary is empty. A collection that already holds added
            // conditions never loads the stored ones, and a load that finds nothing is repeated on
            // every enumeration.
            if (_conditions.Count == 0)
            {
                Load();
            }
            return _conditions.Keys.GetEnumerator();
        }

        #endregion

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        protected enum EntryState
        {
            New,
            Unmodified,
            Modified
        }
    }
}

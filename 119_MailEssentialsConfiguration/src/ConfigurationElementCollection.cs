/*
 * Presents every stored row of one element type as a collection without holding any items in
 * memory. Enumerating, adding, counting and searching each call ElementQueryHelper, which runs a
 * fresh query against the database chosen by the element's metadata. The collection starts with a
 * null configuration, so Configuration must be set before any of these members run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace MailEssentials.Configuration
{
    public class ConfigurationElementCollection<TItemType> : ConfigurationElement, IEnumerable<TItemType>
        where TItemType : ConfigurationElement<TItemType>, new()
    {
        public ConfigurationElementCollection()
            : base(null)
        {
        }

        public virtual IEnumerator<TItemType> GetEnumerator()
        {
            return ElementQueryHelper.FetchAll<TItemType>(Configuration).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public virtual void Add(TItemType item)
        {
            ElementQueryHelper.Insert(Configuration, item);
        }

        /// <summary>
        /// Picks the column from a property expression such as x =&gt; x.Name and counts the rows
        /// equal to value. Any nonzero count means the value is present.
        /// </summary>
        public virtual bool Contains<TField>(Expression<Func<TItemType, TField>> property, TField value)
        {
            int count = ElementQueryHelper.Count(Configuration, property, value);
            return count != 0;
        }

        public virtual int Count
        {
            get
            {
                return ElementQueryHelper.Count<TItemType>(Configuration);
            }
        }

        protected ConfigurationElementMetadata GetItemMetadata()
        {
            return ConfigurationElementMetadata.GetInfoFor<TItemType>();
        }

        public virtual void Clear()
        {
        }
    }

}

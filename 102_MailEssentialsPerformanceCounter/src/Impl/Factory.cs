/*
 * Hands out writable PerformanceCounter objects and keeps one per category, counter name and
 * instance in a process-wide cache, so repeated lookups reuse the same object. A Factory instance
 * fixes the category and instance. Its GetCounter(name) forwards to the static GetCounter, which
 * checks the arguments, builds a PCounterKey and calls GetOrAdd on the cache.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace MailEssentials.PerformanceCounters.Impl
{
    internal class Factory
    {
        private readonly string _category;
        private readonly string _instance;

        /// <summary>
        /// Static, so every Factory instance shares the same counters for the same key.
        /// </summary>
        private static readonly
            ConcurrentDictionary<PCounterKey, PerformanceCounter> CounterCache =
                new ConcurrentDictionary<PCounterKey, PerformanceCounter>();

        /// <summary>
        /// Equality and hash use all three strings with ordinal, case-sensitive comparison, so
        /// names that differ only in case map to separate cache entries.
        /// </summary>
        private class PCounterKey
        {
            public string Category { get; set; }
            public string Name { get; set; }
            public string Instance { get; set; }

            private bool Equals(PCounterKey other)
            {
                return string.Equals(Category, other.Category) && string.Equals(Instance, other.Instance) &&
                       string.Equals(Name, other.Name);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((PCounterKey)obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    int hashCode = (Category != null ? Category.GetHashCode() : 0);
                    // Multiplying by 397 before each XOR makes the result depend on field order,
                    // and unchecked keeps the product wrapping on overflow even in a checked
                    // build.
                    hashCode = (hashCode*397) ^ (Instance != null ? Instance.GetHashCode() : 0);
                    hashCode = (hashCode*397) ^ (Name != null ? Name.GetHashCode() : 0);
                    return hashCode;
                }
            }
        }

        public static PerformanceCounter GetCounter(string category, string name, string instance)
        {
            if (category == null)
                throw new ArgumentNullException(nameof(category));
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));

            var key = new PCounterKey {Category = category, Name = name, Instance = instance};
            // Under contention GetOrAdd may run the lambda more than once, but only one counter is
            // stored and returned to every caller; passing false opens it writable.
            return CounterCache.GetOrAdd(key, (x) => new PerformanceCounter(x.Category, x.Name, x.Instance, false));
        }

        public static PerformanceCounterCategory GetCategory(string name)
        {
            if (name == null) 
                throw new ArgumentNullException(nameof(name));

            return new PerformanceCounterCategory(name);
        }

        public Factory(string category, string instance)
        {
            if (category == null)
                throw new ArgumentNullException(nameof(category));

            _category = category;
            // A null instance is accepted here, but every later GetCounter call then throws
            // ArgumentNullException from the static overload.
            _instance = instance;
        }

        public PerformanceCounter GetCounter(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            return GetCounter(_category, name, _instance);
        }
    }
}

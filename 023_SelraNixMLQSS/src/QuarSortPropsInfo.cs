/*
 * Declares an immutable sort property (a property name plus a direction) and a small serializable
 * collection of them. The collection only supports appending, counting, indexed reads and
 * enumeration.
 */
using System;
using System.Collections;

namespace SelraNix.ML.QSS
{
    /// <summary>
    /// 排序属性
    /// </summary>
    [Serializable]
    public struct QuarSortProp
    {
        /// <summary>
        /// Readonly fields are fixed by the constructor. A default-constructed value has a null
        /// name and the zero enum value.
        /// </summary>
        public readonly string SortProp;
        public readonly SORTDIRECTION SortDirection;

        public QuarSortProp(string sortProp, SORTDIRECTION sortDirection)
        {
            SortProp = sortProp;
            SortDirection = sortDirection;
        }
    }

    /// <summary>
    /// 排序属性集合
    /// </summary>
    [Serializable]
    public class QuarSortPropsCollection : IEnumerable
    {
        private ArrayList m_SortProps;

        public QuarSortPropsCollection()
        {
            m_SortProps = new ArrayList();
        }

        public void addSortProp(QuarSortProp sortProp)
        {
            // Each struct is boxed into the ArrayList, with no duplicate check.
            m_SortProps.Add(sortProp);
        }

        public int Count
        {
            get { return m_SortProps.Count; }
        }

        public object this[int idx]
        {
            // Returns object, so callers must unbox to QuarSortProp. Out-of-range indexes throw
            // ArgumentOutOfRangeException.
            get { return m_SortProps[idx]; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_SortProps.GetEnumerator();
        }
    }
}

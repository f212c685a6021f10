/*
 * A snapshot of quarantined items handed out page by page; disposing it lets the items go.
 */
using System;
using System.Linq;

namespace SelraNix.ML.Quar.Base
{
    [Serializable]
    public class QuarSnapshot : IQuarSnapshot, IDisposable
    {
        private QuarItemProps[] items;
        private readonly int pageSize;

        public QuarSnapshot(QuarItemProps[] items, int pageSize)
        {
            this.items = items ?? new QuarItemProps[0];
            this.pageSize = pageSize > 0 ? pageSize : 1;
        }

        public int TotalItems
        {
            get { return items.Length; }
        }

        public int Pages
        {
            get { return (items.Length + pageSize - 1) / pageSize; }
        }

        public QuarItemProps[] GetPage(int page)
        {
            if (page < 1)
                return new QuarItemProps[0];
            return items.Skip((page - 1) * pageSize).Take(pageSize).ToArray();
        }

        public void Generate(params Filter[] filters)
        {
            items = items.Where(i => filters.All(f => f.Matches(i))).ToArray();
        }

        public void Dispose()
        {
            items = new QuarItemProps[0];
        }
    }
}

using System.Collections; /// IEnumerator

namespace SelraNix.ML.QSS {
    public enum SORTDIRECTION {
        ASC = 0,
        DSC = 1,
        SORT_ASCEND = ASC // the name the store server (121) uses
    }

    public interface IQuarFilterSortProps {
        /**
       * Add a sort prop to the filter. Sortprops are properties to sort with. Can
       * have any amount of sortprops by calling this with <em>n</em> amount of
       * QuarSortProp objects. Its recommended not to have more then 10 sortprops.
       * Once you have a sort order with 5 sortprops, use it as your default and
       * make a new attribute in the snapshot object for "secondary" sort order for
       * 5 more sortprops <p>
       */
        void addSortProp(QuarSortProp sortProp);

        /**
         * Return an enumeration of QuarSortProp objects that are the sortprops for
         * this filter.
         */
        IEnumerator getSortProps();

        /**
         * Return the number of sortprops this filter has.
         */
        int getSortPropCount();

        /**
         * Return a QuarSortProp object with the specified index.
         */
        QuarSortProp getSortProp(int nIndex);

        /**
         * Clear all the sortprops in this filter.
         */
        void clearSortProps();
    }
}

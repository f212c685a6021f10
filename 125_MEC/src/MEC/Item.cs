/*
 * Keeps a message item as a name-to-value property table plus an ItemState object. One constructor
 * fills the table from a property-bag enumerator, and the other starts empty for callers to fill.
 */
using System.Collections;
using LANDETRO.ML.MiddleMan;

namespace MEC
{
    public class Item
    {
        #region Fields

        private readonly Hashtable _properties = new Hashtable();
        private readonly ItemState _state = new ItemState();

        #endregion Fields

        public Item(IMiddleManPropertyBagEnum mmEnum)
        {
            mmEnum.Reset();
            while (true)
            {
                string name;
                object value;
                mmEnum.Next(out name, out value);
                // The enumerator marks its end with an empty name, so the loop stops there; a name
                // seen twice keeps the later value.
                if (name.Length == 0)
                {
                    break;
                }
                _properties[name] = value;
            }
        }

        public Item()
        {
        }

        public Hashtable Properties
        {
            get { return _properties; }
        }

        public ItemState State
        {
            get { return _state; }
        }
    }
}

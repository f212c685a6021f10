/*
 * One list entry: a numeric Id, a ParentId string and its named field values.
 */
using System;
using System.Collections.Generic;

namespace MEC.ConfigurationServices
    {
    [Serializable]
    public class NGFIListItemRecord
        {
        public int Id { get; set; }

        public string ParentId { get; set; }

        private List<NGFIListItemValue> itemValues = new List<NGFIListItemValue>();

        public List<NGFIListItemValue> ItemValues
            {
            get { return itemValues; }
            set { itemValues = value; }
            }
        }
    }

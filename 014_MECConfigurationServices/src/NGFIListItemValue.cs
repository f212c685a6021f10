/*
 * One named field value inside a list record.
 */
using System;

namespace MEC.ConfigurationServices
    {
    [Serializable]
    public class NGFIListItemValue
        {
        public string FieldAlias { get; set; }

        public object Value { get; set; }

        }
    }

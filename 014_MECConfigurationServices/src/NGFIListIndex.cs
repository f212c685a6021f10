/*
 * Keeps an ordered list of records, each holding named field values. Records are addressed by
 * position, field names match without regard to case, and deleted records are set aside in
 * DeletedRecords instead of being dropped.
 */
using System;

namespace MEC.ConfigurationServices
{
    [Serializable]
    public class NGFIListIndex
        {
        private NGFIListItem valueList = new NGFIListItem();

        public NGFIListItem ValueList
            {
            get { return valueList; }
            set { valueList = value; }
            }

        public void AddValue(String bstrValueID, int id, object value)
            {
            // Each call appends one new record holding a single field, so the count rises by one.
            NGFIListItemRecord newRecord = new NGFIListItemRecord();
            newRecord.Id = id;

            NGFIListItemValue newItemValue = new NGFIListItemValue();
            newItemValue.FieldAlias = bstrValueID;
            newItemValue.Value = value;

            newRecord.ItemValues.Add(newItemValue);
            ValueList.Records.Add(newRecord);
            }

        public void DeleteValue(int lIdx)
            {
            // Records[lIdx] throws ArgumentOutOfRangeException for a bad index before anything is
            // moved.
            ValueList.DeletedRecords.Add(ValueList.Records[lIdx]);
            ValueList.Records.RemoveAt(lIdx);
            }

        public int FindValue(String bstrValueID, int lIdx, object value)
            {
            // Positions past the end return 0; with 3 records, index 2 is searched and index 3 is
            // not.
            if (ValueList.Records.Count >= (lIdx + 1) )
                {
                foreach (NGFIListItemValue itemValue in ValueList.Records[lIdx].ItemValues)
                    {
                    // Both names are lowered, so "Name" matches "NAME"; object.Equals compares the
                    // values, and two nulls count as equal.
                    if (itemValue.FieldAlias.ToLower() == bstrValueID.ToLower() && object.Equals(itemValue.Value, value))
                        return 1;
                    }
                }

            return 0;
            }

        public int GetCnt()
            {
            return ValueList.Records.Count;
            }

        public object GetValue(String bstrValueID, int lIdx)
            {
            if (ValueList.Records.Count >= (lIdx + 1))
                {
                foreach (NGFIListItemValue itemValue in ValueList.Records[lIdx].ItemValues)
                    {
                    if (itemValue.FieldAlias.ToLower() == bstrValueID.ToLower())
                        return itemValue.Value;
                    }
                }

            return null;
            }

        public void SetValue(String bstrValueID, int lIdx, object value)
            {
            if (ValueList.Records.Count >= (lIdx + 1))
                {
                bool bReplaced=false;
                // Does not stop at the first match, so every field with that name in the record
                // gets the new value.
                foreach (NGFIListItemValue itemValue in ValueList.Records[lIdx].ItemValues)
                    {
                    if (itemValue.FieldAlias.ToLower() == bstrValueID.ToLower())
                        {
                        itemValue.Value = value;
                        bReplaced=true;
                        }
                    }
                // A missing field is appended to the record instead of failing; only a position
                // past the end throws.
                if (!bReplaced)
                    {
                    NGFIListItemValue newItemValue = new NGFIListItemValue();
                    newItemValue.FieldAlias = bstrValueID;
                    newItemValue.Value = value;
                    ValueList.Records[lIdx].ItemValues.Add(newItemValue);
                    }
                }
            else
                throw new Exception("Index not found!");
            }
        }
}

/*
 * Holds a list's live records and the records removed by NGFIListIndex.DeleteValue, and finds a
 * record by its Id.
 */
using System;
using System.Collections.Generic;

namespace MEC.ConfigurationServices
{
    [Serializable]
    public class NGFIListItem
        {
        private List<NGFIListItemRecord> deletedRecords = new List<NGFIListItemRecord>();

        public List<NGFIListItemRecord> DeletedRecords
            {
            get { return deletedRecords; }
            set { deletedRecords = value; }
            }

        private List<NGFIListItemRecord> records = new List<NGFIListItemRecord>();

        public List<NGFIListItemRecord> Records
            {
            get { return records; }
            set { records = value; }
            }

        public NGFIListItemRecord GetRecordById(int id)
            {
            // Linear scan that returns the first record with that Id, or null when none matches.
            foreach (NGFIListItemRecord record in records)
                {
                if (record.Id == id)
                    return record;
                }
            return null;
            }
        }
}

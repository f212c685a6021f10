/*
 * Reports the progress of an import as a status, a processed-item count and a line count.
 */
using System;

namespace MEC.Configuration.Base
{
    [Serializable]
    public class ImportStatusObj
    {
        /// <summary>
        /// A new status starts Idle with zero processed items unless a status is passed in. Only
        /// the four-argument constructor sets NumberOflines; the others leave it at zero.
        /// </summary>
        public ImportStatusObj()
        {
            CurrentStatus = ImportStatus.Idle;
            ProcessedItems = 0;
        }

        public ImportStatusObj(ImportStatus currentStatus)
        {
            CurrentStatus = currentStatus;
            ProcessedItems = 0;
        }

        public ImportStatusObj(ImportStatus currentStatus, int itemsProcessed)
        {
            CurrentStatus = currentStatus;
            ProcessedItems = itemsProcessed;
        }

        public ImportStatusObj(ImportStatus currentStatus, int itemsProcessed, int noOfLines)
        {
            CurrentStatus = currentStatus;
            ProcessedItems = itemsProcessed;
            NumberOflines = noOfLines;
        }

        public ImportStatus CurrentStatus { get; set; }
        public int ProcessedItems { get; set; }
        public int NumberOflines { get; set; }
    }
}

/*
 * Serializable record of one folder's synchronization: its id, the current sync state, a fault
 * flag with a fallback sync state, and a scan time.
 */
using System;
using System.Xml.Serialization;
using SelraNix.ML.MECS;
using SelraNix.RemotingActivator;
using CalnoNor;
using ML.Svc.Base.CS;

namespace MEC.ExInfoStore
{
    [Serializable]
    public class FolderSync
    {
        public String FolderId { get; set; }
        public String SyncState { get; set; }
        public bool IsFaulted { get; set; }
        public String FaultSafeSyncState { get; set; }
        public DateTime ScanTime { get; set; }
    }
}

/*
 * Extends k_SyncTaskState with a TorrentInfoHash64 string that is serialized alongside the
 * inherited state fields.
 */
using System;
using System.Runtime.Serialization;



namespace Dralevio.Longinus.Common.SyncFolder
{
    [DataContract(Name = "MachineSyncTaskState")]
    [Serializable]
    public class k_MachineSyncTaskState : k_SyncTaskState
    {
        [DataMember]
        public string TorrentInfoHash64 { get; set; }
    }
}

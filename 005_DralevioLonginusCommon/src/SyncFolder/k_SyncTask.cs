/*
 * Serializable description of a folder sync: destination directory, a minimum sync time in UTC,
 * its state, an info hash and the torrent task that carries the content.
 */
using System;
using System.Runtime.Serialization;

using Dralevio.Longinus.Common.Torrent;


namespace Dralevio.Longinus.Common.SyncFolder
{
    [DataContract(Name = "SyncTask")]
    [Serializable]
    public class k_SyncTask
    {
        /// <summary>
        /// The default path holds a $(CommonDocuments) placeholder, and the display string mirrors
        /// the same path for showing to users, so a change to one needs the same change in the
        /// other.
        /// </summary>
        public const string DefaultDestinationDir = @"$(CommonDocuments)\SiteRemote\Sync";
        public const string DefaultDestinationDirDisplayString = @"(Common Documents)*\SiteRemote\Sync";

        #region DataMembers
        [DataMember]
        public string DestinationDir { get; set; }

        [DataMember]
        public DateTime MinSyncTimeUtc { get; set; }

        [DataMember]
        public e_SyncTaskState State { get; set; }

        [DataMember]
        public string TorrentInfoHash64 { get; set; }

        [DataMember]
        public k_TorrentTask TorrentTask { get; set; }
        #endregion
    }
}

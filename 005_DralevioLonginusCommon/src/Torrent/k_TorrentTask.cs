/*
 * Serializable settings for one torrent transfer: a download directory, flags for running,
 * overwrite and sync, and the raw torrent bytes. The copy constructor and Clone both build a new
 * task with the same five values.
 */
using System;
using System.Runtime.Serialization;


namespace Dralevio.Longinus.Common.Torrent
{ 
    [Serializable]
    [DataContract(Name = "TorrentTask")]
    public class k_TorrentTask : ICloneable
    {
        #region Constructor
        public k_TorrentTask()
            : base()
        {
        }

        /// <summary>
        /// Copy constructor that throws ArgumentNullException for a null source; TorrentBytes is an
        /// array, so the copy refers to the same array as the source, and changing its contents
        /// shows in both.
        /// </summary>
        public k_TorrentTask(k_TorrentTask ak_Task)
            : this()
        {
            if (ak_Task == null)
            {
                throw new ArgumentNullException("ak_Task");
            }

            DownloadDir = ak_Task.DownloadDir;
            IsRunning = ak_Task.IsRunning;
            Overwrite = ak_Task.Overwrite;
            Sync = ak_Task.Sync;
            TorrentBytes = ak_Task.TorrentBytes;
        }

        public k_TorrentTask(string downloadDir, bool isRunning, bool overwrite, bool sync, byte[] torrentBytes)
        {
            this.DownloadDir = downloadDir;
            this.IsRunning = isRunning;
            this.Overwrite = overwrite;
            this.Sync = sync;
            this.TorrentBytes = torrentBytes;
        }
        #endregion


        #region DataMembers
        [DataMember]
        public string DownloadDir { get; set; }

        [DataMember]
        public bool IsRunning { get; set; }

        [DataMember]
        public bool Overwrite { get; set; }

        [DataMember]
        public bool Sync { get; set; }

        [DataMember]
        public byte[] TorrentBytes { get; set; }
        #endregion 


        #region ICloneable Member
        /// <summary>
        /// Does the same member-by-member copy as the copy constructor and returns it as object, as
        /// ICloneable requires, so the result must be cast back to k_TorrentTask; the byte array is
        /// shared here too.
        /// </summary>
        public object Clone()
        {
            return new k_TorrentTask
            {
                DownloadDir = this.DownloadDir,
                IsRunning = this.IsRunning,
                Overwrite = this.Overwrite,
                Sync = this.Sync,
                TorrentBytes = this.TorrentBytes,
            };
        }
        #endregion
    }
}

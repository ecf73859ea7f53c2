/*
 * Serializable snapshot of one torrent's transfer counters, tracker data and piece bitmap.
 * Equality compares every data member, with BitMap compared through EqualsTo from Dralevio.Common,
 * while the hash code uses InfoHash64 alone; equal objects share InfoHash64, so they hash alike.
 * CalculateProgress turns a range of the bitmap into a whole percentage.
 */
using System;
using System.Runtime.Serialization;

using Dralevio.Common;


namespace Dralevio.Longinus.Common.Torrent
{
    [DataContract(Name = "TorrentPeerState")]
    [Serializable]
    public class k_TorrentPeerState : IEquatable<k_TorrentPeerState>
    {
        [DataMember]
        public bool Complete { get; set; }
        [DataMember]
        public long DataBytesDownloaded { get; set; }
        [DataMember]
        public long DataBytesUploaded { get; set; }
        [DataMember]
        public int DownloadSpeed { get; set; }
        [DataMember]
        public int HashFails { get; set; }
        [DataMember]
        public string InfoHash64 { get; set; }
        [DataMember]
        public bool IsInitialSeeding { get; set; }
        [DataMember]
        public bool IsHashChecked { get; set; }
        [DataMember]
        public int Leechs { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int OpenConnections { get; set; }
        [DataMember]
        public double Progress { get; set; }
        [DataMember]
        public long ProtocolBytesDownloaded { get; set; }
        [DataMember]
        public long ProtocolBytesUploaded { get; set; }
        [DataMember]
        public string SavePath { get; set; }
        [DataMember]
        public int Seeds { get; set; }
        [DataMember]
        public string TorrentState { get; set; }
        [DataMember]
        public int UploadSpeed { get; set; }
        [DataMember]
        public int UploadingTo { get; set; }
        [DataMember]
        public string CurrentTrackerId { get; set; }
        [DataMember]
        public DateTime LastTrackerUpdate { get; set; }
        /// <summary>
        /// One entry per piece; CalculateProgress counts only entries equal to 1 as present, so any
        /// other value counts as missing.
        /// </summary>
        [DataMember]
        public byte[] BitMap { get; set; }
        [DataMember]
        public int PieceCount { get; set; }
        [DataMember]
        public string PeerId { get; set; }

        public override bool Equals(object obj)
        {
            // The as-cast yields null both for a null argument and for any other type, and both
            // return false before the typed overload runs.
            k_TorrentPeerState lk_Other = obj as k_TorrentPeerState;
            
            if (lk_Other == null)
            {
                return false;
            }

            return this.Equals(lk_Other);
        }

        /// <summary>
        /// Only InfoHash64 feeds the hash, so snapshots of the same torrent that differ in counters
        /// fall into the same bucket; InfoHash64 must not change while the object is a key in a
        /// hash-based collection.
        /// </summary>
        public override int GetHashCode()
        {
            return this.InfoHash64.GetHashCode();
        }

        /// <summary>
        /// Progress is a double compared with ==, so two snapshots match only when the values are
        /// exactly equal; every other member, including LastTrackerUpdate and PeerId, must also
        /// match.
        /// </summary>
        public bool Equals(k_TorrentPeerState ak_Other)
        {
            return Complete == ak_Other.Complete &&
                    DataBytesDownloaded == ak_Other.DataBytesDownloaded &&
                    DataBytesUploaded == ak_Other.DataBytesUploaded &&
                    DownloadSpeed == ak_Other.DownloadSpeed &&
                    HashFails == ak_Other.HashFails &&
                    InfoHash64 == ak_Other.InfoHash64 &&
                    IsInitialSeeding == ak_Other.IsInitialSeeding &&
                    IsHashChecked == ak_Other.IsHashChecked &&
                    Leechs == ak_Other.Leechs &&
                    Name == ak_Other.Name &&
                    OpenConnections == ak_Other.OpenConnections &&
                    Progress == ak_Other.Progress &&
                    ProtocolBytesDownloaded == ak_Other.ProtocolBytesDownloaded &&
                    ProtocolBytesUploaded == ak_Other.ProtocolBytesUploaded &&
                    SavePath == ak_Other.SavePath &&
                    Seeds == ak_Other.Seeds &&
                    TorrentState == ak_Other.TorrentState &&
                    UploadSpeed == ak_Other.UploadSpeed &&
                    UploadingTo == ak_Other.UploadingTo &&
                    CurrentTrackerId == ak_Other.CurrentTrackerId &&
                    LastTrackerUpdate == ak_Other.LastTrackerUpdate &&
                    PieceCount == ak_Other.PieceCount &&
                    PeerId == ak_Other.PeerId &&
                    this.BitMap.EqualsTo(ak_Other.BitMap);
        }

        /// <summary>
        /// Percentage of pieces from startPiece through endPiece, both inclusive, that the bitmap
        /// marks with 1. Example: BitMap {1,0,1,1} over 0..3 counts 3 of 4 pieces, and 3/4*100
        /// gives 75; 1 of 3 gives 33.33, which truncates to 33 and is never rounded up.
        /// </summary>
        public ushort CalculateProgress(int startPiece, int endPiece)
        {
            // Checked first so that a missing bitmap raises an InvalidOperationException naming
            // the field.
            if (this.BitMap == null)
            {
                throw new InvalidOperationException("Field BitMap is null");
            }

            int li_Len = 0;
            for (int i = startPiece; i <= endPiece; i++)
            {
                if (this.BitMap[i] == 1)
                {
                    li_Len++;
                }
            }
            // The divisor counts the inclusive range, endPiece - startPiece + 1, so 0..9 divides
            // by 10; the division runs in float and the fraction is cut off before the cast to
            // ushort.
            li_Len = (int)Math.Truncate(((float)li_Len / (float)((endPiece - startPiece) + 1)) * 100f);

            return (ushort)li_Len;
        }
    }
}

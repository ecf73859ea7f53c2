/*
 * Serializable pairing of a torrent's distribution state with its k_TorrentInfo, both exposed as
 * data members.
 */
using System.Runtime.Serialization;


namespace Dralevio.Longinus.Common.Torrent
{
    [DataContract]
    public class k_TorrentState
    {
	    #region Properties
	    [DataMember]
        public k_TorrentDistributionState DistributionState { get; set; }

        [DataMember]
        public k_TorrentInfo TorrentInfo { get; set; }
        #endregion
    }
}

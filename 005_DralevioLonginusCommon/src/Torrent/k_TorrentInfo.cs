/*
 * Serializable pair of a torrent's InfoHash64 string and its name.
 */
using System.Runtime.Serialization;


namespace Dralevio.Longinus.Common.Torrent
{
    [DataContract]
    public class k_TorrentInfo
    {
        [DataMember]
        public string InfoHash64 { get; set; }

        [DataMember]
        public string Name { get; set; }
    }
}

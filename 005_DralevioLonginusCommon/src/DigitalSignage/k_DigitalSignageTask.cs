using System;
using System.Runtime.Serialization;


namespace Dralevio.Longinus.Common.DigitalSignage
{
    /// <summary>
    /// Digital signage task bound to a download by its info hash; the contract name is
    /// "DigitalSignage", not the class name.
    /// </summary>
    [DataContract(Name = "DigitalSignage")]
	[Serializable]
	public class k_DigitalSignageTask
	{
		/// <summary>
		/// Properties matching "torrentinfohash" will be added as data members to torrent payloads in the digital signage scope.
		/// 
		/// The datamember is being named "TorrentInfoHash64"
		/// </summary>
		[DataMember]
		public string TorrentInfoHash64 { get; set; }


		#region Properties
		[DataMember(Name = "PlaylistId")]
		public string PlaylistId { get; set;}
		#endregion
	}
}

/*
 * Serializable data contract describing one peer: two identifier strings, local and remote IP
 * strings, an IPv6 address string and a port. It has only plain auto-properties with no
 * validation, and its contract name in serialized data is PeerInfo.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics.Contracts;

namespace Dralevio.Longinus.Common.Torrent
{
	//-----------------------------------------------------------------------
	[Serializable]
	[DataContract(Name = "PeerInfo")]
	public class k_TorrentPeerInfo
	{
		#region Id
		[DataMember]
		public string Id { get; set; }

		#endregion

		#region LocalIP

		[DataMember]
		public string LocalIP { get; set; }

		#endregion

		#region IPv6Address

		[DataMember]
		public string IPv6Address { get; set; }

		#endregion

		#region PeerId

		[DataMember]
		public string PeerId { get; set; }

		#endregion

		#region Port

		[DataMember]
		public int Port { get; set; }

		#endregion

		#region RemoteIP

		[DataMember]
		public string RemoteIP { get; set; }
		#endregion

	}
}

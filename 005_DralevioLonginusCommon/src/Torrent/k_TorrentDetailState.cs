/*
 * Data contract that extends the torrent state with per-machine peer states. Each peer state is
 * paired with an integer key in a list, so order is kept as given and duplicate keys are not
 * prevented.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Common.Torrent
{
	//-----------------------------------------------------------------------
	[DataContract]
	public class k_TorrentDetailState : k_TorrentState
	{
		//-----------------------------------------------------------------------
		#region MachineStates
		[DataMember]
		public List<KeyValuePair<int, k_TorrentPeerState>> MachineStates
		{
			get;
			set;
		}
		#endregion
	}
}

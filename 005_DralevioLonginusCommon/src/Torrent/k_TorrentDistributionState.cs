/*
 * Data contract carrying a list of integer machine identifiers together with one progress value
 * for that whole set.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Common.Torrent
{
	//-----------------------------------------------------------------------
	[DataContract]
	public class k_TorrentDistributionState
	{
		#region MachineIds

		[DataMember]
		public List<int> MachineIds
		{
			get;
			set;
		}

		#endregion

		#region Progress
		[DataMember]
		public double Progress
		{
			get;
			set;
		}
		#endregion
	}
}

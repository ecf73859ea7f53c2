/*
 * WCF contract for managing torrents remotely: add or remove a torrent, attach or detach machines
 * by id, and query states and details. Three read operations are also exposed as HTTP GETs.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Dralevio.Longinus.Common.Torrent
{
	[ServiceContract]
	public interface ITorrentService
	{
		[OperationContract]
		void AddMachines(
			string InfoHash64,
			IEnumerable<int> MachineIds,
			string DestPath,
			bool Overwrite,
			bool Sync
		);

		[OperationContract]
		void AddTorrent( string TorrentFile64 );

		/// <summary>
		/// The query placeholder InfoHash64 binds to the method parameter of the same name.
		/// </summary>
		[OperationContract]
		[WebGet( UriTemplate = "TorrentDetails?InfoHash64={InfoHash64}" )]
		k_TorrentDetailState GetTorrentDetails( string InfoHash64 );

		[OperationContract]
		[WebGet( UriTemplate = "TorrentFile64?InfoHash64={InfoHash64}" )]
		string GetTorrentFile64( string InfoHash64 );

		[OperationContract]
		[WebGet( UriTemplate = "TorrentStates" )]
		List<k_TorrentState> GetTorrentStates();

		[OperationContract]
		void RemoveMachines(
			string InfoHash64,
			IEnumerable<Int32> MachineIds
		);

		[OperationContract]
		bool RemoveTorrent( string InfoHash64 );
	}
}

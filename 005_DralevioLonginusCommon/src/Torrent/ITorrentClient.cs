/*
 * Contract for a torrent client. Torrents are added from raw bytes with a save path and then
 * addressed by an info-hash string to start, stop, remove, add peers, re-check hashes or read peer
 * state.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Longinus.Common.Torrent
{
	public interface ITorrentClient : IDisposable
	{
		void AddTorrent( Byte[] ak_TorrentBytes, String as_SavePath );
		bool HasTorrent( String as_InfoHash64 );
		bool RemoveTorrent( String as_InfoHash64 );
		bool StartTorrent( String as_InfoHash64 );
		bool StopTorrent( String as_InfoHash64 );

		Int32 AddPeers(
			String as_InfoHash64,
			IEnumerable<KeyValuePair<String, Uri>> ak_IdUriPairs
			);

		void CheckHash(
			String as_InfoHash64,
			bool ab_CheckDirectoryIntegrity,
			TimeSpan ar_Timeout );

		/// <summary>
		/// Unlike CheckHash, which takes a TimeSpan, this timeout is a plain millisecond count.
		/// </summary>
		k_TorrentPeerState GetState( String infoHash64, int timeoutInMs );

		int NetworkPort { get; }
		IEnumerable<k_TorrentPeerState> State { get; }
		int TorrentCount { get; }
	}
}

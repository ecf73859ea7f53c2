/*
 * Tracker contract: start or stop a torrent from its raw bytes, and report tracker states.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Longinus.Common.Torrent
{
	public interface ITorrentTracker : IDisposable
	{
		Boolean StartTorrent( Byte[] ak_TorrentBytes );

		Boolean StopTorrent( Byte[] ak_TorrentBytes );

		IEnumerable<k_TrackerState> State { get; }
	}
}

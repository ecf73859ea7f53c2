/*
 * Lists the states a torrent inside a client can report.
 */
namespace Dralevio.Longinus.Common.Torrent
{
	public enum TorrentClientState
	{
		Stopped,
		Paused,
		Downloading,
		Seeding,
		Hashing,
		Stopping,
		Error
	}
}

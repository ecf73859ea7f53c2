// Stand-in for MonoTorrent (stubs/MonoTorrent): the states a torrent manager passes through.
namespace MonoTorrent.Common
{
  public enum TorrentState
  {
    Stopped,
    Downloading,
    Seeding,
    Hashing
  }
}

// Stand-in for MonoTorrent (stubs/MonoTorrent): per-torrent settings.
namespace MonoTorrent.Client
{
  public class TorrentSettings
  {
    public bool InitialSeedingEnabled { get; set; }
  }
}

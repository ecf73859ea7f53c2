// Stand-in for MonoTorrent (stubs/MonoTorrent): one file of a torrent, its path relative to the save path.
namespace MonoTorrent.Common
{
  public class TorrentFile
  {
    public TorrentFile(string as_Path, long al_Length)
    {
      Path = as_Path;
      Length = al_Length;
    }

    public string Path { get; private set; }
    public long Length { get; private set; }
  }
}

// Stand-in for MonoTorrent (stubs/MonoTorrent): transfer counters of a torrent. This stand-in moves no
// data over the network, so they stay at zero.
namespace MonoTorrent.Client
{
  public class ConnectionMonitor
  {
    public long DataBytesDownloaded { get; internal set; }
    public long DataBytesUploaded { get; internal set; }
    public long ProtocolBytesDownloaded { get; internal set; }
    public long ProtocolBytesUploaded { get; internal set; }
    public int DownloadSpeed { get; internal set; }
    public int UploadSpeed { get; internal set; }
  }
}

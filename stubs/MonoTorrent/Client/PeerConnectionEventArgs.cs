// Stand-in for MonoTorrent (stubs/MonoTorrent): a peer of a torrent connected or disconnected.
using System;

namespace MonoTorrent.Client
{
  public class PeerConnectionEventArgs : EventArgs
  {
    public PeerConnectionEventArgs(TorrentManager ak_Manager, PeerID ak_PeerId)
    {
      TorrentManager = ak_Manager;
      PeerID = ak_PeerId;
    }

    public TorrentManager TorrentManager { get; private set; }
    public PeerID PeerID { get; private set; }
  }
}

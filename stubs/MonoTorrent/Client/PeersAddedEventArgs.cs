// Stand-in for MonoTorrent (stubs/MonoTorrent): new peers became known to a torrent.
using System;

namespace MonoTorrent.Client
{
  public class PeersAddedEventArgs : EventArgs
  {
    public PeersAddedEventArgs(TorrentManager ak_Manager, int ai_NewPeers)
    {
      TorrentManager = ak_Manager;
      NewPeers = ai_NewPeers;
    }

    public TorrentManager TorrentManager { get; private set; }
    public int NewPeers { get; private set; }
  }
}

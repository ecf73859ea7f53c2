// Stand-in for MonoTorrent (stubs/MonoTorrent): one piece checked against its hash.
using System;

namespace MonoTorrent.Client
{
  public class PieceHashedEventArgs : EventArgs
  {
    public PieceHashedEventArgs(TorrentManager ak_Manager, int ai_PieceIndex, bool ab_HashPassed)
    {
      TorrentManager = ak_Manager;
      PieceIndex = ai_PieceIndex;
      HashPassed = ab_HashPassed;
    }

    public TorrentManager TorrentManager { get; private set; }
    public int PieceIndex { get; private set; }
    public bool HashPassed { get; private set; }
  }
}

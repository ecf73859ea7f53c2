// Stand-in for MonoTorrent (stubs/MonoTorrent): the peers of a torrent. Peers handed in are kept as
// available; none is connected, so there are no seeds or leechers.
using System.Collections.Generic;

namespace MonoTorrent.Client
{
  public class PeerManager
  {
    internal readonly List<Peer> mk_Available = new List<Peer>();

    public int Seeds { get; internal set; }
    public int Leechs { get; internal set; }
  }
}

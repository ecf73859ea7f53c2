// Stand-in for MonoTorrent (stubs/MonoTorrent): a connected peer with its transfer counts. The members
// live here because callers read PeerID on the type PeerID, and C# lets a member share its type's name
// only when it is inherited.
using System;

namespace MonoTorrent.Client
{
  public class PeerInfo
  {
    internal PeerInfo(Peer ak_Peer)
    {
      PeerID = ak_Peer.PeerId;
      Uri = ak_Peer.ConnectionUri;
    }

    public string PeerID { get; private set; }
    public Uri Uri { get; private set; }
    public int PiecesSent { get; internal set; }
    public int PiecesReceived { get; internal set; }
  }
}

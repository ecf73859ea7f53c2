// Stand-in for MonoTorrent (stubs/MonoTorrent): a connected peer, as peer events hand it on. No peer is
// ever connected by this stand-in, so none is created.
namespace MonoTorrent.Client
{
  public class PeerID : PeerInfo
  {
    internal PeerID(Peer ak_Peer)
      : base(ak_Peer)
    {
    }
  }
}

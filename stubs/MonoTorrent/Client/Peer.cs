// Stand-in for MonoTorrent (stubs/MonoTorrent): a peer known by id and address, handed to a torrent.
using System;

namespace MonoTorrent.Client
{
  public class Peer
  {
    public Peer(string as_PeerId, Uri ak_ConnectionUri)
    {
      PeerId = as_PeerId;
      ConnectionUri = ak_ConnectionUri;
    }

    public string PeerId { get; private set; }
    public Uri ConnectionUri { get; private set; }
  }
}

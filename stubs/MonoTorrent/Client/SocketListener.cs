// Stand-in for MonoTorrent (stubs/MonoTorrent): binds the engine's listen endpoint so that its port is
// known; it accepts no peers, as this stand-in makes no peer connections.
using System.Net;
using System.Net.Sockets;

namespace MonoTorrent.Client
{
  public class SocketListener
  {
    private TcpListener mk_Listener;

    public SocketListener(IPEndPoint ak_Endpoint)
    {
      Endpoint = ak_Endpoint;
    }

    public IPEndPoint Endpoint { get; private set; }

    /// <summary>
    /// Whether the listen port is to be mapped on the router; kept for the caller, no router is asked.
    /// </summary>
    public bool NATTraversalEnabled { get; set; }

    internal void Start()
    {
      mk_Listener = new TcpListener(Endpoint);
      mk_Listener.Start();
      Endpoint = (IPEndPoint)mk_Listener.LocalEndpoint;
    }

    internal void Stop()
    {
      if (mk_Listener != null)
      {
        mk_Listener.Stop();
        mk_Listener = null;
      }
    }
  }
}

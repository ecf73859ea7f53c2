// Stand-in for MonoTorrent (stubs/MonoTorrent): one tracker of a torrent. This stand-in never announces,
// so AnnounceComplete is not raised and the swarm counts stay at zero.
using System;

namespace MonoTorrent.Client.Tracker
{
  public class Tracker
  {
    public Tracker(Uri ak_Uri)
    {
      Uri = ak_Uri;
    }

    public event EventHandler<AnnounceResponseEventArgs> AnnounceComplete;

    public Uri Uri { get; private set; }
    public int Complete { get; internal set; }
    public int Incomplete { get; internal set; }
  }
}

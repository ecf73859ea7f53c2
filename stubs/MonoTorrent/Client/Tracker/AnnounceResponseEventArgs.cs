// Stand-in for MonoTorrent (stubs/MonoTorrent): the outcome of an announce to a tracker.
using System;

namespace MonoTorrent.Client.Tracker
{
  public class AnnounceResponseEventArgs : EventArgs
  {
    public AnnounceResponseEventArgs(Tracker ak_Tracker, bool ab_Successful)
    {
      Tracker = ak_Tracker;
      Successful = ab_Successful;
    }

    public Tracker Tracker { get; private set; }
    public bool Successful { get; private set; }
  }
}

// Stand-in for MonoTorrent (stubs/MonoTorrent): the announce tiers of a torrent, built from its
// announce URLs. LastUpdated stays at its initial value, as no announce is made.
using System;
using System.Collections.Generic;
using System.Linq;
using MonoTorrent.Common;

namespace MonoTorrent.Client.Tracker
{
  public class TrackerManager
  {
    public TrackerManager(MonoTorrent.Common.Torrent ak_Torrent)
    {
      TrackerTiers = ak_Torrent.AnnounceUrls.Select(lk_Tier => new TrackerTier(lk_Tier)).ToList();
    }

    public IEnumerable<TrackerTier> TrackerTiers { get; private set; }
    public DateTime LastUpdated { get; internal set; }
  }
}

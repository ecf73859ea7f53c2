// Stand-in for MonoTorrent (stubs/MonoTorrent): the trackers of one announce tier.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MonoTorrent.Client.Tracker
{
  public class TrackerTier
  {
    private readonly List<Tracker> mk_Trackers;

    public TrackerTier(IEnumerable<string> ak_Urls)
    {
      mk_Trackers = ak_Urls.Select(ls_Url => new Tracker(new Uri(ls_Url))).ToList();
    }

    public List<Tracker> GetTrackers()
    {
      return new List<Tracker>(mk_Trackers);
    }
  }
}

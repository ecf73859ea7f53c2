// Stand-in for MonoTorrent (stubs/MonoTorrent): one tier of announce URLs as read from a torrent.
using System.Collections.Generic;

namespace MonoTorrent
{
  public class RawTrackerTier : List<string>
  {
  }
}

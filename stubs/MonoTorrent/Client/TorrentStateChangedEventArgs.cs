// Stand-in for MonoTorrent (stubs/MonoTorrent): a torrent manager moved from one state to another.
using System;
using MonoTorrent.Common;

namespace MonoTorrent.Client
{
  public class TorrentStateChangedEventArgs : EventArgs
  {
    public TorrentStateChangedEventArgs(TorrentManager ak_Manager, TorrentState ae_OldState, TorrentState ae_NewState)
    {
      TorrentManager = ak_Manager;
      OldState = ae_OldState;
      NewState = ae_NewState;
    }

    public TorrentManager TorrentManager { get; private set; }
    public TorrentState OldState { get; private set; }
    public TorrentState NewState { get; private set; }
  }
}

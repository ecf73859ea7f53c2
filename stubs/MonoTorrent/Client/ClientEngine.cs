// Stand-in for MonoTorrent (stubs/MonoTorrent): holds the registered torrent managers, the listener and
// a generated peer id.
using System;
using System.Collections.Generic;
using MonoTorrent.Common;

namespace MonoTorrent.Client
{
  public class ClientEngine : IDisposable
  {
    private readonly List<TorrentManager> mk_Managers = new List<TorrentManager>();

    public ClientEngine(EngineSettings ak_Settings, SocketListener ak_Listener)
    {
      Listener = ak_Listener;
      Random lk_Random = new Random();
      char[] lk_Id = new char[12];
      for (int li = 0; li < lk_Id.Length; ++li)
      {
        lk_Id[li] = (char)('0' + lk_Random.Next(10));
      }
      PeerId = "-MT0001-" + new string(lk_Id);
      Listener.Start();
    }

    public SocketListener Listener { get; private set; }
    public string PeerId { get; private set; }

    /// <summary>
    /// Unlike MonoTorrent, whose Register also refuses a second manager for an already registered
    /// torrent and throws TorrentException, this stub checks only the manager's engine and throws
    /// InvalidOperationException.
    /// </summary>
    public void Register(TorrentManager ak_Manager)
    {
      lock (mk_Managers)
      {
        if (ak_Manager.Engine != null)
        {
          throw new InvalidOperationException("The manager is already registered with an engine.");
        }
        ak_Manager.Engine = this;
        mk_Managers.Add(ak_Manager);
      }
    }

    public void Unregister(TorrentManager ak_Manager)
    {
      lock (mk_Managers)
      {
        if (ak_Manager.State != TorrentState.Stopped)
        {
          throw new InvalidOperationException("The manager must be stopped before it can be unregistered.");
        }
        if (mk_Managers.Remove(ak_Manager))
        {
          ak_Manager.Engine = null;
        }
      }
    }

    public void Dispose()
    {
      lock (mk_Managers)
      {
        foreach (TorrentManager lk_Manager in mk_Managers)
        {
          lk_Manager.Stop();
        }
        mk_Managers.Clear();
      }
      Listener.Stop();
    }
  }
}

// Stand-in for MonoTorrent (stubs/MonoTorrent): one torrent in the engine. It keeps its state (Stopped,
// Hashing, Downloading, Seeding) and raises TorrentStateChanged; HashCheck hashes the files under the
// save path against the piece hashes; peers handed in are counted. Nothing goes out to the network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using MonoTorrent.Common;

namespace MonoTorrent.Client
{
  public class TorrentManager
  {
    private readonly object mk_SyncRoot = new object();
    private readonly string ms_BaseDirectory;

    public TorrentManager(MonoTorrent.Common.Torrent ak_Torrent, string as_SavePath, TorrentSettings ak_Settings, string as_BaseDirectory)
    {
      Torrent = ak_Torrent;
      SavePath = as_SavePath;
      Settings = ak_Settings;
      ms_BaseDirectory = as_BaseDirectory ?? "";
      Bitfield = new bool[ak_Torrent.PieceHashes.Length];
      Monitor = new ConnectionMonitor();
      Peers = new PeerManager();
      TrackerManager = new Tracker.TrackerManager(ak_Torrent);
      State = TorrentState.Stopped;
    }

    public event EventHandler<PeerConnectionEventArgs> PeerDisconnected;
    public event EventHandler<PeersAddedEventArgs> PeersFound;
    public event EventHandler<PieceHashedEventArgs> PieceHashed;
    public event EventHandler<TorrentStateChangedEventArgs> TorrentStateChanged;

    public MonoTorrent.Common.Torrent Torrent { get; private set; }
    public string SavePath { get; private set; }
    public TorrentSettings Settings { get; private set; }
    public ClientEngine Engine { get; internal set; }
    public TorrentState State { get; private set; }
    public bool[] Bitfield { get; private set; }
    public bool HashChecked { get; private set; }
    public int HashFails { get; private set; }
    public ConnectionMonitor Monitor { get; private set; }
    public PeerManager Peers { get; private set; }
    public Tracker.TrackerManager TrackerManager { get; private set; }
    public int OpenConnections { get; private set; }
    public int UploadingTo { get; private set; }

    public bool Complete
    {
      get { return Bitfield.All(lb_Piece => lb_Piece); }
    }

    /// <summary>
    /// Percentage of the pieces present, 0 to 100.
    /// </summary>
    public double Progress
    {
      get { return Bitfield.Length == 0 ? 100.0 : 100.0 * Bitfield.Count(lb_Piece => lb_Piece) / Bitfield.Length; }
    }

    public bool IsInitialSeeding
    {
      get { return Settings.InitialSeedingEnabled && State == TorrentState.Seeding; }
    }

    /// <summary>
    /// Keeps the peers not yet known and returns how many they were.
    /// </summary>
    public int SetPeers(IEnumerable<Peer> ak_Peers)
    {
      int li_Added = 0;
      lock (mk_SyncRoot)
      {
        foreach (Peer lk_Peer in ak_Peers)
        {
          if (!Peers.mk_Available.Any(lk_Known => lk_Known.ConnectionUri == lk_Peer.ConnectionUri))
          {
            Peers.mk_Available.Add(lk_Peer);
            ++li_Added;
          }
        }
      }
      PeersFound?.Invoke(this, new PeersAddedEventArgs(this, li_Added));
      return li_Added;
    }

    /// <summary>
    /// In MonoTorrent, Start also announces to the tracker and connects to peers; in this stub only
    /// the state changes.
    /// </summary>
    public void Start()
    {
      if (!HashChecked)
      {
        HashCheck(true);
        return;
      }
      SetState(Complete ? TorrentState.Seeding : TorrentState.Downloading);
    }

    /// <summary>
    /// MonoTorrent announces the stop to the tracker; this stub only sets the state.
    /// </summary>
    public void Stop()
    {
      SetState(TorrentState.Stopped);
    }

    /// <summary>
    /// Hashes every piece of the files under the save path and marks it present when it matches. A
    /// missing or short file fails the pieces it covers. With ab_AutoStart the torrent starts
    /// afterwards, else it stops.
    /// </summary>
    public void HashCheck(bool ab_AutoStart)
    {
      // MonoTorrent hashes in the background and returns at once. This stub reads and hashes every
      // piece before it returns, so PieceHashed and TorrentStateChanged are raised on the caller's
      // thread.
      if (State != TorrentState.Stopped)
      {
        throw new InvalidOperationException("A hash check needs the torrent to be stopped.");
      }
      SetState(TorrentState.Hashing);

      byte[] lk_Piece = new byte[Torrent.PieceLength];
      int li_Filled = 0;
      int li_Index = 0;
      bool lb_Missing = false;
      using (SHA1 lk_Sha1 = SHA1.Create())
      {
        foreach (TorrentFile lk_File in Torrent.Files)
        {
          string ls_Path = Path.Combine(SavePath, ms_BaseDirectory, lk_File.Path);
          using (Stream lk_Stream = File.Exists(ls_Path) ? File.OpenRead(ls_Path) : null)
          {
            for (long ll_Done = 0; ll_Done < lk_File.Length; )
            {
              int li_Want = (int)Math.Min(lk_File.Length - ll_Done, lk_Piece.Length - li_Filled);
              int li_Read = 0;
              while (lk_Stream != null && li_Read < li_Want)
              {
                int li_Count = lk_Stream.Read(lk_Piece, li_Filled + li_Read, li_Want - li_Read);
                if (li_Count == 0)
                {
                  break;
                }
                li_Read += li_Count;
              }
              lb_Missing |= li_Read < li_Want;
              li_Filled += li_Want;
              ll_Done += li_Want;
              if (li_Filled == lk_Piece.Length)
              {
                FinishPiece(lk_Sha1, lk_Piece, li_Filled, li_Index++, lb_Missing);
                li_Filled = 0;
                lb_Missing = false;
              }
            }
          }
        }
        if (li_Filled > 0)
        {
          FinishPiece(lk_Sha1, lk_Piece, li_Filled, li_Index, lb_Missing);
        }
      }

      HashChecked = true;
      SetState(!ab_AutoStart ? TorrentState.Stopped : Complete ? TorrentState.Seeding : TorrentState.Downloading);
    }

    private void FinishPiece(SHA1 ak_Sha1, byte[] ak_Piece, int ai_Length, int ai_Index, bool ab_Missing)
    {
      if (ai_Index >= Bitfield.Length)
      {
        return;
      }
      bool lb_Passed = !ab_Missing && ak_Sha1.ComputeHash(ak_Piece, 0, ai_Length).SequenceEqual(Torrent.PieceHashes[ai_Index]);
      Bitfield[ai_Index] = lb_Passed;
      PieceHashed?.Invoke(this, new PieceHashedEventArgs(this, ai_Index, lb_Passed));
    }

    private void SetState(TorrentState ae_NewState)
    {
      TorrentState le_OldState;
      lock (mk_SyncRoot)
      {
        le_OldState = State;
        State = ae_NewState;
      }
      if (le_OldState != ae_NewState)
      {
        TorrentStateChanged?.Invoke(this, new TorrentStateChangedEventArgs(this, le_OldState, ae_NewState));
      }
    }
  }
}

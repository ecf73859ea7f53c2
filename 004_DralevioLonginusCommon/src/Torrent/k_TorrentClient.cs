using MonoTorrent;
using MonoTorrent.Client;
using MonoTorrent.Client.Tracker;
using MonoTorrent.Common;
using Dralevio.Common;
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using NLog;

namespace Dralevio.Longinus.Common.Torrent
{
  /// <summary>
  /// Keeps one TorrentManager per Base64 info hash, registered with a single ClientEngine. Every
  /// read and write of the manager map goes through mk_TorrentLock with a 30 s timeout.
  /// </summary>
  public class k_TorrentClient : ITorrentClient, IDisposable
  {
    private static Logger                                   Log                  = LogManager.GetCurrentClassLogger();
    private static readonly TimeSpan                        torrentLockTimeout   = TimeSpan.FromSeconds(30);

    public delegate void TorrentStateChangedDelegate(object ak_Sender, byte[] ak_InfoHash, k_TorrentPeerState ak_NewState);

    private         ClientEngine                            mk_ClientEngine;
    private         TorrentSettings                         mk_TorrentSettings;
    private         Dictionary<string, TorrentManager>      mk_TorrentManagerList       = new Dictionary<string, TorrentManager>();
    private         ReaderWriterLock                        mk_TorrentLock              = new ReaderWriterLock();
    private         Dictionary<string, AutoResetEvent>      mk_HashEvents               = new Dictionary<string, AutoResetEvent>();
    
    public event    TorrentStateChangedDelegate             TorrentStateChangedEvent;

    public k_TorrentClient(Int32 ai_ClientPort)
    {
      // Listens on IPv6Any at the given port. NAT traversal and encryption preference keep their
      // library defaults here.
      EngineSettings k_EngineSettings = new EngineSettings("", ai_ClientPort);      
      this.Init(k_EngineSettings, new IPEndPoint(IPAddress.IPv6Any, ai_ClientPort), new TorrentSettings(), false);
    }

    public k_TorrentClient(IPEndPoint ak_EndPoint, Boolean ab_EnableNATTraversal, bool preferEncryption, bool initialSeedingEnabled)
    {      
      if(ak_EndPoint == null)
      {
        throw new ArgumentNullException("ak_EndPoint");
      }
      EngineSettings k_EngineSettings = new EngineSettings("", ak_EndPoint.Port);
      k_EngineSettings.PreferEncryption = preferEncryption;

      TorrentSettings k_TorrentSettings = new TorrentSettings();
      k_TorrentSettings.InitialSeedingEnabled = initialSeedingEnabled;


      this.Init(k_EngineSettings, ak_EndPoint, k_TorrentSettings, ab_EnableNATTraversal);
    }


    /// <summary>
    /// Gets the peer ID.
    /// </summary>
    /// <value>The peer ID.</value>
    public String PeerId
    {
      get
      {
        // After Dispose the engine is null, so this returns an empty string instead of throwing.
        if(mk_ClientEngine == null)
        {
          return String.Empty;
        }
        return mk_ClientEngine.PeerId;
      }
    }

    /// <summary>
    /// Add new peers to the tracker of the torrent specified.
    /// </summary>
    /// <param name="as_InfoHash64">Hash of the torrent to add peers to.</param>
    /// <param name="ak_IdUriPairs">IDs of the peers (as defined in a tracker) and their addresses.</param>
    /// <returns>Number of added peers.</returns>
    /// <throws type="ArgumentOutOfRangeException">as_InfoHash64 not recognized.</throws>
    public Int32 AddPeers(String as_InfoHash64, IEnumerable<KeyValuePair<String, Uri>> ak_IdUriPairs)
    {
      TorrentManager lk_Manager = this.GetManager(as_InfoHash64);
      if(lk_Manager == null)
      {
        throw new ArgumentOutOfRangeException("as_InfoHash64", "Could not find manager for torrent.");
      }

      // Each pair becomes one Peer (key = peer id, value = address). The return value is whatever
      // count SetPeers reports.
      return lk_Manager.SetPeers(ak_IdUriPairs.Select(pair => new Peer(pair.Key, pair.Value)));
    }

    /// <summary>
    /// Add torrent to the client and run pending the settings.
    /// </summary>
    /// <param name="ak_TorrentBytes">ASCII encoding of the torrent file.</param>
    /// <param name="as_SavePath">Full root path in which downloading torrent is stored.</param>
    /// <exception cref="ArgumentException">If the SavePath is not fully qualified.</exception>
    /// <returns>Nothing.</returns>
    /// <throws type="Exception">Generic exception in case the manager for the torrent cant be added.</throws>
    public void AddTorrent(Byte[] ak_TorrentBytes, String as_SavePath)
    {
      Log.Debug("AddTorrent - Enter");
      try
      {
        // Torrents must be loaded based on a fully qualified path.
        if (!Path.IsPathRooted(as_SavePath))
        {
          throw new ArgumentException("SavePath must not be relative.", "as_SavePath");
        }

        // Parse bencoded data of torrent
        MonoTorrent.Common.Torrent lk_Torrent = MonoTorrent.Common.Torrent.Load(ak_TorrentBytes);
        string lk_TorrentHash = lk_Torrent.GetInfoHash64();

        Log.Debug("AddTorrent - Creating torrent manager '{0}'", lk_TorrentHash);
        
        // Every handler is attached before Register below, so state changes raised by the initial
        // hashing are not missed.
        TorrentManager lk_Manager = new TorrentManager(lk_Torrent, as_SavePath, mk_TorrentSettings, "");
        
        // Hikers want to know when a peer is disconnected
        lk_Manager.PeerDisconnected += this.OnPeerDisconnected;

        // Fired when a peer(s) is found
        lk_Manager.PeersFound += this.OnPeersFound;

        // Hikers want to know when a piece is hashed
        lk_Manager.PieceHashed += this.OnPieceHashed;

        // Hikers want to know when the state of a torrent changes ("Downloading"/... ).
        lk_Manager.TorrentStateChanged += this.OnTorrentStateChanged;

        Log.Debug("AddTorrent - init tracker information '{0}'", lk_TorrentHash);

        // The announce handler is attached per tracker in every tier, so one torrent with three
        // trackers gets three subscriptions.
        foreach (TrackerTier lk_Tier in lk_Manager.TrackerManager.TrackerTiers)
        {
          foreach (MonoTorrent.Client.Tracker.Tracker lk_Tracker in lk_Tier.GetTrackers())
          {
            lk_Tracker.AnnounceComplete += this.OnAnnounceComplete;
          }
        }

        Log.Debug("AddTorrent - registering manager '{0}'", lk_TorrentHash);

        using (r_WriterLock lk_Locker = new r_WriterLock(mk_TorrentLock, (int)torrentLockTimeout.TotalMilliseconds))
        {
          // Add it to the engine specified. This starts hashing the data to verify whether it's already downloaded.
          // It then connects to the tracker and attempts to receive a list of peers to connect to and download from & upload to.
          // You can choose to begin downloading only after the hashing has been completed also in this step.
          if (this.GetManager(lk_TorrentHash) != null)
          {
            throw new Exception("Cannot add the torrent. A torrent with the same hash already exists.");
          }

          // Register runs before the map Add. If Register throws, the map never holds a manager
          // the engine does not know.
          mk_ClientEngine.Register(lk_Manager);
          this.mk_TorrentManagerList.Add(lk_TorrentHash, lk_Manager);

          Log.Debug("AddTorrent - registered manager '{0}'", lk_TorrentHash);


          // Log something about the torrent
          string lsTrackers = String.Empty;
          foreach (RawTrackerTier lsTierList in lk_Torrent.AnnounceUrls)
          {
            foreach (string ls in lsTierList)
            {
              lsTrackers += ls + " ";
            }
          }

          Log.Debug("AddTorrent - Added torrent '{0}' ({2}) with tracker(s) '{1}' to TorrentClient."
            , lk_Torrent.Name
            , lsTrackers
            , lk_Torrent.InfoHash
            );
        }
      }
      catch (Exception lk_Exc)
      {
        Log.Error(lk_Exc, "Exception adding a torrent to the torrent engine: " + lk_Exc.Message);
        throw lk_Exc;
      }
    }

    /// <summary>
    /// Blocks until a hash check finishes. It returns at once, without hashing, when a torrent file
    /// is missing or, with ab_CheckDirectoryIntegrity, when a foreign file is found.
    /// </summary>
    public void CheckHash(String as_InfoHash64, Boolean ab_CheckDirectoryIntegrity, TimeSpan ar_Timeout)
    {
      TorrentManager lk_Manager = this.GetManager(as_InfoHash64);
      if(lk_Manager == null)
      {
        throw new ArgumentOutOfRangeException("as_InfoHash64", "Unknown torrent.");
      }

      if(lk_Manager.Torrent.Files.Any(file => !File.Exists(Path.Combine(lk_Manager.SavePath, file.Path))))
      {
        // if a file is not here we can at this point already decide that the data is invalid
        return;
      }

      // Length of the prefix to strip, including one separator. Example: "C:\data" (7) becomes 8,
      // so "C:\data\a.bin" yields "a.bin".
      int lsBasePathLength = lk_Manager.SavePath.Length;
      if(!lk_Manager.SavePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
      {
        ++lsBasePathLength;
      }

      // GetFiles lists only the top level of SavePath. Files in subdirectories are never compared,
      // although the File.Exists check above does cover them.
      var lsRelFilePaths = Directory.GetFiles(lk_Manager.SavePath).Select(filePath => filePath.Substring(lsBasePathLength));
      // Names are compared case-insensitively against the torrent's relative file paths.
      if(ab_CheckDirectoryIntegrity && lsRelFilePaths.Any(relFilePath => !lk_Manager.Torrent.Files.Any(torrentFile => torrentFile.Path.EqualsCI(relFilePath))))
      {
        // if non-torrent files are in the directory we want to fail because of integrity issues
        return;
      }
      
      AutoResetEvent lk_HashEvent;
      // Only the first caller for a hash creates the event and starts HashCheck. Later callers
      // find the existing event and wait on it without starting another check.
      lock(mk_HashEvents)
      {
        if(!mk_HashEvents.TryGetValue(as_InfoHash64, out lk_HashEvent))
        {
          lk_HashEvent = new AutoResetEvent(false);
          mk_HashEvents.Add(as_InfoHash64, lk_HashEvent);
          try
          {
            lk_Manager.HashCheck(false);
          }
          catch
          {
            // HashCheck throws for a running torrent. Dropping the event lets the next CheckHash
            // start a check again.
            mk_HashEvents.Remove(as_InfoHash64);
            throw;
          }
        }
      }
      // Waits up to ar_Timeout for OnTorrentStateChanged to see this torrent leave the Hashing
      // state. The event is then dropped, so that the next CheckHash starts a new check.
      WaitHandle.WaitAny(new[] { lk_HashEvent }, ar_Timeout);
      lock(mk_HashEvents)
      {
        mk_HashEvents.Remove(as_InfoHash64);
      }
    }

    /// <summary>
    /// Checks whether the torrent exists in the torrent manager or not.
    /// </summary>
    /// <param name="as_InfoHash64">Torrent info hash (Base64 encoded).</param>
    /// <returns>True if the torrent exists. False otherwise.</returns>
    public Boolean HasTorrent(String as_InfoHash64)
    {
      return this.GetManager(as_InfoHash64) != null;
    }

    /// <summary>
    /// Gets the progress info for a single torrent.
    /// </summary>
    /// <param name="as_InfoHash64">Infohash Base64 encoded.</param>
    /// <returns>Progress Information for the torrent handled by the client.</returns>    
    public k_TorrentPeerState GetState(String as_InfoHash64, Int32 timeoutInMs)
    {
      // The caller's timeout applies only to acquiring the reader lock on the map. An unknown hash
      // gives null, not an exception.
      TorrentManager lk_Manager = this.GetManager(as_InfoHash64, timeoutInMs);
      if (lk_Manager == null)
      {
        return null;
      }

      k_TorrentPeerState lu_State = GetTorrentState(lk_Manager);

      return lu_State;
    }

    /// <summary>
    /// Gets the network port for torrent client.
    /// </summary>
    public Int32 NetworkPort { get { return mk_ClientEngine.Listener.Endpoint.Port; } }

    /// <summary>
    /// Removes the specified torrent.
    /// </summary>    
    /// <param name="as_InfoHash64">Info hash of the torrent specified (Base64 encoded).</param>    
    /// <throws type="ArgumentOutOfRangeException">as_InfoHash64 not recognized.</throws>
    public Boolean RemoveTorrent(String as_InfoHash64)
    {
      Log.Debug("RemoveTorrent - Enter (Hash '{0}').", as_InfoHash64);

      // An unknown hash returns false here. Unlike StartTorrent and StopTorrent, this method does
      // not throw for it.
      TorrentManager lk_Manager = this.GetManager(as_InfoHash64);
      if(lk_Manager == null)
      {
        return false;        
      }

      // stop the torrent
      lk_Manager.Stop();
      Log.Debug("RemoveTorrent - Stopped manager (Hash '{0}').", as_InfoHash64);

      Boolean lb_Removed;
      using (r_WriterLock lk_Locker = new r_WriterLock(mk_TorrentLock, (int)torrentLockTimeout.TotalMilliseconds))
      {
        // Remove the torrent
        Log.Debug("RemoveTorrent - Unregistering manager (Hash '{0}').", as_InfoHash64);
        mk_ClientEngine.Unregister(lk_Manager);
        Log.Debug("RemoveTorrent - Unregistered manager (Hash '{0}').", as_InfoHash64);

        lb_Removed = this.mk_TorrentManagerList.Remove(as_InfoHash64);
      }      

      Log.Debug("Removed torrent ({1}) '{0}' from TorrentClient.", as_InfoHash64, lb_Removed);

      return true;
    }

    /// <summary>
    /// Starts the download/seed of the torrent.
    /// Note: This is different from Pause/Resume due to if the download wasn't
    /// stopped, then it should do depending on the hashing status or wait for
    /// hashing to complete and then resume itself.
    /// </summary>
    /// <param name="as_InfoHash64">Torrent info hash</param>
    /// <returns>True in case the start worked. False otherwise (I.e.: already downloaded).</returns>
    /// <throws type="ArgumentOutOfRangeException">as_InfoHash64 not recognized.</throws>
    public Boolean StartTorrent(String as_InfoHash64)
    {
      TorrentManager lk_Manager = this.GetManager(as_InfoHash64);
      if(lk_Manager == null)
      {
        throw new ArgumentOutOfRangeException("as_InfoHash64", "Unknown torrent.");
      }

      // Only Downloading and Seeding count as already running. Any other state, including Hashing,
      // goes on to Start.
      if(lk_Manager.State == TorrentState.Downloading || lk_Manager.State == TorrentState.Seeding)
      {
        return false;
      }

      // Start this torrent.
      lk_Manager.Start();
      return true;
    }


    /// <summary>
    /// Gets the progress info for all torrent(s).
    /// </summary>
    public IEnumerable<k_TorrentPeerState> State
    {
      get
      {
        // The list is built under the reader lock and returned as a copy. Callers enumerate it
        // without holding the lock.
        using (r_ReaderLock locker = new r_ReaderLock(mk_TorrentLock, (int)torrentLockTimeout.TotalMilliseconds))
        {
          List<k_TorrentPeerState> lk_States = new List<k_TorrentPeerState>(mk_TorrentManagerList.Count);
          foreach (TorrentManager manager in mk_TorrentManagerList.Values)
          {
            lk_States.Add(GetTorrentState(manager));
          }
          return lk_States;
        }
      }
    }

    /// <summary>
    /// Stop single torrent.
    /// </summary>
    /// <param name="as_InfoHash64">Infohash Base64 encoded.</param>
    /// <returns>True if the torrent stopped. False otherwise.</returns>
    /// <throws type="ArgumentOutOfRangeException">as_InfoHash64 not recognized.</throws>
    public Boolean StopTorrent(String as_InfoHash64)
    {
      Log.Debug("StopTorrent - Enter (Hash '{0}').", as_InfoHash64);

      TorrentManager lk_Manager = this.GetManager(as_InfoHash64);
      if(lk_Manager == null)
      {
        throw new ArgumentOutOfRangeException("as_InfoHash64", "Unknown torrent.");
      }

      // Only the Stopped state is treated as already stopped. Any other state gets a Stop call.
      if(lk_Manager.State == TorrentState.Stopped)
      {
        return false;
      }

      // Stop this torrent, etc
      lk_Manager.Stop();      
      Log.Debug("StopTorrent - Stopped manager (Hash '{0}').", as_InfoHash64);

      return true;
    }

    /// <summary>
    /// Gets the torrents currently running.
    /// </summary>
    public Int32 TorrentCount { get { return this.mk_TorrentManagerList.Count; } }

    /// <summary>
    /// Dispose of object.
    /// </summary>
    public void Dispose()
    {
      // The map is cleared only when an engine exists, so a second Dispose call does nothing.
      if (mk_ClientEngine != null)
      {
        try
        {
          mk_ClientEngine.Dispose();          
        }
        catch (Exception lk_Exc)
        {
          Log.Error(lk_Exc, "Failed to dispose the client engine. Exception: " + lk_Exc.Message);
        }
        this.mk_ClientEngine = null;
        // No need to dispose of torrent manager. This is clean already clean
        // by the class above.
        mk_TorrentManagerList.Clear();
      }
    }

    /// <summary>
    /// Event raised after a Tracker has completed its announce with an HTTP tracker.
    /// </summary>
    /// <param name="sender">Sender (As defined in MonoTorrent's API).</param>
    /// <param name="e">Announce response event arguments.</param>
    private void OnAnnounceComplete(object sender, AnnounceResponseEventArgs e)
    {
      if (e.Successful)
        Log.Debug("Announce completed successfully: " + e.Tracker.Complete + " seeder, " + e.Tracker.Incomplete + " leecher.");
    }

    /// <summary>
    /// Event raised when a peer gets disconnected.
    /// </summary>    
    /// <param name="sender">Sender (As defined in MonoTorrent's API).</param>
    /// <param name="e">Peer connection event arguments.</param>
    private void OnPeerDisconnected(object sender, PeerConnectionEventArgs e)
    {
      PeerID lk_PeerId = e.PeerID;

      // Peers that exchanged no pieces are not logged.
      if (lk_PeerId.PiecesSent != 0 || lk_PeerId.PiecesReceived != 0)
      {
        Log.Debug("Torrent peer " + lk_PeerId.PeerID + " (" + lk_PeerId.Uri + ") for torrent '" + e.TorrentManager.Torrent.Name + "' disconnected: " + lk_PeerId.PiecesSent + " pieces sent, " + lk_PeerId.PiecesReceived + " pieces received.");
      }
    }

    /// <summary>
    /// Event raised when peer gets found.
    /// </summary>
    /// <param name="sender">Sender (As defined in MonoTorrent's API).</param>
    /// <param name="e">Peer connection event arguments.</param>
    private void OnPeersFound(object sender, PeersAddedEventArgs e)
    {
      if (e.NewPeers > 0)
      {
        Log.Debug(e.NewPeers + " torrent peer(s) found for '" + e.TorrentManager.Torrent.Name + "'.");
      }
    }

    /// <summary>
    /// Event fired when a torrent piece is hashed.
    /// </summary>
    /// <param name="ak_Sender">Sender (As defined in MonoTorrent's API).</param>
    /// <param name="ak_Args">Piece hashed arguments.</param>
    private void OnPieceHashed(Object ak_Sender, PieceHashedEventArgs ak_Args)
    {
      Log.Trace("TorrentClient hashed piece " + ak_Args.PieceIndex + " of '" + ak_Args.TorrentManager.Torrent.Name + "' as " + (ak_Args.HashPassed ? "complete" : "incomplete") + ".");

      // No state event is raised for each piece checked during Hashing. Subscribers get one update
      // when the state leaves Hashing.
      if(ak_Args.TorrentManager.State == TorrentState.Hashing)
      {
        return;
      }

      this.SendTorrentStateEvent(ak_Args.TorrentManager);
    }

    /// <summary>
    /// Event fired when a torrent state gets changed.
    /// </summary>
    /// <param name="ak_Sender">Sender (As defined in MonoTorrent's API).</param>
    /// <param name="ak_Args">Torrent state changed arguments.</param>
    private void OnTorrentStateChanged(Object ak_Sender, TorrentStateChangedEventArgs ak_Args)
    {
      Log.Debug("State of torrent '" + ak_Args.TorrentManager.Torrent.Name + "' changed from " + ak_Args.OldState + " to " + ak_Args.NewState + ".");
      // This releases CheckHash. The key comes from GetInfoHash64 and must match the as_InfoHash64
      // string that CheckHash stored.
      if(ak_Args.OldState == TorrentState.Hashing && ak_Args.NewState != TorrentState.Hashing)
      {
        lock (mk_HashEvents)
        {
          AutoResetEvent lk_HashEvent;
          if(mk_HashEvents.TryGetValue(ak_Args.TorrentManager.GetInfoHash64(), out lk_HashEvent))
          {
            lk_HashEvent.Set();
          }
        }
      }

      // Raised for every transition, including the end of hashing, after any CheckHash waiter has
      // been signalled.
      this.SendTorrentStateEvent(ak_Args.TorrentManager);
    }


    /// <summary>
    /// Gets the torrent specified in the arguments.
    /// </summary>
    /// <param name="as_InfoHash64">Torrent Hash.</param>
    /// <returns>Torrent's manager if torrent was found. Null in case torrent was not located nor recognized.</returns>
    /// <throws type="ArgumentException">If as_InfoHash64 is null or empty.</throws>
    private TorrentManager GetManager(String infoHash64)
    {
      return this.GetManager(infoHash64, (Int32)torrentLockTimeout.TotalMilliseconds);
    }

    private TorrentManager GetManager(String infoHash64, Int32 timeoutInMs)
    {
      // A null or empty hash throws ArgumentException before any lock is taken.
      if(String.IsNullOrEmpty(infoHash64))
      {
        throw new ArgumentException("as_InfoHash64 is null or empty.", "as_InfoHash64");
      }

      TorrentManager lk_Manager = null;
      using (r_ReaderLock locker = new r_ReaderLock(mk_TorrentLock, timeoutInMs))
      {
        mk_TorrentManagerList.TryGetValue(infoHash64, out lk_Manager);
      }
      return lk_Manager;
    }

    /// <summary>
    /// Builds a point-in-time snapshot of one manager. BitMap holds one byte per piece, 1 = have
    /// and 0 = missing. Example: pieces 0 and 2 of 4 give {1,0,1,0}.
    /// </summary>
    private static k_TorrentPeerState GetTorrentState(TorrentManager manager)
    {
      Byte[] lui_Bitmap = new Byte[manager.Bitfield.Length];
      int lui_Counter = 0;
      foreach (bool piece in manager.Bitfield)
      {
        lui_Bitmap[lui_Counter] = (piece) ? (Byte)1 : (Byte)0;
        ++lui_Counter;
      }

      return new k_TorrentPeerState
      {
          Complete = manager.Complete,
          DataBytesDownloaded = manager.Monitor.DataBytesDownloaded,
          DataBytesUploaded = manager.Monitor.DataBytesUploaded,
          DownloadSpeed = manager.Monitor.DownloadSpeed,
          HashFails = manager.HashFails,
          InfoHash64 = manager.Torrent.GetInfoHash64(),
          IsInitialSeeding = manager.IsInitialSeeding,
          IsHashChecked = manager.HashChecked,
          Leechs = manager.Peers.Leechs,
          Name = manager.Torrent.Name,
          OpenConnections = manager.OpenConnections,
          Progress = manager.Progress,
          ProtocolBytesDownloaded = manager.Monitor.ProtocolBytesDownloaded,
          ProtocolBytesUploaded = manager.Monitor.ProtocolBytesUploaded,
          SavePath = manager.SavePath,
          Seeds = manager.Peers.Seeds,
          TorrentState = manager.State.ToString(),
          UploadingTo = manager.UploadingTo,
          UploadSpeed = manager.Monitor.UploadSpeed,
          LastTrackerUpdate = manager.TrackerManager.LastUpdated,
          BitMap = lui_Bitmap,
          PieceCount = manager.Bitfield.Length,
          PeerId = manager.Engine.PeerId
      };
    }


    private void Init(EngineSettings ak_EngineSettings, IPEndPoint ak_ListenerEndPoint, TorrentSettings ak_TorrentSettings, Boolean ab_EnableNATTraversal)
    {
      this.mk_TorrentSettings = ak_TorrentSettings;
      SocketListener lk_SocListener = new SocketListener(ak_ListenerEndPoint);
      // NAT traversal is set on the listener before the engine is built around it.
      lk_SocListener.NATTraversalEnabled = ab_EnableNATTraversal;
      // New torrent engine!
      this.mk_ClientEngine = new ClientEngine(ak_EngineSettings, lk_SocListener);
    }

    
    private void SendTorrentStateEvent(TorrentManager ak_TorrentManager)
    {
      if(this.TorrentStateChangedEvent != null)
      {
        // Passes the raw info hash bytes as an array, not the Base64 string, together with a fresh
        // state snapshot.
        this.TorrentStateChangedEvent(this, ak_TorrentManager.Torrent.InfoHash.ToArray(), GetTorrentState(ak_TorrentManager));
      }
    }
  }
}

// Stand-in for MonoTorrent (stubs/MonoTorrent): a torrent parsed from its bencoded form: name, files,
// announce tiers, piece length and hashes, and the SHA-1 info hash.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace MonoTorrent.Common
{
  public class Torrent
  {
    private Torrent()
    {
    }

    public string Name { get; private set; }
    public InfoHash InfoHash { get; private set; }
    public List<RawTrackerTier> AnnounceUrls { get; private set; }
    public TorrentFile[] Files { get; private set; }
    public int PieceLength { get; private set; }
    internal byte[][] PieceHashes { get; private set; }

    /// <summary>
    /// Only name, piece length, piece hashes, files, announce tiers and the info hash are filled.
    /// MonoTorrent's Torrent also exposes fields such as Comment and IsPrivate, which this stub
    /// does not have.
    /// </summary>
    public static Torrent Load(byte[] ak_Data)
    {
      BEncodedReader lk_Reader = new BEncodedReader(ak_Data);
      Dictionary<string, object> lk_Root = lk_Reader.Read() as Dictionary<string, object>;
      object lk_InfoValue;
      if (lk_Root == null || !lk_Root.TryGetValue("info", out lk_InfoValue) || !(lk_InfoValue is Dictionary<string, object>))
      {
        throw new FormatException("The torrent has no info dictionary.");
      }
      Dictionary<string, object> lk_Info = (Dictionary<string, object>)lk_InfoValue;

      Torrent lk_Torrent = new Torrent();
      lk_Torrent.Name = Text(lk_Info["name"]);
      lk_Torrent.PieceLength = (int)(long)lk_Info["piece length"];

      byte[] lk_Pieces = (byte[])lk_Info["pieces"];
      lk_Torrent.PieceHashes = new byte[lk_Pieces.Length / 20][];
      for (int li = 0; li < lk_Torrent.PieceHashes.Length; ++li)
      {
        lk_Torrent.PieceHashes[li] = new byte[20];
        Array.Copy(lk_Pieces, li * 20, lk_Torrent.PieceHashes[li], 0, 20);
      }

      object lk_Files;
      if (lk_Info.TryGetValue("files", out lk_Files))
      {
        lk_Torrent.Files = ((List<object>)lk_Files).Cast<Dictionary<string, object>>()
          .Select(lk_File => new TorrentFile(
            System.IO.Path.Combine(((List<object>)lk_File["path"]).Select(Text).ToArray()),
            (long)lk_File["length"]))
          .ToArray();
      }
      else
      {
        lk_Torrent.Files = new[] { new TorrentFile(lk_Torrent.Name, (long)lk_Info["length"]) };
      }

      lk_Torrent.AnnounceUrls = new List<RawTrackerTier>();
      object lk_Announce;
      if (lk_Root.TryGetValue("announce-list", out lk_Announce))
      {
        foreach (List<object> lk_Tier in (List<object>)lk_Announce)
        {
          RawTrackerTier lk_RawTier = new RawTrackerTier();
          lk_RawTier.AddRange(lk_Tier.Select(Text));
          lk_Torrent.AnnounceUrls.Add(lk_RawTier);
        }
      }
      else if (lk_Root.TryGetValue("announce", out lk_Announce))
      {
        lk_Torrent.AnnounceUrls.Add(new RawTrackerTier { Text(lk_Announce) });
      }

      using (SHA1 lk_Sha1 = SHA1.Create())
      {
        lk_Torrent.InfoHash = new InfoHash(lk_Sha1.ComputeHash(ak_Data, lk_Reader.InfoStart, lk_Reader.InfoEnd - lk_Reader.InfoStart));
      }
      return lk_Torrent;
    }

    private static string Text(object ak_Value)
    {
      return Encoding.UTF8.GetString((byte[])ak_Value);
    }
  }
}

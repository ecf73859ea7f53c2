using System;

namespace Dralevio.Longinus.Common.Torrent
{
  /// <summary>
  /// The key of a torrent in the client and in the torrent contracts: its info hash in Base64.
  /// </summary>
  public static class TorrentExt
  {
    public static string GetInfoHash64(this MonoTorrent.Common.Torrent ak_Torrent)
    {
      return Convert.ToBase64String(ak_Torrent.InfoHash.ToArray());
    }

    public static string GetInfoHash64(this MonoTorrent.Client.TorrentManager ak_Manager)
    {
      return ak_Manager.Torrent.GetInfoHash64();
    }
  }
}

// Stand-in for MonoTorrent (stubs/MonoTorrent): the 20-byte SHA-1 of a torrent's info dictionary.
using System;

namespace MonoTorrent
{
  public class InfoHash
  {
    private readonly byte[] mk_Hash;

    public InfoHash(byte[] ak_Hash)
    {
      mk_Hash = ak_Hash;
    }

    public byte[] ToArray()
    {
      return (byte[])mk_Hash.Clone();
    }

    public override string ToString()
    {
      return BitConverter.ToString(mk_Hash).Replace("-", "");
    }
  }
}

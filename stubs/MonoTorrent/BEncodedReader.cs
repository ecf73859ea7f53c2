// Stand-in for MonoTorrent (stubs/MonoTorrent): reads bencoded data into dictionaries, lists, longs and
// byte strings, and keeps where the top-level "info" value lies so that its SHA-1 can be taken.
using System;
using System.Collections.Generic;
using System.Text;

namespace MonoTorrent
{
  internal class BEncodedReader
  {
    private readonly byte[] mk_Data;
    private int mi_Pos;
    private int mi_Depth;

    public int InfoStart { get; private set; }
    public int InfoEnd { get; private set; }

    public BEncodedReader(byte[] ak_Data)
    {
      mk_Data = ak_Data;
    }

    public object Read()
    {
      byte lb_Token = Peek();
      if (lb_Token == 'd')
      {
        ++mi_Pos;
        ++mi_Depth;
        Dictionary<string, object> lk_Dict = new Dictionary<string, object>();
        while (Peek() != 'e')
        {
          string ls_Key = Encoding.UTF8.GetString(ReadBytes());
          int li_Start = mi_Pos;
          lk_Dict[ls_Key] = Read();
          if (mi_Depth == 1 && ls_Key == "info")
          {
            InfoStart = li_Start;
            InfoEnd = mi_Pos;
          }
        }
        ++mi_Pos;
        --mi_Depth;
        return lk_Dict;
      }
      if (lb_Token == 'l')
      {
        ++mi_Pos;
        List<object> lk_List = new List<object>();
        while (Peek() != 'e')
        {
          lk_List.Add(Read());
        }
        ++mi_Pos;
        return lk_List;
      }
      if (lb_Token == 'i')
      {
        int li_End = Array.IndexOf(mk_Data, (byte)'e', mi_Pos);
        if (li_End < 0)
        {
          throw new FormatException("Unterminated integer in bencoded data.");
        }
        long ll_Value = long.Parse(Encoding.ASCII.GetString(mk_Data, mi_Pos + 1, li_End - mi_Pos - 1));
        mi_Pos = li_End + 1;
        return ll_Value;
      }
      return ReadBytes();
    }

    private byte Peek()
    {
      if (mi_Pos >= mk_Data.Length)
      {
        throw new FormatException("Unexpected end of bencoded data.");
      }
      return mk_Data[mi_Pos];
    }

    private byte[] ReadBytes()
    {
      int li_Colon = Array.IndexOf(mk_Data, (byte)':', mi_Pos);
      if (li_Colon < 0)
      {
        throw new FormatException("Invalid byte string in bencoded data.");
      }
      int li_Length = int.Parse(Encoding.ASCII.GetString(mk_Data, mi_Pos, li_Colon - mi_Pos));
      if (li_Length < 0 || li_Colon + 1 + li_Length > mk_Data.Length)
      {
        throw new FormatException("Byte string runs past the end of bencoded data.");
      }
      byte[] lk_Bytes = new byte[li_Length];
      Array.Copy(mk_Data, li_Colon + 1, lk_Bytes, 0, li_Length);
      mi_Pos = li_Colon + 1 + li_Length;
      return lk_Bytes;
    }
  }
}

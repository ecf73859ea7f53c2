// Stand-in for Mono.Nat (stubs/Mono.Nat): a router on this machine that keeps the mappings it is given
// and forwards nothing. Its external address is this machine's loopback address.
using System.Collections.Generic;
using System.Net;

namespace Mono.Nat
{
  public class LocalNatDevice : INatDevice
  {
    public static readonly LocalNatDevice Instance = new LocalNatDevice();

    private readonly List<Mapping> mk_Mappings = new List<Mapping>();

    private LocalNatDevice()
    {
    }

    /// <summary>
    /// Adds the mapping, or replaces one of the same protocol, public and private port. A public port
    /// taken for another private port is refused.
    /// </summary>
    public void CreatePortMap(Mapping ak_Mapping)
    {
      lock (mk_Mappings)
      {
        Mapping lk_Old = GetSpecificMapping(ak_Mapping.Protocol, ak_Mapping.PublicPort);
        if (lk_Old != null && lk_Old.PrivatePort != ak_Mapping.PrivatePort)
        {
          throw new MappingException(718, "ConflictInMappingEntry");
        }
        mk_Mappings.Remove(lk_Old);
        mk_Mappings.Add(ak_Mapping);
      }
    }

    public void DeletePortMap(Mapping ak_Mapping)
    {
      lock (mk_Mappings)
      {
        if (!mk_Mappings.Remove(GetSpecificMapping(ak_Mapping.Protocol, ak_Mapping.PublicPort)))
        {
          throw new MappingException(714, "NoSuchEntryInArray");
        }
      }
    }

    public IPAddress GetExternalIP()
    {
      return IPAddress.Loopback;
    }

    public Mapping GetSpecificMapping(Protocol ae_Protocol, int ai_PublicPort)
    {
      lock (mk_Mappings)
      {
        return mk_Mappings.Find(lk_Mapping => lk_Mapping.Protocol == ae_Protocol && lk_Mapping.PublicPort == ai_PublicPort);
      }
    }

    public override string ToString()
    {
      return "stand-in router on this machine";
    }
  }
}

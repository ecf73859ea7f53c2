// Stand-in for Mono.Nat (stubs/Mono.Nat): a router that keeps port mappings.
using System.Net;

namespace Mono.Nat
{
  public interface INatDevice
  {
    void CreatePortMap(Mapping ak_Mapping);
    void DeletePortMap(Mapping ak_Mapping);
    IPAddress GetExternalIP();
    /// <summary>
    /// The mapping of this protocol and public port, or null when there is none.
    /// </summary>
    Mapping GetSpecificMapping(Protocol ae_Protocol, int ai_PublicPort);
  }
}

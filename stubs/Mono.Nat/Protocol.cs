// Stand-in for Mono.Nat (stubs/Mono.Nat): the transport protocol of a port mapping.
namespace Mono.Nat
{
  public enum Protocol
  {
    Tcp,
    Udp
  }
}

// Stand-in for Mono.Nat (stubs/Mono.Nat): a port mapping from a public port of the router to a private
// port of this machine. A lifetime of 0 means permanent.
namespace Mono.Nat
{
  public class Mapping
  {
    public Mapping(Protocol ae_Protocol, int ai_PrivatePort, int ai_PublicPort)
      : this(ae_Protocol, ai_PrivatePort, ai_PublicPort, 0)
    {
    }

    public Mapping(Protocol ae_Protocol, int ai_PrivatePort, int ai_PublicPort, int ai_Lifetime)
    {
      Protocol = ae_Protocol;
      PrivatePort = ai_PrivatePort;
      PublicPort = ai_PublicPort;
      Lifetime = ai_Lifetime;
    }

    public Protocol Protocol { get; private set; }
    public int PrivatePort { get; private set; }
    public int PublicPort { get; private set; }
    public int Lifetime { get; private set; }

    public override string ToString()
    {
      return Protocol + " " + PublicPort + " -> " + PrivatePort + (Lifetime == 0 ? "" : " (" + Lifetime + " s)");
    }
  }
}

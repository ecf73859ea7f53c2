// Stand-in for Mono.Nat (stubs/Mono.Nat): a router was found.
using System;

namespace Mono.Nat
{
  public class DeviceEventArgs : EventArgs
  {
    public DeviceEventArgs(INatDevice ak_Device)
    {
      Device = ak_Device;
    }

    public INatDevice Device { get; private set; }
  }
}

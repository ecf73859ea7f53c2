// Stand-in for Mono.Nat (stubs/Mono.Nat): discovery finds no real router; it reports the one stand-in
// router on this machine (LocalNatDevice).
using System;

namespace Mono.Nat
{
  public static class NatUtility
  {
    public static event EventHandler<DeviceEventArgs> DeviceFound;
    public static event EventHandler<UnhandledExceptionEventArgs> UnhandledException;

    public static void StartDiscovery()
    {
      try
      {
        DeviceFound?.Invoke(null, new DeviceEventArgs(LocalNatDevice.Instance));
      }
      catch (Exception lk_Exception)
      {
        UnhandledException?.Invoke(null, new UnhandledExceptionEventArgs(lk_Exception, false));
      }
    }

    // Discovery above ends within StartDiscovery, so nothing is left running to stop.
    public static void StopDiscovery()
    {
    }
  }
}

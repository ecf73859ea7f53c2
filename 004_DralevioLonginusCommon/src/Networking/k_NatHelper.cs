/*
 * Keeps a set of port mappings open on every NAT device that Mono.Nat discovery finds. The
 * constructor starts discovery and schedules a periodic CheckDevices run. Each newly found device
 * is recorded and triggers an immediate CheckDevices, which pushes every configured mapping onto
 * every known device through RefreshMapping. The device list and the mapping list are shared
 * between the caller's thread, the discovery events and the scheduler callback, and mk_SyncRoot
 * guards both. Devices that keep failing refreshes are dropped, and Dispose stops the timer and
 * discovery before deleting all mappings from the devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Mono.Nat;
using NLog;
using Dralevio.Common;

namespace Dralevio.Longinus.Common.Networking
{
	/// <summary>
	/// Opens ports on physical devices to ensure external reachability of ports.
	/// </summary>
	public class k_NatHelper:
	 INatHelper, IDisposable
	{
		#region Construction
            /// <summary>
            /// Passing null makes the helper create and start its own scheduler, which Dispose
            /// later stops.
            /// </summary>
            public k_NatHelper()
                : this(null)
            {
            }

            /// <summary>
            /// Length of the discovery grace period; InitWait makes AddMapping block until this
            /// much time has passed since construction.
            /// </summary>
            private readonly TimeSpan mr_InitWait = TimeSpan.FromSeconds(15);
            /// <summary>
            /// Interval of the periodic device check. RefreshMapping also uses half of it (150
            /// seconds) as the minimum remaining lifetime a device mapping must have to be left
            /// alone.
            /// </summary>
            private readonly TimeSpan mr_CheckTimespan = TimeSpan.FromMinutes(5);

            /// <summary>
            /// Initializes a new instance of the <see cref="k_NatHelper"/> class.
            /// </summary>
            public k_NatHelper(IScheduler ak_Scheduler)
            {
                // mb_OwnScheduler tells Dispose whether to stop the scheduler; an injected
                // scheduler is not stopped, only the check event is removed from it.
                if (ak_Scheduler != null)
                {
                    mb_OwnScheduler = false;
                    mk_Scheduler = ak_Scheduler;
                }
                else
                {
                    mb_OwnScheduler = true;
                    mk_Scheduler = new k_Scheduler();
                    mk_Scheduler.Start();
                }

                if (!mk_Scheduler.IsRunning)
                {
                    Log.Warn("NatHelper works with a scheduler, that is not running. Nat settings will not be checked periodically.");
                }

                // The handlers are subscribed before discovery starts, so a DeviceFound event
                // raised right away still reaches OnDeviceFound; Dispose unsubscribes both.
                NatUtility.UnhandledException += OnNatUtilityUnhandledException;
                NatUtility.DeviceFound += OnDeviceFound;
                NatUtility.StartDiscovery();

                // The first periodic check runs one interval after construction; devices found
                // before then are handled by OnDeviceFound's own CheckDevices call.
                mk_CheckEvent = mk_Scheduler.AddPeriodicEvent(CheckDevicesCallback, null, DateTime.UtcNow.Add(mr_CheckTimespan), mr_CheckTimespan, true, 1);
                mr_InitEndUtc = DateTime.UtcNow.Add(mr_InitWait);

                Log.Debug("NatHelper started.");
            }
        #endregion

        #region Fields
            /// <summary>
            /// Per-device state: the discovered device, its external address (null if the lookup
            /// failed), and the count of failed refreshes that CheckErroneousDevices compares
            /// against MI_MAX_REFRESH_ERRORS.
            /// </summary>
            private class k_DeviceInfo
            {
                public INatDevice Device { get; set; }
                public IPAddress ExternalIp { get; set; }
                public int RefreshErrors { get; set; }
            }

            /// <summary>
            /// A device is dropped once its counter goes above this value, that is, on its third
            /// counted failure.
            /// </summary>
            private const int MI_MAX_REFRESH_ERRORS = 2;
            private IScheduler mk_Scheduler;
            private bool mb_OwnScheduler;
            private ISchedulerEvent mk_CheckEvent;
            private DateTime mr_InitEndUtc;

            /// <summary>
            /// Guards mk_DeviceInfos and mk_Mappings. CheckErroneousDevices takes the lock again
            /// while CheckDevices already holds it, which C# lock (Monitor) allows on the same
            /// thread.
            /// </summary>
            private object mk_SyncRoot = new object();

            private List<k_DeviceInfo> mk_DeviceInfos = new List<k_DeviceInfo>();
            private List<Mapping> mk_Mappings = new List<Mapping>();

            private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        #endregion

        #region Methods
            /// <summary>
            /// Adds a port mapping to the list of configured port mappings.
            /// The port and protocol combination must be unique.
            /// </summary>
            /// <param name="ak_Mapping">
            /// The mapping to add.
            /// </param>
            /// <returns>
            /// true, if normal mapping will be sufficient to open a port at the time. 
            /// Check for possible changes of this behvaior in the future.
            /// 
            /// false, if you need to check periodically, that the mapping has been
            /// added successfully.
            /// </returns>
            public bool AddMapping(Mapping ak_Mapping)
            {
                // Only lifetime 0 mappings are accepted, and the check throws before anything is
                // stored.
                if (ak_Mapping.Lifetime != 0)
                {
                    throw new ArgumentException("Mappings with a lifetime not equal to 0 are not supported at the moment.");
                }

                // Blocks for the rest of the grace period, so devices discovered shortly after
                // construction are already in mk_DeviceInfos when the mapping is pushed.
                InitWait();

                var lb_Result = true;
                lock (mk_SyncRoot)
                {
                    // The mapping is stored before any device is contacted, so it stays configured
                    // when a device fails and the periodic check keeps retrying it.
                    mk_Mappings.Add(ak_Mapping);

                    // The first device that throws ends the loop; the remaining devices are not
                    // tried in this call, and the method returns false.
                    try
                    {
                        foreach (var lk_DeviceInfo in mk_DeviceInfos)
                        {
                            RefreshMapping(lk_DeviceInfo, ak_Mapping);
                        }
                    }
                    catch (Exception)
                    {
                        lb_Result = false;
                    }                    
                }
                return lb_Result;
            }

            public IEnumerable<Mapping> Mappings
            {
                get 
                { 
                    // Returns a copy, so callers can enumerate it while mappings are added or
                    // removed.
                    return new List<Mapping>(mk_Mappings);
                }
            }

            /// <summary>
            /// Removes a already added port mapping.
            /// </summary>
            /// <param name="ai_PrivatePort">
            /// The private port of the mapping to remove.
            /// </param>
            /// <returns>
            /// true, if the mapping could be removed from all devices.
            /// 
            /// false otherwise.
            /// </returns>
            public bool RemoveMapping(int ai_PrivatePort)
            {
                IEnumerable<Mapping> lk_MappingsToDelete;
                lock (mk_SyncRoot)
                {
                    // Matches on private port only, so mappings of every protocol on that private
                    // port are removed. The matches are copied to a list before removal so
                    // mk_Mappings is not changed while the query enumerates it.
                    lk_MappingsToDelete = new List<Mapping>(mk_Mappings.Where(lk_Mapping => lk_Mapping.PrivatePort == ai_PrivatePort));
                    foreach (var lk_Mapping in lk_MappingsToDelete) 
                    {
                        mk_Mappings.Remove(lk_Mapping);
                    }

                    // Deletion errors on a device are only traced and do not change the result,
                    // which is true whenever at least one configured mapping matched.
                    foreach (var lk_DeviceInfo in mk_DeviceInfos)
                    {
                        foreach (var lk_Mapping in lk_MappingsToDelete)
                        {
                            try
                            {                                
                                lk_DeviceInfo.Device.DeletePortMap(lk_Mapping);
                                Log.Trace("Removed mapping '" + lk_Mapping + "' from '" + lk_DeviceInfo + "'");
                            }
                            catch (Exception lk_Exception)
                            {
                                Log.Trace(lk_Exception,
                                    "Exception removing mapping '" + lk_Mapping + "' from '" + lk_DeviceInfo + "'");
                            }
                        }
                    }
                }
                return lk_MappingsToDelete != null && lk_MappingsToDelete.Any();
            }

            /// <summary>
            /// Checks all devices if the mappings are still valid.
            /// </summary>
            /// <remarks>
            /// CAUTION! This is just a temporary solutions 
            /// This method is not safe, because it selects the port mappings
            /// based on protocol and public port only. Of course the public port
            /// will be unique for one protocol but the combination must not be unique.
            /// This part bases on the assumption, that it is impossible to open a
            /// public port for one private port and protocol.
            /// </remarks>
            private void CheckDevices()
            {
                lock (mk_SyncRoot)
                {
                    // A device is added once per failing mapping, so several failures in one pass
                    // count several times; three failing mappings add 3 and remove the device at
                    // once.
                    var lk_ErroneousDevices = new List<k_DeviceInfo>();

                    foreach (var lk_DeviceInfo in mk_DeviceInfos)
                    {
                        foreach (var lk_Mapping in mk_Mappings)
                        {
                            try
                            {
                                RefreshMapping(lk_DeviceInfo, lk_Mapping);
                                // Any successful refresh resets the device's counter, but failures
                                // recorded in the same pass are still added afterwards in
                                // CheckErroneousDevices.
                                lk_DeviceInfo.RefreshErrors = 0;
                            }
                            catch (MappingException lk_Exception)
                            {
                                Log.Debug(lk_Exception,
                                   "Mapping exception while refreshing mapping '" + lk_Mapping + "': " + lk_Exception.Message + "\n" + lk_Exception.ErrorText);
                                lk_ErroneousDevices.Add(lk_DeviceInfo);
                            }
                            catch (Exception lk_Exception)
                            {
                                Log.Debug(lk_Exception,
                                    "Exception while refreshing mapping '" + lk_Mapping + "': " + lk_Exception.Message);
                                lk_ErroneousDevices.Add(lk_DeviceInfo);
                            }
                        }
                    }

                    // Runs while mk_SyncRoot is still held, so device removal happens only after
                    // the loop above has finished.
                    CheckErroneousDevices(lk_ErroneousDevices);
                }
            }

            /// <summary>
            /// Adapts CheckDevices to the scheduler's callback signature; the state argument is not
            /// used.
            /// </summary>
            private void CheckDevicesCallback(object ak_State)
            {
                CheckDevices();
            }

            private void CheckErroneousDevices(List<k_DeviceInfo> lk_ErrorDevices)
            {
                // Example: a counter left at 2 by earlier passes becomes 3 on one more failure,
                // which exceeds 2 and removes the device from mk_DeviceInfos.
                lk_ErrorDevices.ForEach(lk_DeviceInfo =>
                    {
                        lk_DeviceInfo.RefreshErrors++;
                        if (lk_DeviceInfo.RefreshErrors > MI_MAX_REFRESH_ERRORS)
                        {
                            lock (mk_SyncRoot)
                            {
                                mk_DeviceInfos.Remove(lk_DeviceInfo);
                            }
                            Log.Debug("Removed unresponsive device " + lk_DeviceInfo.Device);
                        }
                    });
            }

            private void InitWait()
            {
                // Remaining time of the grace period; once it has passed, the difference is
                // negative and there is no sleep. Example: a call 4 seconds after construction
                // sleeps about 11 seconds.
                var lr_Diff = mr_InitEndUtc.Subtract(DateTime.UtcNow);
                if (lr_Diff > TimeSpan.FromTicks(0))
                {
                    System.Threading.Thread.Sleep(lr_Diff);
                }
            }

            /// <summary>
            /// Called by NatUtility when a new device has been found.
            /// 
            /// Add device and re-check port mappings.
            /// </summary>
            private void OnDeviceFound(object ak_Sender, DeviceEventArgs ak_DeviceEventArgs)
            {
                var lk_Device = ak_DeviceEventArgs.Device;

                var lb_ReCheck = false;
                lock (mk_SyncRoot)
                {
                    // INatDevice is an interface, so == compares references; a device reported
                    // again as the same object is only logged.
                    if (!mk_DeviceInfos.Any(ak_DeviceInstance => ak_DeviceInstance.Device == lk_Device))
                    {
                        lb_ReCheck = true;

                        var lk_DeviceInfo = new k_DeviceInfo {Device = lk_Device};
                        // The external IP is used only for logging here; a failing lookup leaves
                        // it null and the device is still added.
                        try
                        {
                            lk_DeviceInfo.ExternalIp = ak_DeviceEventArgs.Device.GetExternalIP();
                        }
                        catch
                        {
                        }
                        mk_DeviceInfos.Add(lk_DeviceInfo);
                        Log.Debug("Found previously unknown nat device '" + lk_Device + "' with external ip '" +
                                    (lk_DeviceInfo.ExternalIp == null ? "<unknown>" : lk_DeviceInfo.ExternalIp.ToString()) + "'.");
                    }
                    else
                    {
                        Log.Trace("Found previously known device '" + lk_Device + "' with external ip '" +
                            ak_DeviceEventArgs.Device.GetExternalIP() + "'.");
                    }
                }

                // CheckDevices runs after the lock is released and takes it again itself; it
                // pushes every configured mapping onto all known devices, including the new one.
                if (lb_ReCheck)
                {
                    CheckDevices();
                }
            }

            /// <summary>
            /// Called be NatUtility when an unhandled exception occurs.
            /// </summary>
            private void OnNatUtilityUnhandledException(object ak_Sender, UnhandledExceptionEventArgs ak_Args)
            {
                // ExceptionObject need not be an Exception, so the cast can yield null, which the
                // log message allows for.
                var lk_Exception = ak_Args.ExceptionObject as Exception;
                Log.Warn(lk_Exception, "Unhandled exception occured in NatUtility: " + (lk_Exception != null ? lk_Exception.Message : "<no exception object>"));
            }

            /// <summary>
            /// Refreshes the given mapping and logs additional information.
            /// </summary>
            /// <param name="lk_DeviceInfo">The device to refresh the mapping on.</param>
            /// <param name="lk_Mapping">The mapping to refresh.</param>
            private void RefreshMapping(k_DeviceInfo lk_DeviceInfo, Mapping lk_Mapping)
            {
                // Looks up what the device currently holds for this protocol and public port; the
                // private port is compared afterwards.
                var lk_OldMapping = lk_DeviceInfo.Device.GetSpecificMapping(lk_Mapping.Protocol, lk_Mapping.PublicPort);
                // The device call is skipped when the same mapping exists and its lifetime is 0 or
                // more than half the check interval. With a 300-second interval, a mapping with
                // 200 seconds left is kept and one with 120 seconds left is recreated.
                if (lk_OldMapping != null &&
                    lk_OldMapping.Protocol == lk_Mapping.Protocol &&
                    lk_OldMapping.PrivatePort == lk_Mapping.PrivatePort &&
                    lk_OldMapping.PublicPort == lk_Mapping.PublicPort &&
                    (lk_OldMapping.Lifetime == 0 || lk_OldMapping.Lifetime > mr_CheckTimespan.TotalSeconds / 2))
                {
                    Log.Trace("No need to refresh mapping '" + lk_OldMapping + "' on device '" + lk_DeviceInfo.Device + "'.");
                    return;
                }
                
                // Exceptions from the device propagate to the caller, which counts them as a
                // refresh failure or turns them into an AddMapping result of false.
                lk_DeviceInfo.Device.CreatePortMap(lk_Mapping);

                if (lk_OldMapping == null || 
                    lk_OldMapping.Protocol == lk_Mapping.Protocol || 
                    lk_OldMapping.PrivatePort == lk_Mapping.PrivatePort || 
                    lk_OldMapping.PublicPort == lk_Mapping.PublicPort)
                {
                    Log.Debug("Added mapping '" + lk_Mapping + "' to device '" + lk_DeviceInfo.Device + "'.");
                }
                else
                {
                    Log.Trace("Refreshed or changed mapping '" + lk_OldMapping + "' on device '" + lk_DeviceInfo.Device + "'.");
                }
            }

            public void Dispose()
            {
                // Removing the event first stops further periodic CheckDevices runs.
                if (mk_Scheduler != null && mk_CheckEvent != null)
                {
                    mk_Scheduler.RemoveEvent(mk_CheckEvent);
                    mk_CheckEvent = null;
                }

                if (mb_OwnScheduler && mk_Scheduler != null)
                {
                    mk_Scheduler.Stop();
                }
                mk_Scheduler = null;

                NatUtility.DeviceFound -= OnDeviceFound;
                NatUtility.UnhandledException -= OnNatUtilityUnhandledException;
                // The handlers are detached and discovery is stopped before the mappings are
                // deleted from the devices.
                NatUtility.StopDiscovery();

                // The mappings are copied under the lock because RemoveMapping modifies
                // mk_Mappings; each call deletes every mapping with that private port from every
                // known device.
                var lk_Mappings = new List<Mapping>(mk_Mappings.Count);
                lock (mk_SyncRoot)
                {
                    lk_Mappings.AddRange(mk_Mappings);
                }

                foreach (var lk_Mapping in lk_Mappings)
                {
                    RemoveMapping(lk_Mapping.PrivatePort);
                }

                Log.Debug("NatHelper disposed.");
            }
        #endregion
    }
}

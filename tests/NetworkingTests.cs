/*
 * Checks searching for a free port per protocol, keeping NAT mappings on a router through
 * Mono.Nat, registering networking helpers in a global service table, and creating Windows
 * performance counter categories. The NAT test reaches a private field and a private method by
 * reflection, so renaming either of them breaks it.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Dralevio.Common.Components;
using Dralevio.Longinus.Common.Networking;
using Dralevio.Longinus.Common.PerfCounter;
using Mono.Nat;
using Xunit;

namespace Tests
{
    public class NetworkingTests
    {
        [Fact]
        public void PortHelperFindsAFreePortOfTheProtocolAskedFor()
        {
            var lk_Helper = new k_PortHelper();
            int li_Tcp = lk_Helper.FindPort(e_Protocol.Tcp, 41000, 41100);
            // The assertion expects a port at or above 41000 and below 41100.
            Assert.InRange(li_Tcp, 41000, 41099);
            Assert.InRange(lk_Helper.FindPort(e_Protocol.Udp, 41000, 41100), 41000, 41099);

            // Port 0 lets the operating system choose a free port, which the listener then holds.
            var lk_Tcp = new TcpListener(IPAddress.Loopback, 0);
            lk_Tcp.Start();
            try
            {
                int li_Taken = ((IPEndPoint)lk_Tcp.LocalEndpoint).Port;
                // A one-port range whose only port is bound for TCP fails with SocketException for
                // TCP. The same port is still free for UDP, so each protocol is checked on its
                // own.
                Assert.Throws<SocketException>(() => lk_Helper.FindPort(e_Protocol.Tcp, li_Taken, li_Taken));
                Assert.Equal(li_Taken, lk_Helper.FindPort(e_Protocol.Udp, li_Taken, li_Taken));
            }
            finally
            {
                lk_Tcp.Stop();
            }
        }

        [Fact]
        public void NatHelperAddsRefreshesAndRemovesAMappingOnTheRouter()
        {
            const BindingFlags le_Private = BindingFlags.NonPublic | BindingFlags.Instance;
            var lk_Router = LocalNatDevice.Instance;
            using (var lk_Nat = new k_NatHelper())
            {
                // Discovery of the stand-in router is immediate, so the 15 s wait for it is skipped.
                typeof(k_NatHelper).GetField("mr_InitEndUtc", le_Private).SetValue(lk_Nat, DateTime.UtcNow);
                var lk_CheckDevices = typeof(k_NatHelper).GetMethod("CheckDevices", le_Private);
                var lk_Mapping = new Mapping(Protocol.Udp, 41301, 41302);
                // A mapping built with a lifetime (60 here) is refused. Only mappings without one
                // are accepted.
                Assert.Throws<ArgumentException>(() => lk_Nat.AddMapping(new Mapping(Protocol.Udp, 41301, 41302, 60)));
                Assert.True(lk_Nat.AddMapping(lk_Mapping));
                // The router stores mappings by public port, so the lookup uses 41302.
                Assert.Same(lk_Mapping, lk_Router.GetSpecificMapping(Protocol.Udp, 41302));

                // A fresh mapping on the router is left as it is by the periodic check.
                var lk_Fresh = new Mapping(Protocol.Udp, 41301, 41302);
                lk_Router.CreatePortMap(lk_Fresh);
                // CheckDevices is private, so it is run through reflection to simulate one
                // periodic pass.
                lk_CheckDevices.Invoke(lk_Nat, null);
                Assert.Same(lk_Fresh, lk_Router.GetSpecificMapping(Protocol.Udp, 41302));

                // A mapping the router lost is created again.
                lk_Router.DeletePortMap(lk_Fresh);
                lk_CheckDevices.Invoke(lk_Nat, null);
                // The recreated mapping on the router is the helper's own instance, not the one
                // that was deleted.
                Assert.Same(lk_Mapping, lk_Router.GetSpecificMapping(Protocol.Udp, 41302));

                // Removal is by private port. A second removal of the same port returns false.
                Assert.True(lk_Nat.RemoveMapping(41301));
                Assert.Null(lk_Router.GetSpecificMapping(Protocol.Udp, 41302));
                Assert.Empty(lk_Nat.Mappings);
                Assert.False(lk_Nat.RemoveMapping(41301));
            }
        }

        [Fact]
        public void NetworkingComponentRegistersItsHelpersUntilDisposed()
        {
            var lk_Table = new k_GlobalServiceTable();
            // The table is registered under IGlobalServiceTable in itself before the component is
            // initialized with it.
            lk_Table.RegisterService(lk_Table, typeof(IGlobalServiceTable));
            var lk_Component = new k_NetworkingComponent();
            lk_Component.Initialize(lk_Table, null);
            Assert.Same(lk_Component.FindService(typeof(INatHelper)), lk_Table.Find<INatHelper>());
            Assert.Same(lk_Component.FindService(typeof(IPortHelper)), lk_Table.Find<IPortHelper>());
            Assert.Same(lk_Component.FindService(typeof(IFirewallHelper)), lk_Table.Find<IFirewallHelper>());
            Assert.NotNull(lk_Table.Find<INatHelper>());
            // Disposing the component removes its helpers from the table again.
            lk_Component.Dispose();
            Assert.Null(lk_Table.Find<INatHelper>());
            Assert.Null(lk_Table.Find<IPortHelper>());
        }

        [Fact]
        public void PerfCounterHelperCreatesACategoryWithAWritableCounter()
        {
            // A unique category name per run prevents a clash with a category left over from an
            // earlier run.
            string ls_Category = "Tests" + Guid.NewGuid().ToString("N");
            k_PerfCounterHelper.CreateCategory(ls_Category, "test counters",
                new k_PerfCounterHelper.r_CounterDescription { Name = "Hits", HelpString = "hits", Type = PerformanceCounterType.NumberOfItems32 });
            Assert.True(PerformanceCounterCategory.Exists(ls_Category));
            using (var lk_Counter = k_PerfCounterHelper.GetCounter(ls_Category, "Hits"))
            {
                lk_Counter.Increment();
                lk_Counter.Increment();
                // Two increments of a new NumberOfItems32 counter give a raw value of 2, which
                // shows the counter was opened as writable.
                Assert.Equal(2, lk_Counter.RawValue);
            }
            // Asking for a counter in a category that does not exist throws ArgumentException.
            Assert.Throws<ArgumentException>(() => k_PerfCounterHelper.GetCounter("Missing" + ls_Category, "Hits"));
        }
    }
}

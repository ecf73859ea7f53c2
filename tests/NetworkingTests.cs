using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Dralevio.Longinus.Common.Networking;
using Dralevio.Longinus.Common.PerfCounter;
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
            Assert.InRange(li_Tcp, 41000, 41099);
            Assert.InRange(lk_Helper.FindPort(e_Protocol.Udp, 41000, 41100), 41000, 41099);

            var lk_Tcp = new TcpListener(IPAddress.Loopback, 0);
            lk_Tcp.Start();
            try
            {
                int li_Taken = ((IPEndPoint)lk_Tcp.LocalEndpoint).Port;
                Assert.Throws<SocketException>(() => lk_Helper.FindPort(e_Protocol.Tcp, li_Taken, li_Taken));
                Assert.Equal(li_Taken, lk_Helper.FindPort(e_Protocol.Udp, li_Taken, li_Taken));
            }
            finally
            {
                lk_Tcp.Stop();
            }
        }

        [Fact]
        public void PerfCounterHelperCreatesACategoryWithAWritableCounter()
        {
            string ls_Category = "Tests" + Guid.NewGuid().ToString("N");
            k_PerfCounterHelper.CreateCategory(ls_Category, "test counters",
                new k_PerfCounterHelper.r_CounterDescription { Name = "Hits", HelpString = "hits", Type = PerformanceCounterType.NumberOfItems32 });
            Assert.True(PerformanceCounterCategory.Exists(ls_Category));
            using (var lk_Counter = k_PerfCounterHelper.GetCounter(ls_Category, "Hits"))
            {
                lk_Counter.Increment();
                lk_Counter.Increment();
                Assert.Equal(2, lk_Counter.RawValue);
            }
            Assert.Throws<ArgumentException>(() => k_PerfCounterHelper.GetCounter("Missing" + ls_Category, "Hits"));
        }
    }
}

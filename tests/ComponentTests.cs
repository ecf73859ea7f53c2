using System;
using System.Collections.Generic;
using System.Threading;
using Dralevio.Common;
using Dralevio.Common.Serialization;
using Xunit;

namespace Tests
{
    public class ComponentTests
    {
        [Serializable]
        public class Payload
        {
            public string Name;
            public int[] Values;
        }

        [Fact]
        public void FormatterSerializerFromFactoryRoundTripsAGraph()
        {
            var lk_Serializer = k_FormatterSerializerFactory<System.Runtime.Serialization.Formatters.Binary.BinaryFormatter>.Instance.Create();
            var lk_Bytes = lk_Serializer.Serialize(new Payload { Name = "a", Values = new[] { 1, 2 } });
            var lk_Back = (Payload) lk_Serializer.Deserialize(typeof(Payload), lk_Bytes);
            Assert.Equal("a", lk_Back.Name);
            Assert.Equal(new[] { 1, 2 }, lk_Back.Values);
        }
    
        [Fact]
        public void EventBrokerRunsByPriorityLetsAHandlerRemoveItselfAndFiresTypedEvents()
        {
            var lk_Broker = new k_EventBroker();
            var lk_Order = new List<string>();
            EventHandler lk_Once = null;
            lk_Once = (s, e) => { lk_Order.Add("once"); lk_Broker.RemoveHandler("E", lk_Once); };
            lk_Broker.AddHandler("E", (s, e) => lk_Order.Add("low"), e_EventHandlerPriority.Low, false);
            lk_Broker.AddHandler("E", lk_Once);
            lk_Broker.AddHandler("E", (s, e) => lk_Order.Add("high"), e_EventHandlerPriority.High, false);

            lk_Broker.FireEvent("E", this, EventArgs.Empty);
            lk_Broker.FireEvent("E", this, EventArgs.Empty);
            Assert.Equal(new[] { "high", "once", "low", "high", "low" }, lk_Order);

            var li_Sum = 0;
            lk_Broker.AddHandlerT<int, int>("T", (a, b) => li_Sum = a + b);
            lk_Broker.FireEventT("T", 2, 3);
            Assert.Equal(5, li_Sum);
        }

        [Fact]
        public void SchedulerRunsOneTimeEventOnceAndPeriodicEventRepeatedly()
        {
            var lk_Scheduler = new k_Scheduler();
            lk_Scheduler.Start();
            try
            {
                int li_Once = 0, li_Periodic = 0;
                var lk_OnceEvent = lk_Scheduler.AddOneTimeEvent(s => Interlocked.Increment(ref li_Once), null, DateTime.UtcNow.AddMilliseconds(50));
                var lk_PeriodicEvent = lk_Scheduler.AddPeriodicEvent(s => Interlocked.Increment(ref li_Periodic), null, DateTime.UtcNow, TimeSpan.FromMilliseconds(50), false, 1);

                Assert.True(SpinWait.SpinUntil(() => li_Periodic >= 3 && li_Once == 1, 5000));
                Assert.False(lk_Scheduler.ContainsEvent(lk_OnceEvent));
                Assert.True(lk_Scheduler.ContainsEvent(lk_PeriodicEvent));
                Thread.Sleep(100);
                Assert.Equal(1, li_Once);
            }
            finally
            {
                lk_Scheduler.Stop();
            }
            Assert.False(lk_Scheduler.IsRunning);
        }
    }
}

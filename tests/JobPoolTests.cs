using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.JobSystem;
using Xunit;

namespace Tests
{
    public class JobPoolTests
    {
        [Fact]
        public void JobPacketSurvivesADataContractRoundTripAndBecomesAJobInfo()
        {
            var lk_Packet = new k_JobPacket
            {
                Timeout = TimeSpan.FromMinutes(5),
                Job = new k_Job { Id = "7", Method = "Screen.Shot", Params = new Dictionary<string, string> { { "q", "high" } } }
            };
            var lk_Serializer = new DataContractSerializer(typeof(k_JobPacket));
            var lk_Stream = new MemoryStream();
            lk_Serializer.WriteObject(lk_Stream, lk_Packet);
            lk_Stream.Position = 0;
            var lk_Back = (k_JobPacket) lk_Serializer.ReadObject(lk_Stream);

            Assert.Equal("Screen.Shot", lk_Back.Job.Method);
            Assert.Equal("high", lk_Back.Job.Params["q"]);
            var lk_Info = new k_JobInfo(lk_Back);
            Assert.InRange(lk_Info.TimeoutDateUtc, DateTime.UtcNow.AddMinutes(4), DateTime.UtcNow.AddMinutes(5));
        }

        [Fact]
        public void ResponseRefusesAnErrorBesideAResult()
        {
            var lk_Response = new k_Response { Id = "1", Result = new Dictionary<string, string>() };
            Assert.Throws<InvalidOperationException>(() => lk_Response.Error = new k_Error { Code = 1 });
        }

        [Fact]
        public void FeatureFlagsAreReadFromAConfigurationDocument()
        {
            var lk_Doc = new XmlDocument();
            lk_Doc.LoadXml("<sitekiosk-configuration xmlns='urn:schemas-sitekiosk-com:configuration'>" +
                "<email enabled='true'/><global><reboot enabled='true'/></global>" +
                "<security><watchdog>false</watchdog></security></sitekiosk-configuration>");

            ClientProductFeatures le_Features = SiteKioskTools.MakeConfiguredFeatures(lk_Doc, true);

            Assert.Equal(ClientProductFeatures.UserRestriction | ClientProductFeatures.WindowsShell | ClientProductFeatures.Browser |
                ClientProductFeatures.DigitalSignagePlayer | ClientProductFeatures.EMailClient | ClientProductFeatures.SystemMaintenance,
                le_Features);
        }

        [Fact]
        public void StatisticsSampleIsCopiedOnlyWhenNotAlreadyConcrete()
        {
            var lk_Sample = new k_StatisticsSample<int>(DateTime.UtcNow, 3);
            Assert.Same(lk_Sample, lk_Sample.ToStatisticsSample());
            IStatisticsSample<int> lk_Other = new OtherSample { UtcTimeStamp = lk_Sample.UtcTimeStamp, Value = 3 };
            var lk_Copy = lk_Other.ToStatisticsSample();
            Assert.Equal(3, lk_Copy.Value);
            Assert.Equal(lk_Sample.UtcTimeStamp, lk_Copy.UtcTimeStamp);
        }

        private class OtherSample : IStatisticsSample<int>
        {
            public DateTime UtcTimeStamp { get; set; }
            public int Value { get; set; }
        }
    }
}

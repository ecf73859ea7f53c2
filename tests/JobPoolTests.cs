/*
 * Exercises a job pool kept on a blackboard store. Jobs and responses are stored under prefixed
 * keys with expiry times, handlers are called by method-name prefix, and jobs move from not sent
 * to sent to answered. The other tests cover a data-contract round trip of a job packet, the rule
 * that a response has either a result or an error, feature flags read from a configuration
 * document, and conversion of statistics samples.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Linq;
using System.Xml;
using Dralevio.Collections.SpecializedT;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.JobSystem;
using Xunit;

namespace Tests
{
    public class JobPoolTests
    {
        /// <summary>
        /// The packet's timeout is relative. k_JobInfo turns it into a UTC deadline when
        /// constructed, as the round-trip test below checks.
        /// </summary>
        private static k_JobInfo Job(string as_Id, string as_Method, TimeSpan ar_Timeout)
        {
            return new k_JobInfo(new k_JobPacket { Timeout = ar_Timeout, Job = new k_Job { Id = as_Id, Method = as_Method } });
        }

        [Fact]
        public void JobPoolStoresJobsAndResponsesWithExpiryAndCallsHandlers()
        {
            // The board is in memory. Get("Jobs.") gives a view restricted to that key prefix, so
            // "Sent.1" and "Responses.1" below are keys inside it.
            IBlackboard lk_Board = new k_BlackboardManager(new k_MemoryMultiBlackboardManager(null), 1).Get("Jobs.");
            var lk_Pool = new k_BlackboardJobPool(lk_Board);
            var lk_Received = new List<string>();
            var lk_Answered = new List<string>();
            lk_Pool.RegisterJobHandler("Screen.", ak_Job => lk_Received.Add(ak_Job.Id));
            lk_Pool.RegisterResponseHandler("Screen.", (ak_Job, ak_Response) => lk_Answered.Add(ak_Response.Id));
            // "Screen.Shot" falls under the already registered prefix "Screen.", so the
            // overlapping registration is refused.
            Assert.Throws<ArgumentException>(() => lk_Pool.RegisterJobHandler("Screen.Shot", ak_Job => { }));

            // The second argument is the lifetime on the board. Job 3 gets a negative one, so it
            // is already expired, and RemoveExpired drops it.
            lk_Pool.AddJobInfo(Job("1", "Screen.Shot", TimeSpan.FromMinutes(5)), TimeSpan.FromMinutes(10));
            lk_Pool.AddJobInfo(Job("2", "Screen.Grab", TimeSpan.FromSeconds(-1)), TimeSpan.FromMinutes(10));
            lk_Pool.AddJobInfo(Job("3", "Disk.Scan", TimeSpan.FromMinutes(5)), TimeSpan.FromSeconds(-1));
            // Job 3's method has no registered handler, so only jobs 1 and 2 reach it. Job 2 is
            // handed over even though its timeout is negative.
            Assert.Equal(new[] { "1", "2" }, lk_Received);
            // A job id that already exists is refused, whatever its timeout.
            Assert.Throws<ArgumentException>(() => lk_Pool.AddJobInfo(Job("1", "Screen.Shot", TimeSpan.Zero), TimeSpan.FromMinutes(1)));
            Assert.NotNull(lk_Pool.GetJobInfo("3"));
            lk_Board.RemoveExpired();
            Assert.Null(lk_Pool.GetJobInfo("3"));

            // Once marked as sent, job 1 is read back from the "Sent." key further down.
            Assert.True(lk_Pool.MarkAsSent("1"));
            Assert.Equal(new[] { "1" }, lk_Pool.GetJobInfos(null, e_JobStateSelection.Sent).Select(ak_Info => ak_Info.Job.Id));
            // Job 1 is sent and job 3 has expired, so only job 2 matches both the prefix and the
            // NotSent filter.
            Assert.Equal(new[] { "2" }, lk_Pool.GetJobInfos("Screen.", e_JobStateSelection.NotSent).Select(ak_Info => ak_Info.Job.Id));
            Assert.Null(lk_Pool.GetResponse("1"));

            // Adding a response calls the response handler for the job's prefix and stores the
            // response under "Responses.1" with the same expiry as the job.
            lk_Pool.AddResponse(new k_Response { Id = "1", Result = new Dictionary<string, string> { { "ok", "1" } } });
            Assert.Equal(new[] { "1" }, lk_Answered);
            Assert.Equal("1", lk_Pool.GetResponse("1").Result["ok"]);
            DateTime lr_JobExpiry, lr_ResponseExpiry;
            k_JobInfo lk_Info;
            k_Response lk_Response;
            Assert.True(lk_Board.TryGet("Sent.1", out lk_Info, out lr_JobExpiry));
            Assert.True(lk_Board.TryGet("Responses.1", out lk_Response, out lr_ResponseExpiry));
            Assert.Equal(lr_JobExpiry, lr_ResponseExpiry);

            // Job 2's timeout was negative, so a response carrying error code -31099 exists for it
            // although none was added. That is why ResponseAvailable lists both jobs.
            Assert.Equal(-31099, lk_Pool.GetResponse("2").Error.Code);
            Assert.Equal(new[] { "1", "2" }, lk_Pool.GetJobInfoResponses(null, e_JobStateSelection.ResponseAvailable)
                .Select(ak_Pair => ak_Pair.Response.Id).OrderBy(as_Id => as_Id));

            // After the job is removed, no job or response pair is returned for it.
            Assert.True(lk_Pool.RemoveJob("1"));
            Assert.Null(lk_Pool.GetJobInfoResponse("1"));
        }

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
            // The stream is rewound after writing, otherwise ReadObject would start at the end.
            lk_Stream.Position = 0;
            var lk_Back = (k_JobPacket) lk_Serializer.ReadObject(lk_Stream);

            Assert.Equal("Screen.Shot", lk_Back.Job.Method);
            Assert.Equal("high", lk_Back.Job.Params["q"]);
            var lk_Info = new k_JobInfo(lk_Back);
            // The deadline is set when k_JobInfo is built from the deserialized packet, so it
            // falls a little under 5 minutes after the current time.
            Assert.InRange(lk_Info.TimeoutDateUtc, DateTime.UtcNow.AddMinutes(4), DateTime.UtcNow.AddMinutes(5));
        }

        [Fact]
        public void ResponseRefusesAnErrorBesideAResult()
        {
            var lk_Response = new k_Response { Id = "1", Result = new Dictionary<string, string>() };
            // Setting Error on a response that already has a Result throws.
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

            // The flags are compared as one combined value, so any extra or missing flag fails the
            // test.
            Assert.Equal(ClientProductFeatures.UserRestriction | ClientProductFeatures.WindowsShell | ClientProductFeatures.Browser |
                ClientProductFeatures.DigitalSignagePlayer | ClientProductFeatures.EMailClient | ClientProductFeatures.SystemMaintenance,
                le_Features);
        }

        [Fact]
        public void StatisticsSampleIsCopiedOnlyWhenNotAlreadyConcrete()
        {
            var lk_Sample = new k_StatisticsSample<int>(DateTime.UtcNow, 3);
            // An instance that is already the concrete type is returned as it is. Any other
            // implementation is copied.
            Assert.Same(lk_Sample, lk_Sample.ToStatisticsSample());
            IStatisticsSample<int> lk_Other = new OtherSample { UtcTimeStamp = lk_Sample.UtcTimeStamp, Value = 3 };
            var lk_Copy = lk_Other.ToStatisticsSample();
            Assert.Equal(3, lk_Copy.Value);
            Assert.Equal(lk_Sample.UtcTimeStamp, lk_Copy.UtcTimeStamp);
        }

        /// <summary>
        /// A minimal implementation unrelated to k_StatisticsSample, which makes the copy path run.
        /// </summary>
        private class OtherSample : IStatisticsSample<int>
        {
            public DateTime UtcTimeStamp { get; set; }
            public int Value { get; set; }
        }
    }
}

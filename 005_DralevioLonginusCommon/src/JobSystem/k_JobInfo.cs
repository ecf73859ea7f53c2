/*
 * Pairs a k_Job with an absolute UTC deadline, serializable both as a data contract and through
 * [Serializable].
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using Dralevio.Longinus.Common.Blackboard;


namespace Dralevio.Longinus.Common.JobSystem
{
    [Serializable]
    [DataContract(Name = "JobInfo")]
    public class k_JobInfo
    {
        #region Constructor
        public k_JobInfo()
            : base()
        {
        }

        public k_JobInfo(k_JobPacket ak_JobPacket)
            : this()
        {
            this.Job = ak_JobPacket.Job;
            // Turns the packet's relative Timeout into an absolute deadline at construction, e.g.
            // a five-minute Timeout built at time t gives t plus five minutes.
            this.TimeoutDateUtc = DateTime.UtcNow.Add(ak_JobPacket.Timeout);
        }
        #endregion


        #region DataMemebrs
        [DataMember]
        [TypeConverter(typeof(DateTimeConverter))]
        public DateTime TimeoutDateUtc { get; set; }

        [DataMember]
        public k_Job Job { get; set; }
        #endregion
    }
}

/*
 * Carries a k_Job with a relative Timeout instead of k_JobInfo's absolute deadline; the two
 * classes convert into each other through their constructors.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;


namespace Dralevio.Longinus.Common.JobSystem
{
    [Serializable]
    [DataContract(Name = "JobPacket")]
    public class k_JobPacket
    {
        #region Constructor
        public k_JobPacket()
            : base()
        {
        }

        public k_JobPacket(k_JobInfo ak_JobInfo)
            : this()
        {
            if (ak_JobInfo == null)
            {
                throw new ArgumentNullException("ak_JobInfo");
            }

            Job = ak_JobInfo.Job;
            // The remaining time is measured now, so a deadline already passed gives a negative
            // TimeSpan, and converting back to k_JobInfo later moves the deadline on by the time
            // elapsed between the two clock reads.
            Timeout = ak_JobInfo.TimeoutDateUtc.Subtract(DateTime.UtcNow);
        }
        #endregion


        #region DataMembers
        [DataMember]
        [TypeConverter(typeof(TimeSpanConverter))]
        public TimeSpan Timeout { get; set; }

        [DataMember]
        public k_Job Job { get; set; }
        #endregion
    }
}

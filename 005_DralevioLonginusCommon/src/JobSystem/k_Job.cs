/*
 * Serializable job request holding an Id, the name of the Method to run and its string parameters;
 * k_JobInfo and k_JobPacket wrap it with timing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Dralevio.Longinus.Common.JobSystem
{
    [Serializable]
    [DataContract(Name = "Job")]
    public class k_Job
    {
	    #region DataMembers
	    [DataMember]
	    public string Id { get; set; }

        [DataMember]
        public string Method { get; set; }

        [DataMember]
        public Dictionary<string, string> Params { get; set; }
	    #endregion
    }
}

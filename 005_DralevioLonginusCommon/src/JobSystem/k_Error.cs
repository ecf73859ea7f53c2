/*
 * Serializable error record with a numeric code, a message and optional string key/value details;
 * k_Response carries one in its Error property.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Dralevio.Longinus.Common.JobSystem
{
    [Serializable]
    [DataContract(Name = "Error")]
    public class k_Error
    {
        #region DataMembers
        [DataMember]
        public int Code { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public Dictionary<string, string> Data { get; set; }
        #endregion
    }
}

/*
 * Serializable reply identified by Id that holds a Result dictionary or a k_Error; each setter
 * refuses a non-null value while the other property is non-null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Dralevio.Longinus.Common.JobSystem
{
    [Serializable]
    [DataContract(Name = "Response")]
    public class k_Response
    {
        #region Datamembers
        [DataMember]
        public string Id { get; set; }

        Dictionary<string, string> mk_Result;
        [DataMember]
        public Dictionary<string, string> Result
        {
            get { return this.mk_Result; }
            set
            {
                // Assigning null always passes, so a result can be cleared before an error is set:
                // Result = r followed by Error = e throws, while Result = r, Result = null, Error
                // = e succeeds.
                if (value != null && this.Error != null)
                {
                    throw new InvalidOperationException("The response does already contain error information. You cannot set a result.");
                }

                this.mk_Result = value;
            }
        }

        k_Error mk_Error;
        [DataMember]
        public k_Error Error
        {
            get { return this.mk_Error; }
            set
            {
                if (value != null && this.Result != null)
                {
                    throw new InvalidOperationException("The response does already contain a result. You cannot set an error.");
                }

                this.mk_Error = value;
            }
        }
        #endregion
    }
}

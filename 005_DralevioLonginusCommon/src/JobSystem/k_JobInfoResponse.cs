namespace Dralevio.Longinus.Common.JobSystem
{
    /// <summary>
    /// This is an extended response class which e.g. allows the sender of a k_Job and the corresponding
    /// job handler also to talk about the actual assigned job id in this MDC environment.
    /// </summary>
    public class k_JobInfoResponse
    {
        /// <summary>
        /// Pairs the job info with its response.
        /// </summary>
        public k_JobInfo JobInfo { get; set; }
        public k_Response Response { get; set; }
    }
}

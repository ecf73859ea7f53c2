/*
 * Stores job infos and responses by id and lets callers query them by id, or by method-name prefix
 * and state selection. It marks jobs as sent and removes them. Received jobs and responses go to
 * handlers registered per method prefix, and the pool is disposable.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Longinus.Common.JobSystem
{
  public interface IJobPool : IDisposable
  {
    k_JobInfo GetJobInfo(string as_Id);
    List<k_JobInfo> GetJobInfos(string as_MethodPrefix, e_JobStateSelection ae_StateSelection);

    k_JobInfoResponse GetJobInfoResponse(string as_Id);
    List<k_JobInfoResponse> GetJobInfoResponses(string as_MethodPrefix, e_JobStateSelection ae_StateSelection);

    k_Response GetResponse(string as_Id);
    List<k_Response> GetResponses(string as_MethodPrefix);

    void AddJobInfo(k_JobInfo ak_JobInfo, TimeSpan ar_InfoTimeout);
    void AddResponse(k_Response ak_Response);

    bool MarkAsSent(string as_Id);
    bool RemoveJob(string as_Id);

    /// <summary>
    /// Handlers are registered under a method prefix, but the Unregister methods take only the
    /// delegate, with no prefix.
    /// </summary>
    void RegisterJobHandler(string as_MethodPrefix, JobReceivedHandler ak_JobHandler);
    void RegisterResponseHandler(string as_MethodPrefix, ResponseReceivedHandler ak_ResponseHandler);

    bool UnregisterJobHandler(JobReceivedHandler ak_JobHandler);
    bool UnregisterResponseHandler(ResponseReceivedHandler ak_ResponseHandler);
  }
}

/*
 * Callback signatures for a received job and for a response delivered with its job.
 */
namespace Dralevio.Longinus.Common.JobSystem
{
  public delegate void JobReceivedHandler(k_Job ak_Job);
  public delegate void ResponseReceivedHandler(k_Job ak_Job, k_Response ak_Response);
}

/*
 * Filter for job queries: not yet sent, sent, response available, or all.
 */
namespace Dralevio.Longinus.Common.JobSystem
{
  public enum e_JobStateSelection
  {
    NotSent = 0,
    Sent,
    ResponseAvailable,
    All
  }
}

/*
 * Job execution state stored in one byte; the default zero is NotRunning.
 */
namespace Dralevio.Longinus.Common
{
  public enum e_JobExecutionState : byte
  {
    NotRunning = 0,
    Running = 1,
    Paused = 2,
    Aborted = 3,
    Completed = 4
  }
}

/*
 * One schedulable job with an interval, a settable next run time and execution calls.
 */
using System;



namespace Dralevio.Common
{
public interface ISchedulerEvent
{
TimeSpan Interval { get; }
DateTime NextRun { get; set; }
void Execute();
bool IsRunning { get; }
void PrepareToExecution ();
} // interface ISchedulerEvent



} // namespace Dralevio.Common

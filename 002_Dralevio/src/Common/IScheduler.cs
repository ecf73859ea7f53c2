/*
 * Holds scheduler events and is started and stopped through Start and Stop. The Create methods
 * build callback events that fire daily at a UTC time of day, once at a UTC moment, or
 * periodically from a UTC start time.
 */
using System;
using System.Threading;



namespace Dralevio.Common
{
public interface IScheduler
{
bool IsRunning { get; }
void AddEvent(ISchedulerEvent ak_Event);
ICallbackSchedulerEvent CreateDailyEvent(TimerCallback ak_Handler, object ak_State, TimeSpan ar_TimeOfDayUtc);
/// <summary>
/// The longer overloads add whether the callback runs asynchronously and a cap on parallel calls to
/// it.
/// </summary>
ICallbackSchedulerEvent CreateDailyEvent(TimerCallback ak_Handler, object ak_State, TimeSpan ar_TimeOfDayUtc, bool ab_Asynchronous, int ai_MaxParallelCalls);
ICallbackSchedulerEvent CreateOneTimeEvent(TimerCallback ak_Handler, object ak_State, DateTime ar_TimeUtc);
ICallbackSchedulerEvent CreateOneTimeEvent(TimerCallback ak_Handler, object ak_State, DateTime ar_TimeUtc, bool ab_Asynchronous, int ai_MaxParallelCalls);
ICallbackSchedulerEvent CreatePeriodicEvent(TimerCallback ak_Handler, object ak_State, DateTime ar_StartTimeUtc, TimeSpan ar_Period);
ICallbackSchedulerEvent CreatePeriodicEvent(TimerCallback ak_Handler, object ak_State, DateTime ar_StartTimeUtc, TimeSpan ar_Period, bool ab_Asynchronous, int ai_MaxParallelCalls);
bool ContainsEvent(ISchedulerEvent ak_Event);
bool RemoveEvent(ISchedulerEvent ak_Event);
void Start ();
void Stop ();
} // interface IScheduler



} // namespace Dralevio.Common

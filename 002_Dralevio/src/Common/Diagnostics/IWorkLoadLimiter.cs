/*
 * Tracks load of type T against MaxLoad over a TimeSpan, and every query and load call takes the
 * time as an argument. TryLoad reports through a bool, while Load has no result.
 */
using System;



namespace Dralevio.Common.Diagnostics
{



public interface IWorkLoadLimiter<T>
{

TimeSpan Span { get; }

T MaxLoad { get; }

DateTime LastLoadTime { get; }

void Reset ();

T GetLoadBalance (DateTime time);

float GetLoadRatio (DateTime time);

bool GetOverloaded (DateTime time);

void Load (T loadEvent, DateTime time);

bool TryLoad (T loadEvent, DateTime time);

} // interface IWorkLoadLimiter<T>



} // namespace Dralevio.Common.Diagnostics

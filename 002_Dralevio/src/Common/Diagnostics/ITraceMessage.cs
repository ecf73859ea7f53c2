/*
 * Read-only view of one trace entry, carrying the type, level and facility given to ITrace.Trace
 * plus a date, thread and source.
 */
using System;



namespace Dralevio.Common.Diagnostics
{



public interface ITraceMessage
{
DateTime Date { get; }
int Type { get; }
int Level { get; }
int ThreadID { get; }
object Source { get; }
string Facility { get; }
string Message { get; }
} // interface ITraceMessage



} // namespace Dralevio.Common.Diagnostics

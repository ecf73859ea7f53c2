/*
 * Internal, since it has no access modifier; it receives full trace messages, exceptions and plain
 * status text.
 */
using System;



namespace Dralevio.Common.Diagnostics
{



interface ITraceListener
{
void OnMessage(ITraceMessage traceEntry);
void OnException (Exception exception);
void OnStatusMessage (string message);
} // interface ITraceListener



} // namespace Dralevio.Common.Diagnostics

/*
 * Routes trace output to registered ILogListener instances. It has entry points for typed, leveled
 * entries with a facility name, and for plain information, warning, error and exception messages.
 */
using System;



namespace Dralevio.Common.Diagnostics
{



public interface ITrace
{

void AddListener (ILogListener listener);

/// <summary>
/// This overload attaches a listener together with a log level, a thread id and a source, which the
/// one-argument overload leaves out.
/// </summary>
void AddListener (ILogListener listener, int logLevel, object threadId, object source);

void RemoveListener (ILogListener listener);

bool IsListenerRegistered (ILogListener listener);

/// <summary>
/// The value is rendered by the supplied ITraceFormatter, whereas the next overload builds the text
/// from a format string and params arguments.
/// </summary>
void Trace (int type, int level, string facility, object value, ITraceFormatter formatter);

void Trace (int type, int level, string facility, string format, params object[] args);

void TraceInformation (int type, string facility, object value, ITraceFormatter formatter);

void TraceInformation (string message);

void TraceWarning (int type, string facility, object value, ITraceFormatter formatter);

void TraceWarning (string message);

void TraceError (int type, string facility, object value, ITraceFormatter formatter);

void TraceError (string message);

void TraceException (Exception exception, string facility);

void TraceCriticalException (Exception exception, string facility);

} // interface ITrace



} // namespace Dralevio.Common.Diagnostics

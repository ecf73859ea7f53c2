/*
 * Logging contract with five levels. Each level has an IsEnabled check and two overloads taking a
 * format string with params arguments, one of them also taking an exception. Callers can test the
 * flag first to avoid building arguments for a disabled level.
 */
using System;

namespace Dralevio.Longinus.Common.Loggers
{
  public interface ILogger
  {
    bool IsDebugEnabled { get; }
    bool IsErrorEnabled { get; }
    bool IsInfoEnabled { get; }
    bool IsTraceEnabled { get; }
    bool IsWarnEnabled { get; }

    void Debug(string format, params object[] args);
    void Debug(Exception ex, string format, params object[] args);

    void Error(string format, params object[] args);
    void Error(Exception ex, string format, params object[] args);

    void Info(string format, params object[] args);
    void Info(Exception ex, string format, params object[] args);

    void Trace(string format, params object[] args);
    void Trace(Exception ex, string format, params object[] args);

    void Warn(string format, params object[] args);
    void Warn(Exception ex, string format, params object[] args);
  }
}

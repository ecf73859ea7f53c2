/*
 * A disposable session over a service contract that can be closed within a given timeout.
 */
using System;

namespace Dralevio.Longinus.Common
{
  public interface IServiceSession<InterfaceT> : IDisposable
  {
    InterfaceT S { get; }
    void Close(TimeSpan ar_Timeout);
  }
}

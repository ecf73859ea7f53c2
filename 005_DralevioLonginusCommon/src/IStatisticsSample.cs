/*
 * One statistics value of type T paired with a UTC timestamp, both settable.
 */
using System;

namespace Dralevio.Longinus.Common
{
  public interface IStatisticsSample<T>
  {
    DateTime UtcTimeStamp { get; set; }
    T Value { get; set; }
  }
}

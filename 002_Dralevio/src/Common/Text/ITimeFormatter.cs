using System;

namespace Dralevio.Common.Text
{
  /// <summary>
  /// Formats a TimeSpan as text in fixed styles; see k_TimeFormatter for examples.
  /// </summary>
  public interface ITimeFormatter
  {
    string Format1DayHourMinuteSecond(TimeSpan ak_Interval);

    string Format1DayHourMinSec(TimeSpan ak_Interval);

    string Format2DHMS(TimeSpan ak_Interval);

    string Format2DaysHrsMinSec(TimeSpan ak_Interval);

    string Format2DayHourMinuteSecond(TimeSpan ak_Interval);

    string FormatDHM(TimeSpan ak_Interval);

    string FormatDHMS(TimeSpan ak_Interval);

    string FormatDayHourMinSec(TimeSpan ak_Interval);
  }
}

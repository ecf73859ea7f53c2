/*
 * Turns a TimeSpan into short readable text in one of eight layouts, such as "4d 11h" or "22 min 5
 * sec". Each layout picks the largest unit that reaches one and prints whole components from there
 * down. Each public method hands its layout routine to FormatGeneric, which formats the absolute
 * value and wraps negative intervals in the negative pattern. Every pattern is read through a
 * property that asks GetString for a string table entry by id and otherwise uses the built-in or
 * constructor-supplied text. The constructor decides the source: built-in defaults only,
 * replacement texts, or a string table plus ids.
 */
using System;



namespace Dralevio.Common.Text
{
  public class k_TimeFormatter : ITimeFormatter
  {
    #region members

    /// <summary>
    /// Built-in patterns in string.Format placeholder form, used as the fallback whenever no table
    /// entry is found; the replacement-text constructor may overwrite them. A pattern must not use
    /// a placeholder index above what its formatter passes: ms_F2M gets only the minutes, so "{0}m
    /// {1}s" there would make string.Format throw FormatException.
    /// </summary>
    private readonly string ms_NegativeFormat = "-{0}";
    private readonly string ms_F1Days = "{0} days";
    private readonly string ms_F1Hours = "{0} hours";
    private readonly string ms_F1Minutes = "{0} minutes";
    private readonly string ms_F1Seconds = "{0} seconds";
    private readonly string ms_F1DaysShort = "{0} days";
    private readonly string ms_F1HrsShort = "{0} hrs";
    private readonly string ms_F1MinShort = "{0} min";
    private readonly string ms_F1SecShort = "{0} sec";
    private readonly string ms_F2DH = "{0}d {1}h";
    private readonly string ms_F2HM = "{0}h {1}m";
    private readonly string ms_F2M = "{0}m";
    private readonly string ms_F2S = "{0}s";
    private readonly string ms_F2DaysHrsShort = "{0} days {1} hrs";
    private readonly string ms_F2HrsMinShort = "{0} hrs {1} min";
    private readonly string ms_F2MinShort = "{0} min";
    private readonly string ms_F2SecShort = "{0} sec";
    private readonly string ms_F2DaysHours = "{0} days {1} hours";
    private readonly string ms_F2HoursMinutes = "{0} hours {1} minutes";
    private readonly string ms_F2Minutes = "{0} minutes";
    private readonly string ms_F2Seconds = "{0} seconds";
    private readonly string ms_DhmDHM = "{0}d {1}h {2}m";
    private readonly string ms_DhmHM = "{0}h {1}m";
    private readonly string ms_DhmM = "{0}m";
    private readonly string ms_DhmsDHMS = "{0}d {1}h {2}m {3}s";
    private readonly string ms_DhmsHMS = "{0}h {1}m {2}s";
    private readonly string ms_DhmsMS = "{0}m {1}s";
    private readonly string ms_DhmsS = "{0}s";
    private readonly string ms_DaysHoursMin = "{0} days {1} hours {2} min";
    private readonly string ms_HoursMin = "{0} hours {1} min";
    private readonly string ms_MinSec = "{0} min {1} sec";
    private readonly string ms_Sec = "{0} sec";

    /// <summary>
    /// String table ids for the patterns above, one per pattern; null means that pattern never
    /// consults the table. Only the string-table constructor sets them, so with the other
    /// constructors all of them stay null.
    /// </summary>
    private readonly int? mi_NegativeFormat;

    private readonly int? mi_F1Days;
    private readonly int? mi_F1Hours;
    private readonly int? mi_F1Minutes;
    private readonly int? mi_F1Seconds;

    private readonly int? mi_F1DaysShort;
    private readonly int? mi_F1HrsShort;
    private readonly int? mi_F1MinShort;
    private readonly int? mi_F1SecShort;

    private readonly int? mi_F2DH;
    private readonly int? mi_F2HM;
    private readonly int? mi_F2M;
    private readonly int? mi_F2S;

    private readonly int? mi_F2DaysHrsShort;
    private readonly int? mi_F2HrsMinShort;
    private readonly int? mi_F2MinShort;
    private readonly int? mi_F2SecShort;

    private readonly int? mi_F2DaysHours;
    private readonly int? mi_F2HoursMinutes;
    private readonly int? mi_F2Minutes;
    private readonly int? mi_F2Seconds;

    private readonly int? mi_DhmDHM;
    private readonly int? mi_DhmHM;
    private readonly int? mi_DhmM;

    private readonly int? mi_DhmsDHMS;
    private readonly int? mi_DhmsHMS;
    private readonly int? mi_DhmsMS;
    private readonly int? mi_DhmsS;

    private readonly int? mi_DaysHoursMin;
    private readonly int? mi_HoursMin;
    private readonly int? mi_MinSec;
    private readonly int? mi_Sec;

    /// <summary>
    /// Set only by the string-table constructor; while it is null, GetString ignores the ids and
    /// every property returns its fallback text.
    /// </summary>
    private readonly IStringTable mk_StringTable;
    #endregion

    /// <summary>
    /// Copies the id as given, null included, so a null id turns off the table lookup for that one
    /// pattern.
    /// </summary>
    private void Load(ref int? ai_DstId, int? ai_SrcId)
    {
      ai_DstId = ai_SrcId;
    }

    /// <summary>
    /// Keeps the default pattern when the replacement is null or empty, so callers can pass null
    /// for any pattern they leave alone; passing null for as_F2M keeps "{0}m".
    /// </summary>
    private void Load(ref string as_Text, string as_SrcText)
    {
      if (!string.IsNullOrEmpty(as_SrcText))
        as_Text = as_SrcText;
    }

    /// <summary>
    /// Returns the table entry only when all three checks pass: an id is set, a table exists and
    /// TryLoad finds the id; any failed check returns the fallback. The table is asked again on
    /// every call and nothing is cached, so a change in the table shows on the next format call.
    /// </summary>
    private string GetString(int? ai_StringIdx, string as_DefaultString)
    {
      string ls_Text;
      if ((!ai_StringIdx.HasValue) || (mk_StringTable == null) || (!mk_StringTable.TryLoad(ai_StringIdx.Value, out ls_Text)))
        return as_DefaultString;

      return ls_Text;
    }

    #region string properties
    /// <summary>
    /// Wraps the formatted absolute value of a negative interval; with the default, -90 minutes
    /// under Format2DHMS becomes "-1h 30m".
    /// </summary>
    private string NegativeFormat
    {
      get { return GetString(mi_NegativeFormat, ms_NegativeFormat); }
    }

    /// <summary>
    /// Each property resolves its pattern on every access through GetString, pairing the table id
    /// with the fallback text of the same name.
    /// </summary>
    private string F1Days { get { return GetString(mi_F1Days, ms_F1Days); } }
    private string F1Hours { get { return GetString(mi_F1Hours, ms_F1Hours); } }
    private string F1Minutes { get { return GetString(mi_F1Minutes, ms_F1Minutes); } }
    private string F1Seconds { get { return GetString(mi_F1Seconds, ms_F1Seconds); } }

    private string F1DaysShort { get { return GetString(mi_F1DaysShort, ms_F1DaysShort); } }
    private string F1HrsShort { get { return GetString(mi_F1HrsShort, ms_F1HrsShort); } }
    private string F1MinShort { get { return GetString(mi_F1MinShort, ms_F1MinShort); } }
    private string F1SecShort { get { return GetString(mi_F1SecShort, ms_F1SecShort); } }

    private string F2DH { get { return GetString(mi_F2DH, ms_F2DH); } }
    private string F2HM { get { return GetString(mi_F2HM, ms_F2HM); } }
    private string F2M { get { return GetString(mi_F2M, ms_F2M); } }
    private string F2S { get { return GetString(mi_F2S, ms_F2S); } }

    private string F2DaysHrsShort { get { return GetString(mi_F2DaysHrsShort, ms_F2DaysHrsShort); } }
    private string F2HrsMinShort { get { return GetString(mi_F2HrsMinShort, ms_F2HrsMinShort); } }
    private string F2MinShort { get { return GetString(mi_F2MinShort, ms_F2MinShort); } }
    private string F2SecShort { get { return GetString(mi_F2SecShort, ms_F2SecShort); } }

    private string F2DaysHours { get { return GetString(mi_F2DaysHours, ms_F2DaysHours); } }
    private string F2HoursMinutes { get { return GetString(mi_F2HoursMinutes, ms_F2HoursMinutes); } }
    private string F2Minutes { get { return GetString(mi_F2Minutes, ms_F2Minutes); } }
    private string F2Seconds { get { return GetString(mi_F2Seconds, ms_F2Seconds); } }

    private string DhmDHM { get { return GetString(mi_DhmDHM, ms_DhmDHM); } }
    private string DhmHM { get { return GetString(mi_DhmHM, ms_DhmHM); } }
    private string DhmM { get { return GetString(mi_DhmM, ms_DhmM); } }

    private string DhmsDHMS { get { return GetString(mi_DhmsDHMS, ms_DhmsDHMS); } }
    private string DhmsHMS { get { return GetString(mi_DhmsHMS, ms_DhmsHMS); } }
    private string DhmsMS { get { return GetString(mi_DhmsMS, ms_DhmsMS); } }
    private string DhmsS { get { return GetString(mi_DhmsS, ms_DhmsS); } }

    private string DaysHoursMin { get { return GetString(mi_DaysHoursMin, ms_DaysHoursMin); } }
    private string HoursMin { get { return GetString(mi_HoursMin, ms_HoursMin); } }
    private string MinSec { get { return GetString(mi_MinSec, ms_MinSec); } }
    private string Sec { get { return GetString(mi_Sec, ms_Sec); } }
    #endregion

    #region constructors
    /// <summary>
    /// Uses only the built-in English patterns; no string table is involved.
    /// </summary>
    public k_TimeFormatter()
    {
    }

    /// <summary>
    /// Replaces built-in patterns with the given texts in parameter order; a null or empty argument
    /// keeps that pattern's default. No string table is set, so these texts are final.
    /// </summary>
    public k_TimeFormatter(
      string as_NegativeFormat,
      string as_F1Days, string as_F1Hours, string as_F1Minutes, string as_F1Seconds,
      string as_F1DaysShort, string as_F1HrsShort, string as_F1MinShort, string as_F1SecShort,
      string as_F2DH, string as_F2HM, string as_F2M, string as_F2S,
      string as_F2DaysHrsShort, string as_F2HrsMinShort, string as_F2MinShort, string as_F2SecShort,
      string as_F2DaysHours, string as_F2HoursMinutes, string as_F2Minutes, string as_F2Seconds, 
      string as_DhmDHM, string as_DhmHM, string as_DhmM,
      string as_DhmsDHMS, string as_DhmsHMS, string as_DhmsMS, string as_DhmsS,
      string as_DaysHoursMin, string as_HoursMin, string as_MinSec, string as_Sec
    )
    {
      // Passing readonly fields by ref to Load compiles only because this runs inside a
      // constructor.
      Load(ref ms_NegativeFormat, as_NegativeFormat);
      Load(ref ms_F1Days, as_F1Days); Load(ref ms_F1Hours, as_F1Hours); Load(ref ms_F1Minutes, as_F1Minutes); Load(ref ms_F1Seconds, as_F1Seconds);
      Load(ref ms_F1DaysShort, as_F1DaysShort); Load(ref ms_F1HrsShort, as_F1HrsShort); Load(ref ms_F1MinShort, as_F1MinShort); Load(ref ms_F1SecShort, as_F1SecShort);
      Load(ref ms_F2DH, as_F2DH); Load(ref ms_F2HM, as_F2HM); Load(ref ms_F2M, as_F2M); Load(ref ms_F2S, as_F2S);
      Load(ref ms_F2DaysHrsShort, as_F2DaysHrsShort); Load(ref ms_F2HrsMinShort, as_F2HrsMinShort); Load(ref ms_F2MinShort, as_F2MinShort); Load(ref ms_F2SecShort, as_F2SecShort);
      Load(ref ms_F2DaysHours, as_F2DaysHours); Load(ref ms_F2HoursMinutes, as_F2HoursMinutes); Load(ref ms_F2Minutes, as_F2Minutes); Load(ref ms_F2Seconds, as_F2Seconds);
      Load(ref ms_DhmDHM, as_DhmDHM); Load(ref ms_DhmHM, as_DhmHM); Load(ref ms_DhmM, as_DhmM);
      Load(ref ms_DhmsDHMS, as_DhmsDHMS); Load(ref ms_DhmsHMS, as_DhmsHMS); Load(ref ms_DhmsMS, as_DhmsMS); Load(ref ms_DhmsS, as_DhmsS);
      Load(ref ms_DaysHoursMin, as_DaysHoursMin); Load(ref ms_HoursMin, as_HoursMin); Load(ref ms_MinSec, as_MinSec); Load(ref ms_Sec, as_Sec);
    }

    /// <summary>
    /// Patterns are looked up in ak_StringTable by these ids at format time; a null id, a null
    /// table or a failed lookup falls back to the built-in default, since the replacement-text
    /// fields keep their defaults with this constructor.
    /// </summary>
    public k_TimeFormatter(IStringTable ak_StringTable,
      int? ai_NegativeFormatId,
      int? ai_F1DaysId, int? ai_F1HoursId, int? ai_F1MinutesId, int? ai_F1SecondsId,
      int? ai_F1DaysShortId, int? ai_F1HrsShortId, int? ai_F1MinShortId, int? ai_F1SecShortId,
      int? ai_F2DHId, int? ai_F2HMId, int? ai_F2MId, int? ai_F2SId,
      int? ai_F2DaysHrsShortId, int? ai_F2HrsMinShortId, int? ai_F2MinShortId, int? ai_F2SecShortId,
      int? ai_F2DaysHoursId, int? ai_F2HoursMinutesId, int? ai_F2MinutesId, int? ai_F2SecondsId,
      int? ai_DhmDHMId, int? ai_DhmHMId, int? ai_DhmMId,
      int? ai_DhmsDHMSId, int? ai_DhmsHMSId, int? ai_DhmsMSId, int? ai_DhmsSId,
      int? ai_DaysHoursMinId, int? ai_HoursMinId, int? ai_MinSecId, int? ai_SecId
      )
    {
      mk_StringTable = ak_StringTable;

      // Ids are stored unchecked; an id the table does not know only shows up later as the
      // fallback text.
      Load(ref mi_NegativeFormat, ai_NegativeFormatId);
      Load(ref mi_F1Days, ai_F1DaysId); Load(ref mi_F1Hours, ai_F1HoursId); Load(ref mi_F1Minutes, ai_F1MinutesId); Load(ref mi_F1Seconds, ai_F1SecondsId);
      Load(ref mi_F1DaysShort, ai_F1DaysShortId); Load(ref mi_F1HrsShort, ai_F1HrsShortId); Load(ref mi_F1MinShort, ai_F1MinShortId); Load(ref mi_F1SecShort, ai_F1SecShortId);
      Load(ref mi_F2DH, ai_F2DHId); Load(ref mi_F2HM, ai_F2HMId); Load(ref mi_F2M, ai_F2MId); Load(ref mi_F2S, ai_F2SId);
      Load(ref mi_F2DaysHrsShort, ai_F2DaysHrsShortId); Load(ref mi_F2HrsMinShort, ai_F2HrsMinShortId); Load(ref mi_F2MinShort, ai_F2MinShortId); Load(ref mi_F2SecShort, ai_F2SecShortId);
      Load(ref mi_F2DaysHours, ai_F2DaysHoursId); Load(ref mi_F2HoursMinutes, ai_F2HoursMinutesId); Load(ref mi_F2Minutes, ai_F2MinutesId); Load(ref mi_F2Seconds, ai_F2SecondsId);
      Load(ref mi_DhmDHM, ai_DhmDHMId); Load(ref mi_DhmHM, ai_DhmHMId); Load(ref mi_DhmM, ai_DhmMId);
      Load(ref mi_DhmsDHMS, ai_DhmsDHMSId); Load(ref mi_DhmsHMS, ai_DhmsHMSId); Load(ref mi_DhmsMS, ai_DhmsMSId); Load(ref mi_DhmsS, ai_DhmsSId);
      Load(ref mi_DaysHoursMin, ai_DaysHoursMinId); Load(ref mi_HoursMin, ai_HoursMinId); Load(ref mi_MinSec, ai_MinSecId); Load(ref mi_Sec, ai_SecId);
    }
    #endregion

    #region public methods
    /// <summary>
    /// Format an interval with one segment of time comprised of either the days or hours or minutes or seconds.<br/> 
    /// Example intervals with one segment of time are: '4 days' or '16 hours' or '28 minutes' or '43 seconds'
    /// </summary>
    /// <param name="ak_Interval">the interval to be formatted</param>
    /// <returns>a string containing a formatted interval</returns>
    public string Format1DayHourMinuteSecond(TimeSpan ak_Interval)
    {
      return FormatGeneric(ak_Interval, _Format1DayHourMinuteSecond);
    }


    /// <summary>
    /// Format an interval with one segment of time comprised of either the days or hours or minutes or seconds.<br/> 
    /// Example intervals with one segment of time are: '4 days' or '16 hrs' or '28 min' or '43 sec'
    /// </summary>
    /// <param name="ak_Interval">the interval to be formatted</param>
    /// <returns>a string containing a formatted interval</returns>
    public string Format1DayHourMinSec(TimeSpan ak_Interval)
    {
      return FormatGeneric(ak_Interval, _Format1DayHourMinSec);
    }

    /// <summary>
    /// Formats an interval as a string containing up to 2 segments of time using abbreviations, for example '4d 11h' or '3h 22m', 
    /// intervals below one hour are displayed as minutes or seconds only, for example '22m' or '43s'
    /// </summary>
    /// <param name="ak_Interval">the interval to be formatted</param>
    /// <returns>a string containing a formatted interval</returns>
    public string Format2DHMS(TimeSpan ak_Interval)
    {
      return FormatGeneric(ak_Interval, _Format2DHMS);
    }

    /// <summary>
    /// Formats an interval as a string containing up to 2 segments of time, this format is identical to 'Format2DHMS' except the 
    /// time segments are represented by 'days' 'hrs' 'min' and 'sec', for example instead of '4d 11h', 
    /// the output would be '4 days 11 hrs'
    /// </summary>
    /// <param name="ak_Interval">the interval to be formatted</param>
    /// <returns>a string containing a formatted interval</returns>
    public string Format2DaysHrsMinSec(TimeSpan ak_Interval)
    {
      return FormatGeneric(ak_Interval, _Format2DaysHrsMinSec);
    }

    /// <summary>
    /// Formats up to two segments with full unit names, for example '4 days 11 hours' or '3 hours
    /// 22 minutes'; below one hour only minutes or only seconds are shown.
    /// </summary>
    public string Format2DayHourMinuteSecond(TimeSpan ak_Interval)
    {
      return FormatGeneric(ak_Interval, _Format2DayHourMinuteSecond);
    }


    /// <summary>
    /// Formats an interval as a string containing up to 3 segments of time comprised of days/hours/minutes 
    /// using abbreviations, for example '4d 11h 22m'
    /// </summary>
    /// <param name="ak_Interval">the interval to be formatted</param>
    /// <returns>a string containing a formatted interval</returns>
    public string FormatDHM(TimeSpan ak_Interval)
    {
      return FormatGeneric(ak_Interval, _FormatDHM);
    }

    /// <summary>
    /// Formats an interval as a string containing up to 4 segments of time comprised of days/hours/minutes/seconds 
    /// using abbreviations, for example '4d 11h 22m 0s'
    /// </summary>
    /// <param name="ak_Interval">the interval to be formatted</param>
    /// <returns>a string containing a formatted interval</returns>
    public string FormatDHMS(TimeSpan ak_Interval)
    {
      return FormatGeneric(ak_Interval, _FormatDHMS);
    }

    /// <summary>
    /// Formats an interval as a string containing days/hours/min, hours/min, min/sec or sec.<br/>
    /// eg '4 days 11 hours 22 min' or '22 min 5 sec'
    /// </summary>
    /// <param name="ak_Interval">the interval to be formatted</param>
    /// <returns>a string containing a formatted interval</returns>
    public string FormatDayHourMinSec(TimeSpan ak_Interval)
    {
      return FormatGeneric(ak_Interval, _FormatDayHourMinSec);
    }

    #endregion
    #region helpers

    /// <summary>
    /// Signature shared by the private layout routines, so FormatGeneric applies the sign handling
    /// once for all of them.
    /// </summary>
    private delegate string TimeFormatter(TimeSpan ak_Interval);

    /// <summary>
    /// Formats the absolute value and then applies NegativeFormat, so layouts only ever see zero or
    /// positive intervals. Negating TimeSpan.MinValue throws OverflowException, so that input fails
    /// here. Zero counts as non-negative: TimeSpan.Zero with Format1DayHourMinuteSecond gives "0
    /// seconds" with no sign.
    /// </summary>
    private string FormatGeneric(TimeSpan ak_Interval, TimeFormatter ak_TimeFormatter)
    {
      bool lb_IsNegative = ak_Interval < TimeSpan.Zero;
      if (lb_IsNegative)   // format the interval using the absolute value of the interval
        ak_Interval = -ak_Interval;

      string ls_Text = ak_TimeFormatter(ak_Interval);

      if (lb_IsNegative)
        return string.Format(NegativeFormat, ls_Text);
      else
        return ls_Text;
    }

    /// <summary>
    /// Prints only the largest unit whose total reaches one, truncated: 1 day 20 hours gives "1
    /// days"; 90 minutes has TotalHours 1.5 and Hours 1, so "1 hours". The checks must stay
    /// largest-first, because components such as Hours (0-23) and Minutes (0-59) leave out the
    /// larger units and are complete only once those are known to be zero.
    /// </summary>
    private string _Format1DayHourMinuteSecond(TimeSpan ak_Interval)
    {
      if (ak_Interval.TotalDays >= 1.0)
        return string.Format(F1Days, (object)ak_Interval.Days);
      if (ak_Interval.TotalHours >= 1.0)
        return string.Format(F1Hours, (object)ak_Interval.Hours);
      if (ak_Interval.TotalMinutes >= 1.0)
        return string.Format(F1Minutes, (object)ak_Interval.Minutes);
      else
        return string.Format(F1Seconds, (object)ak_Interval.Seconds);
    }

    /// <summary>
    /// Same selection as _Format1DayHourMinuteSecond with the short unit patterns; 2 hours 59
    /// minutes gives "2 hrs".
    /// </summary>
    private string _Format1DayHourMinSec(TimeSpan ak_Interval)
    {
      if (ak_Interval.TotalDays >= 1.0)
        return string.Format(F1DaysShort, (object)ak_Interval.Days);
      if (ak_Interval.TotalHours >= 1.0)
        return string.Format(F1HrsShort, (object)ak_Interval.Hours);
      if (ak_Interval.TotalMinutes >= 1.0)
        return string.Format(F1MinShort, (object)ak_Interval.Minutes);
      else
        return string.Format(F1SecShort, (object)ak_Interval.Seconds);
    }

    /// <summary>
    /// Prints the chosen unit plus the next smaller one, except below an hour, where one unit is
    /// printed: 4 days 11 hours 22 minutes gives "4d 11h", 3 hours 22 minutes 5 seconds gives "3h
    /// 22m", 22 minutes 43 seconds gives "22m" and 43 seconds gives "43s".
    /// </summary>
    private string _Format2DHMS(TimeSpan ak_Interval)
    {
      if (ak_Interval.TotalDays >= 1.0)
        return string.Format(F2DH, (object)ak_Interval.Days, (object)ak_Interval.Hours);
      if (ak_Interval.TotalHours >= 1.0)
        return string.Format(F2HM, (object)ak_Interval.Hours, (object)ak_Interval.Minutes);
      if (ak_Interval.TotalMinutes >= 1.0)
        return string.Format(F2M, (object)ak_Interval.Minutes);
      else
        return string.Format(F2S, (object)ak_Interval.Seconds);
    }

    /// <summary>
    /// Same branches as _Format2DHMS with the short word patterns; exactly 1 day gives "1 days 0
    /// hrs", because the second segment is printed even when it is zero.
    /// </summary>
    private string _Format2DaysHrsMinSec(TimeSpan ak_Interval)
    {
      if (ak_Interval.TotalDays >= 1.0)
        return string.Format(F2DaysHrsShort, (object)ak_Interval.Days, (object)ak_Interval.Hours);
      if (ak_Interval.TotalHours >= 1.0)
        return string.Format(F2HrsMinShort, (object)ak_Interval.Hours, (object)ak_Interval.Minutes);
      if (ak_Interval.TotalMinutes >= 1.0)
        return string.Format(F2MinShort, (object)ak_Interval.Minutes);
      else
        return string.Format(F2SecShort, (object)ak_Interval.Seconds);
    }

    /// <summary>
    /// Same branches again with full unit names; 3 hours 22 minutes gives "3 hours 22 minutes",
    /// while 22 minutes 43 seconds gives "22 minutes".
    /// </summary>
    private string _Format2DayHourMinuteSecond(TimeSpan ak_Interval)
    {
      if (ak_Interval.TotalDays >= 1.0)
        return string.Format(F2DaysHours, (object)ak_Interval.Days, (object)ak_Interval.Hours);
      if (ak_Interval.TotalHours >= 1.0)
        return string.Format(F2HoursMinutes, (object)ak_Interval.Hours, (object)ak_Interval.Minutes);
      if (ak_Interval.TotalMinutes >= 1.0)
        return string.Format(F2Minutes, (object)ak_Interval.Minutes);
      else
        return string.Format(F2Seconds, (object)ak_Interval.Seconds);
    }

    /// <summary>
    /// Prints every unit from the largest non-zero one down to seconds, zeros included: exactly 4
    /// days gives "4d 0h 0m 0s" and 1 hour 5 seconds gives "1h 0m 5s".
    /// </summary>
    private string _FormatDHMS(TimeSpan ak_Interval)
    {
      if (ak_Interval.TotalDays >= 1.0)
        return string.Format(DhmsDHMS, (object)ak_Interval.Days, (object)ak_Interval.Hours, (object)ak_Interval.Minutes, (object)ak_Interval.Seconds);
      if (ak_Interval.TotalHours >= 1.0)
        return string.Format(DhmsHMS, (object)ak_Interval.Hours, (object)ak_Interval.Minutes, (object)ak_Interval.Seconds);
      if (ak_Interval.TotalMinutes >= 1.0)
        return string.Format(DhmsMS, (object)ak_Interval.Minutes, (object)ak_Interval.Seconds);
      else
        return string.Format(DhmsS, (object)ak_Interval.Seconds);
    }

    /// <summary>
    /// Has no seconds branch, so anything under an hour shows minutes only and seconds are dropped
    /// at every size; 45 seconds formats as "0m".
    /// </summary>
    private string _FormatDHM(TimeSpan ak_Interval)
    {
      if (ak_Interval.TotalDays >= 1.0)
        return string.Format(DhmDHM, (object)ak_Interval.Days, (object)ak_Interval.Hours, (object)ak_Interval.Minutes);
      if (ak_Interval.TotalHours >= 1.0)
        return string.Format(DhmHM, (object)ak_Interval.Hours, (object)ak_Interval.Minutes);
      else
        return string.Format(DhmM, (object)ak_Interval.Minutes);
    }

    /// <summary>
    /// Shows three units at most, and seconds only below an hour: 1 day 2 hours 3 minutes 4 seconds
    /// gives "1 days 2 hours 3 min", 5 minutes 7 seconds gives "5 min 7 sec" and 7 seconds gives "7
    /// sec".
    /// </summary>
    private string _FormatDayHourMinSec(TimeSpan ak_Interval)
    {
      if (ak_Interval.TotalDays >= 1.0)
        return string.Format(DaysHoursMin, (object)ak_Interval.Days, (object)ak_Interval.Hours, (object)ak_Interval.Minutes);
      if (ak_Interval.TotalHours >= 1.0)
        return string.Format(HoursMin, (object)ak_Interval.Hours, (object)ak_Interval.Minutes);
      if (ak_Interval.TotalMinutes >= 1.0)
        return string.Format(MinSec, (object)ak_Interval.Minutes, (object)ak_Interval.Seconds);
      else
        return string.Format(Sec, (object)ak_Interval.Seconds);
    }

    #endregion
  }
}

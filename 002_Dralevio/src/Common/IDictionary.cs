/*
 * Extension methods that read typed values from string-keyed dictionaries, by parsing stored
 * strings or casting stored objects, and that write values back as strings. Most types come in
 * three forms that build on one another. A TryGetValue overload returns false with a zero or
 * default out value when the key is missing or the text does not parse, a GetN... method turns
 * that false into null, and a Get...Value method indexes and parses directly, so a missing key or
 * bad text throws. Overloads without styles forward a fixed NumberStyles or DateTimeStyles to the
 * overload that takes them. Numbers and dates are parsed with invariant format info, and SetValue
 * writes IFormattable values with the invariant culture, so stored text does not depend on the
 * current culture.
 */
using System;

namespace Dralevio.Common
{
	/// <summary>
	/// IStringDictionary extension class.
	/// </summary>
	public static class IStringDictionaryExt
	{
		/// <summary>
		/// Boolean.TryParse accepts only the words True and False, in any case and with surrounding
		/// white space; text such as 1 or yes makes this return false.
		/// </summary>
		public static bool TryGetValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, out bool ab_Value)
		{
			string strValue;
			// The || short-circuits, so a missing key skips parsing entirely; the assignment below
			// is what gives the out value a definite false on that path.
			if (!dict.TryGetValue(key, out strValue) || !Boolean.TryParse(strValue, out ab_Value))
			{
				ab_Value = false;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Null stands for both a missing key and unparseable text; the two cases are not told
		/// apart.
		/// </summary>
		public static bool? GetNBoolValue(this System.Collections.Generic.IDictionary<string,string> dict, string key)
		{
			bool ab_Value;
			if (!TryGetValue(dict, key, out ab_Value))
				return null;
			return ab_Value;
		}

		/// <summary>
		/// Throws instead of returning false: the indexer fails on a missing key
		/// (KeyNotFoundException for Dictionary) and Boolean.Parse throws FormatException on text
		/// that is not True or False.
		/// </summary>
		public static bool GetBoolValue(this System.Collections.Generic.IDictionary<string,string> dict, string key)
		{
			return Boolean.Parse(dict[key]);
		}


		/// <summary>
		/// The caller's styles decide which characters are allowed, and InvariantInfo fixes the
		/// sign symbols so the result is the same under any current culture; a value outside
		/// 0..255, such as 256, fails and yields 0 with false.
		/// </summary>
		public static bool TryGetValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, System.Globalization.NumberStyles styles, out byte value)
		{
			string strValue;
			if (!dict.TryGetValue(key, out strValue) ||
				!Byte.TryParse(strValue, styles, System.Globalization.NumberFormatInfo.InvariantInfo, out value))
			{
				value = 0;
				return false;
			}
			return true;
		}
		/// <summary>
		/// Unsigned defaults allow only surrounding white space and no sign: " 42 " gives 42, while
		/// "+42" and "-0" fail.
		/// </summary>
		public static bool TryGetValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, out byte value)
		{
			return TryGetValue(dict, key,
				  System.Globalization.NumberStyles.AllowLeadingWhite
				| System.Globalization.NumberStyles.AllowTrailingWhite, out value);
		}

		/// <summary>
		/// The styles pass straight through to TryGetValue; null covers both a missing key and text
		/// that fails under those styles.
		/// </summary>
		public static byte? GetNByteValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, System.Globalization.NumberStyles styles)
		{
			byte ab_Value;
			if (!TryGetValue(dict, key, styles, out ab_Value))
				return null;
			return ab_Value;
		}
		public static byte? GetNByteValue(this System.Collections.Generic.IDictionary<string,string> dict, string key)
		{
			return GetNByteValue(dict, key,
				System.Globalization.NumberStyles.AllowLeadingWhite |
				System.Globalization.NumberStyles.AllowTrailingWhite);
		}

		/// <summary>
		/// Uses the same white-space-only styles as the default TryGetValue but throws instead:
		/// FormatException for bad text, OverflowException for values above 255.
		/// </summary>
		public static byte GetByteValue(this System.Collections.Generic.IDictionary<string,string> dict, string key)
		{
			return Byte.Parse(dict[key],
				System.Globalization.NumberStyles.AllowLeadingWhite |
				System.Globalization.NumberStyles.AllowTrailingWhite, System.Globalization.NumberFormatInfo.InvariantInfo);
		}


		public static bool TryGetValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, System.Globalization.NumberStyles styles, out short value)
		{
			string strValue;
			if (!dict.TryGetValue(key, out strValue) ||
				!Int16.TryParse(strValue, styles, System.Globalization.NumberFormatInfo.InvariantInfo, out value))
			{
				value = 0;
				return false;
			}
			return true;
		}
		/// <summary>
		/// Signed types default to NumberStyles.Integer, which adds a leading sign to the allowed
		/// white space: " -12 " gives -12, while 40000 overflows Int16 and returns false with 0.
		/// </summary>
		public static bool TryGetValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, out short value)
		{
			return TryGetValue(dict, key,
				  System.Globalization.NumberStyles.Integer, out value);
		}

		public static short? GetNInt16Value(this System.Collections.Generic.IDictionary<string,string> dict, string key, System.Globalization.NumberStyles styles)
		{
			short ab_Value;
			if (!TryGetValue(dict, key, styles, out ab_Value))
				return null;
			return ab_Value;
		}
		public static short? GetNInt16Value(this System.Collections.Generic.IDictionary<string,string> dict, string key)
		{
			return GetNInt16Value(dict, key,
				System.Globalization.NumberStyles.Integer);
		}

		/// <summary>
		/// A value outside -32768..32767 throws OverflowException here rather than returning false.
		/// </summary>
		public static short GetInt16Value(this System.Collections.Generic.IDictionary<string,string> dict, string key)
		{
			return Int16.Parse(dict[key],
				System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo);
		}

		public static bool TryGetValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, System.Globalization.NumberStyles styles, out ushort value)
		{
			string strValue;
			if (!dict.TryGetValue(key, out strValue) ||
				!UInt16.TryParse(strValue, styles, System.Globalization.NumberFormatInfo.InvariantInfo, out value))
			{
				value = 0;
				return false;
			}
			return true;
		}
		/// <summary>
		/// Like the byte default, no sign is allowed, so "-1" fails rather than being read as a
		/// number.
		/// </summary>
		public static bool TryGetValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, out ushort value)
		{
			return TryGetValue(dict, key,
				  System.Globalization.NumberStyles.AllowLeadingWhite
				| System.Globalization.NumberStyles.AllowTrailingWhite, out value);
		}

		public static ushort? GetNUInt16Value(this System.Collections.Generic.IDictionary<string,string> dict, string key, System.Globalization.NumberStyles styles)
		{
			ushort ab_Value;
			if (!TryGetValue(dict, key, styles, out ab_Value))
				return null;
			return ab_Value;
		}
		public static ushort? GetNUInt16Value(this System.Collections.Generic.IDictionary<string,string> dict, string key)
		{
			return GetNUInt16Value(dict, key,
				System.Globalization.NumberStyles.AllowLeadingWhite |
				System.Globalization.NumberStyles.AllowTrailingWhite);
		}

		public static ushort GetUInt16Value(this System.Collections.Generic.IDictionary<string,string> dict, string key)
		{
			return UInt16.Parse(dict[key],
				System.Globalization.NumberStyles.AllowLeadingWhite |
				System.Globalization.NumberStyles.AllowTrailingWhite, System.Globalization.NumberFormatInfo.InvariantInfo);
		}

		public static bool TryGetValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, System.Globalization.NumberStyles styles, out int value)
		{
			string strValue;
			if (!dict.TryGetValue(key, out strValue) ||
				!Int32.TryParse(strValue, styles, System.Globalization.NumberFormatInfo.InvariantInfo, out value))
			{
				value = 0;
				return false;
			}
			return true;
		}
		/// <summary>
		/// NumberStyles.Integer has no thousands separators, so "1,000" fails here; the styles
		/// overload with AllowThousands accepts it.
		/// </summary>
		public static bool TryGetValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, out int value)
		{
			return TryGetValue(dict, key,
				  System.Globalization.NumberStyles.Integer, out value);
		}

		public static int? GetNInt32Value(this System.Collections.Generic.IDictionary<string,string> dict, string key, System.Globalization.NumberStyles styles)
		{
			int ab_Value;
			if (!TryGetValue(dict, key, styles, out ab_Value))
				return null;
			return ab_Value;
		}
		public static int? GetNInt32Value(this System.Collections.Generic.IDictionary<string,string> dict, string key)
		{
			return GetNInt32Value(dict, key,
				System.Globalization.NumberStyles.Integer);
		}

		/// <summary>
		/// Unlike GetNInt32Value, a missing key or bad text throws rather than giving null.
		/// </summary>
		public static int GetInt32Value(this System.Collections.Generic.IDictionary<string,string> dict, string key)
		{
			return Int32.Parse(dict[key],
				System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo);
		}

		public static bool TryGetValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, System.Globalization.NumberStyles styles, out uint value)
		{
			string strValue;
			if (!dict.TryGetValue(key, out strValue) ||
				!UInt32.TryParse(strValue, styles, System.Globalization.NumberFormatInfo.InvariantInfo, out value))
			{
				value = 0;
				return false;
			}
			return true;
		}
		/// <summary>
		/// Unsigned 32-bit reads default to white space only, matching the byte and UInt16
		/// defaults.
		/// </summary>
		public static bool TryGetValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, out uint value)
		{
			return TryGetValue(dict, key,
				  System.Globalization.NumberStyles.AllowLeadingWhite
				| System.Globalization.NumberStyles.AllowTrailingWhite, out value);
		}

		public static uint? GetNUInt32Value(this System.Collections.Generic.IDictionary<string,string> dict, string key, System.Globalization.NumberStyles styles)
		{
			uint ab_Value;
			if (!TryGetValue(dict, key, styles, out ab_Value))
				return null;
			return ab_Value;
		}
		public static uint? GetNUInt32Value(this System.Collections.Generic.IDictionary<string,string> dict, string key)
		{
			return GetNUInt32Value(dict, key,
				System.Globalization.NumberStyles.AllowLeadingWhite |
				System.Globalization.NumberStyles.AllowTrailingWhite);
		}

		public static uint GetUInt32Value(this System.Collections.Generic.IDictionary<string,string> dict, string key)
		{
			return UInt32.Parse(dict[key],
				System.Globalization.NumberStyles.AllowLeadingWhite |
				System.Globalization.NumberStyles.AllowTrailingWhite, System.Globalization.NumberFormatInfo.InvariantInfo);
		}

		public static bool TryGetValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, System.Globalization.NumberStyles styles, out long value)
		{
			string strValue;
			if (!dict.TryGetValue(key, out strValue) ||
				!Int64.TryParse(strValue, styles, System.Globalization.NumberFormatInfo.InvariantInfo, out value))
			{
				value = 0;
				return false;
			}
			return true;
		}
		/// <summary>
		/// Int64 follows the Int16 and Int32 pattern, with NumberStyles.Integer as the default.
		/// </summary>
		public static bool TryGetValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, out long value)
		{
			return TryGetValue(dict, key,
				  System.Globalization.NumberStyles.Integer, out value);
		}

		public static long? GetNInt64Value(this System.Collections.Generic.IDictionary<string,string> dict, string key, System.Globalization.NumberStyles styles)
		{
			long ab_Value;
			if (!TryGetValue(dict, key, styles, out ab_Value))
				return null;
			return ab_Value;
		}
		public static long? GetNInt64Value(this System.Collections.Generic.IDictionary<string,string> dict, string key)
		{
			return GetNInt64Value(dict, key,
				System.Globalization.NumberStyles.Integer);
		}

		public static long GetInt64Value(this System.Collections.Generic.IDictionary<string,string> dict, string key)
		{
			return Int64.Parse(dict[key],
				System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo);
		}

		/// <summary>
		/// Text up to 18446744073709551615 parses; anything larger, or any sign under the default
		/// styles, fails with 0.
		/// </summary>
		public static bool TryGetValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, System.Globalization.NumberStyles styles, out ulong value)
		{
			string strValue;
			if (!dict.TryGetValue(key, out strValue) ||
				!UInt64.TryParse(strValue, styles, System.Globalization.NumberFormatInfo.InvariantInfo, out value))
			{
				value = 0;
				return false;
			}
			return true;
		}
		public static bool TryGetValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, out ulong value)
		{
			return TryGetValue(dict, key,
				  System.Globalization.NumberStyles.AllowLeadingWhite
				| System.Globalization.NumberStyles.AllowTrailingWhite, out value);
		}

		public static ulong? GetNUInt64Value(this System.Collections.Generic.IDictionary<string,string> dict, string key, System.Globalization.NumberStyles styles)
		{
			ulong ab_Value;
			if (!TryGetValue(dict, key, styles, out ab_Value))
				return null;
			return ab_Value;
		}
		public static ulong? GetNUInt64Value(this System.Collections.Generic.IDictionary<string,string> dict, string key)
		{
			return GetNUInt64Value(dict, key,
				System.Globalization.NumberStyles.AllowLeadingWhite |
				System.Globalization.NumberStyles.AllowTrailingWhite);
		}

		public static ulong GetUInt64Value(this System.Collections.Generic.IDictionary<string,string> dict, string key)
		{
			return UInt64.Parse(dict[key],
				System.Globalization.NumberStyles.AllowLeadingWhite |
				System.Globalization.NumberStyles.AllowTrailingWhite, System.Globalization.NumberFormatInfo.InvariantInfo);
		}

		public static bool TryGetValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, System.Globalization.NumberStyles styles, out float value)
		{
			string strValue;
			if (!dict.TryGetValue(key, out strValue) ||
				!Single.TryParse(strValue, styles, System.Globalization.NumberFormatInfo.InvariantInfo, out value))
			{
				value = 0;
				return false;
			}
			return true;
		}
		/// <summary>
		/// NumberStyles.Float allows sign, decimal point, exponent and surrounding white space but
		/// no thousands separators: "1.5e3" gives 1500, and "1,5" fails because InvariantInfo uses
		/// the point as decimal separator.
		/// </summary>
		public static bool TryGetValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, out float value)
		{
			return TryGetValue(dict, key,
				  System.Globalization.NumberStyles.Float, out value);
		}

		public static float? GetNSingleValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, System.Globalization.NumberStyles styles)
		{
			float ab_Value;
			if (!TryGetValue(dict, key, styles, out ab_Value))
				return null;
			return ab_Value;
		}
		public static float? GetNSingleValue(this System.Collections.Generic.IDictionary<string,string> dict, string key)
		{
			return GetNSingleValue(dict, key,
				System.Globalization.NumberStyles.Float);
		}

		public static float GetSingleValue(this System.Collections.Generic.IDictionary<string,string> dict, string key)
		{
			return Single.Parse(dict[key],
				System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo);
		}

		/// <summary>
		/// Same parsing as the single-precision overloads; on failure the out value is 0, not NaN.
		/// </summary>
		public static bool TryGetValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, System.Globalization.NumberStyles styles, out double value)
		{
			string strValue;
			if (!dict.TryGetValue(key, out strValue) ||
				!Double.TryParse(strValue, styles, System.Globalization.NumberFormatInfo.InvariantInfo, out value))
			{
				value = 0;
				return false;
			}
			return true;
		}
		public static bool TryGetValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, out double value)
		{
			return TryGetValue(dict, key,
				  System.Globalization.NumberStyles.Float, out value);
		}

		public static double? GetNDoubleValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, System.Globalization.NumberStyles styles)
		{
			double ab_Value;
			if (!TryGetValue(dict, key, styles, out ab_Value))
				return null;
			return ab_Value;
		}
		public static double? GetNDoubleValue(this System.Collections.Generic.IDictionary<string,string> dict, string key)
		{
			return GetNDoubleValue(dict, key,
				System.Globalization.NumberStyles.Float);
		}

		public static double GetDoubleValue(this System.Collections.Generic.IDictionary<string,string> dict, string key)
		{
			return Double.Parse(dict[key],
				System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo);
		}


		/// <summary>
		/// The text must match format exactly, read with invariant month and day names; the styles,
		/// such as AllowWhiteSpaces, pass through. On failure the out value is default(DateTime),
		/// which is DateTime.MinValue.
		/// </summary>
		public static bool TryGetValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, string format, System.Globalization.DateTimeStyles styles, out DateTime value)
		{
			string strValue;
			if (!dict.TryGetValue(key, out strValue) ||
				!DateTime.TryParseExact(strValue, format, System.Globalization.DateTimeFormatInfo.InvariantInfo, styles, out value))
			{
				value = default(DateTime);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Without a format, DateTime.TryParse accepts the layouts the invariant culture
		/// recognises, which put the month first, so day-first text with a day above 12 in the
		/// first position fails.
		/// </summary>
		public static bool TryGetValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, System.Globalization.DateTimeStyles styles, out DateTime value)
		{
			string strValue;
			if (!dict.TryGetValue(key, out strValue) ||
				!DateTime.TryParse(strValue, System.Globalization.DateTimeFormatInfo.InvariantInfo, styles, out value))
			{
				value = default(DateTime);
				return false;
			}
			return true;
		}
		/// <summary>
		/// AllowWhiteSpaces lets leading, trailing and inner extra spaces through.
		/// </summary>
		public static bool TryGetValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, out DateTime value)
		{
			return TryGetValue(dict, key, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out value);
		}

		/// <summary>
		/// Passing a format selects exact parsing; the overloads without one use free-form
		/// invariant parsing.
		/// </summary>
		public static DateTime? GetNDateTimeValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, string format, System.Globalization.DateTimeStyles styles)
		{
			DateTime value;
			if (!TryGetValue(dict, key, format, styles, out value))
				return null;
			return value;
		}
		public static DateTime? GetNDateTimeValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, System.Globalization.DateTimeStyles styles)
		{
			DateTime value;
			if (!TryGetValue(dict, key, styles, out value))
				return null;
			return value;
		}
		public static DateTime? GetNDateTimeValue(this System.Collections.Generic.IDictionary<string,string> dict, string key)
		{
			return GetNDateTimeValue(dict, key, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
		}

		/// <summary>
		/// Same invariant, white-space-tolerant parsing as the default TryGetValue, but a missing
		/// key or unrecognised text throws.
		/// </summary>
		public static DateTime GetDateTimeValue(this System.Collections.Generic.IDictionary<string,string> dict, string key)
		{
			return DateTime.Parse(dict[key], System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
		}

		/// <summary>
		/// AllowWhiteSpaces is always added to the exact format; no throwing overload takes other
		/// styles.
		/// </summary>
		public static DateTime GetDateTimeValue(this System.Collections.Generic.IDictionary<string,string> dict, string key, string format)
		{
			return DateTime.ParseExact(dict[key], format, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.AllowWhiteSpaces);
		}


		/// <summary>
		/// Enum.Parse accepts a member name, a comma-separated list of names or a number, and
		/// numeric text succeeds even when no member has that value. Any exception, such as the
		/// ArgumentException for an undefined name or for a TEnum that is not an enum, becomes
		/// false.
		/// </summary>
		public static bool TryGetEnumValue<TEnum>(this System.Collections.Generic.IDictionary<string, string> dict, string key, bool ignoreCase, out TEnum value) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			string strValue;
			if (dict.TryGetValue(key, out strValue))
			{
				try
				{
#pragma warning disable 1305
					value = (TEnum) Enum.Parse(typeof(TEnum), strValue, ignoreCase);
					return true;
#pragma warning restore
				}
				catch (Exception ex)
				{
					// The failure is traced at information level, then falls through to the
					// default-value return below.
					System.Diagnostics.Trace.TraceInformation(ex.ToString());
				}
			}
			value = default(TEnum);
			return false;
		}
		/// <summary>
		/// The default is case-insensitive, so "red" matches a member named Red.
		/// </summary>
		public static bool TryGetEnumValue<TEnum>(this System.Collections.Generic.IDictionary<string, string> dict, string key, out TEnum value) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return TryGetEnumValue<TEnum>(dict, key, true, out value);
		}
		public static TEnum? GetNEnumValue<TEnum>(this System.Collections.Generic.IDictionary<string, string> dict, string key, bool ignoreCase) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			TEnum value;
			if (!TryGetEnumValue<TEnum>(dict, key, ignoreCase, out value))
				return null;
			return value;
		}
		public static TEnum? GetNEnumValue<TEnum>(this System.Collections.Generic.IDictionary<string, string> dict, string key) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return GetNEnumValue<TEnum>(dict, key, true);
		}
		/// <summary>
		/// Also case-insensitive, but exceptions from the indexer or Enum.Parse reach the caller.
		/// </summary>
		public static TEnum GetEnumValue<TEnum>(this System.Collections.Generic.IDictionary<string, string> dict, string key) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
#pragma warning disable 1305
			return (TEnum) Enum.Parse(typeof(TEnum), dict[key], true);
#pragma warning restore
		}


		/// <summary>
		/// Formats with the invariant culture to match the invariant parsing in the readers above;
		/// for example, 1.5 with format F2 becomes 1.50, never 1,50.
		/// </summary>
		public static void SetValue(this System.Collections.Generic.IDictionary<string, string> dict, string key, IFormattable value, string format)
		{
			dict[key] = value.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
		}
		/// <summary>
		/// A null format gives the type's general format, so 1000 is written as 1000 with no group
		/// separators.
		/// </summary>
		public static void SetValue(this System.Collections.Generic.IDictionary<string, string> dict, string key, IFormattable value)
		{
			SetValue(dict, key, value, null);
		}
		/// <summary>
		/// An IFormattable value is written with the invariant culture, like the overload above. A
		/// null value throws NullReferenceException.
		/// </summary>
		public static void SetValue(this System.Collections.Generic.IDictionary<string, string> dict, string key, object value)
		{
			// bool and string are not IFormattable, so they take the ToString branch; a bool is
			// written as True or False, which Boolean.TryParse reads back.
			var formattable = value as IFormattable;
			if (formattable != null)
				SetValue(dict, key, formattable);
			else
				dict[key] = value.ToString();
		}
	}

	/// <summary>
	/// IObjectDictionary extension class.
	/// </summary>
	public static class IObjectDictionaryExt
	{
		/// <summary>
		/// The cast unboxes, which needs the exact stored type: a boxed int read as long throws
		/// InvalidCastException, caught here so the method returns false. A stored null reads as
		/// null with true for a reference or nullable T, but fails for a non-nullable value type.
		/// </summary>
		public static bool TryGetValue<T>(this System.Collections.Generic.IDictionary<string, object> dict, string key, out T value)
		{
			object objValue;
			if (dict.TryGetValue(key, out objValue))
			{
				try
				{
#pragma warning disable 1305
					value = (T) objValue;
					return true;
#pragma warning restore
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.TraceInformation(ex.ToString());
				}
			}
			value = default(T);
			return false;
		}
		/// <summary>
		/// Null covers a missing key, a stored null and a stored value of another type, under the
		/// same cast rules as TryGetValue&lt;T&gt;.
		/// </summary>
		public static T? GetNValue<T>(this System.Collections.Generic.IDictionary<string, object> dict, string key) where T : struct
		{
			object objValue;
			if (dict.TryGetValue(key, out objValue))
			{
				try
				{
#pragma warning disable 1305
					return (T) objValue;
#pragma warning restore
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.TraceInformation(ex.ToString());
				}
			}
			return null;
		}
		/// <summary>
		/// defaultValue is returned both when the key is missing and when the stored value cannot
		/// be cast to T.
		/// </summary>
		public static T GetValue<T>(this System.Collections.Generic.IDictionary<string, object> dict, string key, T defaultValue)
		{
			object objValue;
			if (dict.TryGetValue(key, out objValue))
			{
				try
				{
#pragma warning disable 1305
					return (T) objValue;
#pragma warning restore
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.TraceInformation(ex.ToString());
				}
			}
			return defaultValue;
		}
		/// <summary>
		/// No catch: a missing key or a failed cast throws to the caller.
		/// </summary>
		public static T GetValue<T>(this System.Collections.Generic.IDictionary<string, object> dict, string key)
		{
#pragma warning disable 1305
			return (T) dict[key];
#pragma warning restore
		}

		/// <summary>
		/// Null removes the key instead of storing null, so GetNValue&lt;T&gt; gives null either
		/// way; a non-null value is boxed as T, which GetNValue&lt;T&gt; with the same T reads
		/// back.
		/// </summary>
		public static void SetNValue<T>(this System.Collections.Generic.IDictionary<string, object> dict, string key, T? value) where T : struct
		{
			if (value != null)
				dict[key] = value.Value;
			else
				dict.Remove(key);
		}
	}
}

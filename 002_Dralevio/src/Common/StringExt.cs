using System;

namespace Dralevio.Common
{
	/// <summary>
	/// String extension class.
	/// </summary>
	public static class StringExt
	{
		/// <summary>
		/// Compares two strings ordinally, ignoring case.
		/// </summary>
		public static bool EqualsCI(this string as_String, string as_Other)
		{
			return String.Equals(as_String, as_Other, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Returns the string with the given char in front, adding it when missing.
		/// </summary>
		public static string EnsureStarts(this string as_String, char ac_Start)
		{
			return (as_String.Length > 0 && as_String[0] == ac_Start) ? as_String : ac_Start + as_String;
		}

		/// <summary>
		/// Returns the string without the given trailing char; unchanged when it does not end with it.
		/// </summary>
		public static string RemoveEnd(this string as_String, char ac_End)
		{
			return (as_String.Length > 0 && as_String[as_String.Length - 1] == ac_End) ? as_String.Substring(0, as_String.Length - 1) : as_String;
		}
	}
}

using System;

using System.Text;
using System.Collections.Generic;

namespace Dralevio.Common
{
	/// <summary>
	/// IList extension classes.
	/// </summary>
	public static class IListExt
	{
		/// <summary>
		/// Element-wise equality using object.Equals, so null elements compare equal to each other
		/// and value types are boxed. Lists of different counts are never equal.
		/// </summary>
		public static bool EqualsTo<T>(this IList<T> left, IList<T> right)
		{
			if (object.ReferenceEquals(left, right))
				return true; // Same reference or both null
			if (left == null || right == null)
				return false; // Either one is null
			if (left.Count != right.Count)
				return false;

			for (int i = 0; i != left.Count; i++)
			{
				if (!object.Equals(left[i], right[i]))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Compares count elements starting at each offset. Unlike the whole-list overload, it does
		/// not check that the ranges fit, and it calls Equals on the left element, so a null
		/// element in left throws.
		/// </summary>
		public static bool EqualsTo<T>(this IList<T> left, int leftIndex, IList<T> right, int rightIndex, int count)
		{
			// Two null lists with equal indexes return true here before any element is read.
			if (object.ReferenceEquals(left, right) && leftIndex == rightIndex)
				return true; // Same range of the same reference or both null
			if (left == null || right == null)
				return false; // Either one is null

			for (int i = 0; i != count; i++)
			{
				if (!left[i + leftIndex].Equals(right[i + rightIndex]))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Typed overloads route to IListEquatableExt so IEquatable&lt;T&gt;.Equals is called
		/// directly without boxing each element.
		/// </summary>
		public static bool EqualsTo(this IList<byte> left, IList<byte> right)
		{
			return IListEquatableExt<byte>.EqualsTo(left, right);
		}

		public static bool EqualsTo(this IList<int> left, IList<int> right)
		{
			return IListEquatableExt<int>.EqualsTo(left, right);
		}

		public static bool EqualsTo(this IList<long> left, IList<long> right)
		{
			return IListEquatableExt<long>.EqualsTo(left, right);
		}

		public static bool EqualsTo(this IList<string> left, IList<string> right)
		{
			return IListEquatableExt<string>.EqualsTo(left, right);
		}


		/// <summary>
		/// Typed overloads for the length-first ordering in IListComparableExt.
		/// </summary>
		public static int CompareTo(this IList<byte> left, IList<byte> right)
		{
			return IListComparableExt<byte>.CompareTo(left, right);
		}

		public static int CompareTo(this IList<int> left, IList<int> right)
		{
			return IListComparableExt<int>.CompareTo(left, right);
		}

		public static int CompareTo(this IList<long> left, IList<long> right)
		{
			return IListComparableExt<long>.CompareTo(left, right);
		}

		public static int CompareTo(this IList<string> left, IList<string> right)
		{
			return IListComparableExt<string>.CompareTo(left, right);
		}

		/// <summary>
		/// Converts an array of bytes to its hexadecimal dump string.
		/// </summary>
		/// <returns>The hexadecimal dump string.</returns>
		/// <param name='buffer'>The byte array.</param>
		public static string HexDump(this byte[] buffer)
		{
			return HexDump(buffer, 16);
		}

		/// <summary>
		/// Each row is an 8-digit hex address, width bytes as "xx ", then the printable characters.
		/// For example, 20 bytes at width 16 give one full row and a second row at 00000010h with 4
		/// bytes padded by 12 blanks of 3 characters each.
		/// </summary>
		public static string HexDump(this byte[] buffer, int width)
		{
			// Capacity is only a hint; the actual row text is about 5 characters per byte once the
			// address and ASCII columns are counted.
			var sb = new StringBuilder(buffer.Length * 5);
			var asc = new StringBuilder(width);
			// The loop runs one step past the end so the last partial row's ASCII column is
			// flushed. It breaks before reading buffer[Length].
			for (int i = 0; i <= buffer.Length; i++)
			{
				if (((i % width) == 0) || (i == buffer.Length))
				{
					// Write the ASCII.
					if (i > 0)
					{
						// A full row has remainder equal to width, which is reset to 0 so complete
						// rows get no padding.
						int remainder = width - (i % width);
						if (remainder == width)
						{
							remainder = 0;
						}
						sb.Append(new string(' ', remainder*3));
						sb.Append(asc.ToString());
						asc.Length = 0;
						sb.Append("\r\n");
					}

					if (i == buffer.Length)
					{
						break;
					}

					// Write the address.
					sb.Append (String.Format("{0:x8}h ", i));
				}

				// Write the byte value.
				sb.Append(String.Format("{0:x2} ", buffer[i]));

				// Only 0x20..0x7E are shown as characters. Control bytes and bytes above 0x7E
				// print as '.' so the dump stays single-line per row.
				char c = (char) buffer[i];
				if ((c >= 0x20) && (c <= 0x7E))
				{
					asc.Append(c);
				}
				else
				{
					asc.Append('.');
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Each enum is converted through Convert.ToInt32, which throws OverflowException for
		/// values of an underlying type that do not fit in int.
		/// </summary>
		public static int[] ToInt32Array(this Enum[] enumArray)
		{
			var intArr = new int[enumArray.Length];

			int i = 0;
			foreach (Enum e in enumArray)
				intArr[i++] = Convert.ToInt32(e);

			return intArr;
		}
	}

	#region IList with Equatable type parameter

	/// <summary>
	/// IList with Equatable type parameter extension class.
	/// </summary>
	public static class IListEquatableExt<T> where T : IEquatable<T>
	{
		/// <summary>
		/// Null handling matches the generic overload: both null is equal, and one null is unequal.
		/// Calls left[i].Equals, so a null string element in left throws.
		/// </summary>
		public static bool EqualsTo(IList<T> left, IList<T> right)
		{
			if (object.ReferenceEquals(left, right))
				return true; // Same reference or both null
			if (left == null || right == null)
				return false; // Either one is null
			if (left.Count != right.Count)
				return false;

			for (int i = 0; i != left.Count; i++)
			{
				if (!left[i].Equals(right[i]))
					return false;
			}

			return true;
		}
	}

	#endregion

	#region IList with Comparable type parameter

	/// <summary>
	/// IList with Comparable type parameter extension class.
	/// </summary>
	public static class IListComparableExt<T> where T : IComparable<T>
	{
		/// <summary>
		/// Lexicographic comparision. Return negative/0/positive if left is pre-lexodera/same-as/beyond-lexodera the right.
		/// </summary>
		public static int CompareTo(IList<T> left, IList<T> right)
		{
			// Handle null.
			if (object.ReferenceEquals(left, right))
				return 0;
			// A null list sorts before any non-null list, including an empty one.
			if (left == null || right == null)
			{
				if (left != null)
					return 1;
				else
					return -1;
			}

			// Lexicographic compare:
			// First compare the lengths.
			int result = left.Count - right.Count;
			// Ordering is by length first, not dictionary order: {9} sorts before {1,1} because 1
			// - 2 = -1.
			if (result != 0)
				return result;

			// Then compare each observations.
			for (int i = 0; i < left.Count; i++)
			{
				// Elements are compared only when counts match. A null element in left throws.
				if ((result = left[i].CompareTo(right[i])) != 0)
					return result;
			}
			return 0;
		}
	}

	#endregion
}

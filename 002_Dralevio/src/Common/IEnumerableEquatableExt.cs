using System;
using System.Collections.Generic;
using System.Linq;

namespace Dralevio.Common
{
	/// <summary>
	/// IEnumerable with Equatable type parameter extension class; the sequence twin of IListEquatableExt.
	/// </summary>
	public static class IEnumerableEquatableExt<T> where T : IEquatable<T>
	{
		/// <summary>
		/// Both null is equal, and one null is unequal; sequences of different lengths are unequal.
		/// </summary>
		public static bool EqualsTo(IEnumerable<T> left, IEnumerable<T> right)
		{
			if (object.ReferenceEquals(left, right))
				return true;
			if (left == null || right == null)
				return false;

			return left.SequenceEqual(right);
		}
	}
}

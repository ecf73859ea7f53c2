using System;
using System.Collections.Generic;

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

			using (var leftEnum = left.GetEnumerator())
			using (var rightEnum = right.GetEnumerator())
			{
				for (;;)
				{
					bool leftResult = leftEnum.MoveNext();
					if (leftResult != rightEnum.MoveNext())
						return false;
					if (!leftResult)
						return true;
					if (!EqualityComparer<T>.Default.Equals(leftEnum.Current, rightEnum.Current))
						return false;
				}
			}
		}
	}
}

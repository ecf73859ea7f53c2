/*
 * Compares dictionaries by content and builds or merges dictionaries from pairs. The generic class
 * does the comparison: a reference and null check, then the counts, then a key lookup on the right
 * for each left pair, matching keys with a chosen comparer and values with object.Equals. The
 * non-generic class exposes that comparison as extension methods for five fixed key and value
 * types and adds ToDictionary and AddRange.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Dralevio.Common
{
	/// <summary>
	/// IDictionary extension class.
	/// </summary>
	public static class IDictionaryExt<TKey, TValue>
	{
		public static bool EqualsTo(IDictionary<TKey, TValue> left, IDictionary<TKey, TValue> right, IEqualityComparer<TKey> keyComparer)
		{
			if (object.ReferenceEquals(left, right))
				return true; // Same reference or both null
			if (left == null || right == null)
				return false; // Either one is null
			if (left.Count != right.Count)
				return false;

			// Each pair of left is looked up by key in right, so the order of the pairs does not
			// matter. Values use object.Equals, so reference-type values without an Equals
			// override compare by reference.
			var rightValues = right.ToLookup(pair => pair.Key, pair => pair.Value, keyComparer);
			return left.All(pair => rightValues[pair.Key].Any(value => object.Equals(pair.Value, value)));
		}
		public static bool EqualsTo(IDictionary<TKey, TValue> left, IDictionary<TKey, TValue> right)
		{
			return EqualsTo(left, right, System.Collections.Generic.EqualityComparer<TKey>.Default);
		}
		public static bool EqualsTo(Dictionary<TKey, TValue> left, Dictionary<TKey, TValue> right)
		{
			if (left != null && right != null)
			{
				// Two Dictionary instances with different key comparers count as unequal even when
				// their pairs match; otherwise left's comparer drives the lookup.
				if (!object.Equals(left.Comparer, right.Comparer))
					return false;
			}
			var keyComparer = left != null ? left.Comparer : System.Collections.Generic.EqualityComparer<TKey>.Default;
			return IDictionaryExt<TKey, TValue>.EqualsTo(left, right, keyComparer);
		}
	}

	/// <summary>
	/// IDictionary extension class.
	/// </summary>
	static public class IDictionaryExt
	{
		public static bool EqualsTo(this Dictionary<string, string> left, Dictionary<string, string> right)
		{
			return IDictionaryExt<string, string>.EqualsTo(left, right);
		}
		public static bool EqualsTo(this Dictionary<string, object> left, Dictionary<string, object> right)
		{
			return IDictionaryExt<string, object>.EqualsTo(left, right);
		}
		public static bool EqualsTo(this Dictionary<string, int> left, Dictionary<string, int> right)
		{
			return IDictionaryExt<string, int>.EqualsTo(left, right);
		}
		public static bool EqualsTo(this Dictionary<int, string> left, Dictionary<int, string> right)
		{
			return IDictionaryExt<int, string>.EqualsTo(left, right);
		}
		public static bool EqualsTo(this Dictionary<int, object> left, Dictionary<int, object> right)
		{
			return IDictionaryExt<int, object>.EqualsTo(left, right);
		}

		/// <summary>
		/// An input that already is an IDictionary comes back as the same instance, not a copy;
		/// otherwise pairs is enumerated twice, once by Count(), and a repeated key keeps its last
		/// value.
		/// </summary>
		public static IDictionary<TKey,TValue> ToDictionary<TKey,TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs)
		{
			var dict = pairs as IDictionary<TKey,TValue>;
			if (dict != null)
				return dict;

			dict = new Dictionary<TKey, TValue>(pairs.Count());
			foreach (var pair in pairs)
				dict[pair.Key] = pair.Value;
			return dict;
		}

		/// <summary>
		/// A key already present gets the other list's items appended to its own list; a new key
		/// stores the other's List instance itself, so both dictionaries then share it.
		/// </summary>
		public static void AddRange<TKey,TValue>(this IDictionary<TKey,List<TValue>> dict, IEnumerable<KeyValuePair<TKey,List<TValue>>> other)
		{
			List<TValue> list;
			foreach (var item in other)
			{
				if (dict.TryGetValue(item.Key, out list))
					list.AddRange(item.Value);
				else
					dict.Add(item.Key, item.Value);
			}
		}
	}
}

/*
 * Extension methods over a string-keyed dictionary of r_Expirable entries: typed reads, writes
 * with an absolute, relative or never-expiring expiration, and compare-then-write. The overloads
 * funnel into a few core calls. Set and Add each build one r_Expirable, and CmpNSet writes only
 * when the stored entry differs beyond a tolerance. Relative delays are resolved against
 * DateTime.UtcNow at call time.
 */
using System;
using System.Collections.Generic;
using Dralevio.Collections.SpecializedT;
using Dralevio.Configuration;
using Dralevio.Common;

namespace Dralevio.Collections.SpecializedT {
	public static class IBlackboardExt {
		/// <summary>
		/// Returns false both when the key is missing and when the stored value cannot be cast to
		/// T, because the catch swallows the cast failure and leaves ak_Value at default. A null
		/// stored value gives true with null for a reference-type T, but false for a non-nullable
		/// value type.
		/// </summary>
		public static bool TryGetValue<T>(this IDictionary<string, r_Expirable> ak_Blackboard, string as_Key, out T ak_Value) {
			ak_Value = default(T);

			r_Expirable k_ExItem;
			if (ak_Blackboard.TryGetValue(as_Key, out k_ExItem)) {
				try {
					ak_Value = (T) k_ExItem.Value;
					return true;
				} catch {
				}
			}

			return false;
		}


		/// <summary>
		/// The expiration is assigned only after the cast succeeds, so on failure both outs stay at
		/// their defaults.
		/// </summary>
		public static bool TryGet<T>(this IDictionary<string, r_Expirable> ak_Blackboard, string as_Key, out T ak_Value, out DateTime ar_ExpirationTime) {
			ak_Value = default(T);
			ar_ExpirationTime = default(DateTime);

			r_Expirable k_ExItem;
			if (ak_Blackboard.TryGetValue(as_Key, out k_ExItem)) {
				try {
					ak_Value = (T)k_ExItem.Value;
					ar_ExpirationTime = k_ExItem.ExpirationTime;
					return true;
				} catch {
				}
			}

			return false;
		}


		/// <summary>
		/// Returns the whole entry without casting its value, or null when the key is absent.
		/// </summary>
		public static r_Expirable? GetN(this IDictionary<string, r_Expirable> ak_Blackbord, string as_Key) {
			r_Expirable k_ExItem;
			return ak_Blackbord.TryGetValue(as_Key, out k_ExItem) ? k_ExItem : (r_Expirable?)null;
		}


		/// <summary>
		/// Null means either the key is absent or its value is not a T, because it goes through the
		/// casting TryGetValue above.
		/// </summary>
		public static T? GetNValue<T>(this IDictionary<string, r_Expirable> ak_Blackboard, string as_Key) where T : struct {
			T k_Value;
			return ak_Blackboard.TryGetValue<T>(as_Key, out k_Value) ? k_Value : (T?)null;
		}


		public static void Set(this IDictionary<string, r_Expirable> ak_Blackboard, string as_Key, object ak_Value, DateTime ar_ExpirationTime) {
			ak_Blackboard[as_Key] = new r_Expirable(ak_Value, ar_ExpirationTime);
		}
		
		
		public static void Set(this IDictionary<string, r_Expirable> ak_Blackboard, string as_Key, object ak_Value, TimeSpan ar_ExpirationDelay) {
			// For example, a 30-second delay stores the current UTC time plus 30 seconds as an
			// absolute expiration.
			ak_Blackboard.Set(as_Key, ak_Value, DateTime.UtcNow.Add(ar_ExpirationDelay));
		}


		public static void SetValue(this IDictionary<string, r_Expirable> ak_Blackboard, string as_Key, object ak_Value) {
			ak_Blackboard.Set(as_Key, ak_Value, r_Expirable.NeverExpiredTime);
		}


		/// <summary>
		/// Writes when the key is absent or the stored entry differs from ar_Item under
		/// r_Expirable.Equals with ar_MaxExpirationDiff. It returns true only when it wrote.
		/// </summary>
		public static bool CmpNSet(this IDictionary<string, r_Expirable> ak_Blackboard, string as_Key, r_Expirable ar_Item, TimeSpan ar_MaxExpirationDiff) {
			r_Expirable k_ExItem;
			if (ak_Blackboard.TryGetValue(as_Key, out k_ExItem) && r_Expirable.Equals(k_ExItem, ar_Item, ar_MaxExpirationDiff)) {
				return false;
			}

			ak_Blackboard[as_Key] = ar_Item;
			return true;
		}


		public static bool CmpNSet(this IDictionary<string, r_Expirable> ak_Blackboard, string as_Key, object ak_Value, DateTime ar_ExpirationTime, TimeSpan ar_MaxExpirationDiff) {
			return ak_Blackboard.CmpNSet(as_Key, new r_Expirable(ak_Value, ar_ExpirationTime), ar_MaxExpirationDiff);
		}


		public static bool CmpNSet(this IDictionary<string, r_Expirable> ak_Blackboard, string as_Key, object ak_Value, TimeSpan ar_ExpirationDelay, TimeSpan ar_MaxExpirationDiff) {
			return ak_Blackboard.CmpNSet(as_Key, ak_Value, DateTime.UtcNow.Add(ar_ExpirationDelay), ar_MaxExpirationDiff);
		}


		public static bool CmpNSetValue(this IDictionary<string, r_Expirable> ak_Blackboard, string as_Key, object ak_Value) {
			return ak_Blackboard.CmpNSet(as_Key, ak_Value, r_Expirable.NeverExpiredTime, r_Expirable.NeverExpiredTimeDiff);
		}


		/// <summary>
		/// Goes through IDictionary.Add rather than the indexer, so an existing key is not
		/// overwritten. Dictionary&lt;TKey,TValue&gt; throws ArgumentException in that case.
		/// </summary>
		public static void Add(this IDictionary<string, r_Expirable> ak_Blackboard, string as_Key, object ak_Value, DateTime ar_ExpirationTime) {
			ak_Blackboard.Add(as_Key, new r_Expirable(ak_Value, ar_ExpirationTime));
		}


		public static void Add(this IDictionary<string, r_Expirable> ak_Blackboard, string as_Key, object ak_Value, TimeSpan ar_ExpirationDelay) {
			ak_Blackboard.Add(as_Key, ak_Value, DateTime.UtcNow.Add(ar_ExpirationDelay));
		}


		public static void AddValue(this IDictionary<string, r_Expirable> ak_Blackboard, string as_Key, object ak_Value) {
			ak_Blackboard.Add(as_Key, ak_Value, r_Expirable.NeverExpiredTime);
		}
	}
}

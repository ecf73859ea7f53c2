/*
 * Pairs a value with its UTC expiration time and compares two such pairs, with equal values and an
 * optional tolerance on how far their expiration times may differ.
 */
namespace Dralevio.Common
{
    using System;

    /// <summary>
    /// A blackboard value with its UTC expiration time. A null Value marks a deletion.
    /// </summary>
    [Serializable]
    public struct r_Expirable : IEquatable<r_Expirable>
    {
        public static readonly DateTime NeverExpiredTime = DateTime.MaxValue;
        public static readonly TimeSpan NeverExpiredTimeDiff = TimeSpan.Zero;

        private readonly object mk_Value;
        private readonly DateTime mr_ExpirationTime;

        public r_Expirable(object ak_Value, DateTime ar_ExpirationTimeUtc)
        {
            mk_Value = ak_Value;
            mr_ExpirationTime = ar_ExpirationTimeUtc;
        }

        public object Value
        {
            get { return mk_Value; }
        }

        public DateTime ExpirationTime
        {
            get { return mr_ExpirationTime; }
        }

        /// <summary>
        /// Equal values whose expiration times differ by at most ar_MaxExpirationDiff.
        /// </summary>
        public static bool Equals(r_Expirable ar_Left, r_Expirable ar_Right, TimeSpan ar_MaxExpirationDiff)
        {
            // object.Equals counts two null values as equal. Duration makes the time gap absolute:
            // expirations 10:00:05 and 10:00:00 with a 5-second tolerance give 5 s <= 5 s, so the
            // pair is equal.
            return object.Equals(ar_Left.mk_Value, ar_Right.mk_Value) &&
                (ar_Left.mr_ExpirationTime - ar_Right.mr_ExpirationTime).Duration() <= ar_MaxExpirationDiff;
        }

        public bool Equals(r_Expirable ar_Other)
        {
            // A zero tolerance requires identical expiration times.
            return Equals(this, ar_Other, TimeSpan.Zero);
        }

        public override bool Equals(object ak_Other)
        {
            // Only a boxed r_Expirable can match; null or any other type gives false.
            return ak_Other is r_Expirable && Equals((r_Expirable)ak_Other);
        }

        public override int GetHashCode()
        {
            // This hash agrees only with the zero-tolerance equality, so two pairs matched under a
            // wider tolerance may hash differently.
            return (mk_Value == null ? 0 : mk_Value.GetHashCode()) ^ mr_ExpirationTime.GetHashCode();
        }
    }
}

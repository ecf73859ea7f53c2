using System;
using System.Threading;

namespace Dralevio.Common.Threading
{
    /// <summary>
    /// Thread-safe integer managed by the interlocked API.
    /// </summary>
    public class k_InterlockedLong : IComparable, IFormattable, IEquatable<k_InterlockedLong>, IEquatable<long>
    {
        /// <summary>
        /// Managed interlocked integer.
        /// </summary>
        protected long ml_Value;

        #region Overloaded operators
        /// <summary>
        /// Add a long integer to the value.
        /// </summary>
        /// <param name="ak_Value"></param>
        /// <param name="al_Value"></param>
        /// <returns></returns>
        public static k_InterlockedLong operator +(k_InterlockedLong ak_Value, long al_Value)
        {
            // The operand is left unchanged; a new instance holds the sum, so after "y = x + 1" the
            // two variables no longer share updates.
            long ll_NewValue = unchecked(Interlocked.Read(ref ak_Value.ml_Value) + al_Value);
            return new k_InterlockedLong(ll_NewValue);
        }

        /// <summary>
        /// Substract a long integer from the value.
        /// </summary>
        /// <param name="ak_Value"></param>
        /// <param name="al_Value"></param>
        /// <returns></returns>
        public static k_InterlockedLong operator -(k_InterlockedLong ak_Value, long al_Value)
        {
            long ll_NewValue = unchecked(Interlocked.Read(ref ak_Value.ml_Value) - al_Value);
            return new k_InterlockedLong(ll_NewValue);
        }

        /// <summary>
        /// Increment the value.
        /// </summary>
        /// <param name="ak_Value"></param>
        /// <returns></returns>
        public static k_InterlockedLong operator ++(k_InterlockedLong ak_Value)
        {
            // Increment mutates in place and returns the same object, keeping every alias pointing
            // at the shared counter.
            Interlocked.Increment(ref ak_Value.ml_Value);
            return ak_Value;
        }

        /// <summary>
        /// Decrement the value.
        /// </summary>
        /// <param name="ak_Value"></param>
        /// <returns></returns>
        public static k_InterlockedLong operator --(k_InterlockedLong ak_Value)
        {
            Interlocked.Decrement(ref ak_Value.ml_Value);
            return ak_Value;
        }

        /// <summary>
        /// Compare equality.
        /// </summary>
        /// <param name="ak_Left"></param>
        /// <param name="ak_Right"></param>
        /// <returns></returns>
        public static bool operator ==(k_InterlockedLong ak_Left, k_InterlockedLong ak_Right)
        {
            // Covers both-null and same-instance before any field access, so two null references
            // compare equal without throwing.
            if (ReferenceEquals(ak_Left, ak_Right))
                return true;
            // Exactly one side is null here; dereferencing either would throw.
            if (ReferenceEquals(ak_Left, null) || ReferenceEquals(ak_Right, null))
                return false;
            // Two plain 64-bit reads; on a 32-bit process such a read is not guaranteed atomic and
            // may observe a torn value during a concurrent write.
            return ak_Left.ml_Value == ak_Right.ml_Value;
        }

        /// <summary>
        /// Compare unequality.
        /// </summary>
        /// <param name="ak_Left"></param>
        /// <param name="ak_Right"></param>
        /// <returns></returns>
        public static bool operator !=(k_InterlockedLong ak_Left, k_InterlockedLong ak_Right)
        {
            return !(ak_Left == ak_Right);
        }

        /// <summary>
        /// Implicit conversion: interlocked value to standard integer.
        /// </summary>
        /// <param name="ak_Value"></param>
        /// <returns></returns>
        public static implicit operator long(k_InterlockedLong ak_Value)
        {
            // Interlocked.Read keeps the 64-bit read atomic on 32-bit processes. Throws for a null
            // reference.
            return Interlocked.Read(ref ak_Value.ml_Value);
        }

        /// <summary>
        /// Convert an integer value into an interlocked integer.
        /// </summary>
        /// <param name="al_Value"></param>
        /// <returns></returns>
        public static implicit operator k_InterlockedLong(long al_Value)
        {
            // Each assignment of a long creates a fresh object rather than updating a shared
            // counter.
            return new k_InterlockedLong(al_Value);
        }
        #endregion

        #region Instance construction
        /// <summary>
        /// Initialize a new instance (default behaviour).
        /// </summary>
        public k_InterlockedLong() : base()
        {
            // The variable will be initialized by default constructor to zero. No additional action needed.
        }

        /// <summary>
        /// Initialize a new instance with the given value.
        /// </summary>
        /// <param name="al_Value">An instance will be initialized with this value.</param>
        public k_InterlockedLong(long al_Value)
            : this()
        {
            ml_Value = al_Value;
        }
        #endregion

        #region Instance API
        /// <summary>
        /// Thread-safe increment by one.
        /// </summary>
        public long Increment()
        {
            return Interlocked.Increment(ref ml_Value);
        }

        /// <summary>
        /// Thread-safe decrement by one.
        /// </summary>
        public long Decrement()
        {
            return Interlocked.Decrement(ref ml_Value);
        }

        /// <summary>
        /// Thread-safe increment.
        /// </summary>
        /// <param name="al_Value">Increment the value with this number.</param>
        public long Increment(long al_Value)
        {
            return Interlocked.Add(ref ml_Value, al_Value);
        }

        /// <summary>
        /// Thread-safe decrement.
        /// </summary>
        /// <param name="al_Value">Decrement the value with this number.</param>
        public long Decrement(long al_Value)
        {
            return Interlocked.Add(ref ml_Value, -al_Value);
        }

        /// <summary>
        /// Thread-safe access to read/write the value.
        /// </summary>
        public long Value
        {
            get
            {
                // Interlocked.Read keeps the 64-bit read atomic on a 32-bit process, as the
                // setter's Exchange keeps the write.
                return Interlocked.Read(ref ml_Value);
            }
            set
            {
                // Exchange makes the write atomic and a full barrier even on 32-bit processes.
                Interlocked.Exchange(ref ml_Value, value);
            }
        }

        /// <summary>
        /// Performs a thread-safe operation to compare the value with a given value and replace the
        /// successful comparison with another value.
        /// </summary>
        /// <param name="al_Value">The value to replace the destination value if the comparison result is successful.</param>
        /// <param name="al_Comparand">Tested value to compare with Value.</param>
        /// <returns>The original value of Value, which is replaced with Value if the comparison result is successful.</returns>
        public long CompareExchange(long al_Value, long al_Comparand)
        {
            return Interlocked.CompareExchange(ref ml_Value, al_Value, al_Comparand);
        }

        /// <summary>
        /// Try a thread-safe operation to compare the value with a given value and replace the
        /// successful comparison with another value.
        /// </summary>
        /// <param name="al_Value">The value to replace the destination value if the comparison result is successful.</param>
        /// <param name="al_Comparand">Tested value to compare with Value.</param>
        /// <returns><see langword="true"/> if the comparison result is successful, <see langword="false"/> otherwise.</returns>
        public bool TryCompareExchange(long al_Value, long al_Comparand)
        {
            long li_OriginalValue = Interlocked.CompareExchange(ref ml_Value, al_Value, al_Comparand);
            // CompareExchange returns the prior value; it equals the comparand only when the swap
            // took place.
            return li_OriginalValue == al_Comparand;
        }

        /// <summary>
        /// Perform a thread-safe transformation of the object value.
        /// </summary>
        /// <param name="ak_Func">The transformation function should not have any side effects because
        /// it may be re-executed multiple times before a successful exchange takes place.</param>
        public void Transform(Func<long, long> ak_Func)
        {
            long li_OriginalValue;
            long li_AssumedValue;
            do
            {
                // The snapshot may be torn on a 32-bit process, but a torn value never matches in
                // CompareExchange, so the loop simply retries.
                li_AssumedValue = ml_Value;
                // Holds the transformed value to be stored, not the original; the function may be
                // called several times per Transform call.
                li_OriginalValue = ak_Func.Invoke(li_AssumedValue);
            }
            while (Interlocked.CompareExchange(ref ml_Value, li_OriginalValue, li_AssumedValue) != li_AssumedValue);
        }
        #endregion

        #region Overloaded methods.
        /// <summary>
        /// Generate a string representation of the contained value.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ml_Value.ToString();
        }

        /// <summary>
        /// Hashvalue of the wrapped value
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return ml_Value.GetHashCode();
        }

        /// <summary>
        /// Compare equality.
        /// </summary>
        /// <param name="ak_Obj"></param>
        /// <returns></returns>
        public override bool Equals(object ak_Obj)
        {
            // Reference comparison, because object's == operator is used here rather than the
            // overloaded one.
            if (ak_Obj == this)
                return true;

            if (ak_Obj is k_InterlockedLong == false)
            {
                // Only a boxed long matches; a boxed int holding the same number yields false.
                if (ak_Obj is long)
                    return ml_Value == (long)ak_Obj;

                return false;
            }

            return ml_Value == ((k_InterlockedLong)ak_Obj).ml_Value;
        }
        #endregion

        #region Equality contracts
        /// <summary>
        /// Provides culture-specific formatting of the value of this instance. Equivalent to Int64.ToString(string, IFormatProvider).
        /// </summary>
        /// <param name="as_Format"></param>
        /// <param name="ak_FormatProvider"></param>
        /// <returns></returns>
        public string ToString(string as_Format, IFormatProvider ak_FormatProvider) { return ml_Value.ToString(as_Format, ak_FormatProvider); }

        /// <summary>
        /// Comparison of interlocked values.
        /// </summary>
        /// <param name="ak_Obj"></param>
        /// <returns></returns>
        public int CompareTo(object ak_Obj)
        {
            k_InterlockedLong lk_Other = ak_Obj as k_InterlockedLong;
            if (null != lk_Other)
                return ml_Value.CompareTo(lk_Other.ml_Value);

            // A non-instance argument goes to Int64.CompareTo(object), which returns 1 for null
            // and throws ArgumentException for any other type, including a boxed int.
            return ml_Value.CompareTo(ak_Obj);
        }

        /// <summary>
        /// Check equality of the interlocked value.
        /// </summary>
        /// <param name="ak_Other"></param>
        /// <returns></returns>
        public bool Equals(k_InterlockedLong ak_Other) { return ml_Value == ak_Other.ml_Value; }

        /// <summary>
        /// Check equality of the interlocked value against an immutable, standard integer.
        /// </summary>
        /// <param name="al_Other"></param>
        /// <returns></returns>
        public bool Equals(long al_Other) { return ml_Value == al_Other; }
        #endregion
    }
}

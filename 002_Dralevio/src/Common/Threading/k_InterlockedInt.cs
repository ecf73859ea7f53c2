using System;
using System.Threading;

namespace Dralevio.Common.Threading
{
    /// <summary>
    /// Thread-safe integer managed by the interlocked API.
    /// </summary>
    public class k_InterlockedInt : IComparable, IFormattable, IEquatable<k_InterlockedInt>, IEquatable<int>
    {
        /// <summary>
        /// Managed interlocked integer.
        /// </summary>
        protected int mi_Value;

        #region Overloaded operators
        /// <summary>
        /// Add an integer to the value.
        /// </summary>
        /// <param name="ak_Value"></param>
        /// <param name="ai_Value"></param>
        /// <returns></returns>
        public static k_InterlockedInt operator +(k_InterlockedInt ak_Value, int ai_Value)
        {
            // The operand is left unchanged; a new instance holds the sum, so after "y = x + 1" the
            // two variables refer to different objects that no longer share updates.
            int li_NewValue = unchecked(ak_Value.mi_Value + ai_Value);
            return new k_InterlockedInt(li_NewValue);
        }

        /// <summary>
        /// Subtract an integer from the value.
        /// </summary>
        /// <param name="ak_Value"></param>
        /// <param name="ai_Value"></param>
        /// <returns></returns>
        public static k_InterlockedInt operator -(k_InterlockedInt ak_Value, int ai_Value)
        {
            int li_NewValue = unchecked(ak_Value.mi_Value - ai_Value);
            return new k_InterlockedInt(li_NewValue);
        }

        /// <summary>
        /// Increment the value.
        /// </summary>
        /// <param name="ak_Value"></param>
        /// <returns></returns>
        public static k_InterlockedInt operator ++(k_InterlockedInt ak_Value)
        {
            // Unlike + and -, increment mutates in place and returns the same object, so x++ and
            // ++x keep every alias of x pointing at the shared counter.
            Interlocked.Increment(ref ak_Value.mi_Value);
            return ak_Value;
        }

        /// <summary>
        /// Decrement the value.
        /// </summary>
        /// <param name="ak_Value"></param>
        /// <returns></returns>
        public static k_InterlockedInt operator --(k_InterlockedInt ak_Value)
        {
            Interlocked.Decrement(ref ak_Value.mi_Value);
            return ak_Value;
        }

        /// <summary>
        /// Compare equality.
        /// </summary>
        /// <param name="ak_Left"></param>
        /// <param name="ak_Right"></param>
        /// <returns></returns>
        public static bool operator ==(k_InterlockedInt ak_Left, k_InterlockedInt ak_Right)
        {
            // Covers both-null and same-instance before any field access, so comparing two null
            // references yields true without a NullReferenceException.
            if (ReferenceEquals(ak_Left, ak_Right))
                return true;
            // Exactly one side is null here; dereferencing either would throw.
            if (ReferenceEquals(ak_Left, null) || ReferenceEquals(ak_Right, null))
                return false;
            // Two separate reads, each atomic for int, but not a single snapshot; the result can
            // be stale if another thread writes between them.
            return ak_Left.mi_Value == ak_Right.mi_Value;
        }

        /// <summary>
        /// Compare unequality.
        /// </summary>
        /// <param name="ak_Left"></param>
        /// <param name="ak_Right"></param>
        /// <returns></returns>
        public static bool operator !=(k_InterlockedInt ak_Left, k_InterlockedInt ak_Right)
        {
            return !(ak_Left == ak_Right);
        }

        /// <summary>
        /// Implicit conversion: interlocked value to standard integer.
        /// </summary>
        /// <param name="ak_Value"></param>
        /// <returns></returns>
        public static implicit operator int(k_InterlockedInt ak_Value)
        {
            // Throws NullReferenceException for a null reference, since the field is read without
            // a null check.
            return ak_Value.mi_Value;
        }

        /// <summary>
        /// Convert an integer value into an interlocked integer.
        /// </summary>
        /// <param name="ai_Value"></param>
        /// <returns></returns>
        public static implicit operator k_InterlockedInt(int ai_Value)
        {
            // Every assignment of an int literal creates a fresh object, so "x = 5" replaces the
            // instance held by x rather than updating a counter shared with other references.
            return new k_InterlockedInt(ai_Value);
        }
        #endregion

        #region Instance construction
        /// <summary>
        /// Initialize a new instance (default behaviour).
        /// </summary>
        public k_InterlockedInt() : base()
        {
            // The variable will be initialized by default constructor to zero. No additional action needed.
        }

        /// <summary>
        /// Initialize a new instance with the given value.
        /// </summary>
        /// <param name="ai_Value">An instance will be initialized with this value.</param>
        public k_InterlockedInt(int ai_Value) : this()
        {
            mi_Value = ai_Value;
        }
        #endregion

        #region Instance API
        /// <summary>
        /// Thread-safe increment by one.
        /// </summary>
        public int Increment()
        {
            return Interlocked.Increment(ref mi_Value);
        }

        /// <summary>
        /// Thread-safe decrement by one.
        /// </summary>
        public int Decrement()
        {
            return Interlocked.Decrement(ref mi_Value);
        }

        /// <summary>
        /// Thread-safe increment.
        /// </summary>
        /// <param name="ai_Value">Increment the value with this number.</param>
        public int Increment(int ai_Value)
        {
            return Interlocked.Add(ref mi_Value, ai_Value);
        }

        /// <summary>
        /// Thread-safe decrement.
        /// </summary>
        /// <param name="ai_Value">Decrement the value with this number.</param>
        public int Decrement(int ai_Value)
        {
            return Interlocked.Add(ref mi_Value, -ai_Value);
        }

        /// <summary>
        /// Thread-safe access to read/write the value.
        /// </summary>
        public int Value
        {
            get
            {
                return mi_Value;
            }
            set
            {
                // Exchange makes the write a full barrier; the plain read in the getter is atomic
                // for a 32-bit int but carries no such barrier.
                Interlocked.Exchange(ref mi_Value, value);
            }
        }

        /// <summary>
        /// Performs a thread-safe operation to compare the value with a given value and replace the
        /// successful comparison with another value.
        /// </summary>
        /// <param name="ai_Value">The value to replace the destination value if the comparison result is successful.</param>
        /// <param name="ai_Comparand">Tested value to compare with Value.</param>
        /// <returns>The original value of Value, which is replaced with Value if the comparison result is successful.</returns>
        public int CompareExchange(int ai_Value, int ai_Comparand)
        {
            return Interlocked.CompareExchange(ref mi_Value, ai_Value, ai_Comparand);
        }

        /// <summary>
        /// Try a thread-safe operation to compare the value with a given value and replace the
        /// successful comparison with another value.
        /// </summary>
        /// <param name="ai_Value">The value to replace the destination value if the comparison result is successful.</param>
        /// <param name="ai_Comparand">Tested value to compare with Value.</param>
        /// <returns><see langword="true"/> if the comparison result is successful, <see langword="false"/> otherwise.</returns>
        public bool TryCompareExchange(int ai_Value, int ai_Comparand)
        {
            int li_OriginalValue = Interlocked.CompareExchange(ref mi_Value, ai_Value, ai_Comparand);
            // CompareExchange returns the prior value; it equals the comparand only when the swap
            // took place, e.g. value 3, comparand 3, new 7 gives 3 and true.
            return li_OriginalValue == ai_Comparand;
        }

        /// <summary>
        /// Perform a thread-safe transformation of the object value.
        /// </summary>
        /// <param name="ak_Func">The transformation function should not have any side effects because
        /// it may be re-executed multiple times before a successful exchange takes place.</param>
        public void Transform(Func<int, int> ak_Func)
        {
            int li_OriginalValue;
            int li_AssumedValue;
            do
            {
                // Snapshot of the current value; the loop retries if another thread changes the
                // field between this read and the exchange.
                li_AssumedValue = mi_Value;
                // Despite its name this holds the transformed value to be stored, not the
                // original.
                li_OriginalValue = ak_Func.Invoke(li_AssumedValue);
            }
            while (Interlocked.CompareExchange(ref mi_Value, li_OriginalValue, li_AssumedValue) != li_AssumedValue);
        }
        #endregion

        #region Overloaded methods.
        /// <summary>
        /// Generate a string representation of the contained value.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return mi_Value.ToString();
        }

        /// <summary>
        /// Hashvalue of the wrapped value
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return mi_Value.GetHashCode();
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

            if (ak_Obj is k_InterlockedInt == false)
            {
                // A boxed int compares by value, so Equals(5) is true for an instance holding 5,
                // but a boxed long or short is not an Int32 and yields false.
                if (ak_Obj is Int32)
                    return mi_Value == (Int32)ak_Obj;

                return false;
            }

            // Because GetHashCode follows a mutable value, an instance whose value changes while
            // stored in a hash table can no longer be found there.
            return mi_Value == ((k_InterlockedInt)ak_Obj).mi_Value;
        }
        #endregion

        #region Equality contracts
        /// <summary>
        /// Provides culture-specific formatting of the value of this instance. Equivalent to Int32.ToString(string, IFormatProvider).
        /// </summary>
        /// <param name="as_Format"></param>
        /// <param name="ak_FormatProvider"></param>
        /// <returns></returns>
        public string ToString(string as_Format, IFormatProvider ak_FormatProvider) { return mi_Value.ToString(as_Format, ak_FormatProvider); }

        /// <summary>
        /// Comparison of interlocked values.
        /// </summary>
        /// <param name="ak_Obj"></param>
        /// <returns></returns>
        public int CompareTo(object ak_Obj)
        {
            k_InterlockedInt lk_Other = ak_Obj as k_InterlockedInt;
            if (null != lk_Other)
                return mi_Value.CompareTo(lk_Other.mi_Value);

            // A non-instance argument goes to Int32.CompareTo(object), which returns 1 for null
            // and throws ArgumentException for anything other than a boxed int.
            return mi_Value.CompareTo(ak_Obj);
        }

        /// <summary>
        /// Check equality of the interlocked value.
        /// </summary>
        /// <param name="ak_Other"></param>
        /// <returns></returns>
        public bool Equals(k_InterlockedInt ak_Other) { return mi_Value == ak_Other.mi_Value; }

        /// <summary>
        /// Check equality of the interlocked value against an immutable, standard integer.
        /// </summary>
        /// <param name="ai_Other"></param>
        /// <returns></returns>
        public bool Equals(int ai_Other) { return mi_Value == ai_Other; }
        #endregion
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Dralevio.Common
{
    public static class IEnumerableExt
    {
        /// <summary>
        /// Compares elements in order with object.Equals; sequences of different lengths are
        /// unequal. Two nulls are equal and one null is not.
        /// </summary>
        public static bool EqualsTo(this IEnumerable left, IEnumerable right)
        {
            if(left == right)
                return true;
            if(left == null || right == null)
                return false;

            IEnumerator leftEnum  = left.GetEnumerator();
            IEnumerator rightEnum = right.GetEnumerator();

            // Stops at the first element pair that differs, or when both sequences end together.
            for(;;)
            {
                bool leftResult  = leftEnum.MoveNext();
                bool rightResult = rightEnum.MoveNext();
                if(leftResult != rightResult)
                    return false;
                if(false == leftResult)
                    return true;
                if(!Equals(leftEnum.Current, rightEnum.Current))
                    break;
            }
            return false;
        }

        public static bool EqualsTo(this IEnumerable<byte> left, IEnumerable<byte> right)
        {
            return IEnumerableEquatableExt<byte>.EqualsTo(left, right);
        }
        
        public static bool EqualsTo(this IEnumerable<int> left, IEnumerable<int> right)
        {
            return IEnumerableEquatableExt<int>.EqualsTo(left, right);
        }

        public static bool EqualsTo(this IEnumerable<long> left, IEnumerable<long> right)
        {
            return IEnumerableEquatableExt<long>.EqualsTo(left, right);
        }

        public static bool EqualsTo(this IEnumerable<string> left, IEnumerable<string> right)
        {
            return IEnumerableEquatableExt<string>.EqualsTo(left, right);
        }

        /// Returns the element of the sequence which has the minimum value of key selector.
        /// If the sequence is empty, returns default(TElt)
        public static T MinElementOrDefault<T>(this IEnumerable<T> coll, Func<T, IComparable> selector)
        {
            T result = default(T);
            bool isFirst = true;
            foreach(T elt in coll)
            {
                if(isFirst || selector(elt).CompareTo(selector(result)) < 0)
                    result = elt;
                isFirst = false;
            }
            return result;
        }

        /// Returns the element of the sequence which has the minimum value of key selector.
        /// If the sequence is empty, throws ArgumentException
        public static T MinElement<T>(this IEnumerable<T> coll, Func<T, IComparable> selector)
        {
            var min = MinElementOrDefault(coll, selector);
            // default(T) as a result is ambiguous, so Any() tells an empty collection apart. That
            // enumerates coll again.
            if(Equals(min, default(T)) && false == coll.Any())
                throw new ArgumentException("Empty collection");
            return min;
        }

        /// Returns the element of the sequence which has the maximum value of key selector.
        /// If the sequence is empty, returns default(TElt)
        public static T MaxElementOrDefault<T>(this IEnumerable<T> coll, Func<T, IComparable> selector)
        {
            T result = default(T);
            bool isFirst = true;
            foreach(T elt in coll)
            {
                if(isFirst || selector(elt).CompareTo(selector(result)) > 0)
                    result = elt;
                isFirst = false;
            }
            return result;
        }

        /// Returns the element of the sequence which has the maximum value of key selector.
        /// If the sequence is empty, throws ArgumentException
        public static T MaxElement<T>(this IEnumerable<T> coll, Func<T, IComparable> selector)
        {
            var max = MaxElementOrDefault(coll, selector);
            if(Equals(max, default(T)) && false == coll.Any())
                throw new ArgumentException("Empty collection");
            return max;
        }

        /// Performs lazy index search in a pre-sorted collection of strings,
        /// sorted by string.CompareOrdinal method
        /// If returns value greater or equal than 0, it's an index of the string.
        /// If returns value less than 0, the value should be interpreted as the bitwise
        /// complement operator applied: the actual string is not present in the collection,
        /// however it would be inserted at the position ~computedIndex and before the element
        /// with index ~computedIndex.
        public static int SortedStringsIndexOf(this IEnumerable<string> sortedStrings, string value)
        {
            // searching a first N (value.Length) chars of the string, when eiter
            // char matches in all strings in the collection, or on a subset
            int ind = 0;

            // element index currently processed
            int ind2 = -1;

            // Check for simple cases first
            if(value.Length == 0)
                return (sortedStrings.FirstOrDefault() == string.Empty) ? 0 : -1;

            // Relies on the strings being sorted in ordinal order. ind holds the length of the
            // prefix already known to match, carried over between elements.
            foreach(var str in sortedStrings)
            {
                // Each ~ind2 return gives the insertion point just before the current element.
                ind2++;
                
                // in ascending sort `value` doesn't belong to further elements in the sequence
                if(str.Length <= ind)
                    return ~ind2;

                // Before doing anything, optimize away common prefixes; an element that sorts
                // lower at the first differing char is skipped
                int preInd = 0;
                while(preInd < ind && str[preInd] == value[preInd])
                    preInd++;
                if(str[preInd] > value[preInd])
                    return ~ind2;
                if(str[preInd] < value[preInd])
                {
                    ind = preInd;
                    continue;
                }
               
                // Do the trick: descend the string until needed, comparing
                // certain character of both `value` and the source string
                while(++ind < value.Length)
                {
                    // optimization: '++ind' present in the condition so we 
                    // avoid comparing the last chars when the strings are equal
                    // or value string is longer
                    if(str.Length <= ind || str[ind] < value[ind])
                        break;
                    // A larger char here means value sorts before this element and every later
                    // one.
                    if(str[ind] > value[ind])
                        return ~ind2;
                }

                // Match or insert condition, first check is for query string containment
                // in the searched string
                if(ind == value.Length)
                    return (str.Length != value.Length) ? ~ind2 : ind2;
            }
            // Every element sorts lower: insert after the last one.
            return ~(ind2 + 1);            
        }
    }
}

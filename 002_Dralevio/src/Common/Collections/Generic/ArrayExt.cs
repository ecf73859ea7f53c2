using System;
using System.Collections.Generic;

namespace Dralevio.Common.Collections.Generic
{
    /// <summary>
    /// Static class with extension methods for processing arrays.
    /// </summary>
    public static class ArrayExt
    {

        /// <summary>
        /// Adds an item to the array. The type of the array must be inferred.
        /// </summary>
        public static T[] Add<T>(this T[] array, T elem)
        {
            // Always allocates a new array. The input is left unchanged, and a null array throws.
            var newarray = new T[array.Length + 1];
            Array.Copy(array, newarray, array.Length);
            newarray[newarray.Length - 1] = elem;
            return newarray;
        }

        /// <summary>
        /// Removes the first occurance of an item in the array. The type of the
        /// array must be inferred.
        /// </summary>
        /// <returns>Array passed in if there is no occurance of the item</returns>
        /// <remarks>To compare items, Object.Equals is used</remarks>
        public static T[] RemoveFirst<T>(this T[] array, T elem)
        {
            // Matches by Equals. Only the first match is removed.
            var idx = Array.IndexOf(array, elem);
            if (idx == -1)
            {
                return array;
            }
            var elems = new T[array.Length - 1];
            if (idx != 0)
            {
                // Copies the elements before the match, then those after it shifted left by one.
                // Example: [a,b,c] with b at index 1 gives a copy of 1, then a copy of 1, yielding
                // [a,c].
                Array.Copy(array, 0, elems, 0, idx);
            }
            if (idx != array.Length - 1)
            {
                Array.Copy(array, idx + 1, elems, idx, array.Length - 1 - idx);
            }
            return elems;
        }

        /// <summary>
        /// Removes all matching entries from the array.
        /// </summary>
        /// <returns>Array passed in if there are no matching entries</returns>
        public static T[] RemoveAll<T>(this T[] array, Predicate<T> match)
        {
            var matches = new List<int>(3);
            // The leading -1 lets the first gap start at index 0.
            matches.Add(-1); // Add sentinel for copy below

            var i = Array.FindIndex(array, match);
            while (i != -1)
            {
                matches.Add(i);
                // FindIndex with a start index equal to Length is avoided by stopping at the last
                // element.
                if (i != array.Length - 1)
                {
                    i = Array.FindIndex(array, i + 1, match);
                }
                else
                {
                    i = -1;
                }
            }

            if (matches.Count == 1)
            {
                return array;
            }

            // The count of matches is Count minus the one sentinel.
            var dst = new T[array.Length - matches.Count + 1];
            var j = 0;
            // The trailing Length sentinel closes the final gap. Example: Length 5 with matches at
            // 1 and 3 gives the list [-1,1,3,5], gaps of 1, 1 and 1, and a result length of 3.
            matches.Add(array.Length); // Add sentinel for copy below

            // Each pass copies the kept run strictly between two consecutive match positions.
            for (i = 0; i != matches.Count - 1; i++)
            {
                int count = matches[i + 1] - matches[i] - 1;
                if (count != 0)
                {
                    Array.Copy(array, matches[i] + 1, dst, j, count);
                }
                j += count;
            }
            return dst;
        }

    }


}

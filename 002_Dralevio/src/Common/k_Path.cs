/*
 * Static helpers that treat paths as plain strings split by one separator character, backslash
 * unless given. They do no file-system access and no normalization beyond the separator handling
 * shown. Each overload without a separator passes DefSeparatorChar to the full form.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Dralevio.Common
{
   #region -> Class k_Path
   [SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors")]
   public class k_Path
   {
      #region ->Constant Definitions
      public const String DefSeparatorString = "\\";
      public const Char DefSeparatorChar = '\\';
      #endregion

      #region Operations
      /// <summary>
      /// Joins two paths with exactly one separator at the seam. If either part is empty, the other
      /// is returned unchanged. Null parts throw ArgumentNullException.
      /// </summary>
      public static String Combine(Char ac_SeparatorChar, String as_Path1, String as_Path2)
      {
         if (as_Path1 == null || as_Path2 == null)
            throw new ArgumentNullException(as_Path1 == null ? "as_Path1" : "as_Path2");

         if (as_Path2.Length == 0)
            return as_Path1;

         if (as_Path1.Length == 0)
            return as_Path2;

         Char lc_Char1 = as_Path1[as_Path1.Length - 1];
         Char lc_Char2 = as_Path2[0];

         if (lc_Char1 == ac_SeparatorChar && lc_Char2 == ac_SeparatorChar)
            return as_Path1.TrimEnd(ac_SeparatorChar) + as_Path2;

         if (lc_Char1 == ac_SeparatorChar || lc_Char2 == ac_SeparatorChar)
            return as_Path1 + as_Path2;

         // Neither side has a separator, so one is inserted: "a" + "b" gives "a\b".
         return as_Path1 + ac_SeparatorChar + as_Path2;
      }

      public static String Combine(String as_Path1, String as_Path2)
      {
         return Combine(DefSeparatorChar, as_Path1, as_Path2);
      }

      /// <summary>
      /// Folds the parts left to right through the two-part Combine, so a null part throws. With no
      /// extra parts, as_Path1 is returned as given, even null.
      /// </summary>
      public static String Combine(Char ac_SeparatorChar, String as_Path1, params String[] ak_Paths)
      {
         String ls_Combined = as_Path1;

         foreach (String ls_Path in ak_Paths)
         {
            ls_Combined = Combine(ac_SeparatorChar, ls_Combined, ls_Path);
         }

         return ls_Combined;
      }

      public static String Combine(String as_Path1, params String[] ak_Paths)
      {
         return Combine(DefSeparatorChar, as_Path1, ak_Paths);
      }

      /// <summary>
      /// Returns the text after the last separator, the whole path if there is none, and "" if the
      /// path ends in a separator. Example: "a\b" gives "b".
      /// </summary>
      public static String GetName(Char ac_SeparatorChar, String as_Path)
      {
         if (as_Path == null)
            throw new ArgumentNullException(nameof(as_Path));

         Int32 li_Index = as_Path.LastIndexOf(ac_SeparatorChar);

         return li_Index != -1 ? as_Path.Substring(li_Index + 1) : as_Path;
      }

      public static String GetName(String as_Path)
      {
         return GetName(DefSeparatorChar, as_Path);
      }

      /// <summary>
      /// Returns the text before the last separator, or an empty string when there is none.
      /// Example: "a\b\c" gives "a\b", and "\a" gives "".
      /// </summary>
      public static String GetParentPath(Char ac_SeparatorChar, String as_Path)
      {
         if (as_Path == null)
            throw new ArgumentNullException(nameof(as_Path));

         Int32 li_Index = as_Path.LastIndexOf(ac_SeparatorChar);

         return li_Index != -1 ? as_Path.Substring(0, li_Index) : String.Empty;
      }

      public static String GetParentPath(String as_Path)
      {
         return GetParentPath(DefSeparatorChar, as_Path);
      }

      /// <summary>
      /// The comparison is ordinal. The method returns null when the path does not lie under the
      /// base, as "a\\bc" does not lie under "a\\b". An empty base path throws
      /// IndexOutOfRangeException.
      /// </summary>
      public static String GetRelativePath(Char ac_SeparatorChar, String as_BasePath, String as_Path)
      {
         if (!as_Path.StartsWith(as_BasePath, StringComparison.Ordinal))
            return null;

         // The separator after the base is skipped. For example, base "a\\b" with path "a\\b\\c"
         // gives "c". If the path equals the base, the result is an empty string.
         if (as_Path.Length == as_BasePath.Length)
            return String.Empty;
         // If the base does not end in a separator, the path must have one right after the base,
         // or the match was only a prefix of a longer name.
         if (as_BasePath[as_BasePath.Length - 1] != ac_SeparatorChar && as_Path[as_BasePath.Length] != ac_SeparatorChar)
            return null;
         // Skips the separator after the base only when the base does not already end with one, so
         // base "a\" with path "a\c" gives "c".
         return as_Path.Substring(as_BasePath[as_BasePath.Length - 1] == ac_SeparatorChar ? as_BasePath.Length : as_BasePath.Length + 1);
      }

      public static String GetRelativePath(String as_BasePath, String as_Path)
      {
         return GetRelativePath(DefSeparatorChar, as_BasePath, as_Path);
      }

      /// <summary>
      /// Same results as GetParentPath and GetName, found with a single search for the last
      /// separator.
      /// </summary>
      public static void Split(Char ac_SeparatorChar, String as_Path, out String as_ParentPath, out String as_Name)
      {
         if (as_Path == null)
            throw new ArgumentNullException("as_Path");

         Int32 li_Index = as_Path.LastIndexOf(ac_SeparatorChar);

         if (li_Index != -1)
         {
            as_ParentPath = as_Path.Substring(0, li_Index);
            as_Name = as_Path.Substring(li_Index + 1);
         }
         else
         {
            as_ParentPath = String.Empty;
            as_Name = as_Path;
         }
      }

      public static void Split(String as_Path, out String as_ParentPath, out String as_Name)
      {
         Split(DefSeparatorChar, as_Path, out as_ParentPath, out as_Name);
      }

      /// <summary>
      /// Unlike Split, the parent keeps its trailing separator, and it is null rather than empty
      /// when there is no separator. Example: "a\b" gives "a\" and "b".
      /// </summary>
      public static void SplitWS(Char ac_SeparatorChar, String as_Path, out String as_ParentPath, out String as_Name)
      {
         if (as_Path == null)
            throw new ArgumentNullException("as_Path");

         Int32 li_Index = as_Path.LastIndexOf(ac_SeparatorChar);

         if (li_Index != -1)
         {
            as_ParentPath = as_Path.Substring(0, li_Index + 1);
            as_Name = as_Path.Substring(li_Index + 1);
         }
         else
         {
            as_ParentPath = null;
            as_Name = as_Path;
         }
      }

      public static void SplitWS(String as_Path, out String as_ParentPath, out String as_Name)
      {
         SplitWS(DefSeparatorChar, as_Path, out as_ParentPath, out as_Name);
      }
      #endregion
   }
   #endregion
}

/*
 * Blackboard keys are paths with '.' between segments. Every method forwards to the general k_Path
 * helper with SeparatorChar, so the parsing rules live there.
 */
using Dralevio.Common;

namespace Dralevio.Collections.SpecializedT {
	public static class k_BlackboardPath {
		#region Props
		/// <summary>
		/// These are public mutable statics, and changing SeparatorChar changes every method here.
		/// SeparatorString is not read in this class, so the two have to be kept in step by hand.
		/// </summary>
		public static string SeparatorString = ".";
		public static char SeparatorChar = '.';
		#endregion

		public static string Combine(string as_Path1, string as_Path2) {
			return k_Path.Combine(k_BlackboardPath.SeparatorChar, as_Path1, as_Path2);
		}


		public static string GetName(string as_Path) {
			return k_Path.GetName(k_BlackboardPath.SeparatorChar, as_Path);
		}


		public static string GetParentPath(string as_Path) {
			return k_Path.GetParentPath(k_BlackboardPath.SeparatorChar, as_Path);
		}


		public static string GetRelativePath(string as_BasePath, string as_Path) {
			return k_Path.GetRelativePath(k_BlackboardPath.SeparatorChar, as_BasePath, as_Path);
		}


		public static void Split(string as_Path, out string as_ParentPath, out string as_Name) {
			k_Path.Split(k_BlackboardPath.SeparatorChar, as_Path, out as_ParentPath, out as_Name);
		}


		public static void SplitWS(string as_Path, out string as_ParentPath, out string as_Name) {
			k_Path.SplitWS(k_BlackboardPath.SeparatorChar, as_Path, out as_ParentPath, out as_Name);
		}
	}
}
